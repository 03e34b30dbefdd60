/*
 * Adapts three caller-supplied delegates to serializable content. Reads of SerializedContentObject
 * call the getter, writes cast the object to TItem and call the setter, and ApplyPostProperties
 * asks the third delegate each time. SerializedContentType reports TItem, so a serializer can
 * learn the type before any object exists.
 */
using System;

namespace SeldaVik.Core.Serialization
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DelegateSerializableContent<TItem> : ISerializableContent
    {
        public DelegateSerializableContent(Func<TItem> getItemFunc, Action<TItem> setItemFunc, Func<bool> applyPostPropertyFunc)
        {
            // All three delegates are required, so the properties never need to check for null.
            if (getItemFunc == null)
            {
                throw new ArgumentNullException("getItemFunc");
            }

            if (setItemFunc == null) 
            {
                throw new ArgumentNullException("setItemFunc");
            }

            if (applyPostPropertyFunc == null)
            {
                throw new ArgumentNullException("applyPostPropertyFunc");
            }

            this.getItemFunc = getItemFunc;
            this.setItemFunc = setItemFunc;
            this.applyPostPropertyFunc = applyPostPropertyFunc;
        }

        public Type SerializedContentType 
        {
            get
            {
                return typeof(TItem);
            }
        }

        public object SerializedContentObject 
        { 
            get 
            { 
                return getItemFunc();
            } 
            set 
            {
                // An object of another type throws InvalidCastException; null throws
                // NullReferenceException when TItem is a value type.
                setItemFunc((TItem)value);
            } 
        }

        public bool ApplyPostProperties 
        {
            get
            {
                // Evaluated on every read rather than captured at construction.
                return this.applyPostPropertyFunc();
            }
        }

        private readonly Func<TItem> getItemFunc;

        private readonly Action<TItem> setItemFunc;
        
        private readonly Func<bool> applyPostPropertyFunc;
    }
}

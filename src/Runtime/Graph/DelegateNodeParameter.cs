/*
 * Exposes a member of another object as a node parameter by reading and writing it through getter
 * and setter delegates. No value is stored here, so Value reflects the member's current state.
 * String persistence goes through the supplied converter when it supports T; otherwise it is a
 * no-op that reads as an empty string.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Runtime.Serialization;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public class DelegateNodeParameter<T> : INodeParameter<T>
    {
        readonly PropertyMetadata propertyMetadata;
        readonly Action<string> deserialize;
        readonly Func<string> serialize;
        Action<T> setValueAction; 
        Func<T> getValueAction;

        public PropertyMetadata Metadata
        {
            get { return propertyMetadata; }
        }

        public Type ParameterType
        {
            get { return typeof(T); }
        }

        public string Name
        {
            get { return propertyMetadata.Name; }
        }

        public object RawValue
        {
            get { return getValueAction(); }
        }

        public string Persist
        {
            get
            {
                return serialize();
            }
        }

        public void SetValueAsString(string value)
        {
            this.deserialize(value);
        }

        public T Value
        {
            get { return getValueAction(); }
            set { setValueAction(value); }
        }

        public event EventHandler ValueChanged;

        public bool HideInInspector { get; set;  }

        public bool MarkedAsConnected {
            get{return false;} 
        }

        public string Category { get; set; }

        public bool NonExposable { get; set; }

        public DelegateNodeParameter(PropertyMetadata propertyMetadata, Func<T> getValueAction, Action<T> setValueAction, StringParameterConverter stringConverter)
        {
            this.propertyMetadata = propertyMetadata;
            this.getValueAction = getValueAction;
            // A missing setter marks the parameter NonExposable and is replaced by a no-op, so
            // assigning Value then silently does nothing instead of throwing.
            NonExposable = setValueAction == null;
            this.setValueAction = setValueAction ?? (t => {});

            if (stringConverter.CanSerialize(typeof(T)))
            {
                // The converter's serializer and deserializer are built once here and bound to
                // this instance; Persist and SetValueAsString only invoke them.
                deserialize = stringConverter.GetDeserializer<T>(this);
                serialize = stringConverter.GetSerializer<T>(this);
            }
            else
            {
                deserialize = s => { };
                serialize = () => "";
            }
        }
    }
}

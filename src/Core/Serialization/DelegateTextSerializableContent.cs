/*
 * Text content whose reads and writes go straight to the two supplied delegates, so the text lives
 * wherever those delegates keep it; both delegates are required at construction.
 */
using System;

namespace SeldaVik.Core.Serialization
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DelegateTextSerializableContent : ITextSerializableContent
    {
        public DelegateTextSerializableContent(Func<string> getItemFunc, Action<string> setItemFunc)
        {
            if (getItemFunc == null) 
            {
                throw new ArgumentNullException("getItemFunc");
            }

            if (setItemFunc == null)
            {
                throw new ArgumentNullException("setItemFunc");
            }

            this.getItemFunc = getItemFunc;
            this.setItemFunc = setItemFunc;
        }

        public string TextContent 
        {
            get
            {
                // Calls the getter on every read, so the text is never cached here.
                return this.getItemFunc();
            }
            set
            {
                // The value, null included, is passed to the setter unchanged.
                setItemFunc(value);
            }
        }

        private readonly Func<string> getItemFunc;

        private readonly Action<string> setItemFunc;
    }
}

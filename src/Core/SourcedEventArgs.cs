/*
 * Event arguments carrying a payload together with the object that issued the command. Both are
 * required to be non-null and are fixed after construction, so handlers can use either without
 * checking.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SourcedEventArgs<T> : EventArgs where T : class
    {
        public object CommandSource 
        {
            get
            {
                return this.commandSource;
            }
        }

        public T Data 
        {
            get
            {
                return this.data;
            }
        }

        public SourcedEventArgs(object commandSource, T data)
        {
            if (commandSource == null) 
            {
                throw new ArgumentNullException("commandSource");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            this.commandSource = commandSource;
            this.data = data;
        }

        private readonly object commandSource;

        private readonly T data;
    }
}

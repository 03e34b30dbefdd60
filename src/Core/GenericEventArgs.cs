/*
 * Event arguments carrying one reference-type payload, which the constructor requires to be
 * non-null so handlers can read Data without a null check.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GenericEventArgs<T> : EventArgs where T : class 
    {
        public T Data 
        {
            get
            {
                return data;
            }
        }

        public GenericEventArgs(T data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            this.data = data;
        }

        private T data;
    }
}

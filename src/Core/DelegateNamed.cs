/*
 * Exposes a Name that is computed by calling the supplied function on every read, so the result
 * follows whatever the function returns at that moment; nothing is cached.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DelegateNamed : INamed
    {
        public string Name 
        { 
            get 
            {
                return this.nameFunc();
            }
        }

        public DelegateNamed(Func<string> nameFunc) 
        {
            if (nameFunc == null) 
            {
                throw new ArgumentNullException("nameFunc");
            }
            this.nameFunc = nameFunc;
        }

        private readonly Func<string> nameFunc;
    }
}

/*
 * Immutable named signal in a state-machine description; the name must be a non-empty string.
 */
using System;

namespace SeldaVik.Core.StateMachine.Descriptors
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class SignalDescriptor
    {
        public SignalDescriptor(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Only the empty string is rejected here; a name made of spaces is accepted.
            if (name == string.Empty)
            {
                throw new ArgumentException("Must not be null or empty", "name");
            }

            this.name = name;
        }

        public string Name 
        { 
            get 
            {
                return this.name;
            } 
        }

        private readonly string name;
    }
}

/*
 * Attaches a single BoolBehaviour value to a property, field or parameter, at most once per
 * target; the value is fixed at construction.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class BoolBehaviourAttribute : Attribute
    {
        public readonly BoolBehaviour Behaviour;
        public BoolBehaviourAttribute(BoolBehaviour behaviour)
        {
            Behaviour = behaviour;
        }
    }
}

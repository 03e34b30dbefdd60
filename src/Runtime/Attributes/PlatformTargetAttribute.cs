/*
 * Attaches a PlatformTargets value, fixed at construction, to any kind of target, at most once per
 * target.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.All)]
    public class PlatformTargetAttribute : Attribute
    {
        public readonly PlatformTargets Targets;
        public PlatformTargetAttribute(PlatformTargets targets)
        {
            Targets = targets;
        }
    }
}

/*
 * Carries a ViewportToolType value set at construction; without AttributeUsage, default targets
 * and rules apply.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    public class ViewportToolAttribute : Attribute
    {
        public readonly ViewportToolType Tool;

        public ViewportToolAttribute(ViewportToolType tool)
        {
            Tool = tool;
        }
    }
}

using System;

namespace SeldaVik.Core.Graphics
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = true)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ShaderBoolMacro : Attribute
    {
        public enum Mode
        {
            Define,
            ZeroOne,
        }

        /// <summary>
        /// Name of the macro.
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// Specifies how `true` and `false` values of this attribute should be applied.
        /// Mode.Define - value doesn't matter, macro is defined.
        /// Mode.ZeroOne - true is translated as 1, false - 0.
        /// </summary>
        public readonly Mode ApplyMode;

        public ShaderBoolMacro(string name, Mode mode = Mode.Define)
        {
            Name = name;
            ApplyMode = mode;
        }
    }
}

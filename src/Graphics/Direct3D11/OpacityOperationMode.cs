/*
 * Ways an opacity value is applied: replace, multiply or add. Replace is value 0.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public enum OpacityOperationMode {
        Replace, Multiply, Add
    }
}

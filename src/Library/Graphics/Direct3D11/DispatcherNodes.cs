/*
 * Builds Dispatcher values for compute work, either from group counts given directly or from
 * element counts and group sizes. Each factory method wraps an Int3 in a new Dispatcher. The
 * derived variants pass each axis's count and group size to MathUtils.iDivUp and use its result as
 * that axis's value. The factories depend only on their arguments, so they share no state and can
 * be called in any order.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Surfaces;

using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    #region Dispatcher
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DispatcherNodes
    {
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;

        public DispatcherNodes(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            // A null device fails construction at once rather than leaving a null field behind.
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.dispatcher", "Dispatcher", "Direct3D11", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Dispatcher CreateDispatcher(
            [Default(1)] int groupX,
            [Default(1)] int groupY,
            [Default(1)] int groupZ
        )
        {
            // The three group counts are used exactly as given, with no clamping. Zero or negative
            // values reach the Dispatcher unchanged.
            return new SeldaVik.Graphics.Direct3D11.Dispatcher(new Int3(groupX, groupY, groupZ));
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.dispatcherX", "DispatcherX", "Direct3D11", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Dispatcher CreateDispatcherX(
            [Default(1)] int countX,
            [Default(32)] int groupSizeX
        )
        {
            // Only X is derived from a count. Y and Z are fixed at 1, so this always describes a
            // one-dimensional grid.
            return new SeldaVik.Graphics.Direct3D11.Dispatcher(new Int3(MathUtils.iDivUp(countX, groupSizeX), 1, 1));
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.dispatcherXY", "DispatcherXY", "Direct3D11", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Dispatcher CreateDispatcherXY(
            [Default(1)]  int countX,
            [Default(4)]  int groupSizeX,
            [Default(1)]  int countY,
            [Default(4)]  int groupSizeY
        )
        {
            // X and Y are each derived from their own count and group size, while Z stays 1. With
            // countX 16 and countY 8, each axis gets its own iDivUp result.
            return new SeldaVik.Graphics.Direct3D11.Dispatcher(new Int3(MathUtils.iDivUp(countX, groupSizeX), MathUtils.iDivUp(countY, groupSizeY), 1));
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.dispatcherxyz", "DispatcherXYZ", "Direct3D11", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Dispatcher CreateDispatcherXYZ(
            [Default(1)]  int countX,
            [Default(4)]  int groupSizeX,
            [Default(1)]  int countY,
            [Default(4)]  int groupSizeY,
            [Default(1)]  int countZ,
            [Default(4)]  int groupSizeZ
        )
        {
            // Each axis is derived independently, so a different group size per axis only affects
            // that axis's value.
            return new SeldaVik.Graphics.Direct3D11.Dispatcher(new Int3(MathUtils.iDivUp(countX, groupSizeX), MathUtils.iDivUp(countY, groupSizeY), MathUtils.iDivUp(countZ, groupSizeZ))); 
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.dispatcherxyzuniform", "DispatcherXYZ", "Direct3D11", SubCategory = "Uniform", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Dispatcher CreateDispatcherXYZUniform(
            [Default(1)]  int count,
            [Default(4)]  int groupSize
            )
        {
        
            // The same iDivUp result is placed on all three axes, so count is a per-axis extent
            // rather than a total. For example, a count of 16 and a group size of 4 give one
            // identical value on X, Y and Z.
            return new SeldaVik.Graphics.Direct3D11.Dispatcher(new Int3(MathUtils.iDivUp(count, groupSize), MathUtils.iDivUp(count, groupSize), MathUtils.iDivUp(count, groupSize))); 
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.dispatcherxyztexture3d", "DispatcherXYZ", "Direct3D11", SubCategory = "Texture3D", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        [IfAnyChanged]
        public SeldaVik.Graphics.Direct3D11.Dispatcher CreateDispatcherXYZTexture3d(
            SeldaVik.Graphics.Direct3D11.Texture3dReadView texture,
            [Default(4)]  int groupSize
        )
        {
            Int3 s = texture.Size;
            // A single groupSize is applied to every axis, but each axis divides its own texture
            // extent. A non-cubic texture therefore yields different values on X, Y and Z.
            return new SeldaVik.Graphics.Direct3D11.Dispatcher(new Int3(MathUtils.iDivUp(s.X, groupSize), MathUtils.iDivUp(s.Y, groupSize), MathUtils.iDivUp(s.Z, groupSize))); 
        }
    }
    #endregion Dispatcher
}

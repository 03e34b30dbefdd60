/*
 * Turns a quad grid into Flex spring cloth when the solver runs its init actions. This stores its
 * inputs and returns the private Apply method as a delegate. When invoked, Apply rebuilds a grid
 * of quads into a reusable geometry appender. It then passes each quad's four corner positions and
 * texture coordinates to the spring-grid generator, which subdivides that patch using the stored
 * subdivision counts.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Graphics.Geometry.Quads;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    [ComVisible(false)]
    public class FlexSmallClothAction : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice = null;
        bool enabled;
        float stiffness = 1f;
        int resolutionX = 6;
        int resolutionY = 4;
        int subDivX = 6;
        int subDivY = 4;
        Vector2 spacing;
        Vector3 center;
        Vector3 velocityScale;
        bool pincorner;
        PlaneAxis axis;

        /// <summary>
        /// The appender and builder are created once and reused by every Apply call. The appender
        /// is emptied at the start of each call, so faces from an earlier call never reach the
        /// generator.
        /// </summary>
        QuadGeometryAppender appender = new QuadGeometryAppender();
        RectangleGridBuilder builder = new RectangleGridBuilder();

        public FlexSmallClothAction(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.smallCloth", "SmallCloth", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Action<FlexEnvironmentHost> This
        (
            Vector3 center
            , [Default(1f)]Vector2 spacing
            , [Default(0f)]Vector3 velocityScale
            , bool enabled = true
            , int resolutionX = 6
            , int resolutionY = 4
            , int subDivX = 6
            , int subDivY = 4
            , float stiffness = 1f
            , bool pincorner = false
            , PlaneAxis axis = PlaneAxis.XY
        )
        {
            // Every call overwrites these fields, and the returned delegate reads them only when
            // the solver invokes it.
            this.center = center;
            this.enabled = enabled;
            this.spacing = spacing;
            this.stiffness = stiffness;
            this.resolutionX = resolutionX;
            this.resolutionY = resolutionY;
            this.pincorner = pincorner;
            this.velocityScale = velocityScale;
            this.subDivX = subDivX;
            this.subDivY = subDivY;
            this.axis = axis;
            return Apply;
        }

        void Apply(FlexEnvironmentHost host)
        {
            if (this.enabled == true)
            {
                // Without this reset, each invocation would append new vertices and faces after
                // the ones from the previous invocation, and TotalFaceCount would keep growing.
                this.appender.Reset();
                // The grid's size comes from spacing and its orientation from axis, with
                // resolutionX and resolutionY controlling how many cells the builder makes. The
                // builder emits vertices and faces through the appender's two callbacks, which
                // fill its Positions, TextureCoordinates and Indices.
                this.builder.Construct(new Grid()
                {
                    Size = this.spacing,
                    Panel = Grid.PanelType.Default,
                    PlaneAxis = this.axis,
                    ResolutionX = this.resolutionX,
                    ResolutionY = this.resolutionY
                }, this.appender.AppendVertex, this.appender.AppendFace);


                // Each face index is a four-component value whose X, Y, Z and W components select
                // the quad's corners in the appender's position and texture coordinate arrays.
                for (int i = 0; i < this.appender.TotalFaceCount; i++)
                {
                    // Positions and texture coordinates are read with the same four indices, so
                    // each corner's uv stays paired with its position.
                    var index = this.appender.Indices[i];
                    var pos2 = this.appender.Positions[index.Y];
                    var pos3 = this.appender.Positions[index.Z];
                    var pos0 = this.appender.Positions[index.X];
                    var pos1 = this.appender.Positions[index.W];

                    var uv2 = this.appender.TextureCoordinates[index.Y];
                    var uv3 = this.appender.TextureCoordinates[index.Z];
                    var uv0 = this.appender.TextureCoordinates[index.X];
                    var uv1 = this.appender.TextureCoordinates[index.W];

                    // The corners are passed in the order Y, Z, X, W, and the uvs follow the same
                    // order. Each face becomes its own patch with subDivX by subDivY subdivisions,
                    // and the stored stiffness is used for all three stiffness arguments.
                    Generators.CreateSpringGridFromPatchUv
                    (
                        host
                        , pos2
                        , pos3
                        , pos0
                        , pos1
                        , uv2
                        , uv3
                        , uv0
                        , uv1
                        , this.subDivX
                        , this.subDivY
                        , 0
                        , stiffness
                        , this.stiffness
                        , this.stiffness
                        , Vector3.Zero
                        , 1
                        , this.pincorner
                        , true
                    );
                }
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
        }
        #endregion
    }
}

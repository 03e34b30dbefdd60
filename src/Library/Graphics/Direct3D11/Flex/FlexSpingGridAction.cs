/*
 * Builds a flat sheet of particles joined by springs, plus a line-list display description, when
 * the solver runs its init actions. This stores the parameters and returns the private Apply
 * method as a delegate. When invoked, Apply appends a resolutionX by resolutionY grid of particles
 * row by row and pins one edge. It then connects each particle to a single neighbour with a spring
 * and records each spring as a pair of display indices.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    [ComVisible(false)]
    public class FlexSpingGridAction : IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice = null;
        bool enabled;
        float stiffness = 1f;
        int resolutionX = 6;
        int resolutionY = 4;
        Vector2 spacing;
        Vector3 center;
        bool vertical;
        Vector3 velocityScale;

        public FlexSpingGridAction(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.springGrid", "SpringGrid", "Flex", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Action<FlexEnvironmentHost> This
        (
            Vector3 center
            , [Default(1f)]Vector2 spacing
            ,[Default(0f)]Vector3 velocityScale
            , bool enabled = true
            , int resolutionX = 6
            , int resolutionY = 4
            , float stiffness = 1f
            , bool vertical = false
        )
        {
            // Every call overwrites these fields, and the delegate reads them when the solver
            // invokes it.
            this.center = center;
            this.enabled = enabled;
            this.spacing = spacing;
            this.stiffness = stiffness;
            this.resolutionX = resolutionX;
            this.resolutionY = resolutionY;
            this.vertical = vertical;
            this.velocityScale = velocityScale;
            return Apply;
        }

        void Apply(FlexEnvironmentHost host)
        {
            if (this.enabled == true)
            {
                // These offsets are captured before anything is appended, so the local grid index
                // i maps to host particle particleOffset + i, and the display description starts
                // at this grid's first index.
                var particleOffset = host.bufferHost.ParticleCount;
                // With resolutionX = 6 the step is 1/6, so u runs from 0 to 5/6 and never reaches
                // 1. Position offsets therefore span from -0.5 to about 0.33 times the spacing. If
                // a resolution is zero, the loops below do not run and only an empty description
                // is appended.
                float divisionX = 1.0f / resolutionX;
                float divisionY = 1.0f / resolutionY;

                var displayOffset = host.geometryDisplayHost.geometryIndices.Count;
                int displayCount = 0;
                Vector2 d = new Vector2(divisionX, divisionY);

                int resolutionLimitY = resolutionY - 1;

                // A fixed seed gives the same random velocities every time the grid is built.
                Random random = new Random(12);

                for (int y = 0; y < resolutionY; y++)
                {
                    for (int x = 0; x < resolutionX; x++)
                    {
                        // Positions are taken from the unflipped uv, so row 0 lies at center minus
                        // half of spacing.Y.
                        Vector2 uv = new Vector2(x, y) * d;

                        Vector2 zz = uv - new Vector2(0.5f, 0.5f);
                        Vector3 pos = center;
                        pos.X += zz.X * this.spacing.X;
                        pos.Y += zz.Y * this.spacing.Y;

                        // An inverse mass of zero pins a particle in place. In vertical mode the
                        // whole first column is pinned, otherwise the whole last row, so with 6 by
                        // 4 that is 6 particles.
                        var invMass = 1.0f;
                        if (this.vertical == true)
                        {
                            if (x == 0)
                                invMass = 0;
                        }
                        else
                        {
                            if (y == resolutionLimitY)
                                invMass = 0;
                        }
                        var velocity = RandomUtil.NextVector3(random, -this.velocityScale, this.velocityScale);
                        // v is flipped only after the position has been computed, so row y gets v
                        // = 1 - y/resolutionY. For example, row 0 gets v = 1 and row 3 of 4 gets v
                        // = 0.25.
                        uv.Y = 1.0f - uv.Y;
                        // Particles are appended with y in the outer loop and x in the inner loop.
                        // This order is what makes y * resolutionX + x their index below.
                        host.AppendParticle(pos, invMass, velocity, uv);
                    }
                }

                for (int x = 0; x < this.resolutionX; x++)
                {
                    for (int y = 0; y < this.resolutionY; y++)
                    {
                        // For example, with resolutionX = 6, the particle at x = 2, y = 1 has
                        // index 8.
                        var i = (y * resolutionX) + x;

                        if (this.vertical == true)
                        {
                            // In vertical mode each particle links only to its left neighbour (i -
                            // 1), forming horizontal chains that hang from the pinned first
                            // column.
                            if (x > 0)
                            {
                                var prev = i - 1;
                                host.springHost.Append(host.bufferHost.positions, particleOffset + i, particleOffset + prev, this.stiffness);

                                // Each spring is drawn as one line, so its two endpoint indices
                                // are appended in the same order as the spring.
                                host.AppendDisplayIndex(particleOffset + i);
                                host.AppendDisplayIndex(particleOffset + prev);
                                displayCount += 2;
                            }
                        }
                        else
                        {


                            if (y > 0)
                            {
                                // Otherwise each particle links only to the particle one row
                                // earlier (i - resolutionX), forming vertical chains from the
                                // pinned last row. With 6 by 4 that gives 6 × 3 = 18 springs and
                                // 36 display indices.
                                var prev = i - resolutionX;
                                host.springHost.Append(host.bufferHost.positions, particleOffset + i, particleOffset + prev, this.stiffness);

                                host.AppendDisplayIndex(particleOffset + i);
                                host.AppendDisplayIndex(particleOffset + prev);
                                displayCount += 2;
                            }
                        }
                    }
                }

                // The description covers only the indices added by this call, from displayOffset
                // for displayCount entries, and they are drawn as a line list.
                GeometryDisplayDescription g = new GeometryDisplayDescription()
                {
                    IndexCount = displayCount,
                    StartIndex = displayOffset,
                    topology = SharpDX.Direct3D.PrimitiveTopology.LineList
                };

                host.AppendGeometryDescription(g);
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
        }
        #endregion
    }
}

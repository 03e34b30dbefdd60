/*
 * Runs a 2D GPU fluid simulation as a graph operator. Each Apply call passes the requested size,
 * resolution mode and reset flag to one persistent FluidSolver2d, copies the simulation parameters
 * onto it, and runs it on the device's graphics context with optional emission from a texture. It
 * then returns the solver's density, temperature, velocity and pressure textures. Because the
 * solver persists, successive calls keep working on the same simulation state. When disabled, all
 * four outputs are null.
 */
using System;

using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;

using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FluidSolver2 : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        FluidSolver2d effect = null;

        public FluidSolver2(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            this.graphicsDevice = graphicsDevice;
            // The shader set is constructed directly for this solver, not obtained through the
            // device's shader collection factory as in the other nodes.
            this.effect = new FluidSolver2d(this.graphicsDevice, new Fluid2dShaders(this.graphicsDevice));
        }

        [Metadata("flt.library.graphics.direct3d11.generators.fluidssolver2d", "FluidSolver2d", "Direct3D11", SubCategory = "Generators", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public void Apply(out Texture2dReadView density, out Texture2dReadView temperature, out Texture2dReadView velocity, out Texture2dReadView pressure,
                                    [Default(true)]bool enabled,
                                    [Default(false)]bool reset,
                                    [Default(512)]int outputWidth,
                                    [Default(512)]int outputHeight,
                                    [Default(false)]bool highResolution,
                                    Texture2dReadView emitTexture,
                                    bool doEmit = true,
                                    int iterations = 20,
                                    float timeStep = 0.01f,
                                    float sigma = 1.0f,
                                    float kappa = 0.05f,
                                    bool Buoyancy = true,
                                    float temperatureDissipation = 0.99f,
                                    float densityDissipation = 0.99f,
                                    float velocityDissipation = 0.99f,
                                    float ambientTemperature = 0.0f
                                    )
        {
            // SetSize runs before the enabled check, so size, resolution mode and reset reach the
            // solver even on calls that produce no outputs.
            this.effect.SetSize(this.graphicsDevice.GraphicsContext, new SharpDX.Size2(outputWidth, outputHeight),highResolution,reset);
            if (enabled)
            {
                // Every parameter is copied on each enabled call, so changes take effect on the
                // very next step without rebuilding the solver.
                this.effect.AmbientTemperature = ambientTemperature;
                this.effect.Buyoancy = Buoyancy;
                this.effect.DensityDissipation = densityDissipation;
                // GradientScale is fixed at 1.0 and is not exposed as a parameter.
                this.effect.GradientScale = 1.0f;
                this.effect.Iterations = iterations;
                this.effect.Kappa = kappa;
                this.effect.Sigma = sigma;
                this.effect.TemperatureDissipation = temperatureDissipation;
                this.effect.TimeStep = timeStep;
                this.effect.VelocityDissipation = velocityDissipation;

                // doEmit and the emission texture are forwarded as given; the solver receives them
                // on every enabled call.
                this.effect.Apply(this.graphicsDevice.GraphicsContext,doEmit, emitTexture);
                // The outputs are read after Apply, so they reflect the state just computed.
                density = this.effect.Density;
                temperature = this.effect.Temperature;
                velocity = this.effect.Velocity;
                pressure = this.effect.Pressure;

            }
            else
            {
                // Disabled calls return null outputs so downstream nodes see no texture, while the
                // solver and its state are kept for later calls.
                density = null;
                temperature = null;
                velocity = null;
                pressure = null;
            }
        }
        public void Dispose()
        {
            // Disposes only the solver this node created.
            this.effect.Dispose();
        }

    }
}

/*
 * Runs a 3D GPU fluid simulation as a graph operator. On enabled calls, Apply sizes one persistent
 * FluidSolver3d, copies the parameters onto it, and runs it with separate velocity, density and
 * temperature emission volumes. The four output volumes are read from the solver on every call,
 * whether enabled or not. A disabled node therefore keeps returning whatever volumes the solver
 * currently holds instead of null.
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
    public class FluidSolver3 : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        FluidSolver3d effect = null;

        public FluidSolver3(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            this.graphicsDevice = graphicsDevice;
            this.effect = new FluidSolver3d(this.graphicsDevice);
        }
        
        [Metadata("flt.library.graphics.direct3d11.generators.fluidssolver3d", "FluidSolver3d", "Direct3D11", SubCategory = "Generators", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public void Apply(out Texture3dReadView density, out Texture3dReadView temperature, out Texture3dReadView velocity, out Texture3dReadView pressure,
                            [Default(true)]bool enabled,
                            [Default(false)]bool reset,
                            [Default(64)]int outputWidth,
                            [Default(64)]int outputHeight,
                            [Default(64)]int outputDepth,
                            [Default(false)]bool highResolution,
                            Texture3dReadView emitVelocityTexture,
                            Texture3dReadView emitTemperatureTexture,
                            Texture3dReadView emitDensityTexture,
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
            // Everything inside this block is skipped when disabled, including sizing and reset.
            if (enabled)
            {

                // Because sizing sits inside the enabled branch, changes to the dimensions,
                // highResolution or reset made while disabled have no effect until the node is
                // enabled again.
                this.effect.SetSize(this.graphicsDevice.GraphicsContext, new SharpDX.Int3(outputWidth, outputHeight, outputDepth), highResolution, reset);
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

                // The solver receives the emission volumes in the order velocity, density,
                // temperature, which differs from the order of this method's parameters.
                this.effect.Apply(this.graphicsDevice.GraphicsContext,doEmit,emitVelocityTexture,emitDensityTexture,emitTemperatureTexture);
            }
            // These outputs are assigned outside the enabled branch, so the out parameters are
            // always set from the solver.
            density = this.effect.Density;
            temperature = this.effect.Temperature;
            velocity = this.effect.Velocity;
            pressure = this.effect.Pressure;

        }

        public void Dispose()
        {
            // Disposes the solver this node created.
            this.effect.Dispose();
        }

    }
}

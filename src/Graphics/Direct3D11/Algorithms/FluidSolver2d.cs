/*
 * Runs a grid-based two-dimensional fluid simulation on the GPU as a chain of full-screen
 * pixel-shader passes over floating-point textures. SetSize creates or recreates a pair of
 * textures each for velocity, temperature, density and pressure, plus one divergence texture, and
 * must run before Apply. Each Apply runs the Advect pass on three fields, optionally adds Buoyancy
 * and an Emit pass, then runs Divergence, repeated Jacobi passes and SubtractGradient. Most passes
 * read the first texture of a pair, write the second and swap them. The public read views
 * therefore show the newest result. Parameters reach the shaders through one constant buffer
 * refilled from the public members.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using DXGIFormat = SharpDX.DXGI.Format;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ComVisible(false)]
    public class FluidSolver2d : IDisposable
    {
        /// <summary>
        /// Copied to the GPU whole by WriteConstantBuffer, so field order and types fix the layout
        /// the pixel shaders see at constant buffer slot 0: nine floats, 36 bytes.
        /// </summary>
        private struct cbData
        {
            public float TimeStep;
            public float Dissipation;
            public float Sigma;
            public float Kappa;
            public float AmbientTemperature;
            public float GradientScale;
            public float Alpha;
            public float InverseBeta;
            public float HalfInverseCellSize;
        }

        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Pixel-stage texture slots 0 to 5. The Detach calls count from these, so 0 with 3 covers
        /// velocity, density and temperature, and 0 with 6 covers all of them.
        /// </summary>
        private const int VelocityTextureSlot = 0;
        private const int DensityTextureSlot = 1;
        private const int TemperatureTextureSlot = 2;
        private const int PressureTextureSlot = 3;
        private const int DivergenceTextureSlot = 4;
        private const int SourceTextureSlot = 5;
        private Fluid2dShaders shaders;
        private DynamicConstantBuffer dataBuffer;
        private RenderState additive;
        private RenderState standard;

        /// <summary>
        /// Two-channel targets from SetSize. After every pass that writes velocity2 the references
        /// swap, so velocity1 is what AttachVelocity and Velocity expose.
        /// </summary>
        private RenderTargetWithReadView velocity1;
        private RenderTargetWithReadView velocity2;

        private RenderTargetWithReadView temperature1;
        private RenderTargetWithReadView temperature2;

        private RenderTargetWithReadView density1;
        private RenderTargetWithReadView density2;

        private RenderTargetWithReadView pressure1;
        private RenderTargetWithReadView pressure2;

        /// <summary>
        /// Four-channel target written once per Apply and only read by the Jacobi passes, so it
        /// needs no second copy.
        /// </summary>
        private RenderTargetWithReadView divergence;

        /// <summary>
        /// Multiplied into the scale Apply derives from cellsize; with the defaults the buffer gets
        /// 1.125 / 1.25 * 1 = 0.9.
        /// </summary>
        public float GradientScale = 1.0f;
        public float InverseBeta = 1.0f / 4.0f;

        /// <summary>
        /// Each value is written into cbData.Dissipation just before the advection pass of its
        /// field. Later passes see the density value, the last one written.
        /// </summary>
        public float TemperatureDissipation = 0.99f;
        public float VelocityDissipation = 0.99f;
        public float DensityDissipation = 0.9999f;

        public float AmbientTemperature;


        /// <summary>
        /// These return the first texture of each pair, which after Apply holds the output of the
        /// last pass on that field.
        /// </summary>
        public Texture2dReadView Velocity { get { return velocity1.ReadView; } }
        public Texture2dReadView Temperature { get { return temperature1.ReadView; } }
        public Texture2dReadView Density { get { return density1.ReadView; } }
        public Texture2dReadView Pressure { get { return pressure1.ReadView; } }
        
        /// <summary>
        /// Fixed grid spacing used only by Apply: Alpha = -1.25 * 1.25 = -1.5625 and
        /// HalfInverseCellSize = 0.5 / 1.25 = 0.4.
        /// </summary>
        private float cellsize = 1.25f;

        /// <summary>
        /// Auto-properties start at false and zero. With Iterations left at 0 the pressure loop
        /// never draws, and SubtractGradient reads a pressure field cleared to black.
        /// </summary>
        public bool Buyoancy { get; set; }
        public float TimeStep { get; set; }
        public float Sigma { get; set; }
        public float Kappa { get; set; }
        public int Iterations { get; set; }


        
        private FluidSolver2d.cbData data;

        /// <summary>
        /// Only fetches the two render states and allocates the constant buffer; no textures exist
        /// until SetSize runs.
        /// </summary>
        public FluidSolver2d(Direct3D11GraphicsDevice graphicsDevice, Fluid2dShaders shaders)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = shaders;
            this.standard = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
            this.additive = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll);
            this.dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();
        }

        /// <summary>
        /// Reallocates all nine targets when size differs from the current one and forces reset in
        /// that case. With the same size they are kept and cleared only if reset is true.
        /// </summary>
        public void SetSize(Direct3D11GraphicsContext graphicsContext,  Size2 size, bool highResolution, bool reset)
        {
            // highResolution picks 32-bit float formats, otherwise 16-bit, for all targets alike.
            var r32 = highResolution ? DXGIFormat.R32_Float : DXGIFormat.R16_Float;
            var rg16 = highResolution ? DXGIFormat.R32G32_Float : DXGIFormat.R16G16_Float;
            var rgba16 = highResolution ? DXGIFormat.R32G32B32A32_Float : DXGIFormat.R16G16B16A16_Float;

            if (velocity1 != null)
            {
                // velocity1's size stands for every target, since all nine are created together at
                // one size.
                if (velocity1.RenderView.Size != size)
                {
                    Utilities.SafeDispose(ref temperature1);
                    Utilities.SafeDispose(ref temperature2);

                    Utilities.SafeDispose(ref density1);
                    Utilities.SafeDispose(ref density2);

                    Utilities.SafeDispose(ref velocity1);
                    Utilities.SafeDispose(ref velocity2);

                    Utilities.SafeDispose(ref pressure1);
                    Utilities.SafeDispose(ref pressure2);

                    Utilities.SafeDispose(ref divergence);

                    reset = true;
                }
            }

            // Reached on the first call or after the disposal above; velocity takes rg16,
            // divergence rgba16 and the other fields r32.
            if (velocity1 == null)
            {
                using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTarget(size, rg16, false))
                {
                    velocity1 = RenderTargetWithReadView.FromRenderTarget(renderTarget, false);
                }
                using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTarget(size, rg16, false))
                {
                    velocity2 = RenderTargetWithReadView.FromRenderTarget(renderTarget, false);
                }

                using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTarget(size, r32, false))
                {
                    temperature1 = RenderTargetWithReadView.FromRenderTarget(renderTarget, false);
                }
                using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTarget(size, r32, false))
                {
                    temperature2 = RenderTargetWithReadView.FromRenderTarget(renderTarget, false);
                }

                using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTarget(size, r32, false))
                {
                    density1 = RenderTargetWithReadView.FromRenderTarget(renderTarget, false);
                }
                using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTarget(size, r32, false))
                {
                    density2 = RenderTargetWithReadView.FromRenderTarget(renderTarget, false);
                }

                using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTarget(size, r32, false))
                {
                    pressure1 = RenderTargetWithReadView.FromRenderTarget(renderTarget, false);
                }
                using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTarget(size, r32, false))
                {
                    pressure2 = RenderTargetWithReadView.FromRenderTarget(renderTarget, false);
                }

                using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTarget(size, rgba16, false))
                {
                    divergence = RenderTargetWithReadView.FromRenderTarget(renderTarget, false);
                }
            }


            // Clearing to black zeroes every channel of all nine targets, both halves of each
            // pair, so no old value returns through a later swap.
            if (reset)
            {

                graphicsContext.ClearRenderTarget(temperature1.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(temperature2.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(density1.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(density2.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(velocity1.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(velocity2.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(pressure1.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(pressure2.RenderView, Color4.Black);
                graphicsContext.ClearRenderTarget(divergence.RenderView, Color4.Black);

            }
        }

        /// <summary>
        /// These helpers bind the first texture of a pair, so they must run after the preceding
        /// swap to read the newest data.
        /// </summary>
        private void AttachVelocity(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTextureReadView(velocity1.ReadView, VelocityTextureSlot, ResourceBindingStageFlags.Pixel);
        }

        private void AttachPressure(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTextureReadView(pressure1.ReadView, PressureTextureSlot, ResourceBindingStageFlags.Pixel);
        }

        private void AttachDensity(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTextureReadView(density1.ReadView, DensityTextureSlot, ResourceBindingStageFlags.Pixel);
        }

        private void AttachDivergence(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTextureReadView(divergence.ReadView, DivergenceTextureSlot, ResourceBindingStageFlags.Pixel);
        }

        private void AttachTemperature(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTextureReadView(temperature1.ReadView, TemperatureTextureSlot, ResourceBindingStageFlags.Pixel);
        }


        /// <summary>
        /// Precondition: SetSize has run, or the viewport line dereferences a null velocity2.
        /// emitTexture is read only when doEmit is true.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, bool doEmit, Texture2dReadView emitTexture)
        {
            var shaderContext = (DeviceContext)graphicsContext;
             
            data.TimeStep = TimeStep;
            data.Sigma = Sigma;
            data.Kappa = Kappa;
            data.AmbientTemperature = AmbientTemperature;
            // Derived from cellsize on each call. Dissipation is left out here because each
            // advection pass sets its own.
            data.GradientScale = 1.125f / cellsize * this.GradientScale;
            data.Alpha = -cellsize * cellsize;
            data.InverseBeta = this.InverseBeta;
            data.HalfInverseCellSize = 0.5f / cellsize;

            graphicsContext.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);

            // Set Input Assembler stage: triangle, no layout
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            // Popped at the end of Apply; the emit pass pushes and pops its own additive state
            // inside this one.
            graphicsContext.PushState(this.standard);
            // One viewport serves all passes because every target has the same size.
            graphicsContext.SetViewport(new ViewportF(0.0f, 0.0f, velocity2.ReadView.Size.Width, velocity2.ReadView.Size.Height, 0.0f, 1.0f));

            //----------------------------
            // Advect velocity
            //----------------------------
            graphicsContext.SetPipelineState(shaders.Advect());
            shaderContext.OutputMerger.SetRenderTargets(velocity2.RenderView);
            data.Dissipation = this.VelocityDissipation;
            // Written before each draw because Dissipation differs per field, and the GPU copy
            // must be current before DrawPoints.
            graphicsContext.WriteConstantBuffer(dataBuffer, ref data);
            AttachVelocity(graphicsContext);
            // velocity1 goes to both the velocity slot and the source slot. The next two passes
            // change only the source slot, so the same Advect pipeline serves all three fields.
            graphicsContext.ResourceBindings.AttachTextureReadView(velocity1.ReadView, SourceTextureSlot, ResourceBindingStageFlags.Pixel);
            // Three vertices with no input layout; the full-screen-triangle vertex shader covers
            // the whole target.
            graphicsContext.DrawPoints(3, 0);
            // After the swap velocity1 is the advected field, so the temperature and density
            // passes below use the new velocity.
            SharpDX.Utilities.Swap(ref velocity1, ref velocity2);

            //----------------------------
            // Advect temperature
            //----------------------------
            shaderContext.OutputMerger.SetRenderTargets(temperature2.RenderView);
            data.Dissipation = this.TemperatureDissipation;
            graphicsContext.WriteConstantBuffer(dataBuffer, ref data);
            AttachVelocity(graphicsContext);
            graphicsContext.ResourceBindings.AttachTextureReadView(temperature1.ReadView, SourceTextureSlot, ResourceBindingStageFlags.Pixel);
            graphicsContext.DrawPoints(3, 0);
            SharpDX.Utilities.Swap(ref temperature1, ref temperature2);

            //----------------------------
            // Advect density
            //----------------------------
            shaderContext.OutputMerger.SetRenderTargets(density2.RenderView);
            data.Dissipation = this.DensityDissipation;
            graphicsContext.WriteConstantBuffer(dataBuffer, ref data);
            AttachVelocity(graphicsContext);
            graphicsContext.ResourceBindings.AttachTextureReadView(density1.ReadView, SourceTextureSlot, ResourceBindingStageFlags.Pixel);
            graphicsContext.DrawPoints(3, 0);
            SharpDX.Utilities.Swap(ref density1, ref density2);

            //----------------------------
            // Apply buoyancy
            //----------------------------
            
            if (this.Buyoancy)
            {
                graphicsContext.SetPipelineState(shaders.Buoyancy());
            shaderContext.OutputMerger.SetRenderTargets(velocity2.RenderView);
            AttachVelocity(graphicsContext);
            AttachDensity(graphicsContext);
            AttachTemperature(graphicsContext);
            graphicsContext.DrawPoints(3, 0);
            SharpDX.Utilities.Swap(ref velocity1, ref velocity2);
            // Unbinds slots 0 to 2 because the emit pass next writes into velocity1, density1 and
            // temperature1 as render targets.
            graphicsContext.ResourceBindings.DetachResourceReadViews(VelocityTextureSlot, 3, ResourceBindingStageFlags.Pixel);
            }

            //----------------------------
            // Emit
            //----------------------------
            
            if (doEmit)
            {
                // Slot 0 is left empty, so the emit shader's outputs 1, 2 and 3 land in
                // temperature, density and velocity in place, with no ping-pong swap.
                shaderContext.OutputMerger.SetRenderTargets(null, temperature1.RenderView, density1.RenderView, velocity1.RenderView);
                // The additive state makes emitted amounts add onto the current fields instead of
                // replacing them; PopState restores the standard state.
                graphicsContext.PushState(this.additive);
                graphicsContext.SetPipelineState(shaders.EmitPacked());
                // The caller's texture takes the source slot, replacing the texture left there by
                // the density advection.
                graphicsContext.ResourceBindings.AttachTextureReadView(emitTexture, SourceTextureSlot, ResourceBindingStageFlags.Pixel);
                graphicsContext.DrawPoints(3, 0);
                graphicsContext.PopState();
            }

            
            //----------------------------
            // Compute divergence
            //----------------------------
            shaderContext.ClearRenderTargetsAndDepthStencil();

            // Divergence has a single target and no swap; it is recomputed from the final
            // velocity1 on each call.
            graphicsContext.SetPipelineState(shaders.Divergence());
            shaderContext.OutputMerger.SetRenderTargets(divergence.RenderView);
            AttachVelocity(graphicsContext);
            graphicsContext.DrawPoints(3, 0);

            //----------------------------
            // Compute pressure
            //----------------------------
            graphicsContext.SetPipelineState(shaders.Jacobi());
            // Starts the solve from zero pressure every call, so pressure does not carry over
            // between Apply calls.
            graphicsContext.ClearRenderTarget(pressure1.RenderView, Color4.Black);
            shaderContext.OutputMerger.SetRenderTargets(pressure2.RenderView);
            AttachDivergence(graphicsContext);
            // Each iteration reads pressure1, writes pressure2 and swaps, so after any count the
            // newest estimate sits in pressure1; a count of 0 or less leaves it at zero.
            for (int i = 0; i < Iterations; ++i)
            {
                shaderContext.OutputMerger.SetRenderTargets(pressure2.RenderView);
                AttachPressure(graphicsContext);
                graphicsContext.DrawPoints(3, 0);
                SharpDX.Utilities.Swap(ref pressure1, ref pressure2);
                // Frees slot 3 of the texture just swapped out, which becomes the next iteration's
                // render target.
                graphicsContext.ResourceBindings.DetachResourceReadViews(PressureTextureSlot, 1, ResourceBindingStageFlags.Pixel);
            }

            //----------------------------
            // Subract gradient
            //----------------------------
            graphicsContext.SetPipelineState(shaders.SubtractGradient());
            // velocity2 receives velocity with the pressure gradient applied, and the swap leaves
            // the final field in velocity1 for the Velocity property.
            shaderContext.OutputMerger.SetRenderTargets(velocity2.RenderView);
            AttachVelocity(graphicsContext);
            AttachPressure(graphicsContext);
            graphicsContext.DrawPoints(3, 0);
            SharpDX.Utilities.Swap(ref velocity1, ref velocity2);

            graphicsContext.PopState();
            graphicsContext.ApplyCurrentFrameBuffer();

            // Unbinds all six pixel texture slots so none of these textures stays bound for the
            // caller.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 6, ResourceBindingStageFlags.Pixel);
        }

        /// <summary>
        /// Disposes only what this class created. The shaders and render states came from the
        /// constructor's caller and the device.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref dataBuffer);
            Utilities.SafeDispose(ref temperature1);
            Utilities.SafeDispose(ref temperature2);
            Utilities.SafeDispose(ref density1);
            Utilities.SafeDispose(ref density2);
            Utilities.SafeDispose(ref velocity1);
            Utilities.SafeDispose(ref velocity2);
            Utilities.SafeDispose(ref pressure1);
            Utilities.SafeDispose(ref pressure2);
            Utilities.SafeDispose(ref divergence);
        }
    }
}

/*
 * Runs a grid-based 3D fluid simulation on the GPU with compute shaders, keeping velocity,
 * temperature, density and pressure each in a pair of volume textures plus one divergence texture.
 * SetSize must be called before Apply: it creates or recreates the textures for a grid size and
 * precision, and can clear them. Apply uploads the tuning values into one constant buffer and then
 * runs the passes in order: advect velocity, temperature and density, optional buoyancy, optional
 * emission, divergence, Jacobi pressure iterations and gradient subtraction. Each pass reads the
 * current texture of a pair, writes the other and swaps them, so the read properties show the
 * latest state.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Multimedia;
using System;
using System.Runtime.InteropServices;


namespace SeldaVik.Graphics.Direct3D11.Algorithms 
{
	/// <summary>
	/// Gpu fluid solver
	/// </summary>
	[ComVisible(false)]
	public class FluidSolver3d : IDisposable
	{
		/// <summary>
		/// Thread group dimensions for every dispatch; 16×4×4 is 256 threads per group, and a
		/// 64×64×64 grid divides evenly into 4×16×16 groups.
		/// </summary>
		readonly Int3 groupSize = new Int3(16, 4, 4);

		/// <summary>
		/// Multiplied by 1.125 and divided by cellsize in Apply; with the default 1.0 and cellsize
		/// 1.25 the shader receives 0.9.
		/// </summary>
		public float GradientScale = 1.0f;
		/// <summary>
		/// Passed unchanged to the shader; the default 1/6 is the reciprocal of the six face
		/// neighbours of a cell in a 3D grid.
		/// </summary>
		public float InverseBeta = 1.0f / 6.0f;

		public float TemperatureDissipation = 0.99f;
		public float VelocityDissipation = 0.99f;
		public float DensityDissipation = 0.9999f;

		/// <summary>
		/// Used only to derive Alpha, HalfInverseCellSize and the scaled gradient factor in Apply;
		/// nothing outside this class can change it.
		/// </summary>
		private float cellsize = 1.25f;

		Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Compute read slots; the emission pass adds five to the first three, so its sources sit
		/// at slot 5 for velocity, 6 for density and 7 for temperature.
		/// </summary>
		private const int VelocityTextureSlot = 0;
		private const int DensityTextureSlot = 1;
		private const int TemperatureTextureSlot = 2;
		private const int PressureTextureSlot = 3;
		private const int DivergenceTextureSlot = 4;

		/// <summary>Gets texture view over gpu velocity</summary>
		public Texture3dReadView Velocity { get { return velocity1.ReadView; } }

		/// <summary>Gets texture view over gpu temperature</summary>
		public Texture3dReadView Temperature { get { return temperature1.ReadView; } }

		/// <summary>Gets texture view over gpu density</summary>
		public Texture3dReadView Density { get { return density1.ReadView; } }

		/// <summary>Gets texture view over gpu pressure</summary>
		public Texture3dReadView Pressure { get { return pressure1.ReadView; } }

		/// <summary>
		/// When true, Apply runs the buoyancy pass, which rewrites velocity from the current
		/// velocity, density and temperature.
		/// </summary>
		public bool Buyoancy { get; set; }

		public float TimeStep { get; set; }

		/// <summary>
		/// the smoke turns into room temperature.
		/// </summary>
		public float Sigma { get; set; }

		public float Kappa { get; set; }

		public float AmbientTemperature;

		/// <summary>
		/// Number of Jacobi dispatches per Apply; it defaults to 0, in which case pressure stays
		/// cleared and the gradient subtraction works on that cleared field.
		/// </summary>
		public int Iterations { get; set; }

		Fluid3dShaders shaders;

		/// <summary>
		/// Uploaded as the compute constant buffer at slot 0; the shader reads the members by
		/// position, so their order and types must match the effect file.
		/// </summary>
		struct cbData
		{
			public Vector3 inverseDimensions;
			public float TimeStep;
			public float VelocityDissipation;
			public float TemperatureDissipation;
			public float DensityDissipation;
			public float Sigma;
			public float Kappa;
			public float AmbientTemperature;
			public float GradientScale;
			public float Alpha;
			public float InverseBeta;
			public float HalfInverseCellSize;
		}

		DynamicConstantBuffer dataBuffer;
		/// <summary>
		/// In each pair, the 1 texture holds the current state that the shaders read and the public
		/// properties expose, and the 2 texture is the write target. Every pass swaps them, so a
		/// view taken from a property before Apply may refer to the stale texture afterwards.
		/// </summary>
		WriteableVolumeTexturetWithReadView velocity1;
		WriteableVolumeTexturetWithReadView velocity2;
		WriteableVolumeTexturetWithReadView temperature1;
		WriteableVolumeTexturetWithReadView temperature2;
		WriteableVolumeTexturetWithReadView density1;
		WriteableVolumeTexturetWithReadView density2;
		WriteableVolumeTexturetWithReadView pressure1;
		WriteableVolumeTexturetWithReadView pressure2;
		WriteableVolumeTexturetWithReadView divergence;
		cbData data;

		bool isHighres;

		public FluidSolver3d(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			// The shaders come from the device's collection factory and go back through Release in
			// Dispose instead of being disposed here.
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<Fluid3dShaders>(SchaderCollectionStorage.Default);
			dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();
		}


		/// <param name="reset">Reset all textures and buffers, clear the render targets (if exists)</param>
		public void SetSize(Direct3D11GraphicsContext graphicsContext, Int3 size, bool highResolution, bool reset)
		{
			// High resolution selects 32-bit float channels, otherwise 16-bit; velocity and
			// divergence use four channels, and temperature, density and pressure use one.
			Format rgba = highResolution ? Format.R32G32B32A32_Float : Format.R16G16B16A16_Float;
			Format semi = highResolution ? Format.R32_Float : Format.R16_Float;
			Format rg = highResolution ? Format.R32G32_Float : Format.R16G16_Float;

			// If Size is different.. dispose and recreate textures
			if (velocity1 != null)
			{
				// A change of grid size or precision discards all nine textures and forces a
				// reset, so the replacements start cleared.
				if (velocity1.Size != size || highResolution != isHighres)
				{
					SeldaVik.Core.Utilities.SafeDispose(ref temperature1);
					SeldaVik.Core.Utilities.SafeDispose(ref temperature2);
					SeldaVik.Core.Utilities.SafeDispose(ref density1);
					SeldaVik.Core.Utilities.SafeDispose(ref density2);
					SeldaVik.Core.Utilities.SafeDispose(ref velocity1);
					SeldaVik.Core.Utilities.SafeDispose(ref velocity2);
					SeldaVik.Core.Utilities.SafeDispose(ref pressure1);
					SeldaVik.Core.Utilities.SafeDispose(ref pressure2);
					SeldaVik.Core.Utilities.SafeDispose(ref divergence);
					reset = true;
					isHighres = highResolution;
				}
			}
			
			if (velocity1 == null)
			{
				isHighres = highResolution;

				// Each texture is created as a render target with unordered access, so shaders can
				// write it and ClearRenderTarget can clear it; the temporary is disposed once
				// wrapped, and the wrapper is what the field keeps and later disposes.
				using (var tmp1 = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, rgba, enableUnorderedAccess: true))
					velocity1 = WriteableVolumeTexturetWithReadView.FromRenderTarget(tmp1);

				using (var tmp2 = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, rgba, enableUnorderedAccess: true))
					velocity2 = WriteableVolumeTexturetWithReadView.FromRenderTarget(tmp2);

				using (var tmp3 = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, semi, enableUnorderedAccess: true))
					temperature1 = WriteableVolumeTexturetWithReadView.FromRenderTarget(tmp3);

				using (var tmp4 = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, semi, enableUnorderedAccess: true))
					temperature2 = WriteableVolumeTexturetWithReadView.FromRenderTarget(tmp4);

				using (var tmp5 = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, semi, enableUnorderedAccess: true))
					density1 = WriteableVolumeTexturetWithReadView.FromRenderTarget(tmp5);

				using (var tmp6 = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, semi, enableUnorderedAccess: true))
					density2 = WriteableVolumeTexturetWithReadView.FromRenderTarget(tmp6);

				using (var tmp7 = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, semi, enableUnorderedAccess: true))
					pressure1 = WriteableVolumeTexturetWithReadView.FromRenderTarget(tmp7);

				using (var tmp8 = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, semi, enableUnorderedAccess: true))
					pressure2 = WriteableVolumeTexturetWithReadView.FromRenderTarget(tmp8);

				using (var tmp9 = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(size, rgba, enableUnorderedAccess: true))
					divergence = WriteableVolumeTexturetWithReadView.FromRenderTarget(tmp9);
			}

			// Clears every texture to black, either on request or because the textures were just
			// recreated.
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

			// Reciprocal grid dimensions, refreshed on every call; a 64×32×32 grid gives
			// (0.015625, 0.03125, 0.03125), and a zero component gives infinity.
			data.inverseDimensions = new Vector3(1.0f / size.X, 1.0f / size.Y, 1.0f / size.Z);
		}

		#region attach state bindings

		private void AttachVelocity(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachTextureReadView(velocity1.ReadView, VelocityTextureSlot, ResourceBindingStageFlags.Compute);
		}

		private void AttachPressure(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachTextureReadView(pressure1.ReadView, PressureTextureSlot, ResourceBindingStageFlags.Compute);
		}

		private void AttachDensity(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachTextureReadView(density1.ReadView, DensityTextureSlot, ResourceBindingStageFlags.Compute);
		}

		private void AttachDivergence(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachTextureReadView(divergence.ReadView, DivergenceTextureSlot, ResourceBindingStageFlags.Compute);
		}

		private void AttachTemperature(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachTextureReadView(temperature1.ReadView, TemperatureTextureSlot, ResourceBindingStageFlags.Compute);
		}

		#endregion

		#region compute

		/// <summary>
		/// SetSize must have run first, because the textures are null until then; the emit textures
		/// are bound only when doEmit is true.
		/// </summary>
		public void Apply(Direct3D11GraphicsContext graphicsContext, bool doEmit, Texture3dReadView emitVelocityTexture, Texture3dReadView emitDensityTexture, Texture3dReadView emitTemperatureTexture)
		{
			var dimension = velocity1.Size;
			this.data.TimeStep = TimeStep;
			this.data.Sigma = Sigma;
			this.data.Kappa = Kappa;
			this.data.AmbientTemperature = AmbientTemperature;
			// With cellsize 1.25 the shader gets a gradient scale of 1.0 × 1.125 / 1.25 = 0.9, an
			// Alpha of -1.5625 and a HalfInverseCellSize of 0.5 / 1.25 = 0.4.
			this.data.GradientScale = GradientScale * 1.125f / cellsize;
			this.data.Alpha = -cellsize * cellsize;
			this.data.InverseBeta = InverseBeta;
			this.data.HalfInverseCellSize = 0.5f / cellsize;
			this.data.VelocityDissipation = VelocityDissipation;
			this.data.TemperatureDissipation = TemperatureDissipation;
			this.data.DensityDissipation = DensityDissipation;
			// The constant buffer and a linear clamp sampler are bound once at slot 0 and stay
			// bound for every pass below.
			graphicsContext.WriteConstantBuffer(dataBuffer, ref this.data);
			graphicsContext.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Compute);

			#region advect velocity

			// Velocity is advected and swapped first, so temperature and density below are moved
			// by the already advected velocity.
			graphicsContext.SetComputeState(shaders.AdvectVelocity());

			graphicsContext.ResourceBindings.AttachComputeTextureWriteView(velocity2.UnorderedView, 0);
			
			AttachVelocity(graphicsContext);
			graphicsContext.DispatchXYZ(dimension, groupSize);
			SharpDX.Utilities.Swap(ref velocity1, ref velocity2);
		
			#endregion

			#region advect temperature

			graphicsContext.SetComputeState(shaders.AdvectTemperature());
			
			graphicsContext.ResourceBindings.AttachComputeTextureWriteView(temperature2.UnorderedView, 0);

			AttachVelocity(graphicsContext);
			AttachTemperature(graphicsContext);
			
			graphicsContext.DispatchXYZ(dimension, groupSize);
			SharpDX.Utilities.Swap(ref temperature1, ref temperature2);
		
			#endregion

			#region advect density

			graphicsContext.SetComputeState(shaders.AdvectDensity());
			
			graphicsContext.ResourceBindings.AttachComputeTextureWriteView(density2.UnorderedView, 0);
			
			AttachVelocity(graphicsContext);
			AttachDensity(graphicsContext);
			
			graphicsContext.DispatchXYZ(dimension, groupSize);
			SharpDX.Utilities.Swap(ref density1, ref density2);

			#endregion

			#region buoyancy

			// Reads velocity, density and temperature at slots 0, 1 and 2 and writes a new
			// velocity into velocity2, which becomes current after the swap.
			if (Buyoancy)
			{
				graphicsContext.SetComputeState(shaders.Buoyancy());
				
				graphicsContext.ResourceBindings.AttachComputeTextureWriteView(velocity2.UnorderedView, 0);

				AttachVelocity(graphicsContext);
				AttachDensity(graphicsContext);
				AttachTemperature(graphicsContext);
				
				graphicsContext.DispatchXYZ(dimension, groupSize);
				SharpDX.Utilities.Swap(ref velocity1, ref velocity2);
				
				graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);
			}

			#endregion

			#region emit

			// Writes all three fields at once through unordered slots 0, 1 and 2, reading the
			// current fields at slots 0 to 2 and the caller's sources at slots 5 to 7, then swaps
			// all three pairs.
			if (doEmit)
			{
				graphicsContext.SetComputeState(shaders.Emit());
				// These must have the same resource as target
				graphicsContext.ResourceBindings.AttachComputeTextureWriteView(velocity2.UnorderedView, 0); // Has to be bound to the same resource...
				graphicsContext.ResourceBindings.AttachComputeTextureWriteView(density2.UnorderedView, 1);
				graphicsContext.ResourceBindings.AttachComputeTextureWriteView(temperature2.UnorderedView, 2);
				
				AttachVelocity(graphicsContext);
				AttachTemperature(graphicsContext);
				AttachDensity(graphicsContext);

				graphicsContext.ResourceBindings.AttachTextureReadView(emitVelocityTexture, VelocityTextureSlot + 5, ResourceBindingStageFlags.Compute);
				graphicsContext.ResourceBindings.AttachTextureReadView(emitTemperatureTexture, TemperatureTextureSlot + 5, ResourceBindingStageFlags.Compute);
				graphicsContext.ResourceBindings.AttachTextureReadView(emitDensityTexture, DensityTextureSlot + 5, ResourceBindingStageFlags.Compute);

				graphicsContext.DispatchXYZ(dimension, groupSize);
				SharpDX.Utilities.Swap(ref velocity1, ref velocity2);
				SharpDX.Utilities.Swap(ref density1, ref density2);
				SharpDX.Utilities.Swap(ref temperature1, ref temperature2);
				graphicsContext.ResourceBindings.DetachResourceReadViews(0, 8, ResourceBindingStageFlags.Pixel);
			}

			#endregion

			#region Divergence

			// The divergence of the current velocity goes into the single divergence texture,
			// which needs no swap because this pass only writes it.
			graphicsContext.SetComputeState(shaders.Divergence());
			
			graphicsContext.ResourceBindings.AttachComputeTextureWriteView(divergence.UnorderedView, 0);
			AttachVelocity(graphicsContext);
			graphicsContext.DispatchXYZ(dimension, groupSize);

			#endregion

			#region Jacobi

			graphicsContext.SetComputeState(shaders.Jacobi());
			
			// Clear to 0 outside the jacobi loop (saves two render-target-swaps per iteration)
			graphicsContext.ClearRenderTarget(pressure1.RenderView, Color4.Black);
			graphicsContext.ResourceBindings.AttachComputeTextureWriteView(pressure2.UnorderedView, 0);
			// Divergence stays bound at slot 4 for the whole loop because it does not change
			// between iterations.
			AttachDivergence(graphicsContext);
			
			// Each iteration reads pressure1 at slot 3, writes pressure2 and swaps, so the latest
			// pressure is in pressure1 after the loop; the write view is rebound every time
			// because the swap changes which texture pressure2 refers to.
			for (int i = 0; i < Iterations; i++)
			{
				graphicsContext.ResourceBindings.AttachComputeTextureWriteView(pressure2.UnorderedView, 0);
				AttachPressure(graphicsContext);
				graphicsContext.DispatchXYZ(dimension, groupSize);
				SharpDX.Utilities.Swap(ref pressure1, ref pressure2);
				// Unbinding slot 3 keeps the texture just read from staying bound for reading
				// while it becomes the write target in the next iteration, which Direct3D 11 does
				// not allow at the same time.
				graphicsContext.ResourceBindings.DetachResourceReadViews(3, 1, ResourceBindingStageFlags.Compute);
			}

			#endregion

			#region Subtract gradient

			// Subtracting the pressure gradient is the last pass, and after its swap velocity1
			// holds the result of the step.
			graphicsContext.SetComputeState(shaders.SubtractGradient());
			graphicsContext.ResourceBindings.AttachComputeTextureWriteView(velocity2.UnorderedView, 0);
			AttachVelocity(graphicsContext);
			AttachPressure(graphicsContext);
			graphicsContext.DispatchXYZ(dimension, groupSize);
			SharpDX.Utilities.Swap(ref velocity1, ref velocity2);

			#endregion

			// Unbinds the three unordered slots and compute read slots 0 to 7, which cover the
			// solver's slots 0 to 4 and the emission sources at 5 to 7, so the textures can be
			// used elsewhere after Apply.
			graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
			graphicsContext.ResourceBindings.DetachComputeResourceWriteView(1);
			graphicsContext.ResourceBindings.DetachComputeResourceWriteView(2);
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 8, ResourceBindingStageFlags.Compute);
		}

		#endregion


		/// <summary>
		/// Releases the constant buffer and all nine textures, then returns the shader collection
		/// to the factory it came from.
		/// </summary>
		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref dataBuffer);
			SeldaVik.Core.Utilities.SafeDispose(ref temperature1);
			SeldaVik.Core.Utilities.SafeDispose(ref temperature2);
			SeldaVik.Core.Utilities.SafeDispose(ref density1);
			SeldaVik.Core.Utilities.SafeDispose(ref density2);
			SeldaVik.Core.Utilities.SafeDispose(ref velocity1);
			SeldaVik.Core.Utilities.SafeDispose(ref velocity2);
			SeldaVik.Core.Utilities.SafeDispose(ref pressure1);
			SeldaVik.Core.Utilities.SafeDispose(ref pressure2);
			SeldaVik.Core.Utilities.SafeDispose(ref divergence);

			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
	}
}

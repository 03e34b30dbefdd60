/*
 * Draws slices of a distance field through a pluggable pixel-shader generator. The constructor
 * takes its own shader collection from the device factory, a dynamic constant buffer and the
 * Solid2d render state. Draw uploads the bounding-box transform and slice count, sets the pipeline
 * for the generator's pixel shader and lets the generator bind its resources. It then draws
 * instanced by slice count and restores the previous state afterwards.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ComVisible(false)]
	public class DistanceFieldGeneratorGS : IDisposable
	{
		private struct cbuffer
		{
			public Matrix BoundingBoxTransform;
			public int SliceCount;
		}


		private Direct3D11GraphicsDevice graphicsDevice;
		private DistanceFieldGeneratorGSShaders shaders;
		private RenderState renderState;

		public IPixelDistanceFieldGenerator Generator;

		private DynamicConstantBuffer constantBuffer;
		private cbuffer cb;


		/// <summary>
		/// Write-only; the value is stored transposed and uploaded at the next Draw.
		/// </summary>
		public Matrix BoundingBoxTransform { set { cb.BoundingBoxTransform = Matrix.Transpose(value); } }



		public DistanceFieldGeneratorGS(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DistanceFieldGeneratorGSShaders>(SchaderCollectionStorage.Default);

			this.constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

			this.renderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
		}



		public void Draw(Direct3D11GraphicsContext graphicsContext, int sliceCount)
		{
			// With no Generator set, Draw does nothing, not even the constant buffer upload.
			if (this.Generator != null)
			{
				this.cb.SliceCount = sliceCount;
				graphicsContext.WriteConstantBuffer(this.constantBuffer, ref this.cb);
				graphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Vertex);


				graphicsContext.PushState(this.renderState);
				graphicsContext.SetPipelineState(this.shaders.GetPipelineState(this.Generator.PixelShader));
				this.Generator.Attach(graphicsContext);
				graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
				graphicsContext.DrawPointsInstanced(3, sliceCount);
				graphicsContext.PopState();
			}
		}



		/// <summary>
		/// The shader collection goes back to the factory that created it rather than being
		/// disposed.
		/// </summary>
		public void Dispose()
		{
			this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
			Utilities.SafeDispose(ref this.constantBuffer);
		}
	}
}

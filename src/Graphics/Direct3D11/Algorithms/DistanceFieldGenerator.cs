/*
 * Builds a 3D distance field from indexed triangle geometry with a compute shader, one batch of
 * faces at a time. The constructor creates a float volume, plus a 16-bit id volume when
 * exportObjectId is set, and fills the distances with a large start value. A caller binds
 * resources with Attach and calls Step repeatedly, each dispatch covering the whole volume for the
 * next face range. It then calls Detach and reads DistanceFieldView and IdFieldView.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D;
using SeldaVik.Core;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ComVisible(false)]
	public class DistanceFieldGenerator : IDisposable
	{
		/// <summary>
		/// Uploaded whole on every Step, so field order and sizes set the layout the compute shader
		/// reads.
		/// </summary>
		private struct cbuffer
		{
			public Matrix SDFTransform;
			public Vector3 InvSdfSize;
			public int FaceStart;
			public int FaceEnd;
			public float bias;
			public int flatNormals;
			public int flipNormals;
		}
		


		private const int Group_Size = 8;

		private Direct3D11GraphicsDevice graphicsDevice;

		private DistanceFieldGeneratorShaders shaders;

		public Geometry geometry;


		private Int3 volumeSize;

		private RawBufferReadView positionBuffer;
		private RawBufferReadView normalBuffer;

		private int currentFaceIndex;
		/// <summary>
		/// Triangles in the index buffer: the index count divided by 3, so 300 indices give 100
		/// faces.
		/// </summary>
		private int geometryFaceCount;

		private Texture3dReadView distanceFieldView;
		private Texture3dReadView idView;

		private Texture3dUnorderedView distanceWriteView;
		private Texture3dUnorderedView idWriteView;

		public float Bias;

		private DynamicConstantBuffer constantBuffer;
		private cbuffer cb;
		public readonly bool exportObjectId;


		public Texture3dReadView DistanceFieldView { get { return distanceFieldView; } }

		public Texture3dReadView IdFieldView { get { return idView; } }

		public int CurrentFaceIndex { get { return currentFaceIndex; } }



		public DistanceFieldGenerator(Direct3D11GraphicsDevice graphicsDevice, 
			DistanceFieldGeneratorShaders shaders, Geometry geometry, Int3 volumeSize, bool exportObjectId)
		{
			this.exportObjectId = exportObjectId;
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			this.geometry = geometry;

			this.volumeSize = volumeSize;
			this.geometryFaceCount = geometry.ReadIndexCountDebug(graphicsDevice.GraphicsContext) / 3;


			using (var volume = this.graphicsDevice.ResourceFactory.CreateWriteableVolume(
				volumeSize, SharpDX.DXGI.Format.R32_Float))
			{
				this.distanceFieldView = volume.AcquireReadView();
				this.distanceWriteView = volume.AcquireUnorderedView();
			}


			// Without exportObjectId, idView and idWriteView stay null, and Attach and Detach test
			// for that.
			if (this.exportObjectId)
			{
				using (var volume = this.graphicsDevice.ResourceFactory.CreateWriteableVolume(
					volumeSize, SharpDX.DXGI.Format.R16_UInt))
				{
					this.idView = volume.AcquireReadView();
					this.idWriteView = volume.AcquireUnorderedView();
				}
			}


			// Starts every voxel at 10024 before any Step; the id volume is not cleared here.
			this.graphicsDevice.GraphicsContext.ClearWriteView(this.distanceWriteView, 10024.0f);


			this.constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
			// Reciprocal volume extents: a 64×32×16 volume gives 0.015625, 0.03125 and 0.0625.
			this.cb.InvSdfSize = new Vector3(1.0f / volumeSize.X, 1.0f / volumeSize.Y, 1.0f / volumeSize.Z);
			this.cb.FaceStart = 0;

			this.geometry.TryGetReadView("POSITION", out this.positionBuffer);
			this.geometry.TryGetReadView("NORMAL", out this.normalBuffer);
		}



		/// <summary>
		/// Binds indices, positions and normals to read slots 0 to 2 and the distances to write
		/// slot 0. With an id volume it also binds write slot 3 and picks the id-writing shader.
		/// Call this before Step, which only uploads constants and dispatches.
		/// </summary>
		public void Attach(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachBufferReadView(this.geometry.IndexBufferView.Value.ShaderReadView, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferReadView(this.positionBuffer, 1, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferReadView(this.normalBuffer, 2, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachComputeTextureWriteView(this.distanceWriteView, 0);
			
			if (this.idWriteView != null)
			{
				graphicsContext.ResourceBindings.AttachComputeTextureWriteView(this.idWriteView, 3);
				graphicsContext.SetComputeState(this.shaders.ShaderPositionId());
			}
			else
			{
				graphicsContext.SetComputeState(this.shaders.ShaderPosition());
			}
			

			graphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Compute);
		}



		/// <summary>
		/// Processes the next faceCount faces from currentFaceIndex. With 250 faces and faceCount
		/// 100, the calls cover 0–100, then 100–200, then 200–300 clamped to 249. currentFaceIndex
		/// ends at 249, and any further call gives FaceStart and FaceEnd both 249.
		/// </summary>
		public void Step(Direct3D11GraphicsContext graphicsContext, Matrix customMatrix, int faceCount, bool flatNormals,
			bool flipNormals)
		{
			// Transposed before upload, as HLSL's default column-major matrix packing expects.
			this.cb.SDFTransform = Matrix.Transpose(customMatrix);

			this.cb.FaceStart = this.currentFaceIndex;
			this.cb.FaceEnd = this.currentFaceIndex + faceCount;
			this.cb.bias = this.Bias;
			this.cb.flatNormals = flatNormals ? 1 : 0;
			this.cb.flipNormals = flipNormals ? 1 : 0;

			if (this.cb.FaceEnd >= this.geometryFaceCount)
				this.cb.FaceEnd = this.geometryFaceCount - 1;


			graphicsContext.WriteConstantBuffer(this.constantBuffer, ref this.cb);

			// Each dispatch spans the entire volume in 8×8×8 groups; only the face range changes
			// between calls.
			graphicsContext.DispatchXYZ(this.volumeSize, new Int3(Group_Size, Group_Size, Group_Size));


			this.currentFaceIndex = this.cb.FaceEnd;
		}



		/// <summary>
		/// Undoes Attach: read slots 0 to 2, write slot 0 and, when the id volume exists, write
		/// slot 3. doFlush also flushes the command list.
		/// </summary>
		public void Detach(Direct3D11GraphicsContext graphicsContext, bool doFlush)
		{
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(0);

			if (this.idWriteView != null)
				graphicsContext.ResourceBindings.DetachWriteViewCompute(3);

			if (doFlush)
				graphicsContext.FlushCommandList();
		}



		/// <summary>
		/// Releases only what this object created; the device, shaders and geometry passed in are
		/// left alone.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose(ref this.distanceFieldView);
			Utilities.SafeDispose(ref this.distanceWriteView);
			Utilities.SafeDispose(ref this.idView);
			Utilities.SafeDispose(ref this.idWriteView);
			Utilities.SafeDispose(ref this.constantBuffer);
		}
	}
}

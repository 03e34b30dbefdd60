/*
 * Wraps one Direct3D 11 device, either borrowed from the caller or created here, and builds every
 * helper the renderer needs around it. InitComponents creates the render states, geometry, shader
 * and resource factories, the graphics context and five command encoders, in an order where each
 * later object can use the earlier ones. SetEncoder picks one encoder as both CommandEncoder and
 * the processor that EndRender flushes, based on RecordMode and on whether any command observers
 * are registered. The nested resource factory creates buffers, textures, shaders and swap chains,
 * and registers most of them with one shared ResourceTracker.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.Queries;
using SeldaVik.Graphics.Direct3D11.Texture;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Buffer = SharpDX.Direct3D11.Buffer;
using DeviceContext = SharpDX.Direct3D11.DeviceContext;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>	Direct 3D 11 graphics device. </summary>
	[ComVisible(false)] public partial class Direct3D11GraphicsDevice : IDisposable
	{
		private IShaderByteCodeBuilder shaderByteCodeBuilder;

		private SharpDX.DXGI.Factory dxgiFactory;
		public SharpDX.DXGI.Factory DXGIFactory { get { return dxgiFactory; } }

		private SharpDX.Direct3D11.Device1 device;

		private SharpDX.Direct3D11.DeviceContext1 deviceContext;

		private RenderStatePresets renderStates;

		private GeometryBindingCache geometryBindingCache;

		private GeometryFactory geometryFactory;
		private QuadGeometryFactory quadGeometryFactory;
		private Direct3D11GraphicsContext graphicsContext;
		private Direct3D11ShaderFactory shaderFactory;
		private Direct3D11ShaderCollectionFactory shaderCollectionFactory;
		private Direct3D11ResourceFactory resourceFactory;
		private Direct3D11QueryFactory queryFactory;

		private DefaultTexturesProvider defaultTextures;
		public DefaultTexturesProvider DefaultTextures { get { return defaultTextures; } }

		private Direct3D11ResourceCache resourceCache;

		/// <summary>
		/// Reads the flags the device was created with, so for a borrowed device it reflects
		/// whatever flags the caller used.
		/// </summary>
		public bool HasBGRASupport { get { return device.CreationFlags.HasFlag(DeviceCreationFlags.BgraSupport); } }

		public IntPtr NativeDevicePointer { get { return device.NativePointer; } }

		/// <summary>
		/// This same list instance is handed to the three reporting encoders in InitComponents, and
		/// its count decides whether SetEncoder picks a reporting encoder.
		/// </summary>
		private List<IGraphicsCommandObserver> commandObservers = new List<IGraphicsCommandObserver>();

		private CommandRecordMode recordMode;
		public CommandRecordMode RecordMode
		{
			get { return recordMode; }
			set
			{
				// Only a real change re-selects the encoder, so setting the current mode again
				// leaves CommandEncoder untouched.
				if (recordMode != value)
				{
					recordMode = value;

					SetEncoder();
				}
			}
		}

		/// <summary>
		/// Encoder and processor are always set to the same object, so EndRender flushes the
		/// encoder callers are recording into. For example, Queued mode with one observer selects
		/// queuedEncoderWithReport, and with none it selects queuedEncoder. BlockingCollection mode
		/// ignores the observer count. A mode value not matched here leaves the previous pair in
		/// place.
		/// </summary>
		private void SetEncoder()
		{
			if (recordMode == CommandRecordMode.Immediate)
			{
				if (commandObservers.Count > 0)
				{
					currentCommandEncoder = commandEncoderWithReport;
					currentCommandProcessor = commandEncoderWithReport;
				}
				else
				{
					currentCommandEncoder = commandEncoder;
					currentCommandProcessor = commandEncoder;
				}
			}
			else if (recordMode == CommandRecordMode.Queued)
			{
				if (commandObservers.Count > 0)
				{
					currentCommandEncoder = queuedEncoderWithReport;
					currentCommandProcessor = queuedEncoderWithReport;
				}
				else
				{
					currentCommandEncoder = queuedEncoder;
					currentCommandProcessor = queuedEncoder;
				}
			}
			else if (recordMode == CommandRecordMode.BlockingCollection)
			{
				currentCommandEncoder = collectionCommand;
				currentCommandProcessor = collectionCommand;
			}
		}

		/// <summary>
		/// All five encoders are built once in InitComponents; changing the mode or the observers
		/// only swaps which one is current.
		/// </summary>
		private ImmediateGraphicsCommandEncoder commandEncoder;
		private ImmediateGraphicsCommandEncoderWithReport commandEncoderWithReport;
		private QueuedGraphicsCommandEncoder queuedEncoder;
		private QueuedGraphicsCommandEncoderWithReport queuedEncoderWithReport;
		private ThreadCollectionCommandEncoderWithReport collectionCommand;

		private IGraphicsCommandProcessor currentCommandProcessor;
		private IGraphicsCommandEncoder currentCommandEncoder;

		public void AppendCommandReport(IGraphicsCommandObserver reporter)
		{
			// List.Add accepts duplicates, and adding the first observer switches Immediate or
			// Queued mode over to the reporting encoder.
			commandObservers.Add(reporter);
			SetEncoder();
		}

		public void RemoveCommandReport(IGraphicsCommandObserver reporter)
		{
			// List.Remove drops only the first matching entry; once the list is empty, SetEncoder
			// falls back to the plain encoder for the current mode.
			commandObservers.Remove(reporter);
			SetEncoder();
		}

		public IGraphicsCommandEncoder CommandEncoder
		{
			// The returned reference changes when RecordMode or the observer list changes, so
			// callers should read it again after either.
			get { return currentCommandEncoder; }
		}

		#region Construction

		/// <summary>
		/// False only for a borrowed device; Dispose then skips clearing, flushing and disposing
		/// the device and its immediate context.
		/// </summary>
		private bool disposeDevice = true;

		public Direct3D11GraphicsDevice(SharpDX.DXGI.Factory dxgiFactory, SharpDX.Direct3D11.Device1 device, IShaderByteCodeBuilder shaderByteCodeBuilder, GraphicsDeviceConfiguration configuration)
		{
			// The caller owns the device and the DXGI factory passed in, so this instance must not
			// release them.
			disposeDevice = false;

			this.dxgiFactory = dxgiFactory;
			this.device = device;
			this.shaderByteCodeBuilder = shaderByteCodeBuilder;

			InitComponents(configuration);
		}

		public Direct3D11GraphicsDevice(IShaderByteCodeBuilder shaderByteCodeBuilder, DeviceCreationFlags creationFlags, GraphicsDeviceConfiguration configuration)
		{
			// Creates a hardware device with the caller's flags, then wraps its native pointer as
			// a Device1 so the rest of the class can use the 11.1 interface.
			var deviceV0 = new SharpDX.Direct3D11.Device(DriverType.Hardware, creationFlags);

			device = new SharpDX.Direct3D11.Device1(deviceV0.NativePointer);

			this.shaderByteCodeBuilder = shaderByteCodeBuilder;

			InitComponents(configuration);
		}

		/// <summary>
		/// Order matters: the device context comes first, the render states must exist before the
		/// graphics context reads RenderStates.Default, the resource factory must exist before
		/// DefaultTexturesProvider takes its ResourceTracker, and the encoders wrap the finished
		/// graphics context.
		/// </summary>
		private void InitComponents(GraphicsDeviceConfiguration configuration)
		{
			// Wraps the device's immediate context pointer as DeviceContext1; all drawing goes
			// through this one context.
			deviceContext = new DeviceContext1(device.ImmediateContext.NativePointer);

			renderStates = new RenderStatePresets(device);

			geometryBindingCache = new GeometryBindingCache();

			quadGeometryFactory = new QuadGeometryFactory(this);
			geometryFactory = new GeometryFactory(this, geometryBindingCache);

			resourceFactory = new Direct3D11ResourceFactory(this, device);
			queryFactory = new Direct3D11QueryFactory(device);
			shaderFactory = new Direct3D11ShaderFactory(this, shaderByteCodeBuilder, configuration.EnableShaderHotReload);
		 
			resourceCache = new Direct3D11ResourceCache(this);
			defaultTextures = new DefaultTexturesProvider(device, resourceFactory.ResourceTracker);

			shaderCollectionFactory = new Direct3D11ShaderCollectionFactory(this, configuration.ShaderCollectionStorage);

			graphicsContext = new Direct3D11GraphicsContext(this, deviceContext, RenderStates.Default);

			commandEncoder = new ImmediateGraphicsCommandEncoder(graphicsContext);

			commandEncoderWithReport = new ImmediateGraphicsCommandEncoderWithReport(graphicsContext, commandObservers);

			queuedEncoder = new QueuedGraphicsCommandEncoder(graphicsContext);

			queuedEncoderWithReport = new QueuedGraphicsCommandEncoderWithReport(graphicsContext, commandObservers);

			collectionCommand = new ThreadCollectionCommandEncoderWithReport(graphicsContext, commandObservers);

			// The plain immediate encoder starts as current until RecordMode or the observer list
			// changes.
			currentCommandEncoder = commandEncoder;
			currentCommandProcessor = commandEncoder;
		}

		#endregion

		public void BeginRender()
		{
			// BeginRender and EndRender bracket a frame: the shader factory flushes first, and the
			// active command processor flushes at the end.
			shaderFactory.Flush();
		}

		public void EndRender()
		{
			currentCommandProcessor.Flush();
		}

		public RenderStatePresets RenderStates { get { return renderStates; } }

		public GeometryBindingCache GeometryBindingCache { get { return geometryBindingCache; } }

		public Direct3D11GraphicsContext GraphicsContext { get { return graphicsContext; } }

		public GeometryFactory GeometryFactory { get { return geometryFactory; } }
		public QuadGeometryFactory QuadGeometryFactory { get { return quadGeometryFactory; } }

		public Direct3D11ShaderFactory ShaderFactory { get { return shaderFactory; } }
		public Direct3D11ResourceCache ResourceCache { get { return resourceCache; } }

		public Direct3D11ShaderCollectionFactory ShaderCollectionFactory { get { return shaderCollectionFactory; } }

		public GeometryBindingContext CreateGeometryBindingContext(byte[] shaderSignature)
		{
			// Each call builds a new binding context for the given shader signature, and all of
			// them share the device-wide geometry binding cache.
			return new GeometryBindingContext(device, shaderSignature, geometryBindingCache);
		}

		public static implicit operator SharpDX.Direct3D11.Device(Direct3D11GraphicsDevice device)
		{
			// Lets an instance be passed wherever a plain Device is expected, returning the
			// Device1 as its base type.
			return device.device;
		}

		/// <summary>
		/// 	Release all resources held by the device.
		/// </summary>
		public void Dispose()
		{
			// Each owned component is disposed and its field set to null, so a second Dispose
			// skips them; the device itself is released last.
			if (renderStates != null)
			{
				renderStates.Dispose();
				renderStates = null;
			}

			if (resourceCache != null)
			{
				resourceCache.Dispose();
				resourceCache = null;
			}

			if (defaultTextures != null)
			{
				defaultTextures.Dispose();
				defaultTextures = null;
			}

			if (shaderCollectionFactory != null)
			{
				shaderCollectionFactory.Dispose();
				shaderCollectionFactory = null;
			}

			collectionCommand.Dispose();

			if (resourceFactory != null)
			{
				resourceFactory.Dispose();
				resourceFactory = null;
			}

			if (device != null && disposeDevice)
			{
				// Unbinding all pipeline state and submitting pending commands before the context
				// and device are disposed means no queued work refers to released objects.
				deviceContext.ClearState();
				deviceContext.Flush();
				deviceContext.Dispose();

				device.Dispose();
				device = null;
			}
		}

		/// <summary>
		/// Each call creates a new query object on the device; the caller owns it and must dispose
		/// it.
		/// </summary>
		public class Direct3D11QueryFactory
		{
			private SharpDX.Direct3D11.Device device;

			public Direct3D11QueryFactory(SharpDX.Direct3D11.Device device)
			{
				this.device = device;
			}

			public DisjointQuery CreateDisjoint()
			{
				return new DisjointQuery(device);
			}

			public TimestampQuery CreateTimestamp()
			{
				return new TimestampQuery(device);
			}

			public SingleTimeRangeQuery CreateTimeRange()
			{
				return new SingleTimeRangeQuery(device);
			}

			public PipelineStatisticsQuery CreatePipelineStats()
			{
				return new PipelineStatisticsQuery(device);
			}

			public OcclusionQuery CreateOcclusion()
			{
				return new OcclusionQuery(device);
			}
		}

		public Direct3D11QueryFactory Queries { get { return queryFactory; } }
		public Direct3D11ResourceFactory ResourceFactory { get { return resourceFactory; } }

		public partial class Direct3D11ResourceFactory : IDisposable
		{
			/// <summary>
			/// Shared with DefaultTexturesProvider through ResourceTracker; most resources created
			/// here get this tracker, but the dynamic vertex buffers, staging objects and swap
			/// chains do not.
			/// </summary>
			private Direct3D11GraphicsDevice graphicsDevice;
			private SharpDX.Direct3D11.Device device;

			public ResourceTracker ResourceTracker { get { return resourceTracker; } }

			private ResourceTracker resourceTracker = new ResourceTracker();

			public Direct3D11ResourceFactory(Direct3D11GraphicsDevice graphicsDevice, SharpDX.Direct3D11.Device device)
			{
				this.graphicsDevice = graphicsDevice;
				this.device = device;

				// The tracker's field initializer runs before this body, so it is already set when
				// the 256-byte shared constant buffer is created here.
				smallConstantBuffer = DynamicConstantBuffer.Create(device, resourceTracker, 256);
			}

			private DynamicConstantBuffer smallConstantBuffer;
			public DynamicConstantBuffer SmallConstantBuffer { get { return smallConstantBuffer; } }

			#region Buffer Resource Factory

			public ImmutableConstantBuffer CreateImmutableConstantBuffer<T>(T data) where T : struct
			{
				return ImmutableConstantBuffer.Create(device, resourceTracker, data);
			}

			public ImmutableConstantBuffer CreateImmutableConstantBuffer<T>(ref T data) where T : struct
			{
				// The referenced value is passed on by value, so the result is the same as from
				// the by-value overload.
				return ImmutableConstantBuffer.Create(device, resourceTracker, data);
			}

			public DynamicConstantBuffer CreateDynamicConstantBuffer<T>() where T : struct
			{
				return DynamicConstantBuffer.Create<T>(device, resourceTracker);
			}

			public DynamicConstantBuffer CreateDynamicConstantBuffer(int size)
			{
				// No initial data, bind slot 0 and no default stages, so the caller must fill and
				// bind the buffer.
				return new DynamicConstantBuffer(device, resourceTracker, size, IntPtr.Zero, 0, ResourceBindingStageFlags.None);
			}

			public DynamicConstantBuffer CreateDynamicConstantBuffer(int size, IntPtr initialData)
			{
				return new DynamicConstantBuffer(device, resourceTracker, size, initialData, 0, ResourceBindingStageFlags.None);
			}

			public DynamicConstantBufferWithData<T> CreateDynamicConstantBufferWithData<T>(int defaultBindSlot, ResourceBindingStageFlags defaultBindStages) where T : struct
			{
				return new DynamicConstantBufferWithData<T>(device, resourceTracker, defaultBindSlot, defaultBindStages);
			}

			public DefaultConstantBuffer CreateDefaultConstantBuffer(int size)
			{
				return new DefaultConstantBuffer(device, resourceTracker, size);
			}

			public DefaultConstantBuffer CreateDefaultConstantBuffer<T>() where T: struct
			{
				// The size is the marshalled size of T; for example, a struct of four floats gives
				// 16 bytes.
				return CreateDefaultConstantBuffer(Marshal.SizeOf<T>());
			}

			public UnmanagedDynamicConstantBuffer CreateUnmanagedConstantBuffer(int size, int defaultSlot, ResourceBindingStageFlags defaultBindStages)
			{
				return new UnmanagedDynamicConstantBuffer(device, resourceTracker, size, defaultSlot, defaultBindStages);
			}

			public WritableVertexBuffer CreateWritableVertexBuffer(int vertexSize, int vertexCount)
			{
				return new WritableVertexBuffer(device, resourceTracker, vertexSize, vertexCount, true);
			}

			public ImmutableVertexBuffer CreateImmutableVertexBuffer(int elementSize, int elementCount, IntPtr initialData)
			{
				return new ImmutableVertexBuffer(device, resourceTracker, initialData, elementSize, elementCount, true);
			}

			public DynamicVertexBuffer CreateDynamicVertexBuffer(int vertexSize, int vertexCount)
			{
				return new DynamicVertexBuffer(device, vertexSize, vertexCount);
			}

			public DynamicVertexBuffer CreateDynamicVertexBuffer<T>(int vertexCount) where T : struct
			{
				return DynamicVertexBuffer.Create<T>(device, vertexCount);
			}

			public ImmutableIndexBuffer CreateImmutableIndexBuffer(int[] initialData)
			{
				// Uses the whole array as the index list.
				return CreateImmutableIndexBuffer(initialData, initialData.Length);
			}

			/// <summary>
			/// The first indexCount entries of the array become 32-bit indices.
			/// </summary>
			public ImmutableIndexBuffer CreateImmutableIndexBuffer(int[] initialData, int indexCount)
			{
				// Pinning stops the garbage collector from moving the array while its address is
				// read; the finally block unpins it even when creation throws.
				var handle = GCHandle.Alloc(initialData, GCHandleType.Pinned);
				try
				{
					// True because a C# int is 32 bits, so the data holds four-byte indices.
					return CreateImmutableIndexBuffer(handle.AddrOfPinnedObject(), indexCount, true);
				}
				finally
				{
					handle.Free();
				}
			}

			public ImmutableIndexBuffer CreateImmutableIndexBuffer(IntPtr initialData, int indexCount, bool fourBytesInt)
			{
				return new ImmutableIndexBuffer(device, resourceTracker, initialData, indexCount, fourBytesInt, true);
			}

			public ImmutableRawBuffer CreateImmutableRawBuffer(int size, IntPtr initialData, RawBufferBinding binding)
			{
				return new ImmutableRawBuffer(device, resourceTracker, initialData, size, binding);
			}

			public WriteableRawBuffer CreateWriteableRawBuffer(int size, RawBufferBinding binding, DataStream initialData = null)
			{
				return new WriteableRawBuffer(device, resourceTracker, size, binding, initialData);
			}

			public WriteableRawBuffer CreateWriteableRawBuffer<T>(int elementCount, RawBufferBinding binding, DataStream initialData) where T : struct
			{
				// The byte size is the element size times the count; for example, a 16-byte struct
				// with 100 elements gives 1600 bytes.
				return new WriteableRawBuffer(device, resourceTracker, (Utilities.SizeOf<T>() * elementCount), binding, initialData);
			}

			public DynamicRawBuffer CreateDynamicRawBuffer(int size)
			{
				// The buffer is readable through a shader view and is not writable by shaders.
				return new DynamicRawBuffer(device, resourceTracker, size, new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.Readonly));
			}

			public ImmutableStructuredBuffer CreateImmutableStructuredBuffer(int elementSize, int elementCount, IntPtr initialData)
			{
				return new ImmutableStructuredBuffer(device, resourceTracker, initialData, elementSize, elementCount);
			}

			public ImmutableStructuredBuffer CreateImmutableStructuredBuffer<T>(T[] data) where T : struct
			{
				return ImmutableStructuredBuffer.CreateFromArray(device, resourceTracker, data, data.Length);
			}

			public ImmutableStructuredBuffer CreateImmutableStructuredBuffer<T>(T[] data, int elementCount) where T : struct
			{
				return ImmutableStructuredBuffer.CreateFromArray(device, resourceTracker, data, elementCount);
			}

			public DefaultStructuredBuffer CreateDefaultStructuredBuffer<T>(int elementCount) where T : struct
			{
				return DefaultStructuredBuffer.Create<T>(device, resourceTracker, elementCount);
			}

			public DynamicStructuredBuffer CreateDynamicStructuredBuffer<T>(int elementCount) where T : struct
			{
				return DynamicStructuredBuffer.Create<T>(device, resourceTracker, elementCount);
			}

			public DynamicStructuredBuffer CreateDynamicStructuredBuffer(int elementCount, int elementSize)
			{
				return new DynamicStructuredBuffer(device, resourceTracker, elementSize, elementCount);
			}

			public WriteableStructuredBuffer CreateWriteableStructuredBuffer<T>(int elementCount) where T : struct
			{
				return CreateWriteableStructuredBuffer(elementCount, Utilities.SizeOf<T>());
			}

			public WriteableStructuredBuffer CreateWriteableStructuredBuffer(int elementCount, int elementSize)
			{
				return new WriteableStructuredBuffer(device, resourceTracker, elementSize, elementCount);
			}
			#endregion

			#region Textures

			// Resource Factory: Create Textures

			public StagingBuffer CreateStagingBuffer(int size)
			{
				return new StagingBuffer(device, size);
			}

			public StagingTexture2d CreateStagingTexture(Texture2dReadView inputTexture)
			{
				// Builds the staging texture from the view's parent texture; this factory's device
				// is not passed.
				return StagingTexture2d.FromTexture(inputTexture.ParentTexture);
			}

			public StagingTexture2d CreateStagingTexture(Size2 size, Format format)
			{
				return StagingTexture2d.Create(device, size, format);
			}

			public RenderTarget2d CreateRenderTarget(Size2 size, Format format, bool generateMips = false, MsaaSampleCount sampleCount = MsaaSampleCount.One, bool allowUavAccess = false)
			{
				// With one sample, generateMips picks a full mip chain or a single mip. Any other
				// sample count takes the MSAA path, which uses neither generateMips nor
				// allowUavAccess.
				if (sampleCount == MsaaSampleCount.One)
				{
					if (generateMips)
						return RenderTarget2d.WithFullMip(graphicsDevice, size, format, allowUavAccess);
					else
						return RenderTarget2d.SingleMip(graphicsDevice, size, format, allowUavAccess);
				}
				else
				{
					return RenderTarget2d.WithMsaa(graphicsDevice, size, sampleCount, format);
				}
			}
			public RenderTarget2d CreateRenderTargetWithUavAccess(Size2 size, Format format, bool generateMips)
			{
				if (generateMips)
					return RenderTarget2d.WithFullMip(graphicsDevice, size, format, true);
				else
					return RenderTarget2d.SingleMip(graphicsDevice, size, format, true);
			}

			public RenderTarget2d CreateRenderTargetArray(Size2 size, int sliceCount, Format format, bool generateMipChain)
			{
				return RenderTarget2d.Array(graphicsDevice, size, sliceCount, format, false, false);
			}

			public RenderTargetCube CreateRenderTargetCube(int size, Format format, bool generateMipChain)
			{
				if (generateMipChain)
					return RenderTargetCube.WithFullMip(device, resourceTracker, size, format);
				else
					return RenderTargetCube.SingleMip(device, resourceTracker, size, format);
			}

			public RenderTarget3d CreateVolumeRenderTarget(Size2 size, int depth, Format format, bool allowUAVAccess)
			{
				return RenderTarget3d.SingleMip(device, resourceTracker, size, depth, format, allowUAVAccess);
			}

			public RenderTarget3d CreateVolumeRenderTarget(Int3 size, Format format, bool enableUnorderedAccess)
			{
				// Splits the Int3 into width and height plus depth; for example, (64, 64, 32)
				// becomes a 64×64 size with 32 slices.
				return RenderTarget3d.SingleMip(device, resourceTracker, new Size2(size.X, size.Y), size.Z, format, enableUnorderedAccess);
			}

			public RenderTarget3d CreateVolumeRenderTargetWithMips(Size2 size, int depth, Format format, bool allowUAVAccess)
			{
				return RenderTarget3d.WithFullMip(device, resourceTracker, size, depth, format, allowUAVAccess);
			}

			public DepthStencil2d CreateDepthStencil(Size2 size, DepthFormat depthFormat, MsaaSampleCount sampleCount)
			{
				return DepthStencil2d.CreateReadWriteMsaa(device, resourceTracker, size, depthFormat, sampleCount);
			}

			public WriteableTexture3d CreateWriteableVolume(Size2 size, int depth, Format format)
			{
				return WriteableTexture3d.SingleMip(device, resourceTracker, size, depth, format);
			}

			public WriteableTexture3d CreateWriteableVolume(Int3 volumeSize, Format format)
			{
				return WriteableTexture3d.SingleMip(device, resourceTracker, new Size2(volumeSize.X, volumeSize.Y), volumeSize.Z, format);
			}

			public Texture1dReadView CreateImmutableTexture1d(int width, Format format, DataStream dataStream)
			{
				// The texture object is disposed when the using block ends, after the view has
				// been built, so the caller only gets the view.
				using (var texture = ImmutableTexture1d.SingleArray(device, resourceTracker, width, format, dataStream))
					return new Texture1dReadView(texture, resourceTracker);
			}

			public Texture1dReadView CreateImmutableTexture1dArray(int width, int pixelSize, Format format, params DataStream[] dataStream)
			{
				using (var texture = ImmutableTexture1d.Array(device, resourceTracker, width, pixelSize, format, dataStream))
					return new Texture1dReadView(texture, resourceTracker);
			}

			public Texture3dReadView CreateImmutableTexture3d(Int3 size, Format format, DataBox dataBox)
			{
				using (var texture = ImmutableTexture3d.SingleArray(device, resourceTracker, size, format, dataBox))
					return new Texture3dReadView(texture, resourceTracker);
			}

			// Resource Factory: Load Textures

			public Texture2dReadView LoadTexture2dFromFile(string path, bool generateMips)
			{
				return DirectXTexLib.LoadFromFile(device, resourceTracker, path, generateMips);
			}

			public Texture2dReadView LoadTexture2dFromMemory(IntPtr dataPointer, int dataSize, bool generateMips)
			{
				return DirectXTexLib.LoadTexture2dFromMemory(device, resourceTracker, dataPointer, dataSize, generateMips);
			}

			public Texture3dReadView LoadTexture3dFromMemory(IntPtr dataPointer, int dataSize)
			{
				// Passes false as the last argument, where the 2D loaders pass generateMips.
				return DirectXTexLib.LoadTexture3dFromMemory(device, resourceTracker, dataPointer, dataSize, false);
			}

			public Texture1dReadView LoadTexture1dFromMemory(IntPtr dataPointer, int dataSize)
			{
				return DirectXTexLib.LoadTexture1dFromMemory(device, resourceTracker, dataPointer, dataSize, false);
			}

			public Spread<Texture2dReadView> LoadFromFolder(String path, bool mips = true)
			{
				// Counts only successful loads and also serves as the next write index into the
				// result.
				int currentSlice = 0;

				// Lists only files directly in the folder, without subfolders, in the order
				// GetFiles returns them; a missing folder throws here, outside the try.
				var files = Directory.GetFiles(path);
				Spread<Texture2dReadView> result = new Spread<Texture2dReadView>(files.Length);

				for (int i = 0; i < files.Length; i++)
				{
					// Any file that fails to load is skipped silently, so a folder with five files
					// where two fail gives three textures in slots 0 to 2.
					try
					{
						var texture = LoadTexture2dFromFile(files[i], mips);
						result[currentSlice++] = texture;
					}
					catch { }
				}

				// Trims the spread, which was sized to the file count, down to the textures that
				// actually loaded.
				result.SliceCount = currentSlice;

				return result;
			}

			public ImmutableTexture2d CreateImmutableTexture2d(Size2 size, Format format, DataRectangle dataRectangle)
			{
				return ImmutableTexture2d.SingleSlice(device, resourceTracker, size, format, dataRectangle);
			}

			public SwapChainTexture2d CreateSwapchainFromhandle(IntPtr outputHandle, MsaaSampleCount sampleCount, bool flipSequential, bool preferBgra)
			{
				return SwapChainTexture2d.FromHandle(device, outputHandle, sampleCount, flipSequential, preferBgra);
			}

			public SwapChainTexture2d CreateSwapchainForCompositor(IntPtr outputHandle, Size2 size, bool enableAlphaBlending)
			{
				return SwapChainTexture2d.CreateForComposition(device, size, enableAlphaBlending);
			}

			/// <summary>
			/// Uses the device passed in rather than the one this factory was built with.
			/// </summary>
			public SwapchainWithDirect2DSupport CreateSwapchainWithDirect2DSupport(Direct3D11GraphicsDevice device, IntPtr outputHandle, SharpDX.Direct2D1.DeviceContext d2dContext, bool flipSequential)
			{
				return new SwapchainWithDirect2DSupport(device, outputHandle, d2dContext, flipSequential);
			}

			#endregion

			#region Shaders

			// Resource Factory: Create Shader

			public VertexShaderResource CreateVertexShader(ShaderByteCode byteCode)
			{
				// Each shader method compiles nothing: it creates the native shader from the byte
				// code and wraps it with the tracker.
				return new VertexShaderResource(new VertexShader(device, byteCode.Data), resourceTracker);
			}

			public DomainShaderResource CreateDomainShader(ShaderByteCode byteCode)
			{
				return new DomainShaderResource(new DomainShader(device, byteCode.Data), resourceTracker);
			}

			public HullShaderResource CreateHullShader(ShaderByteCode byteCode)
			{
				return new HullShaderResource(new HullShader(device, byteCode.Data), resourceTracker);
			}

			public GeometryShaderResource CreateGeometryShader(ShaderByteCode byteCode)
			{
				return new GeometryShaderResource(new GeometryShader(device, byteCode.Data), resourceTracker);
			}

			public PixelShaderResource CreatePixelShader(ShaderByteCode byteCode)
			{
				return new PixelShaderResource(new PixelShader(device, byteCode.Data), resourceTracker);
			}

			public ComputeShaderResource CreateComputeShader(ShaderByteCode byteCode)
			{
				return new ComputeShaderResource(new ComputeShader(device, byteCode.Data), resourceTracker);
			}

			#endregion

			public void Dispose()
			{
				// Releases only the shared small constant buffer; resources handed out by this
				// factory are the caller's to dispose.
				smallConstantBuffer.Dispose();
			}
		}
	}
}

/*
 * Wraps a Direct3D 11 device context with render-state and frame-buffer stacks, buffer writes,
 * copies, clears, draw and dispatch calls, and three nested helpers for queries, readback and
 * shader resource binding. The constructor checks its arguments, applies the default render state
 * and creates the helpers, each of which keeps the same device context, so every call here and in
 * the helpers works on one shared GPU state. Push and pop calls must pair: popping reapplies
 * whatever is now on top of a stack, or the default when the stack is empty. Several dynamic
 * buffer writes go through a native library that returns a mapped pointer, let SharpDX copy data
 * into it and then unmap the buffer.
 */
namespace SeldaVik.Graphics.Direct3D11
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Security;
	using SeldaVik.Graphics.Direct3D11.Queries;
	using SeldaVik.Graphics.Direct3D11.Texture;
	using SeldaVik.Graphics.Direct3D11.LowLevel;
	using SharpDX;
	using SharpDX.Direct3D;
	using SharpDX.Direct3D11;
	using SharpDX.DXGI;
	using SharpDX.Mathematics.Interop;

	/// <summary>
	/// The Direct3D11 GraphicsContext is responsibile for binding of GPU resource and managing the 
	/// various stage of the D3D11 pipeline
	/// </summary>
	[ComVisible(false)]
	public class Direct3D11GraphicsContext
	{
		/// <summary>
		/// The one context that all members and the three nested helpers issue commands to; the
		/// helpers receive it in the constructor and keep their own reference, so replacing this
		/// field later would not reach them.
		/// </summary>
		private DeviceContext1 deviceContext;

		/// <summary>
		/// Applied at construction and whenever the render-state stack is empty during PopState or
		/// RestoreState; the constructor rejects null, so it is always present.
		/// </summary>
		private RenderState defaultRenderState;

		/// <summary>
		/// Pushed states in order; the top entry is the one last applied through PushState or
		/// PopState. PopState on an empty stack throws InvalidOperationException from Stack.Pop.
		/// </summary>
		private Stack<RenderState> renderStateStack = new Stack<RenderState>();

		/// <summary>
		/// Frame buffers pushed by PushFrameBuffer, with the top one attached. FrameBuffer and
		/// PopFrameBuffer throw InvalidOperationException when it is empty, because Stack.Peek and
		/// Stack.Pop do.
		/// </summary>
		private Stack<FrameBufferView> frameBufferStack = new Stack<FrameBufferView>();

		/// <summary>
		/// Attached by ApplyCurrentFrameBuffer whenever no frame buffer is on the stack; it holds
		/// FrameBufferView.Null and no code in this class assigns it again.
		/// </summary>
		private FrameBufferView defaultFrameBuffer = FrameBufferView.Null;

		/// <summary>
		/// Created once in the constructor around the same DeviceContext1 and returned by
		/// ResourceBindings.
		/// </summary>
		private ResourceBinding resourceBinding;

		/// <summary>
		/// Created once with the device and context; returned by ReadbackPipeline.
		/// </summary>
		private Readback readBack;

		/// <summary>
		/// Created once with the device and context; returned by Queries.
		/// </summary>
		private Query queries;

		/// <summary>
		/// Name constructor
		/// </summary>
		/// <param name="deviceContext"></param>
		/// <param name="graphicsDevice"></param>
		public Direct3D11GraphicsContext(Direct3D11GraphicsDevice graphicsDevice, DeviceContext1 deviceContext, RenderState defaultRenderState)
		{
			// Only deviceContext and defaultRenderState are checked; graphicsDevice is handed on
			// unchecked to Readback and Query.
			if(deviceContext == null)
			{
				throw new ArgumentNullException("deviceContext");
			}

			if(defaultRenderState == null)
			{
				throw new ArgumentNullException("defaultRenderState");
			}

			// Both fields must be set before Apply and before the helpers are built, since each of
			// those reads this.deviceContext.
			this.deviceContext = deviceContext;
			this.defaultRenderState = defaultRenderState;

			// Applying the default at once makes the context match an empty render-state stack
			// from the start.
			this.defaultRenderState.Apply(this.deviceContext);

			// ResourceBinding takes the DeviceContext1 itself; Readback and Query below receive it
			// through its DeviceContext base type.
			this.resourceBinding = new ResourceBinding(this.deviceContext);
			this.readBack = new Readback(graphicsDevice, this.deviceContext);
			this.queries = new Query(graphicsDevice, this.deviceContext);
		}

		/// <summary>
		/// Raw COM pointer of the wrapped context; the native calls in this class pass the same
		/// value as their context argument.
		/// </summary>
		public IntPtr NativePointer
		{
			get
			{
				return this.deviceContext.NativePointer;
			}
		}

		#region State Stack

		/// <summary>
		/// Pushes first and then applies, so the top of the stack matches the state last applied
		/// through these methods; later PopState reapplies whatever lies beneath.
		/// </summary>
		public void PushState(RenderState state)
		{
			this.renderStateStack.Push(state);

			state.Apply(this.deviceContext);
		}

		/// <summary>
		/// Reapplies the top state, or the default when the stack is empty, without pushing or
		/// popping; call it after something else, such as CleareState, has changed the context
		/// state.
		/// </summary>
		public void RestoreState()
		{
			if(this.renderStateStack.Count > 0)
			{
				this.renderStateStack.Peek().Apply(this.deviceContext);
			}
			else 
			{
				this.defaultRenderState.Apply(this.deviceContext);
			}
		}

		/// <summary>
		/// Removes the current RenderState from the state stack and
		/// attaches the previous RenderState on the stack.
		/// </summary>
		public void PopState()
		{
			// Throws InvalidOperationException if nothing was pushed, so every PopState needs an
			// earlier PushState. Example: push A, push B, then pop leaves A on top and reapplies
			// A; a second pop empties the stack and applies the default state.
			this.renderStateStack.Pop();

			if(this.renderStateStack.Count > 0)
			{
				this.renderStateStack.Peek().Apply(this.deviceContext);
			} 
			else 
			{
				this.defaultRenderState.Apply(this.deviceContext);
			}
		}
		#endregion

		#region Frame Buffer

		/// <summary>
		/// Returns the top frame buffer without removing it; Stack.Peek throws
		/// InvalidOperationException when nothing was pushed, and the default frame buffer is never
		/// returned here.
		/// </summary>
		public FrameBufferView FrameBuffer()
		{
			return this.frameBufferStack.Peek();
		}

		public void SetStencilReference(int referenceValue)
		{
			// Writes the output merger's DepthStencilReference directly; GetStencilReference reads
			// the same property back.
			this.deviceContext.OutputMerger.DepthStencilReference = referenceValue;
		}

		public int GetStencilReference()
		{
			return this.deviceContext.OutputMerger.DepthStencilReference;
		}

		public void PushFrameBuffer(FrameBufferView frameBuffer)
		{
			// Rejecting null keeps the stack free of entries that PopFrameBuffer or
			// ApplyCurrentFrameBuffer would later call Attach on.
			if(frameBuffer == null)
			{
				throw new ArgumentNullException("frameBuffer");
			}

			// Pushes before attaching, so the top of the stack is the frame buffer now attached.
			this.frameBufferStack.Push(frameBuffer);
			frameBuffer.Attach(this.deviceContext);
		}

		public void SetViewportFromFrameBuffer()
		{
			// Checked explicitly so an empty stack gives this message instead of the exception
			// from Stack.Peek.
			if(this.frameBufferStack.Count == 0)
			{
				throw new InvalidOperationException("No attached frame buffer");
			}

			// Uses the Viewport of the top frame buffer only; the default frame buffer's viewport
			// is never used by this method.
			this.deviceContext.Rasterizer.SetViewport(this.frameBufferStack.Peek().Viewport);
		}

		public void SetViewport(ViewportF viewport)
		{
			// Sets any viewport directly and leaves the frame-buffer stack alone, so a later
			// SetViewportFromFrameBuffer replaces it.
			this.deviceContext.Rasterizer.SetViewport(viewport);
		}

		public void PopFrameBuffer()
		{
			// Throws InvalidOperationException on an empty stack. After the pop, the new top or
			// the default frame buffer is attached again.
			this.frameBufferStack.Pop();

			this.ApplyCurrentFrameBuffer();
		}

		/// <summary>
		/// Attaches the top frame buffer, or defaultFrameBuffer when the stack is empty; like
		/// RestoreState it changes no stack, so it can rebind output after CleareState.
		/// </summary>
		public void ApplyCurrentFrameBuffer()
		{
			if(this.frameBufferStack.Count > 0)
			{
				this.frameBufferStack.Peek().Attach(this.deviceContext);
			}
			else 
			{
				this.defaultFrameBuffer.Attach(this.deviceContext);
			}               
		}
		#endregion

		public void ClearPipelineState()
		{
			// Delegates to ClearPipelineShaders on the context; the render-state and frame-buffer
			// stacks kept here are left unchanged.
			this.deviceContext.ClearPipelineShaders();
		}

		public void SetPipelineState(PipelineState pipelineState)
		{
			// Forwards the by-value parameter to the ref overload, where PipelineState.Apply does
			// the binding.
			this.SetPipelineStateRef(ref pipelineState);
		}

		public void SetPipelineStateRef(ref PipelineState pipelineState)
		{
			// Apply runs on the caller's own variable through the reference rather than on a copy.
			pipelineState.Apply(this.deviceContext);
		}

		public void DisablePixelShader()
		{
			// Binds no pixel shader on the context and leaves the other stages as they are.
			this.deviceContext.PixelShader.Set(null);
		}

		#region Compute state

		public void SetComputeState(ComputeShaderResource computeShader)
		{
			// Binds computeShader.Shader to the compute stage; a null computeShader throws
			// NullReferenceException before anything is bound.
			deviceContext.ComputeShader.Set(computeShader.Shader);
		}
		#endregion

		#region Geometry Attachment

		public bool TryAttachGeometry(Geometry geometry, GeometryBindingContext bindingContext)
		{
			// A null geometry returns false at once, without touching the input layout.
			if(geometry == null)
			{
				return false;
			}

			// The layout is set first, and geometry.Attach runs only when a layout was found, so a
			// failed lookup leaves the geometry unattached and the previous input layout bound.
			bool result = this.TrySetGeometryLayout(geometry, bindingContext);

			if(result)
			{
				geometry.Attach(this);
			}

			return result;
		}

		public bool TrySetGeometryLayout(Geometry geometry, GeometryBindingContext bindingContext)
		{
			InputLayout layout;
			// Looks the layout up by geometry.LayoutSlotId; unlike TryAttachGeometry this method
			// does not test geometry for null, so null throws NullReferenceException.
			if(bindingContext.TryGetLayout(geometry.LayoutSlotId, out layout))
			{
				this.deviceContext.InputAssembler.InputLayout = layout;
				return true;
			}

			// On a miss the context keeps whatever input layout was bound before.
			return false;
		}

		public void AttachNullLayout(PrimitiveTopology topology)
		{
			// Sets the topology and removes any input layout, so the following draw runs with no
			// input layout bound.
			this.deviceContext.InputAssembler.PrimitiveTopology = topology;
			this.deviceContext.InputAssembler.InputLayout = null;
		}

		public void SetPrimitiveTopology(PrimitiveTopology topology)
		{
			// Changes only the topology; the input layout stays as TrySetGeometryLayout or
			// AttachNullLayout left it.
			this.deviceContext.InputAssembler.PrimitiveTopology = topology;
		}
		#endregion

		public void DrawPoints(int pointCount, int firstIndex = 0)
		{
			// Draws pointCount vertices starting at vertex firstIndex with whatever topology was
			// last set, so the call itself does not force a point list.
			this.deviceContext.Draw(pointCount, firstIndex);
		}

		public void DrawPointsInstanced(int pointCount, int instanceCount)
		{
			// Start vertex and start instance are both 0. Example: pointCount 4 and instanceCount
			// 100 draw the same four vertices 100 times.
			this.deviceContext.DrawInstanced(pointCount, instanceCount, 0, 0);
		}

		public void DrawInstancedIndirect(SharpDX.Direct3D11.Buffer buffer, int offset = 0)
		{
			// The GPU reads the draw arguments from buffer at byte offset offset; Direct3D
			// requires the buffer to be created to allow indirect arguments.
			this.deviceContext.DrawInstancedIndirect(buffer, offset);
		}

		public void DispatchIndirect(SharpDX.Direct3D11.Buffer buffer, int offset = 0)
		{
			// The three group counts are read from buffer at byte offset offset instead of being
			// passed from the CPU.
			this.deviceContext.DispatchIndirect(buffer, offset);
		}

		public void DrawIndexedIndirect(SharpDX.Direct3D11.Buffer buffer, int offset = 0)
		{
			// Uses DrawIndexedInstancedIndirect, so the arguments at offset are the indexed form
			// of five 32-bit values, one more than the four that DrawInstancedIndirect reads.
			this.deviceContext.DrawIndexedInstancedIndirect(buffer, offset);
		}

		public void DispatchX(int countX)
		{
			// countX is sent as the X group count unchanged; Y and Z are 1.
			this.deviceContext.Dispatch(countX, 1, 1);
		}

		public void DispatchX(int groupCountX, int groupSize)
		{
			// Unlike the one-argument overload, the X group count is MathUtils.iDivUp(groupCountX,
			// groupSize); Y and Z stay 1.
			this.deviceContext.Dispatch(SeldaVik.Core.Maths.MathUtils.iDivUp(groupCountX, groupSize), 1, 1);
		}

		public void DispatchXY(Size2 groupCountXY, Size2 groupSizeXY)
		{
			// Each axis is reduced separately with MathUtils.iDivUp of the count and size on that
			// axis; Z is fixed at 1.
			this.deviceContext.Dispatch(
				SeldaVik.Core.Maths.MathUtils.iDivUp(groupCountXY.Width, groupSizeXY.Width),
				SeldaVik.Core.Maths.MathUtils.iDivUp(groupCountXY.Height, groupSizeXY.Height),
				1);
		}

		public void DispatchXY(Size2 groupCountXY)
		{
			// Width and Height go to Dispatch unchanged as group counts; Z is 1.
			this.deviceContext.Dispatch(groupCountXY.Width, groupCountXY.Height, 1);
		}

		public void DispatchXYZ(Int3 groupCountXYZ, Int3 groupSizeXYZ)
		{
			// Same per-axis MathUtils.iDivUp reduction as the two-axis overload, applied on Z as
			// well.
			this.deviceContext.Dispatch(
				SeldaVik.Core.Maths.MathUtils.iDivUp(groupCountXYZ.X, groupSizeXYZ.X),
				SeldaVik.Core.Maths.MathUtils.iDivUp(groupCountXYZ.Y, groupSizeXYZ.Y),
				SeldaVik.Core.Maths.MathUtils.iDivUp(groupCountXYZ.Z, groupSizeXYZ.Z));
		}
        
        public void WriteStructuredBuffer<T>(DynamicStructuredBuffer structuredBuffer, T[] data, int elementCount) where T : struct
        {
            // Maps the buffer through the native helper, then SharpDX Utilities.Write copies
            // elementCount elements from index 0 of data into the returned pointer; an
            // elementCount below data.Length sends only that leading part.
            Utilities.Write(Direct3D11GraphicsContext.NativeMethods.flt_dx11_map_cbuffer_data(this.deviceContext.NativePointer, structuredBuffer.NativePointer), data, 0, elementCount);
			// Each flt_dx11_map_cbuffer_data call is followed by flt_dx11_unmap_cbuffer_data on
			// the same context and buffer; the other dynamic write paths below keep the same
			// pairing.
			Direct3D11GraphicsContext.NativeMethods.flt_dx11_unmap_cbuffer_data(this.deviceContext.NativePointer, structuredBuffer.NativePointer);
        }

		public void WriteStructuredBuffer<T>(DefaultStructuredBuffer structuredBuffer, T[] data) where T : struct
		{
			// Default buffers are filled with UpdateSubresource instead of being mapped; the whole
			// array is sent from the start of the buffer, which is cast to its SharpDX Buffer
			// type.
			this.deviceContext.UpdateSubresource<T>(data, (SharpDX.Direct3D11.Buffer)structuredBuffer);
		}

		/// <summary>
		/// Writes the specified data into the specified constant buffer.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="constantBuffer">The constant buffer to be updated.</param>
		/// <param name="data">A immutable object containing the data.</param>
		public void WriteConstantBuffer<T>(DynamicConstantBuffer constantBuffer, T data) where T : struct
		{
			// The by-value copy is forwarded to the ref overload, which maps, writes and unmaps.
			this.WriteConstantBuffer(constantBuffer, ref data);
		}

		public void WriteConstantBuffer<T>(DynamicConstantBuffer constantBuffer, T[] data) where T : struct
		{
			// Writes all data.Length elements, as there is no count argument here; an empty array
			// writes nothing but still maps and unmaps.
			Utilities.Write(Direct3D11GraphicsContext.NativeMethods.flt_dx11_map_cbuffer_data(this.deviceContext.NativePointer, constantBuffer.NativePointer), data, 0, data.Length);
			Direct3D11GraphicsContext.NativeMethods.flt_dx11_unmap_cbuffer_data(this.deviceContext.NativePointer, constantBuffer.NativePointer);
		}

		public void WriteConstantBuffer<T>(DynamicConstantBuffer constantBuffer, ref T data) where T : struct
		{
			// Writes one value of T, SizeOf<T>() bytes, at the start of the mapped memory.
			Utilities.Write(Direct3D11GraphicsContext.NativeMethods.flt_dx11_map_cbuffer_data(this.deviceContext.NativePointer, constantBuffer.NativePointer), ref data);
			Direct3D11GraphicsContext.NativeMethods.flt_dx11_unmap_cbuffer_data(this.deviceContext.NativePointer, constantBuffer.NativePointer);
		}

		public void WriteVertexBuffer<T>(DynamicVertexBuffer vertexBuffer, T[] data, int elementCount) where T : struct
		{
			// Same map, write and unmap sequence as the dynamic structured buffer path, copying
			// elementCount elements from index 0.
			Utilities.Write(Direct3D11GraphicsContext.NativeMethods.flt_dx11_map_cbuffer_data(this.deviceContext.NativePointer, vertexBuffer.NativePointer), data, 0, elementCount);
			Direct3D11GraphicsContext.NativeMethods.flt_dx11_unmap_cbuffer_data(this.deviceContext.NativePointer, vertexBuffer.NativePointer);
		}

		public IntPtr MapRawBuffer(DynamicRawBuffer rawBuffer)
		{
			// Returns the pointer from the same native map call the Write methods use; callers
			// pair it with UnmapRawBuffer on the same buffer, keeping the map then unmap order
			// those methods follow.
			return Direct3D11GraphicsContext.NativeMethods.flt_dx11_map_cbuffer_data(this.deviceContext.NativePointer, rawBuffer.NativePointer);
		}

		public void UnmapRawBuffer(DynamicRawBuffer rawBuffer)
		{
			Direct3D11GraphicsContext.NativeMethods.flt_dx11_unmap_cbuffer_data(this.deviceContext.NativePointer, rawBuffer.NativePointer);
		}

		public unsafe void WriteConstantBufferIntPtr(DynamicConstantBuffer constantBuffer, void* data, int size)
		{
			// Hands the native helper a raw pointer and size in one call, with no separate map and
			// unmap here; size is passed through unchanged.
			Direct3D11GraphicsContext.NativeMethods.flt_dx11_write_cbuffer_data(this.deviceContext.NativePointer, constantBuffer.NativePointer, data, size);
		}

		public unsafe void WriteStructuredBufferIntPtr(DynamicStructuredBuffer structuredBuffer, void* data, int size)
		{
			// Same native call as WriteConstantBufferIntPtr, applied to a dynamic structured
			// buffer.
			Direct3D11GraphicsContext.NativeMethods.flt_dx11_write_cbuffer_data(this.deviceContext.NativePointer, structuredBuffer.NativePointer, data, size);
		}

		/// <summary>
		/// Writes the specified data into the specified constant buffer.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="constantBuffer">The constant buffer to be updated.</param>
		/// <param name="data">A immutable object containing the data.</param>
		public void WriteConstantBuffer<T>(DefaultConstantBuffer constantBuffer, T data) where T : struct
		{
			// The DefaultConstantBuffer writes itself through its own Write with this context; the
			// local copy is passed on by reference.
			constantBuffer.Write(this.deviceContext, ref data);
		}

		public void WriteConstantBuffer<T>(DefaultConstantBuffer constantBuffer, ref T data) where T : struct
		{
			constantBuffer.Write(this.deviceContext, ref data);
		}

		/// <summary>
		/// Writes the specified data into the specified raw buffer at the given byte location.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="rawBuffer">The raw buffer to be updated.</param>
		/// <param name="data">An object containing the data.</param>
		/// <param name="location">The byte offset in the buffer.</param>
		public void Write<T>(WriteableRawBuffer rawBuffer, ref T data, int location) where T : struct
		{
			// Updates only the byte range from location up to location plus SizeOf<T>() in
			// subresource 0. Example: a 4-byte int at location 12 replaces bytes 12 to 15 and the
			// rest of the buffer keeps its contents. The three zeros are subresource index, row
			// pitch and depth pitch.
			this.deviceContext.UpdateSubresource<T>(
				ref data,
				rawBuffer,
				0,
				0,
				0,
				new ResourceRegion(location, 0, 0, location + SharpDX.Utilities.SizeOf<T>(), 1, 1));
		}

		/// <summary>
		/// Clears the specified rendertarget.
		/// </summary>
		/// <param name="renderView"></param>
		/// <param name="color"></param>
		public void ClearRenderTarget(Texture2dRenderView renderView, Color4 color)
		{
			// Forwards the by-value color to the ref overload.
			this.ClearRenderTarget(renderView, ref color);
		}

		public void ClearRenderTarget(Texture2dRenderView renderView, ref Color4 color)
		{
			// Fills every pixel of the view with color; Direct3D does not require the view to be
			// bound to the output merger for this.
			this.deviceContext.ClearRenderTargetView(renderView, color);
		}

		public void ClearRenderTarget(Texture3dRenderView renderView, ref Color4 color)
		{
			// Same clear for a 3D render view, over the slices the view covers.
			this.deviceContext.ClearRenderTargetView(renderView, color);
		}

		public void ClearRenderTarget(Texture3dRenderView renderView, Color4 color)
		{
			this.ClearRenderTarget(renderView, ref color);
		}

		public void ClearDepth(Texture2dDepthView depthView, float depth, byte stencil)
		{
			// Always clears depth and stencil together; no method here clears only one of them.
			this.deviceContext.ClearDepthStencilView(depthView, DepthStencilClearFlags.Depth | DepthStencilClearFlags.Stencil, depth, stencil);
		}

		public void ClearWriteView(StructuredBufferWriteView writeView, int value)
		{
			// Passing an Int4 selects the integer clear, with value placed in all four components
			// of the clear value.
			this.deviceContext.ClearUnorderedAccessView(writeView.View, new SharpDX.Int4(value));
		}

		public void ClearWriteView(RawBufferWriteView writeView, int value)
		{
			// Same integer clear as the structured overload, for a raw buffer view.
			this.deviceContext.ClearUnorderedAccessView(writeView.View, new Int4(value));
		}

		public void ClearWriteView(Texture3dUnorderedView writeView, float value)
		{
			// Passing a Vector4 selects the float clear, with value placed in all four components.
			this.deviceContext.ClearUnorderedAccessView(writeView.View, new Vector4(value));
		}

		/// <summary>
		/// Resolves a multisampled resource into a non-multisampled resource.
		/// </summary>
		/// <param name="msaaTarget">A multisampled reosurce to be resolved.</param>
		/// <param name="resolvedTarget">A resource to receive the resolved version.</param>
		public void ResolveMultisampledResource(RenderTarget2d msaaTarget, RenderTarget2d resolvedTarget)
		{
			// Resolves subresource 0 of msaaTarget into subresource 0 of resolvedTarget using
			// msaaTarget.Format; both targets are cast to Texture2D for the call.
			this.deviceContext.ResolveSubresource((Texture2D)msaaTarget, 0, (Texture2D)resolvedTarget, 0, msaaTarget.Format);
		}

		public void ResolveMultisampledResource(Texture2dRenderView msaaTarget, Texture2dRenderView resolvedTarget)
		{
			// Resolves the parent textures of the two views, taking the format from the source
			// view's description rather than from its texture.
			this.deviceContext.ResolveSubresource(msaaTarget.ParentTexture, 0, resolvedTarget.ParentTexture, 0, msaaTarget.View.Description.Format);
		}

		/// <summary>
		/// Builds the mip chain of the specified <c>1D</c>, <c>2D, <c>3D</c> or <c>Cube</c></c> texture.
		/// </summary>
		/// <param name="readView">
		/// The read view of the <c>1D</c>, <c>2D</c>, <c>3D</c> or <c>Cube</c> texture whose mip 
		/// chain is to be built.
		/// </param>
		public void BuildMipChain(Texture2dReadView readView)
		{
			// GenerateMips fills the lower mip levels of the view's texture from its most detailed
			// level; Direct3D requires the texture to be created with mip generation allowed.
			this.deviceContext.GenerateMips(readView.View);
		}
		#region Commands

		public void CleareState()
		{
			// Resets the context's bindings and states to Direct3D defaults; the render-state and
			// frame-buffer stacks keep their entries, so RestoreState and ApplyCurrentFrameBuffer
			// can rebind them afterwards.
			this.deviceContext.ClearState();
		}

		public void FlushCommandList()
		{
			// Flush submits the commands queued on the context to the GPU without waiting for them
			// to finish.
			this.deviceContext.Flush();
		}
		#endregion

		#region Copy

		/// <summary>
		/// Copies the specified source 3D texture to the destination 3D texture.
		/// </summary>
		/// <param name="source">The source 3D texture.</param>
		/// <param name="destination">The destination 3D texture.</param>
		public void Copy(Texture3dReadView source, Texture3dReadView destination)
		{
			// CopyResource copies whole resources, so Direct3D requires the two parent textures to
			// match in type and dimensions and to have compatible formats.
			this.deviceContext.CopyResource(source.ParentTexture, destination.ParentTexture);
		}

		public void Copy(Texture2dReadView source, FrameBufferView destination)
		{
			// Copies only into the resource of RenderTargets[0]; the frame buffer must have at
			// least one render target, and any further targets are untouched.
			this.deviceContext.CopyResource(source.ParentTexture, destination.RenderTargets[0].Resource);
		}

		/// <summary>
		/// Copies the specified source 2D texture to the destination 2D render target.
		/// </summary>
		/// <param name="source">The source 2D texture.</param>
		/// <param name="destination">The destination 2D render target.</param>
		public void Copy(Texture2dReadView source, Texture2dRenderView destination)
		{
			this.deviceContext.CopyResource(source.ParentTexture, destination.ParentTexture);
		}

		public void Copy(Texture2dReadView source, Texture2dReadView destination)
		{
			this.deviceContext.CopyResource(source.ParentTexture, destination.ParentTexture);
		}

		/// <summary>
		/// Copies the specified source 2D texture to the destination texture in the managed staging 
		/// memory.
		/// </summary>
		/// <param name="readView">The source 2D texture.</param>
		/// <param name="staging">
		/// The destination texture in the managed staging memory.
		/// </param>
		public void Copy(Texture2dReadView readView, StagingTexture2d staging)
		{
			// Whole-texture copy into the staging texture, whose contents Readback.AcquireReader
			// can then read.
			this.deviceContext.CopyResource(readView.ParentTexture, staging);
		}

		public void Copy(IndexBufferReadView source, StagingBuffer staging)
		{
			// Copies the whole index buffer, so the staging buffer must have the same size; the
			// whole-buffer copies below have the same requirement.
			this.deviceContext.CopyResource(source.Buffer, staging);
		}

		public void Copy(VertexBufferReadView source, StagingBuffer staging)
		{
			this.deviceContext.CopyResource(source.Buffer, staging);
		}

		public void Copy(StructuredBufferReadView source, StagingBuffer staging)
		{
			// Structured and raw read views supply ParentBuffer, while index and vertex read views
			// supply Buffer.
			this.deviceContext.CopyResource(source.ParentBuffer, staging);
		}

		public void Copy(RawBufferReadView source, StagingBuffer staging)
		{
			this.deviceContext.CopyResource(source.ParentBuffer, staging);
		}

		public void Copy(WriteableRawBuffer source, StagingBuffer staging)
		{
			this.deviceContext.CopyResource(source, staging);
		}

		public void Copy(WriteableRawBuffer source, WriteableRawBuffer dest)
		{
			// Whole-buffer copy between two raw buffers of equal size.
			this.deviceContext.CopyResource(source, dest);
		}

		public void Copy(WriteableStructuredBuffer source, StagingBuffer staging)
		{
			this.deviceContext.CopyResource(source, staging);
		}

		public void CopyStructureCount(StructuredBufferWriteView writeView, WriteableRawBuffer rawBuffer, int location = 0)
		{
			// Writes the hidden append or consume counter of writeView as one 32-bit value into
			// rawBuffer at byte offset location, which Direct3D requires to be a multiple of 4;
			// the context call takes its arguments in a different order from this method.
			this.deviceContext.CopyStructureCount(rawBuffer, location, writeView.View);
		}

		public void CopyBufferRegion(SharpDX.Direct3D11.Buffer source, int sourceLocation, SharpDX.Direct3D11.Buffer destination, int destinationLocation, int length)
		{
			// Copies length bytes starting at sourceLocation into destination starting at byte
			// destinationLocation, both in subresource 0. Example: sourceLocation 16 and length 32
			// give the region 16 to 48, written from destinationLocation onward.
			this.deviceContext.CopySubresourceRegion(source, 0,
				new ResourceRegion(sourceLocation, 0, 0, sourceLocation + length, 1, 1), destination, 0, destinationLocation);
		}

		public void CopyTextureRegionToSlice(Texture2D source, int sourceX, int sourceY, Size2 size, Texture2D destination, int destinationSliceIndex)
		{
			int mipSize;
			// For mip 0 of array slice destinationSliceIndex the subresource index is the slice
			// times the texture's mip count; with 4 mips and slice 2 it is 8.
			int subresourceNum = destination.CalculateSubResourceIndex(0, destinationSliceIndex, out mipSize);

			// Copies the rectangle at (sourceX, sourceY) of the given size from source mip 0 into
			// the top-left corner of that slice. Example: sourceX 10, sourceY 20 and size 64 by 32
			// give the box 10 to 74 by 20 to 52.
			this.deviceContext.CopySubresourceRegion(source, 0,
				new ResourceRegion(sourceX, sourceY, 0, sourceX + size.Width, sourceY + size.Height, 1), destination, subresourceNum);
		}

		public void CopyToBuffer<T>(T source, SharpDX.Direct3D11.Buffer destination, int destinationLocation) where T : struct
		{
			// Writes one value of T over bytes destinationLocation up to destinationLocation plus
			// SizeOf<T>(); a 16-byte struct at 32 covers bytes 32 to 47.
			this.deviceContext.UpdateSubresource<T>(
				ref source,
				destination,
				0,
				0,
				0,
				new ResourceRegion(destinationLocation, 0, 0, destinationLocation + SharpDX.Utilities.SizeOf<T>(), 1, 1));
		}

		public void CopyArrayToBuffer<T>(T[] source, SharpDX.Direct3D11.Buffer destination) where T : struct
		{
			// The region starts at byte 0 and spans Length times the element size, so 10 elements
			// of 12 bytes fill bytes 0 to 119 and the bytes after that are unchanged.
			this.deviceContext.UpdateSubresource<T>(
				source,
				destination,
				0,
				0,
				0,
				new ResourceRegion(0, 0, 0, source.Length * SharpDX.Utilities.SizeOf<T>(), 1, 1));
		}
		#endregion

		public static explicit operator DeviceContext(Direct3D11GraphicsContext context)
		{
			// Returns the wrapped context as its DeviceContext base type; commands issued on it
			// directly do not update the stacks kept here.
			return context.deviceContext;
		}

		/// <summary>
		/// Each of the three helper properties returns the instance built once in the constructor,
		/// all sharing this object's device context.
		/// </summary>
		public Query Queries
		{
			get { return this.queries; }
		}

		public Readback ReadbackPipeline
		{
			get { return this.readBack; }
		}

		public ResourceBinding ResourceBindings
		{
			get { return this.resourceBinding; }
		}

		#region DebugMethods

		/// <summary>
		/// Forwards Begin, End and data reads on query objects to the shared context, while the
		/// query types themselves hold the GPU queries. Range queries pair a Begin with an End on
		/// the same object before their data is read.
		/// </summary>
		public class Query
		{
			/// <summary>
			/// GraphicsDevice instance used to create query resources
			/// </summary>
			private Direct3D11GraphicsDevice device;

			/// <summary>
			/// The GPU context used to execute queries
			/// </summary>
			private DeviceContext deviceContext;

			/// <summary>
			/// Name constructor
			/// </summary>
			/// <param name="device"></param>
			/// <param name="deviceContext"></param>
			public Query(Direct3D11GraphicsDevice device, DeviceContext deviceContext)
			{
				this.device = device;
				this.deviceContext = deviceContext;
			}

			/// <summary>
			/// Begins timestamp query. Beginings/ending of this query are used to measure GPU time ellapsed.
			/// </summary>
			/// <param name="query">A SingleTimeRangeQuery object</param>
			public void BeginTimeRange(SingleTimeRangeQuery query)
			{
				// Begins the range on the query object; EndTimeRange pairs with it on the same
				// query.
				query.Begin(this.deviceContext);
			}

			/// <summary>
			/// Ends time range query.
			/// </summary>
			/// <param name="query">A SingleTimeRangeQuery object</param>
			public void EndTimeRange(SingleTimeRangeQuery query)
			{
				query.End(this.deviceContext);
			}

			/// <summary>
			/// Tries to read ellapsed time.
			/// </summary>
			/// <param name="query">A SingleTimeRangeQuery object</param>
			/// <param name="result">A TimeSpan containing in milliseconds a measured GPU time ellapsed</param>
			public bool TryGetTimeRange(SingleTimeRangeQuery query, out TimeSpan result)
			{
				// Returns whatever the query's TryGetData reports for this context; result is only
				// meaningful when it returns true.
				return query.TryGetData(deviceContext, out result);
			}

			/// <summary>
			/// Tries to read time range.
			/// </summary>
			/// <param name="query">A SingleTimeRangeQuery object</param>
			/// <param name="start">The GPU counter start value</param>
			/// <param name="end">The GPU counter end value</param>
			/// <returns></returns>
			public bool TryGetTimeRange(SingleTimeRangeQuery query, out double start, out double end)
			{
				// Same read as the TimeSpan overload, reporting the raw start and end values
				// instead of a span.
				return query.TryGetData(deviceContext, out start, out end);
			}

			/// <summary>
			/// Begins new GPU execution statistic query
			/// </summary>
			/// <param name="query">A PipelineStatisticsQuery object</param>
			public void BeginPipelineStats(PipelineStatisticsQuery query)
			{
				query.Begin(deviceContext);
			}

			/// <summary>
			/// Ends pipeline statistic query
			/// </summary>
			/// <param name="query">A PipelineStatisticsQuery object</param>
			public void EndPipelineStats(PipelineStatisticsQuery query)
			{
				query.End(deviceContext);
			}

			/// <summary>
			/// Tries to read pipeline execution statistic
			/// </summary>
			/// <param name="query">A PipelineStatisticsQuery object</param>
			/// <param name="result">A QueryDataPipelineStatistics object containing GPU pipeline statistics</param>
			/// <returns></returns>
			public bool TryGetPipelineStats(PipelineStatisticsQuery query, out QueryDataPipelineStatistics result)
			{
				// Pipeline statistics are read through the same TryGetData pattern as the time
				// range.
				return query.TryGetData(deviceContext, out result);
			}

			/// <summary>
			/// Begin occlusion query
			/// </summary>
			/// <param name="query">An OcclusionQuery object</param>
			public void BeginOcclusion(OcclusionQuery query)
			{
				query.Begin(this.deviceContext);
			}

			/// <summary>
			/// End occlusion query
			/// </summary>
			/// <param name="query">An OcclusionQuery object</param>
			public void EndOcclusion(OcclusionQuery query)
			{
				query.End(this.deviceContext);
			}

			/// <summary>
			/// Tries to read the number of samples that passed between begin and end
			/// </summary>
			/// <param name="query">An OcclusionQuery object</param>
			/// <param name="result">The sample count</param>
			public bool TryGetOcclusion(OcclusionQuery query, out long result)
			{
				// result is the sample count reported by the occlusion query's TryGetData.
				return query.TryGetData(deviceContext, out result);
			}

			/// <summary>
			/// Start disjoint query
			/// </summary>
			/// <param name="query">DisjointQuery object</param>
			public void BeginDisjoint(DisjointQuery query)
			{
				// Unlike the other Begin methods, the disjoint query is passed straight to the
				// context's Begin instead of calling a method on the query.
				this.deviceContext.Begin(query);
			}

			/// <summary>
			/// End disjoint query
			/// </summary>
			/// <param name="query">DisjointQuery object</param>
			public void EndDisjoint(DisjointQuery query)
			{
				this.deviceContext.End(query);
			}

			/// <summary>
			/// Invoke timestamp
			/// </summary>
			/// <param name="query">TimestampQuery object</param>
			public void SetTimeStamp(TimestampQuery query)
			{
				// A Direct3D 11 timestamp query has no Begin; ending it records the time, so only
				// End is issued.
				this.deviceContext.End(query);
			}

			/// <summary>
			/// Try get timestamp
			/// </summary>
			/// <param name="query">TimestampQuery object</param>
			/// <param name="result">Timestamp</param>
			/// <returns></returns>
			public bool TryGetTimestamp(TimestampQuery query, out long result)
			{
				// The timestamp is a raw tick count; turning it into time needs the Frequency from
				// a disjoint query read with TryGetDisjoint.
				return query.TryGetData(deviceContext, out result);
			}

			/// <summary>
			/// Try get disjoint 
			/// </summary>
			/// <param name="query">DisjointQuery object</param>
			/// <param name="result">DisjointQuery result</param>
			/// <returns></returns>
			public bool TryGetDisjoint(DisjointQuery query, out QueryDataTimestampDisjoint result)
			{
				// The result carries Frequency and the Disjoint flag; when Disjoint is true, the
				// timestamps taken within that range are unreliable.
				return query.TryGetData(deviceContext, out result);
			}
		}

		/// <summary>
		/// Copies GPU buffers into temporary staging buffers from device.ResourceFactory and reads
		/// them back as arrays or single values. Each buffer read creates, fills, reads and
		/// disposes its own staging buffer.
		/// </summary>
		public class Readback
		{
			private Direct3D11GraphicsDevice device;

			private DeviceContext deviceContext;

			/// <summary>
			/// Name constructor
			/// </summary>
			/// <param name="device"></param>
			/// <param name="deviceContext"></param>
			public Readback(Direct3D11GraphicsDevice device, DeviceContext deviceContext)
			{
				this.device = device;
				this.deviceContext = deviceContext;
			}

			public T[] ReadStructuredBufferDebug<T>(WriteableStructuredBuffer buffer) where T : struct
			{
				// Staging size is ElementCount times ElementSize, so 100 elements of 16 bytes need
				// 1600 bytes.
				using(StagingBuffer staging = device.ResourceFactory.CreateStagingBuffer(buffer.ElementCount * buffer.ElementSize))
				{
					// The copy is queued before the read stream is acquired; reversing the two
					// would read the staging buffer before any copy into it.
					this.deviceContext.CopyResource(buffer, staging);
					using(BufferStreamReader readStream = staging.AcquireReadStream(this.deviceContext))
					{
						// Reads ElementCount values of T; the nested using blocks dispose the
						// reader and then the staging buffer once the array has been built.
						return readStream.DataStream.ReadRange<T>(buffer.ElementCount);
					}
				}
			}

			public T[] ReadBufferDebug<T>(SharpDX.Direct3D11.Buffer buffer) where T : struct
			{
				using(StagingBuffer staging = device.ResourceFactory.CreateStagingBuffer(buffer.Description.SizeInBytes))
				{
					this.deviceContext.CopyResource(buffer, staging);
					using(BufferStreamReader readStream = staging.AcquireReadStream(this.deviceContext))
					{
						// The element count is SizeInBytes divided by SizeOf<T>() with integer
						// division, so a trailing partial element is dropped: 100 bytes of a
						// 12-byte T give 8 elements, 96 bytes.
						return readStream.DataStream.ReadRange<T>(buffer.Description.SizeInBytes / SharpDX.Utilities.SizeOf<T>());
					}
				}
			}

			public T ReadScalarDebug<T>(SharpDX.Direct3D11.Buffer buffer, int location = 0) where T : struct
			{
				// The whole buffer is copied even though only one value is read from it.
				using(StagingBuffer staging = device.ResourceFactory.CreateStagingBuffer(buffer.Description.SizeInBytes))
				{
					this.deviceContext.CopyResource(buffer, staging);
					using(BufferStreamReader readStream = staging.AcquireReadStream(this.deviceContext))
					{
						// location is a byte position in the stream, so reading T at location 8
						// starts at byte 8 and takes SizeOf<T>() bytes.
						readStream.DataStream.Position = location;
						return readStream.DataStream.Read<T>();
					}
				}
			}

			public Texture2dStreamReader AcquireReader(
				StagingTexture2d stagingTexture,
				int mipSlice,
				int arraySlice)
			{
				// Returns the reader for one mip and array slice of a staging texture; this method
				// does not dispose it, unlike the buffer reads above, which dispose their own
				// readers.
				return stagingTexture.AcquireReadStream(this.deviceContext, mipSlice, arraySlice);
			}

			public bool TryGetImage(
				Texture2dReadView texture,
				ImageFormat imageFormat,
				out img_memory_result result)
			{
				// Any exception from DirectXTexLib.SaveToMemory is caught and turned into false
				// with a default img_memory_result, so the error itself is not passed on.
				try 
				{
					result = DirectXTexLib.SaveToMemory(this.device, texture, imageFormat);
					return true;
				}
				catch 
				{
					result = new img_memory_result();
					return false;
				}
			}
		}

		#endregion

		#region Nested Resource Binding

		/// <summary>
		/// Binds constant buffers, samplers, read views and write views to pipeline stages of the
		/// shared context. Many methods take a ResourceBindingStageFlags value and test each stage
		/// flag on its own, so one call with combined flags binds the same item to every selected
		/// stage; where a default is given it is the compute stage only. Read and write view
		/// methods turn a null view into a null binding, which unbinds the slot.
		/// </summary>
		public class ResourceBinding
		{
			private DeviceContext1 deviceContext;
			/// <summary>
			/// Holds 128 null entries, one per shader-resource slot of a Direct3D 11 stage, used as
			/// the source array when unbinding ranges of read views.
			/// </summary>
			private ComArray<ShaderResourceView> nullShaderViews;
			/// <summary>
			/// One-entry array reused by AttachNativeView; its entry's pointer is overwritten on
			/// every call.
			/// </summary>
			private ComArray<ShaderResourceView> tempViewBinder;
			private UnorderedAccessView[] nullUavs;
			/// <summary>
			/// Eight null render targets, the number Direct3D 11 can bind at once, used by
			/// ResetOutputMerger.
			/// </summary>
			private RenderTargetView[] zero = new RenderTargetView[8];

			public ResourceBinding(DeviceContext1 deviceContext)
			{
				this.deviceContext = deviceContext;

				this.nullShaderViews = new ComArray<ShaderResourceView>(128);
				for(int i = 0; i < 128; i++)
				{
					// Each entry wraps IntPtr.Zero, so binding any range taken from this array
					// sets null views.
					this.nullShaderViews.Set(i, new ComObject(IntPtr.Zero));
				}

				this.nullUavs = new UnorderedAccessView[64];

				this.tempViewBinder = new ComArray<ShaderResourceView>(1);
				for(int i = 0; i < 1; i++)
				{
					// The entry starts with a zero pointer; AttachNativeView replaces it before
					// each bind.
					this.tempViewBinder.Set(i, new ShaderResourceView(IntPtr.Zero));
				}
			}

			public void AttachGeometryView(
				ref GeometryView view)
			{
				// Passes the geometry view by reference to the native library along with the
				// context pointer; the binding itself happens there.
				Direct3D11GraphicsContext.NativeMethods.flt_dx11_attach_geometry_view(deviceContext.NativePointer, ref view);
			}

			public void AttachTable(
				ref ResourceBindingTable table)
			{
				// The whole table is bound by one native call rather than per slot from managed
				// code.
				Direct3D11GraphicsContext.NativeMethods.flt_dx11_attach_resource_table(deviceContext.NativePointer, ref table);
			}

			public void DetachTable(ref ResourceBindingTable table)
			{
				// Native counterpart of AttachTable for the same table.
				Direct3D11GraphicsContext.NativeMethods.flt_dx11_detach_resource_table(deviceContext.NativePointer, ref table);
			}

			/// <summary>
			/// Attach a sampler state
			/// </summary>
			/// <param name="samplerState">A samplerstate</param>
			/// <param name="slot">A shader register slot of sampler</param>
			/// <param name="stageFlags">Specifies what stage the sampler is attached.</param>
			/// <exception cref="ArgumentOutOfRangeException"><em>slot</em> is greater than the maximum number of attached samplers allowed in a pipeline stage.</exception>
			public void AttachSampler(SamplerState samplerState, int slot, ResourceBindingStageFlags stageFlags = ResourceBindingStageFlags.Compute)
			{
				// Flags are tested separately rather than as else-if, so Vertex combined with
				// Pixel binds the sampler in both stages; Direct3D 11 gives each stage sampler
				// slots 0 to 15.
				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
				{
					this.deviceContext.VertexShader.SetSampler(slot, samplerState);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
				{
					this.deviceContext.DomainShader.SetSampler(slot, samplerState);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
				{
					this.deviceContext.HullShader.SetSampler(slot, samplerState);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
				{
					this.deviceContext.GeometryShader.SetSampler(slot, samplerState);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
				{
					this.deviceContext.PixelShader.SetSampler(slot, samplerState);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
				{
					this.deviceContext.ComputeShader.SetSampler(slot, samplerState);
				}
			}

			public void AttachConstantBufferToDefault(DynamicConstantBuffer buffer)
			{
				// Slot and stages come from the buffer's own DefaultBindSlot and
				// DefaultBindStages, so the buffer is the only argument needed.
				this.AttachConstantBufferNative(buffer, buffer.DefaultBindSlot, buffer.DefaultBindStages);
			}

			public void AttachConstantBufferToDefault(UnmanagedDynamicConstantBuffer buffer)
			{
				// Same defaults lookup for the unmanaged dynamic constant buffer.
				this.AttachConstantBufferNative(buffer, buffer.DefaultBindSlot, buffer.DefaultBindStages);
			}

			/// <summary>
			/// Attach a constantbuffer to pipeline
			/// </summary>
			/// <param name="buffer">Buffer object</param>
			/// <param name="slot">Register slot</param>
			/// <param name="stageFlags">RESOURCE_BINDING_STAGE_FLAGS</param>
			public ResourceBinding AttachConstantBuffer(DynamicConstantBuffer buffer, int slot, ResourceBindingStageFlags stageFlags = ResourceBindingStageFlags.Compute)
			{
				// Returns this so several bindings can be chained in one expression.
				this.AttachConstantBufferNative(buffer, slot, stageFlags);

				return this;
			}

			/// <summary>
			/// Attach a constantbuffer to pipeline
			/// </summary>
			/// <param name="buffer">Buffer object</param>
			/// <param name="slot">Register slot</param>
			/// <param name="stageFlags">RESOURCE_BINDING_STAGE_FLAGS</param>
			public void AttachConstantBuffer(ImmutableConstantBuffer buffer, int slot, ResourceBindingStageFlags stageFlags = ResourceBindingStageFlags.Compute)
			{
				this.AttachConstantBufferNative(buffer, slot, stageFlags);
			}

			public void AttachConstantBuffer(DefaultConstantBuffer buffer, int slot, ResourceBindingStageFlags stageFlags = ResourceBindingStageFlags.Compute)
			{
				this.AttachConstantBufferNative(buffer, slot, stageFlags);
			}

			/// <summary>
			/// Shared by the single-buffer overloads; it accepts any Buffer, so the typed public
			/// overloads decide which buffer kinds reach it. Direct3D 11 gives each stage constant
			/// buffer slots 0 to 13.
			/// </summary>
			private void AttachConstantBufferNative(SharpDX.Direct3D11.Buffer buffer, int slot, ResourceBindingStageFlags stageFlags)
			{
				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
				{
					this.deviceContext.VertexShader.SetConstantBuffer(slot, buffer);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
				{
					this.deviceContext.DomainShader.SetConstantBuffer(slot, buffer);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
				{
					this.deviceContext.HullShader.SetConstantBuffer(slot, buffer);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
				{
					this.deviceContext.GeometryShader.SetConstantBuffer(slot, buffer);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
				{
					this.deviceContext.PixelShader.SetConstantBuffer(slot, buffer);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
				{
					this.deviceContext.ComputeShader.SetConstantBuffer(slot, buffer);
				}
			}

			public void AttachConstantBuffers(
                int slot, 
                ResourceBindingStageFlags stageFlags,
                params SharpDX.Direct3D11.Buffer[] buffers)
			{
				// The buffers go to consecutive slots starting at slot, so three buffers at slot 2
				// fill slots 2, 3 and 4 in each selected stage.
				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
				{
					this.deviceContext.VertexShader.SetConstantBuffers(slot, buffers);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
				{
					this.deviceContext.DomainShader.SetConstantBuffers(slot, buffers);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
				{
					this.deviceContext.HullShader.SetConstantBuffers(slot, buffers);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
				{
					this.deviceContext.GeometryShader.SetConstantBuffers(slot, buffers);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
				{
					this.deviceContext.PixelShader.SetConstantBuffers(slot, buffers);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
				{
					this.deviceContext.ComputeShader.SetConstantBuffers(slot, buffers);
				}
			}

			public void AttachBufferReadViews(
				StructuredBufferReadView[] readView,
				int startSlot,
				ResourceBindingStageFlags stageFlags)
			{
				// Element i goes to slot startSlot + i, so startSlot 4 with three views binds
				// slots 4, 5 and 6; a null element unbinds its slot.
				for(int i = 0; i < readView.Length; i++)
				{
					this.AttachBufferReadView(readView[i], startSlot + i, stageFlags);
				}
			}

			/// <summary>
			/// Attaches a native shader resource view pointer to the pipeline
			/// </summary>
			/// <param name="nativePointer">A native shader resource view pointer</param>
			/// <param name="slot">Resource shader register slot</param>
			/// <param name="stageFlags">RESOURCE_BINDING_STAGE_FLAGS</param>
			public void AttachNativeView(IntPtr nativePointer, int slot, ResourceBindingStageFlags stageFlags)
			{
				// The pointer is stored in the shared one-entry array before any stage is set, and
				// every selected stage binds that same entry; the entry keeps this pointer until
				// the next call.
				this.tempViewBinder[0].NativePointer = nativePointer;

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
				{
					this.deviceContext.VertexShader.SetShaderResources(slot, 1, tempViewBinder);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
				{
					this.deviceContext.DomainShader.SetShaderResources(slot, 1, tempViewBinder);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
				{
					this.deviceContext.HullShader.SetShaderResources(slot, 1, tempViewBinder);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
				{
					this.deviceContext.GeometryShader.SetShaderResources(slot, 1, tempViewBinder);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
				{
					this.deviceContext.PixelShader.SetShaderResources(slot, 1, tempViewBinder);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
				{
					this.deviceContext.ComputeShader.SetShaderResources(slot, 1, tempViewBinder);
				}
			}

			/// <summary>
			/// Attach a structuredbuffer read view to the pipeline
			/// </summary>
			/// <param name="readView">A GPU read view object</param>
			/// <param name="slot">Resource shader register slot</param>
			/// <param name="stageFlags">RESOURCE_BINDING_STAGE_FLAGS</param>
			/// <exception cref="ArgumentOutOfRangeException"><em>slot</em> is greater than the maximum number of attached resources allowed in a pipeline stage.</exception>
			public ResourceBinding AttachBufferReadView(
				StructuredBufferReadView readView, 
				int slot, 
				ResourceBindingStageFlags stageFlags = ResourceBindingStageFlags.Compute)
			{
				// A null readView yields a null view, so this method can also unbind a slot.
				ShaderResourceView result = readView == null ? null : readView.View;

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
				{
					this.deviceContext.VertexShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
				{
					this.deviceContext.DomainShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
				{
					this.deviceContext.HullShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
				{
					this.deviceContext.GeometryShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
				{
					this.deviceContext.PixelShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
				{
					this.deviceContext.ComputeShader.SetShaderResource(slot, result);
				}

				return this;
			}

			public void AttachBufferReadView(
				RawBufferReadView readView,
				int slot,
				ResourceBindingStageFlags stageFlags = ResourceBindingStageFlags.Compute)
			{
				// Same null-to-unbind rule and per-stage tests as the structured overload, for raw
				// views.
				ShaderResourceView result = readView == null ? null : readView.View;

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
				{
					this.deviceContext.VertexShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
				{
					this.deviceContext.DomainShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
				{
					this.deviceContext.HullShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
				{
					this.deviceContext.GeometryShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
				{
					this.deviceContext.PixelShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
				{
					this.deviceContext.ComputeShader.SetShaderResource(slot, result);
				}
			}

			public ResourceBinding AttachBufferWriteViewCompute(
				StructuredBufferWriteView writeView,
				int slot,
				int initialCount = -1)
			{
				// initialCount sets the view's hidden append or consume counter; the default -1
				// keeps the current counter, while DetachWriteViewCompute passes 0.
				var result = writeView == null ? null : writeView.View;
				this.deviceContext.ComputeShader.SetUnorderedAccessView(slot, result, initialCount);

				return this;
			}

			public void AttachBufferWriteViewCompute(RawBufferWriteView writeView, int slot)
			{
				var result = writeView == null ? null : writeView.View;
				// Uses the two-argument SetUnorderedAccessView, so no initial count is given for a
				// raw view.
				this.deviceContext.ComputeShader.SetUnorderedAccessView(slot, result);
			}

			public void AttachTextureReadView(
				Texture1dReadView readView, 
				int slot, 
				ResourceBindingStageFlags stageFlags = ResourceBindingStageFlags.Compute)
			{
				ShaderResourceView result = readView == null ? null : readView.View;

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
				{
					this.deviceContext.VertexShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
				{
					this.deviceContext.DomainShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
				{
					this.deviceContext.HullShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
				{
					this.deviceContext.GeometryShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
				{
					this.deviceContext.PixelShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
				{
					this.deviceContext.ComputeShader.SetShaderResource(slot, result);
				}
			}

			public void AttachTextureReadView(
				Texture2dReadView readView, 
				int slot, 
				ResourceBindingStageFlags stageFlags = ResourceBindingStageFlags.Compute)
			{
				// Same null-to-unbind rule and per-stage tests as the buffer read views.
				ShaderResourceView result = readView == null ? null : readView.View;

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
				{
					this.deviceContext.VertexShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
				{
					this.deviceContext.DomainShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
				{
					this.deviceContext.HullShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
				{
					this.deviceContext.GeometryShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
				{
					this.deviceContext.PixelShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
				{
					this.deviceContext.ComputeShader.SetShaderResource(slot, result);
				}
			}

			public void AttachTextureReadView(
				Texture3dReadView readView, 
				int slot, 
				ResourceBindingStageFlags stageFlags = ResourceBindingStageFlags.Compute)
			{
				ShaderResourceView result = readView == null ? null : readView.View;

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
				{
					this.deviceContext.VertexShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
				{
					this.deviceContext.DomainShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
				{
					this.deviceContext.HullShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
				{
					this.deviceContext.GeometryShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
				{
					this.deviceContext.PixelShader.SetShaderResource(slot, result);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
				{
					this.deviceContext.ComputeShader.SetShaderResource(slot, result);
				}
			}

			public ResourceBinding DetachResourceReadView(
				int slot,
				ResourceBindingStageFlags stageFlags)
			{
				// Sets a null view in slot for each selected stage and returns this for chaining;
				// unlike DetachResourceReadViews there is no default stage here.
				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
				{
					this.deviceContext.VertexShader.SetShaderResource(slot, null);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
				{
					this.deviceContext.DomainShader.SetShaderResource(slot, null);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
				{
					this.deviceContext.HullShader.SetShaderResource(slot, null);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
				{
					this.deviceContext.GeometryShader.SetShaderResource(slot, null);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
				{
					this.deviceContext.PixelShader.SetShaderResource(slot, null);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
				{
					this.deviceContext.ComputeShader.SetShaderResource(slot, null);
				}

				return this;
			}

			public void DetachResourceReadViews(
				int startSlot,
				int viewCount,
				ResourceBindingStageFlags stageFlags = ResourceBindingStageFlags.Compute)
			{
				// Binds viewCount entries from nullShaderViews starting at startSlot; that array
				// has 128 entries, so startSlot + viewCount must stay within 128. Example:
				// startSlot 4 with viewCount 3 clears slots 4 to 6.
				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
				{
					this.deviceContext.VertexShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
				{
					this.deviceContext.DomainShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
				{
					this.deviceContext.HullShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
				{
					this.deviceContext.GeometryShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
				{
					this.deviceContext.PixelShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
				}

				if(stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
				{
					this.deviceContext.ComputeShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
				}
			}
				
			/// <summary>
			/// Attach a texture2d write view on compute pipeline
			/// </summary>
			/// <param name="unorderedView">A GPU object that allows to write it in a shader stage</param>
			/// <param name="slot">Resource shader register slot</param>
			/// <exception cref="ArgumentOutOfRangeException"><em>slot</em> is greater than the maximum number of attached resources allowed in a pipeline stage.</exception>
			public void AttachComputeTextureWriteView(Texture2dUnorderedView unorderedView, int slot)
			{
				// Compute stage only; a null view unbinds the slot.
				var result = unorderedView == null ? null : unorderedView.View;
				this.deviceContext.ComputeShader.SetUnorderedAccessView(slot, result);
			}

			/// <summary>
			/// Attach a texture3d write view on compute pipeline
			/// </summary>
			/// <param name="unorderedView">A GPU object that allows to write it in a shader stage</param>
			/// <param name="slot">Resource shader register slot</param>
			/// <exception cref="ArgumentOutOfRangeException"><em>slot</em> is greater than the maximum number of attached resources allowed in a pipeline stage.</exception>
			public void AttachComputeTextureWriteView(Texture3dUnorderedView unorderedView, int slot)
			{
				var result = unorderedView == null ? null : unorderedView.View;
				this.deviceContext.ComputeShader.SetUnorderedAccessView(slot, result);
			}

			/// <summary>
			/// Detach a unaccess view from compute pipeline
			/// </summary>
			/// <param name="slot">Resource shader register slot</param>
			public void DetachComputeResourceWriteView(int slot)
			{
				// Two-argument form with no initial count; DetachWriteViewCompute below passes 0
				// instead.
				this.deviceContext.ComputeShader.SetUnorderedAccessView(slot, null);
			}

			public ResourceBinding DetachWriteViewCompute(int slot)
			{
				// Passes 0 as the initial count with the null view and returns this for chaining.
				this.deviceContext.ComputeShader.SetUnorderedAccessView(slot, null, 0);

				return this;
			}

			/// <summary>
			/// Attach a texture2d write view to ouput merger
			/// </summary>
			/// <param name="unorderedView">A GPU object that allows to write it in a shader stage</param>
			/// <param name="slot">Resource shader register slot</param>
			/// <exception cref="ArgumentOutOfRangeException"><em>slot</em> is greater than the maximum number of attached resources allowed in a pipeline stage.</exception>
			public void AttachTextureWriteViewToOutputMerger(Texture2dUnorderedView unorderedView, int slot)
			{
				var result = unorderedView == null ? null : unorderedView.View;
				// Binds the view on the output merger rather than the compute stage, which makes
				// it available to pixel shaders.
				this.deviceContext.OutputMerger.SetUnorderedAccessView(slot, result);
			}

			/// <summary>
			/// Attach a structuredbuffer write view to ouput merger
			/// </summary>
			/// <param name="unorderedView">A GPU object that allows to write it in a shader stage</param>
			/// <param name="slot">Resource shader register slot</param>
			/// <param name="uavCount">UAV count</param>
			/// <exception cref="ArgumentOutOfRangeException"><em>slot</em> is greater than the maximum number of attached resources allowed in a pipeline stage.</exception>
			public void AttachBufferWriteViewToOutputMerger(StructuredBufferWriteView unorderedView, int slot, int uavCount)
			{
				var result = unorderedView == null ? null : unorderedView.View;
				// uavCount is passed as the third argument of SetUnorderedAccessView, the same
				// position where AttachBufferWriteViewCompute passes initialCount.
				this.deviceContext.OutputMerger.SetUnorderedAccessView(slot, result, uavCount);
			}
            
			/// <summary>
			/// Reset output merger
			/// </summary>
			public void ResetOutputMerger()
			{
				// Sets a null depth view and the eight null render targets held in zero, leaving
				// no render target or depth view bound.
				this.deviceContext.OutputMerger.SetTargets(null, zero);
			}

			/// <summary>
			/// Detaches all shader resource views from every pipeline stage
			/// </summary>
			public void ClearInputResources()
			{
				// Unbinds all 128 read-view slots in every stage; each call touches only its own
				// stage, so the order of the calls makes no difference.
				this.deviceContext.VertexShader.SetShaderResources(0, 128, nullShaderViews);
				this.deviceContext.HullShader.SetShaderResources(0, 128, nullShaderViews);
				this.deviceContext.DomainShader.SetShaderResources(0, 128, nullShaderViews);
				this.deviceContext.GeometryShader.SetShaderResources(0, 128, nullShaderViews);
				this.deviceContext.PixelShader.SetShaderResources(0, 128, nullShaderViews);
				this.deviceContext.ComputeShader.SetShaderResources(0, 128, nullShaderViews);
			}
		}
		#endregion

		#region Native Methods

		/// <summary>
		/// SuppressUnmanagedCodeSecurity skips the runtime's security stack walk on each call into
		/// the native library.
		/// </summary>
		[SuppressUnmanagedCodeSecurity]
		public static class NativeMethods
		{
			/// <summary>
			/// Every import in this class loads from this one native library file.
			/// </summary>
			private const string dllName = "flt.dx11.dll";

			/// <summary>
			/// Returns a SharpDX Result, and the created layout pointer comes back through result.
			/// </summary>
			[DllImport(NativeMethods.dllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
			public static extern Result flt_dx11_try_create_input_layout(
				IntPtr device, 
				IntPtr elements, 
				int numElements, 
				IntPtr byteCode, 
				int bytecodeSize, 
				out IntPtr result);

			[DllImport(NativeMethods.dllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
			public static extern void flt_dx11_attach_resource_table(IntPtr context, ref ResourceBindingTable table);

			[DllImport(NativeMethods.dllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
			public static extern void flt_dx11_detach_resource_table(IntPtr context, ref ResourceBindingTable table);

			/// <summary>
			/// Takes the data as a raw pointer with a length, so callers need an unsafe context.
			/// </summary>
			[DllImport(NativeMethods.dllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
			public unsafe static extern void flt_dx11_write_cbuffer_data(IntPtr p_context, IntPtr p_buffer, void* p_data, int p_length);

			/// <summary>
			/// The returned pointer is where the Write methods copy their data; each of them calls
			/// flt_dx11_unmap_cbuffer_data afterwards for the same context and buffer.
			/// </summary>
			[DllImport(NativeMethods.dllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
			public static extern IntPtr flt_dx11_map_cbuffer_data(IntPtr p_context, IntPtr p_buffer);

			[DllImport(NativeMethods.dllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
			public static extern void flt_dx11_unmap_cbuffer_data(IntPtr p_context, IntPtr p_buffer);

			/// <summary>
			/// The geometry view is passed by reference together with the context pointer.
			/// </summary>
			[DllImport(NativeMethods.dllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
			public static extern void flt_dx11_attach_geometry_view(IntPtr p_context, ref GeometryView p_view);
		}
		#endregion
	}
}

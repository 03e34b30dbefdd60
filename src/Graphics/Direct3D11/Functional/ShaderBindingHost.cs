/*
 * Routes named shader inputs to GPU binding slots and constant-buffer offsets, keeping only the
 * names a caller asked to inject. The constructor reads a reflection result once and fills three
 * name-keyed maps: resource slots, sampler slots, and constant locations backed by freshly created
 * dynamic constant buffers. The Bind methods then look a name up and attach a view or sampler at
 * the matching slot for the stage flags given at construction. WriteVariable only stages values in
 * those buffers, so FlushConstantBuffers must run before a draw or dispatch for the writes to
 * reach the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.D3DCompiler.Reflection;

namespace SeldaVik.Graphics.Direct3D11.Functional
{
    /// <summary>
    /// Host for a shader bindings (resources, samplers, constants)
    /// </summary>
    public sealed class ShaderBindingHost: IDisposable
    {
        /// <summary>
        /// Holds the bind point of each injected, explicitly bound non-sampler resource, keyed by
        /// its shader name.
        /// </summary>
        private Dictionary<string, int> resourceSlots;
        private Dictionary<string, int> samplerSlots;
        /// <summary>
        /// Holds every variable of each selected constant buffer, keyed by name, with the buffer
        /// and offset used when writing it.
        /// </summary>
        private Dictionary<string, ConstantBinding> constantBindings;

        private ResourceBindingStageFlags bindingFlags;
        /// <summary>
        /// Holds one buffer per reflected constant buffer that holds an injected variable, in
        /// reflection order; FlushConstantBuffers and Dispose walk this array.
        /// </summary>
        private UnmanagedDynamicConstantBuffer[] buffers;

        /// <summary>
        /// Releases only the constant buffers; the slot maps hold plain integers and need no
        /// cleanup.
        /// </summary>
        public void Dispose()
        {
            buffers.SafeDisposeAll();
        }

        public ShaderBindingHost(
            Direct3D11GraphicsDevice graphicsDevice,
            ResourceBindingStageFlags bindingFlags, 
            ShaderReflectionResult reflectionResult, 
            List<String> injectedVariableList)
        {
            resourceSlots = new Dictionary<string, int>();
            samplerSlots = new Dictionary<string, int>();
            constantBindings = new Dictionary<string, ConstantBinding>();

            //filter reflection on given data
            this.bindingFlags = bindingFlags;

            //find resource slots
            foreach (var resource in reflectionResult.ShaderResources)
            {
                // A resource is kept only if it is explicitly bound and its name is in the
                // injected list. For example, with injected names "diffuse" and "time", a texture
                // "diffuse" reflected at bind point 2 ends up as resourceSlots["diffuse"] = 2.
                if (resource.Mode == ShaderResourceMode.ExplicitlyBound && injectedVariableList.Contains(resource.Name))
                {
                    if (resource.Kind == ShaderResourceKind.Sampler)
                    {
                        // Dictionary.Add throws if the same name is reported twice.
                        this.samplerSlots.Add(resource.Name, resource.BindPoint);
                    }
                    else
                    {
                        this.resourceSlots.Add(resource.Name, resource.BindPoint);
                    }
                }
            }

            //find all constant buffers that has at least one of injectedVariables
            var constantsBuffers = reflectionResult.ConstantsBuffers.Where(cb => cb.ContainsAnyVariable(injectedVariableList)).ToList();
            // For the example above, a single constant buffer that holds "time" gives a
            // one-element array.
            buffers = new UnmanagedDynamicConstantBuffer[constantsBuffers.Count];
            for (int i = 0; i < buffers.Length; i++)
            {
                //create remapable constant buffers for required slots
                this.buffers[i] = graphicsDevice.ResourceFactory.CreateUnmanagedConstantBuffer(constantsBuffers[i].TotalSize, constantsBuffers[i].BindSlot, bindingFlags);

                //set bindings according to the constant locations in buffers
                foreach (var cv in constantsBuffers[i].Variables)
                {
                    // Every variable of the selected buffer is registered, not only the injected
                    // ones. A buffer holding "time" and "scale" makes both names writable, and a
                    // name repeated across two selected buffers makes Add throw.
                    var binding = new ConstantBinding { Buffer = this.buffers[i], Location = cv.Location };
                    this.constantBindings.Add(cv.Name, binding);
                }
            }
        }

        /// <summary>
        /// Looks the name up in resourceSlots and attaches the raw native view at that slot; names
        /// that were not injected or not reflected are silently ignored.
        /// </summary>
        public void BindResource(Direct3D11GraphicsContext graphicsContext, string name, IntPtr nativePointer)
        {
            if (resourceSlots.ContainsKey(name))
            {
                var slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachNativeView(nativePointer, slot, bindingFlags);
            }
        }

        /// <summary>
        /// This overload and the ones after it follow the same pattern as BindResource, differing
        /// only in the view type and the attach call used.
        /// </summary>
        public void Bind(Direct3D11GraphicsContext graphicsContext, string name, Texture2dReadView readView)
        {
            if (resourceSlots.ContainsKey(name))
            {
                var slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachTextureReadView(readView, slot, bindingFlags);
            }
        }

        public void Bind(Direct3D11GraphicsContext graphicsContext, string name, Texture3dReadView readView)
        {
            if (resourceSlots.ContainsKey(name))
            {
                var slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachTextureReadView(readView, slot, bindingFlags);
            }
        }

        public void Bind(Direct3D11GraphicsContext graphicsContext, string name, Texture1dReadView readView)
        {
            if (resourceSlots.ContainsKey(name))
            {
                var slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachTextureReadView(readView, slot, bindingFlags);
            }
        }

        public void Bind(Direct3D11GraphicsContext graphicsContext, string name, StructuredBufferReadView readView)
        {
            if (resourceSlots.ContainsKey(name))
            {
                var slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachBufferReadView(readView, slot, bindingFlags);
            }
        }

        public void Bind(Direct3D11GraphicsContext graphicsContext, string name, RawBufferReadView readView)
        {
            if (resourceSlots.ContainsKey(name))
            {
                var slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachBufferReadView(readView, slot, bindingFlags);
            }
        }

        /// <summary>
        /// Uses the separate sampler map, so a sampler name passed to a Bind overload, or a texture
        /// name passed here, does nothing.
        /// </summary>
        public void BindSampler(Direct3D11GraphicsContext graphicsContext, string name, SharpDX.Direct3D11.SamplerState samplerState)
        {
            if (samplerSlots.ContainsKey(name))
            {
                var slot = samplerSlots[name];
                graphicsContext.ResourceBindings.AttachSampler(samplerState, slot, bindingFlags);
            }
        }

        /// <summary>
        /// Copies the value into the staged buffer at the variable's reflected offset; an unknown
        /// name is ignored, and nothing reaches the GPU until FlushConstantBuffers.
        /// </summary>
        public void WriteVariable<T>(string name, T value) where T : struct
        {
            if (constantBindings.ContainsKey(name))
            {
                var cbindings = constantBindings[name];
                cbindings.Buffer.Write(cbindings.Location, ref value);
            }
        }

        /// <summary>
        /// Each buffer is flushed before it is attached, so the bound buffer holds every value
        /// written since the last flush.
        /// </summary>
        public void FlushConstantBuffers(Direct3D11GraphicsContext graphicsContext)
        {
            //flush and bind buffers
            foreach (var buffer in buffers)
            {
                buffer.Flush(graphicsContext);
                buffer.AttachToDefaultSlot(graphicsContext);
            }
        }

        /// <summary>
        /// Pairs a variable with the buffer that owns it and its byte offset within that buffer.
        /// </summary>
        public class ConstantBinding
        {
            public UnmanagedDynamicConstantBuffer Buffer;
            public Int32 Location;
        }
    }
}

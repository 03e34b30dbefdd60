/*
 * Turns a shader's reflection data into editable inputs and binds them at draw time. The
 * constructor walks the reflected constant buffers and resources and keeps those the predicate
 * accepts. For each accepted buffer it creates one GPU constant buffer, and for each supported
 * variable or resource it creates one named data sink in the node container. Apply copies sink
 * values into the buffers, uploads and binds them, then attaches resources; Detach unbinds
 * resources and Dispose frees the constant buffers. The three lists filled in the constructor are
 * the state all other methods share.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Effects
{
    public class ShaderInputReflector : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// One buffer per accepted reflected constant buffer, sized by its TotalSize and tied to
        /// its BindSlot; this class owns and disposes them.
        /// </summary>
        private List<UnmanagedDynamicConstantBuffer> constantBuffers = new List<UnmanagedDynamicConstantBuffer>();
        /// <summary>
        /// Each entry writes one variable's sink value at its Location inside the buffer it was
        /// created with.
        /// </summary>
        private List<IConstantBufferProperty> properties = new List<IConstantBufferProperty>();

        /// <summary>
        /// Resource bindings built from reflected resources; attached in Apply and detached in
        /// Detach.
        /// </summary>
        private List<IShaderResourceProperty> shaderResources = new List<IShaderResourceProperty>();

        /// <summary>
        /// Every buffer and resource gets the same resourceBinding flags, so one reflector serves
        /// the stage set the caller chose.
        /// </summary>
        public ShaderInputReflector(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, IShaderReflectionPredicate reflectionPredicate, ShaderReflectionResult reflectionResult, ResourceBindingStageFlags resourceBinding)
        {
            this.graphicsDevice = graphicsDevice;

            foreach (ShaderConstantBuffer constantBuffer in reflectionResult.ConstantsBuffers)
            {
                if (reflectionPredicate.TestConstantBuffer(constantBuffer))
                {
                    // Created before its variables so that each property can hold the buffer it
                    // writes into.
                    var unmanagedConstantBuffer = graphicsDevice.ResourceFactory.CreateUnmanagedConstantBuffer(constantBuffer.TotalSize, constantBuffer.BindSlot, resourceBinding);
                    constantBuffers.Add(unmanagedConstantBuffer);

                    // Each variable kind is tested separately. A variable of a kind not handled
                    // below gets no sink and no property, so no property ever writes its bytes.
                    foreach (ShaderVariable variable in constantBuffer.Variables)
                    {
                        if (variable.Kind == VariableKind.Bool)
                        {
                            // DefaultValue is unboxed to the type matching Kind, so the sink
                            // starts at the shader's default; a value of another runtime type
                            // throws InvalidCastException here.
                            var sink = container.CreateDataSink(new PropertyMetadata(variable.Name), (bool)variable.DefaultValue);
                            properties.Add(new ConstantBufferProperty<bool>(sink, unmanagedConstantBuffer, variable.Location));
                        }
                        if (variable.Kind == VariableKind.Float)
                        {
                            var sink = container.CreateDataSink(new PropertyMetadata(variable.Name), (float)variable.DefaultValue);
                            properties.Add(new ConstantBufferProperty<float>(sink, unmanagedConstantBuffer, variable.Location));
                        }
                        if (variable.Kind == VariableKind.Int)
                        {
                            var sink = container.CreateDataSink(new PropertyMetadata(variable.Name), (int)variable.DefaultValue);
                            properties.Add(new ConstantBufferProperty<int>(sink, unmanagedConstantBuffer, variable.Location));
                        }
                        if (variable.Kind == VariableKind.Matrix)
                        {
                            var sink = container.CreateDataSink(new PropertyMetadata(variable.Name), (SharpDX.Matrix)variable.DefaultValue);
                            properties.Add(new ConstantBufferProperty<SharpDX.Matrix>(sink, unmanagedConstantBuffer, variable.Location));
                        }
                        if (variable.Kind == VariableKind.Vector2)
                        {
                            var sink = container.CreateDataSink(new PropertyMetadata(variable.Name), (SharpDX.Vector2)variable.DefaultValue);
                            properties.Add(new ConstantBufferProperty<SharpDX.Vector2>(sink, unmanagedConstantBuffer, variable.Location));
                        }
                        if (variable.Kind == VariableKind.Vector3)
                        {
                            // A float3 whose name contains "color" in any case is exposed as a
                            // Color4 with alpha 1 and converted back on write. For example,
                            // default (0.2, 0.4, 0.6) becomes Color4(0.2, 0.4, 0.6, 1), and only
                            // the RGB part reaches the buffer.
                            if (variable.Name.ToLower().Contains("color"))
                            {
                                var v = ((SharpDX.Vector3)variable.DefaultValue);
                                var color4 = new SharpDX.Color4(v.X, v.Y, v.Z, 1);
                                var sink = container.CreateDataSink(new PropertyMetadata(variable.Name), color4);
                                properties.Add(new ConstantBufferPropertyWithConverter<SharpDX.Color4, SharpDX.Vector3>(sink, static c => c.ToVector3(), unmanagedConstantBuffer, variable.Location));
                            }
                            else
                            {
                                var sink = container.CreateDataSink(new PropertyMetadata(variable.Name), (SharpDX.Vector3)variable.DefaultValue);
                                properties.Add(new ConstantBufferProperty<SharpDX.Vector3>(sink, unmanagedConstantBuffer, variable.Location));
                            }
                        }
                        if (variable.Kind == VariableKind.Vector4)
                        {
                            // Color-named float4 values keep all four components, and the Color4
                            // is written directly without a converter.
                            if (variable.Name.ToLower().Contains("color"))
                            {
                                var v = ((SharpDX.Vector4)variable.DefaultValue);
                                var color4 = new SharpDX.Color4(v.X, v.Y, v.Z, v.W);
                                var sink = container.CreateDataSink(new PropertyMetadata(variable.Name), color4);
                                properties.Add(new ConstantBufferProperty<SharpDX.Color4>(sink, unmanagedConstantBuffer, variable.Location));
                            }
                            else
                            {
                                var sink = container.CreateDataSink(new PropertyMetadata(variable.Name), (SharpDX.Vector4)variable.DefaultValue);
                                properties.Add(new ConstantBufferProperty<SharpDX.Vector4>(sink, unmanagedConstantBuffer, variable.Location));
                            }
                        }
                    }
                }
            }

            // Resources pass through the same predicate and are then mapped by kind to a property
            // whose sink is created without a default value.
            foreach (ShaderResource resource in reflectionResult.ShaderResources)
            {
                if (reflectionPredicate.TestResource(resource))
                {
                    // Only resources whose Mode is Normal are bound; other modes and unlisted
                    // kinds are skipped and get no sink.
                    if (resource.Mode == ShaderResourceMode.Normal)
                    {
                        if (resource.Kind == ShaderResourceKind.ByteAddressBuffer)
                        {
                            var sink = container.CreateDataSink<RawBufferReadView>(new PropertyMetadata(resource.Name));
                            shaderResources.Add(new RawBufferReadViewResourceProperty(sink, resource.BindPoint, resourceBinding));
                        }
                        if (resource.Kind == ShaderResourceKind.StructuredBuffer)
                        {
                            var sink = container.CreateDataSink<StructuredBufferReadView>(new PropertyMetadata(resource.Name));
                            shaderResources.Add(new StructuredBufferReadViewResourceProperty(sink, resource.BindPoint, resourceBinding));
                        }
                        if (resource.Kind == ShaderResourceKind.Sampler)
                        {
                            var sink = container.CreateDataSink<SamplerState>(new PropertyMetadata(resource.Name));
                            shaderResources.Add(new SamplerResourceProperty(sink, resource.BindPoint, resourceBinding));
                        }
                        if (resource.Kind == ShaderResourceKind.Texture1D)
                        {
                            var sink = container.CreateDataSink<Texture1dReadView>(new PropertyMetadata(resource.Name));
                            shaderResources.Add(new Texture1dReadViewResourceProperty(sink, resource.BindPoint, resourceBinding));
                        }
                        if (resource.Kind == ShaderResourceKind.Texture2D)
                        {
                            var sink = container.CreateDataSink<Texture2dReadView>(new PropertyMetadata(resource.Name));
                            shaderResources.Add(new Texture2dReadViewResourceProperty(sink, resource.BindPoint, resourceBinding));
                        }
                        if (resource.Kind == ShaderResourceKind.Texture3D)
                        {
                            var sink = container.CreateDataSink<Texture3dReadView>(new PropertyMetadata(resource.Name));
                            shaderResources.Add(new Texture3dReadViewResourceProperty(sink, resource.BindPoint, resourceBinding));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every property writes into its buffer before any Flush, and each buffer is flushed
        /// before it is attached, so the bound buffer holds this call's values. Resources are
        /// attached last.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            for (int i = 0; i < properties.Count; i++)
            {
                properties[i].WritePart();
            }
            for (int i = 0; i < constantBuffers.Count; i++)
            {
                constantBuffers[i].Flush(graphicsContext);
                constantBuffers[i].AttachToDefaultSlot(graphicsContext);
            }
            for (int i = 0; i < shaderResources.Count; i++)
            {
                shaderResources[i].Attach(graphicsContext);
            }
        }

        /// <summary>
        /// Only resources are unbound; constant buffers stay attached after Detach.
        /// </summary>
        public void Detach(Direct3D11GraphicsContext graphicsContext)
        {
            for (int i = 0; i < shaderResources.Count; i++)
            {
                shaderResources[i].Detach(graphicsContext);
            }
        }

        /// <summary>
        /// Frees only the constant buffers. The sinks belong to the container, and the resource
        /// properties hold no GPU objects of their own.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDisposeAll(constantBuffers.ToArray());
        }
    }
}

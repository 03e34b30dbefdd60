/*
 * Turns a reflected shader function into graph-editable inputs. The constructor walks every
 * constant-buffer variable and then every shader resource, and skips any name in the ignore list.
 * For each supported kind it creates a typed data sink on the given root node container and
 * records a closure that later copies that sink's current value into the binding host under the
 * same name. ApplyBindings replays those closures, so values edited on the sinks reach the shader
 * on each call without reading the reflection again. Variables lists the exposed names in the
 * order they were created, with constant-buffer variables first and resources after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.D3DCompiler;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;


namespace SeldaVik.Graphics.Direct3D11.Functional
{
    /// <summary>
    /// The action lists and name list are private and filled only in the constructor, so the set of
    /// exposed inputs is fixed for the lifetime of the instance.
    /// </summary>
    public sealed class ShaderFunctionContainer
    {
        /// <summary>
        /// Holds one entry per exposed shader resource. Each entry also receives the graphics
        /// context, because Bind and BindSampler take it as their first argument.
        /// </summary>
        private List<Action<ShaderBindingHost, Direct3D11GraphicsContext>> resourceBindActions =
            new List<Action<ShaderBindingHost, Direct3D11GraphicsContext>>();
        
        /// <summary>
        /// Holds one entry per exposed constant-buffer variable, and each entry writes its sink's
        /// value into the binding host by variable name.
        /// </summary>
        private List<Action<ShaderBindingHost>> variableBindActions = new List<Action<ShaderBindingHost>>();
        /// <summary>
        /// Holds both variable and resource names, so only its leading entries line up
        /// index-for-index with variableBindActions.
        /// </summary>
        private List<string> variableNames = new List<string>();

        /// <summary>
        /// This is the container every sink was created on, and it is exposed through
        /// RootContainer.
        /// </summary>
        private IRootNodeContainer rootContainer;
        public IRootNodeContainer RootContainer { get { return rootContainer; } }

        public IReadOnlyList<String> Variables { get { return variableNames; } }

        /// <summary>
        /// Resources are bound before variables are written. Each call reads every sink again, so
        /// the latest sink values are pushed rather than the defaults seen at construction. With no
        /// exposed inputs, both loops do nothing.
        /// </summary>
        public void ApplyBindings(Direct3D11GraphicsContext graphicsContext, ShaderBindingHost bindingHost)
        {
            for (int i = 0; i < resourceBindActions.Count; i++)
            {
                resourceBindActions[i](bindingHost, graphicsContext);
            }

            for (int i = 0; i < variableBindActions.Count; i++)
            {
                variableBindActions[i](bindingHost);
            }
        }

        /// <summary>
        /// ignoreList is searched with Enumerable.Contains for every variable and resource, so a
        /// null list throws. An ignored name gets no sink, no action and no entry in Variables. A
        /// variable or resource whose kind matches none of the branches below is skipped the same
        /// way, without error.
        /// </summary>
        public ShaderFunctionContainer(IRootNodeContainer container, 
            ShaderFunctionReflection functionReflection, IReadOnlyList<string> ignoreList)
        {
            rootContainer = container;
            foreach (ShaderConstantBuffer buffer in functionReflection.ConstantBuffers)
            {
                foreach (ShaderVariable v in buffer.Variables)
                {
                    if (ignoreList.Contains(v.Name)) continue;

                    // The kind checks are separate ifs, but a variable has a single Kind, so at
                    // most one branch runs per variable. The reflected default is cast to the sink
                    // type and becomes the sink's starting value. For example, a float variable
                    // reflected with default 0.5 starts its sink at 0.5.
                    if (v.Kind == VariableKind.Bool)
                    {
                        // The metadata name is the shader variable's name, which is also the key
                        // passed to WriteVariable, so the graph input and the shader variable stay
                        // paired by name.
                        var sink = container.CreateDataSink<bool>(new PropertyMetadata(v.Name, 0), (bool) v.DefaultValue);
                        // The lambda captures this iteration's v and sink. C# gives each foreach
                        // iteration a fresh v, so every closure writes its own variable, not the
                        // last one visited.
                        variableBindActions.Add(
                            (s) =>
                            {
                                s.WriteVariable<bool>(v.Name, sink.Value);
                            }
                        );
                        variableNames.Add(v.Name);
                    }

                    if (v.Kind == VariableKind.Float)
                    {
                        var sink = container.CreateDataSink<float>(new PropertyMetadata(v.Name, 0), (float)v.DefaultValue);
                        variableBindActions.Add(
                            (s) =>
                            {
                                s.WriteVariable<float>(v.Name, sink.Value);
                            }
                        );
                        variableNames.Add(v.Name);
                    }

                    if (v.Kind == VariableKind.Int)
                    {
                        var sink = container.CreateDataSink<int>(new PropertyMetadata(v.Name, 0), (int)v.DefaultValue);
                        variableBindActions.Add(
                            (s) =>
                            {
                                s.WriteVariable<int>(v.Name, sink.Value);
                            }
                        );
                        variableNames.Add(v.Name);
                    }

                    if (v.Kind == VariableKind.Matrix)
                    {
                        // Matrices take the same path as the scalar kinds: the sink value is
                        // passed to WriteVariable as-is, with no transpose applied here.
                        var sink = container.CreateDataSink<Matrix>(new PropertyMetadata(v.Name, 0), (Matrix)v.DefaultValue);
                        variableBindActions.Add(
                            (s) =>
                            {
                                s.WriteVariable<Matrix>(v.Name, sink.Value);
                            }
                        );
                        variableNames.Add(v.Name);
                    }

                    if (v.Kind == VariableKind.UnsignedInt)
                    {
                        var sink = container.CreateDataSink<uint>(new PropertyMetadata(v.Name, 0), (uint)v.DefaultValue);
                        variableBindActions.Add(
                            (s) =>
                            {
                                s.WriteVariable<uint>(v.Name, sink.Value);
                            }
                        );
                        variableNames.Add(v.Name);
                    }
                    
                    if (v.Kind == VariableKind.Vector2)
                    {
                        var sink = container.CreateDataSink<Vector2>(new PropertyMetadata(v.Name, 0), (Vector2)v.DefaultValue);
                        variableBindActions.Add(
                            (s) =>
                            {
                                s.WriteVariable<Vector2>(v.Name, sink.Value);
                            }
                        );
                        variableNames.Add(v.Name);
                    }

                    if (v.Kind == VariableKind.Vector3)
                    {
                        var sink = container.CreateDataSink<Vector3>(new PropertyMetadata(v.Name, 0), (Vector3)v.DefaultValue);
                        variableBindActions.Add(
                            (s) =>
                            {
                                s.WriteVariable<Vector3>(v.Name, sink.Value);
                            }
                        );
                        variableNames.Add(v.Name);
                    }

                    if (v.Kind == VariableKind.Vector4)
                    {
                        var sink = container.CreateDataSink<Vector4>(new PropertyMetadata(v.Name, 0), (Vector4)v.DefaultValue);
                        variableBindActions.Add(
                            (s) =>
                            {
                                s.WriteVariable<Vector4>(v.Name, sink.Value);
                            }
                        );
                        variableNames.Add(v.Name);
                    }
                }
            }

            // Resources are handled after all constant-buffer variables, so their names follow
            // every variable name in Variables. Resource sinks are created with null as their
            // initial value, so Bind receives null until the graph supplies a view.
            foreach (ShaderResource res in functionReflection.ShaderResources)
            {
                if (ignoreList.Contains(res.Name)) continue;

                if (res.Kind == ShaderResourceKind.ByteAddressBuffer)
                {
                    var sink = container.CreateDataSink<RawBufferReadView>(new PropertyMetadata(res.Name, 0), null);
                    resourceBindActions.Add(
                        (s, g) => { s.Bind(g, res.Name, sink.Value); }
                    );
                    variableNames.Add(res.Name);
                }
                
                if (res.Kind == ShaderResourceKind.StructuredBuffer)
                {
                    var sink = container.CreateDataSink<StructuredBufferReadView>(new PropertyMetadata(res.Name, 0), null);
                    resourceBindActions.Add(
                        (s, g) => { s.Bind(g, res.Name, sink.Value); }
                    );
                    variableNames.Add(res.Name);
                }

                // Samplers go through BindSampler. Every other resource kind goes through Bind
                // with its own view type.
                if (res.Kind == ShaderResourceKind.Sampler)
                {
                    var sink = container.CreateDataSink<SamplerState>(new PropertyMetadata(res.Name, 0), null);
                    resourceBindActions.Add(
                        (s, g) => { s.BindSampler(g, res.Name, sink.Value); }
                    );
                    variableNames.Add(res.Name);
                }

                if (res.Kind == ShaderResourceKind.Texture1D)
                {
                    var sink = container.CreateDataSink<Texture1dReadView>(new PropertyMetadata(res.Name, 0), null);
                    resourceBindActions.Add(
                        (s, g) => { s.Bind(g, res.Name, sink.Value); }
                    );
                    variableNames.Add(res.Name);
                }

                if (res.Kind == ShaderResourceKind.Texture2D)
                {
                    var sink = container.CreateDataSink<Texture2dReadView>(new PropertyMetadata(res.Name, 0), null);
                    resourceBindActions.Add(
                        (s, g) => { s.Bind(g, res.Name, sink.Value); }
                    );
                    variableNames.Add(res.Name);
                }

                if (res.Kind == ShaderResourceKind.Texture3D)
                {
                    var sink = container.CreateDataSink<Texture3dReadView>(new PropertyMetadata(res.Name, 0), null);
                    resourceBindActions.Add(
                        (s, g) => { s.Bind(g, res.Name, sink.Value); }
                    );
                    variableNames.Add(res.Name);
                }

                // Cube textures reuse the Texture2dReadView sink type, so a cube input accepts the
                // same view type as a Texture2D input.
                if (res.Kind == ShaderResourceKind.TextureCube)
                {
                    var sink = container.CreateDataSink<Texture2dReadView>(new PropertyMetadata(res.Name, 0), null);
                    resourceBindActions.Add(
                        (s, g) => { s.Bind(g, res.Name, sink.Value); }
                    );
                    variableNames.Add(res.Name);
                }
            }
        }
    }
}

/*
 * Builds a per-face compute shader from a host descriptor plus optional plug-in functions:
 * displace, operator, point selector, predicate and direction. Each function setter rebuilds the
 * shader through Assemble. For each non-null function, Assemble adds an enable macro, a call macro
 * carrying the function's name, and the function's shader part. It then compiles one shader, plus
 * a second with ENABLE_UV when texture coordinates are supported, and reflects the first to build
 * a binding host for the functions' variables. Apply queues a render command that lets each
 * function push its values, fills the prebuilt binding tables with native view pointers,
 * dispatches per face, detaches and updates the geometry data. BuildFaceWeight runs the non-UV
 * shader immediately to fill one index-weight channel.
 */
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.Functional;
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX.Direct3D;


namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class FaceModifierHost : IDisposable
    {
        const int PositionReadSlot = 10;
        const int NormalReadSlot = 11;
        private Direct3D11GraphicsDevice graphicsDevice;
        private IShaderPartsAssembler shaderPartsAssembler;
        private ShaderDescriptor hostDescriptor;
        private DisplaceFunction displaceFunction, weightFunction;
        private OperatorFunction operatorFunction;

        private PointSelectorFunction pointFunction;
        private IUniqueIdProvider uniqueIdProvider;

        private DirectionFunction directionDunction;
        private PredicateFunction predicateFunction;

        private ComputeShaderResource computeShader;
        private ComputeShaderResource computeShaderWithUv;
        private ShaderBindingHost bindingHost;

        /// <summary>
        /// Shader-resource entry covering registers 0–2, filled with the count, index and
        /// generation buffers before each Apply.
        /// </summary>
        private ResourceBindingTable readOnlyDataTable;
        /// <summary>
        /// Positions and normals read at registers 10 and 11, plus three write slots: face
        /// accumulator, index and generation.
        /// </summary>
        private ResourceBindingTable readOnlyVertex_Apply;
        /// <summary>
        /// Seven write slots. Without UV only slots 0–5 are filled; with UV a texcoord view takes
        /// slot 5 and generation moves to slot 6.
        /// </summary>
        private ResourceBindingTable readWriteVertex_Apply;

        public bool ReadOnlyVertex;
        /// <summary>
        /// Fixed at construction, because Assemble reads it to decide whether to compile the UV
        /// variant.
        /// </summary>
        public readonly bool SupportTexCoord;
        /// <summary>
        /// Appended to the label of the command queued by Apply.
        /// </summary>
        public string Title = "";

	    public FaceModifierHost(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler shaderPartsAssembler, IUniqueIdProvider uniqueIdProvider, ShaderDescriptor hostDescriptor, bool hasUvSupport)
	    {
            SupportTexCoord = hasUvSupport;
            this.graphicsDevice = graphicsDevice;
            this.shaderPartsAssembler = shaderPartsAssembler;
            this.hostDescriptor = hostDescriptor;
            this.uniqueIdProvider = uniqueIdProvider;

            displaceFunction = null;
            // Any exception here is discarded, so the shaders or the binding host can be left
            // unset until a later setter's Assemble succeeds. Setters do not catch, so errors from
            // them reach the caller.
            try
            {
                Assemble();
            }
            catch { }

            // Built once and reused: Apply only overwrites the pointers in these tables before
            // each dispatch.
            readOnlyDataTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 3, ResourceBindingStageFlags.Compute)
                .Build();

            readOnlyVertex_Apply = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(PositionReadSlot, 2, ResourceBindingStageFlags.Compute)
                .AddComputeWriteEntry(0, 3)
                .Build();

            readWriteVertex_Apply = new ResourceBindingTableBuilder()
                .AddComputeWriteEntry(0, 7)
                .Build();
	    }

        /// <summary>
        /// Releases the binding tables first, then both shader variants and the binding host.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref readOnlyDataTable);
            Utilities.SafeDispose(ref readOnlyVertex_Apply);
            Utilities.SafeDispose(ref readWriteVertex_Apply);
            Utilities.SafeDispose(ref computeShader);
            Utilities.SafeDispose(ref computeShaderWithUv);
            Utilities.SafeDispose(ref bindingHost);
        }

        /// <summary>
        /// Recompiles only when the new value differs by !=. Assigning null removes the function
        /// and recompiles without its macros and shader part.
        /// </summary>
        public DisplaceFunction DisplaceFunction
        {
            set
            {
                if (displaceFunction != value)
                {
                    displaceFunction = value;
                    Assemble();
                }
            }
        }

        public OperatorFunction OperatorFunction
        {
            set
            {
                if (operatorFunction != value)
                {
                    operatorFunction = value;
                    Assemble();
                }
            }
        }
        public PointSelectorFunction PointSelector
        {
            set
            {
                if (pointFunction != value)
                {
                    pointFunction = value;
                    Assemble();
                }
            }
        }

        public PredicateFunction Predicate
        {
            set
            {
                if (predicateFunction != value)
                {
                    predicateFunction = value;
                    Assemble();
                }
            }
        }

        public DirectionFunction DirectionFunction
        {
            set
            {
                if (directionDunction != value)
                {
                    directionDunction = value;
                    Assemble();
                }
            }
        }

        /// <summary>
        /// The old shaders and binding host are disposed first, so a failed compile leaves them
        /// null rather than stale. Parts and macros are always added in the same order: displace,
        /// operator, point selector, predicate, direction.
        /// </summary>
        void Assemble()
        {
            Utilities.SafeDispose(ref computeShader);
            Utilities.SafeDispose(ref computeShaderWithUv);
            Utilities.SafeDispose(ref bindingHost);
            List<ShaderMacro> newMacros = new List<ShaderMacro>();
            List<IShaderPart> newShaderParts = new List<IShaderPart>();
            // Added first and with an empty value, so it is present even when no function is set.
            ShaderMacro includeMacro = new ShaderMacro("HOST_INCLUDE", "");
            newMacros.Add(includeMacro);



            if (displaceFunction != null)
            {
                ShaderMacro enableDisplaceMacro = new ShaderMacro("ENABLE_DISPLACE_FUNCTION", "1");
                ShaderMacro functionCallMacro = new ShaderMacro("DISPLACE_FUNCTION_CALL", displaceFunction.Name);
                newMacros.Add(enableDisplaceMacro);
                newMacros.Add(functionCallMacro);
                newShaderParts.Add(displaceFunction.ShaderPart);
            }

            if (operatorFunction != null)
            {
                ShaderMacro enableOperatorMacro = new ShaderMacro("ENABLE_OPERATOR_FUNCTION", "1");
                ShaderMacro functionCallMacro = new ShaderMacro("OPERATOR_FUNCTION_CALL", operatorFunction.Name);
                newMacros.Add(enableOperatorMacro);
                newMacros.Add(functionCallMacro);
                newShaderParts.Add(operatorFunction.ShaderPart);
            }

            if (pointFunction != null)
            {
                ShaderMacro enableOperatorMacro = new ShaderMacro("ENABLE_POINT_SELECTION_FUNCTION", "1");
                ShaderMacro functionCallMacro = new ShaderMacro("POINT_SELECTION_FUNCTION_CALL", pointFunction.Name);
                newMacros.Add(enableOperatorMacro);
                newMacros.Add(functionCallMacro);
                newShaderParts.Add(pointFunction.ShaderPart);
            }

            if (predicateFunction != null)
            {
                ShaderMacro enableOperatorMacro = new ShaderMacro("ENABLE_PREDICATE_FUNCTION", "1");
                ShaderMacro functionCallMacro = new ShaderMacro("PREDICATE_FUNCTION_CALL", predicateFunction.Name);
                newMacros.Add(enableOperatorMacro);
                newMacros.Add(functionCallMacro);
                newShaderParts.Add(predicateFunction.ShaderPart);
            }

            if (directionDunction != null)
            {
                ShaderMacro enableDirectionMacro = new ShaderMacro("ENABLE_DIRECTION_FUNCTION", "1");
                ShaderMacro functionCallMacro = new ShaderMacro("DIRECTION_FUNCTION_CALL", directionDunction.Name);
                newMacros.Add(enableDirectionMacro);
                newMacros.Add(functionCallMacro);
                newShaderParts.Add(directionDunction.ShaderPart);
            }

            var descriptor = hostDescriptor.WithMacros(newMacros.ToArray());
          // Both variants are assembled from the same parts array, so they differ only in their
          // macros.
          var  bytecode = shaderPartsAssembler.Assemble(uniqueIdProvider.UniqueId, descriptor, newShaderParts.ToArray());

            computeShader = graphicsDevice.ResourceFactory.CreateComputeShader(bytecode);

            // ENABLE_UV is appended to the list already used for the first shader, so the UV
            // variant gets every macro of the plain one plus this one.
            if (SupportTexCoord)
            {
                newMacros.Add(new ShaderMacro("ENABLE_UV", "1"));
                var uvDescriptor = hostDescriptor.WithMacros(newMacros.ToArray());
                var uvBytecode = shaderPartsAssembler.Assemble(uniqueIdProvider.UniqueId, uvDescriptor, newShaderParts.ToArray());

                computeShaderWithUv = graphicsDevice.ResourceFactory.CreateComputeShader(uvBytecode);
            }

            // Only the non-UV bytecode is reflected, so the one binding host serves both variants
            // using the plain shader's resource layout.
            var reflection = ShaderReflectionBuilder.ReflectShaderBytecode(bytecode.Data);


            // Variable names are gathered in the same function order used for the macros, and the
            // binding host receives them along with the reflection.
            List<string> variables = new List<string>();

            if (displaceFunction != null)
            {
                variables.AddRange(displaceFunction.Variables);
            }

            if (operatorFunction != null)
            {
                variables.AddRange(operatorFunction.Variables);
            }

            if (pointFunction != null)
            {
                variables.AddRange(pointFunction.Variables);
            }

            if (predicateFunction != null)
            {
                variables.AddRange(predicateFunction.Variables);
            }

            if (directionDunction != null)
            {
                variables.AddRange(directionDunction.Variables);
            }
            bindingHost = new ShaderBindingHost(graphicsDevice, ResourceBindingStageFlags.Compute, reflection, variables);
        }

        /// <summary>
        /// Requires a successful Assemble, because it uses bindingHost and the compute shaders
        /// without checks. Each function writes its values into the binding host, those values are
        /// flushed as constant buffers, and only then is the chosen shader variant set.
        /// </summary>
        void PrepareCall(Direct3D11GraphicsContext graphicsContext,  bool enableUV)
        {
            if (displaceFunction != null)
            {
                displaceFunction.PrepareCall(graphicsContext, bindingHost);
            }
            if (operatorFunction != null)
            {
                operatorFunction.PrepareCall(graphicsContext, bindingHost);
            }
            if (pointFunction != null)
            {
                pointFunction.PrepareCall(graphicsContext, bindingHost);
            }

            if (predicateFunction != null)
            {
                predicateFunction.PrepareCall(graphicsContext, bindingHost);
            }

            if (directionDunction != null)
            {
                directionDunction.PrepareCall(graphicsContext, bindingHost);
            }
            bindingHost.FlushConstantBuffers(graphicsContext);
            if (enableUV)
            {
                graphicsContext.SetComputeState(computeShaderWithUv);
            }
            else
            {
                graphicsContext.SetComputeState(computeShader);
            }
        }

        /// <summary>
        /// Returns at once when the geometry has no index-weight channels. Otherwise it binds and
        /// dispatches directly on the graphics context rather than through the command encoder, and
        /// always uses the non-UV shader.
        /// </summary>
        public void BuildFaceWeight(GeometryModifierContext modifierContext, int index)
        {
            if (modifierContext.geometryData.IndexWeightChannelCount == 0)
            {
                return;
            }
            PrepareCall(modifierContext.GraphicsContext, false);
            var geometryData = modifierContext.geometryData;

           
            // Common Inputs
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(geometryData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(geometryData.ReadIndexBufferView, 1, ResourceBindingStageFlags.Compute);

            modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(geometryData.GetVertexBuffer(GeometryVertexAttribute.Position).ReadView, PositionReadSlot, ResourceBindingStageFlags.Compute);
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(geometryData.GetVertexBuffer(GeometryVertexAttribute.Normal).ReadView, NormalReadSlot, ResourceBindingStageFlags.Compute);


            // The index chosen by the caller selects which weight channel receives the output; it
            // is passed on without a range check here.
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.GetIndexWeightWriteView(index), 0);

            // Passes false, whereas both Apply methods pass true.
            modifierContext.DispatchPerFace(false);

            // Cleanup
            modifierContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Compute);
            modifierContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(PositionReadSlot, 2, ResourceBindingStageFlags.Compute);

            modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
        }

      
        /// <summary>
        /// The work is queued, not done now. The delegate reads ReadOnlyVertex, the function fields
        /// and the geometry data when it executes, so changes made before then affect the queued
        /// call.
        /// </summary>
        public void Apply(GeometryModifierContext modifierContext)
        {
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Apply Modifier- " + Title, ctx =>
            {

                var geometryData = modifierContext.geometryData;
                // UV is used only when the host was built with UV support and the geometry
                // description enables texture coordinates. If either is false, the plain shader
                // and the six-slot layout are used.
                bool enableUV = SupportTexCoord ? modifierContext.geometryData.Description.EnableTexCoord : false;
                PrepareCall(modifierContext.GraphicsContext, enableUV);
                // Entries 0–2 of this table map to read registers 0–2 because the builder started
                // the entry at slot 0.
                readOnlyDataTable.SetShaderResource(0, 0, geometryData.readCountBuffer.ReadView.View.NativePointer);
                readOnlyDataTable.SetShaderResource(0, 1, geometryData.ReadIndexBufferView.View.NativePointer);
                readOnlyDataTable.SetShaderResource(0, 2, geometryData.ReadGenerationBufferView.View.NativePointer);


                modifierContext.GraphicsContext.ResourceBindings.AttachTable(ref readOnlyDataTable);

                // Face weights are attached only when a displace function is set and it names a
                // weight buffer index; the same test guards the detach below.
                if (displaceFunction != null && displaceFunction.weightBufferIndex != null)
                {
                    modifierContext.AttachFaceWeight(displaceFunction.weightBufferIndex.Value);
                }

                // Stream Out
                if (ReadOnlyVertex)
                {
                    // Index 0 and 1 of the shader-resource entry land on PositionReadSlot and
                    // NormalReadSlot, since that entry starts at slot 10.
                    readOnlyVertex_Apply.SetShaderResource(0, 0, geometryData.GetVertexBuffer(GeometryVertexAttribute.Position).ReadView.View.NativePointer);
                    readOnlyVertex_Apply.SetShaderResource(0, 1, geometryData.GetVertexBuffer(GeometryVertexAttribute.Normal).ReadView.View.NativePointer);

                    readOnlyVertex_Apply.SetWriteView(0, 0, geometryData.faceAccumulator.View.NativePointer, 0);

                    readOnlyVertex_Apply.SetWriteView(0, 1, geometryData.WriteIndexBufferView.View.NativePointer, 0);
                    readOnlyVertex_Apply.SetWriteView(0, 2, geometryData.WriteGenerationBufferView.View.NativePointer, 0);
                    modifierContext.GraphicsContext.ResourceBindings.AttachTable(ref readOnlyVertex_Apply);
                }
                else
                {            
                  // dstIndex makes the slot order follow the UV choice. Without UV, slots 0–5 hold
                  // vertex accumulator, face accumulator, position, normal, index and generation.
                  // With UV, texcoord takes slot 5 and generation goes to slot 6.
                  int  dstIndex = 0;
                    readWriteVertex_Apply.SetWriteView(0, dstIndex++, geometryData.vertexAccumulator.View.NativePointer, 0);
                    readWriteVertex_Apply.SetWriteView(0, dstIndex++, geometryData.faceAccumulator.View.NativePointer, 0);

                    readWriteVertex_Apply.SetWriteView(0, dstIndex++, geometryData.GetVertexBuffer(GeometryVertexAttribute.Position).WriteView.View.NativePointer, 0);
                    readWriteVertex_Apply.SetWriteView(0, dstIndex++, geometryData.GetVertexBuffer(GeometryVertexAttribute.Normal).WriteView.View.NativePointer, 0);

                    readWriteVertex_Apply.SetWriteView(0, dstIndex++, geometryData.WriteIndexBufferView.View.NativePointer, 0);
                    if (enableUV)
                    {
                        readWriteVertex_Apply.SetWriteView(0, dstIndex++, geometryData.GetVertexBuffer(GeometryVertexAttribute.Texcoord).WriteView.View.NativePointer, 0);
                    }

                    readWriteVertex_Apply.SetWriteView(0, dstIndex++, geometryData.WriteGenerationBufferView.View.NativePointer, 0);

                    modifierContext.GraphicsContext.ResourceBindings.AttachTable(ref readWriteVertex_Apply);
                }

                // Runs after the read data, the optional face weight and the write table are all
                // attached.
                modifierContext.DispatchPerFace(true);


                // Cleanup
                modifierContext.GraphicsContext.ResourceBindings.DetachTable(ref readOnlyDataTable);

                // Detaching mirrors the attach steps, using the same conditions, so nothing is
                // left bound for later passes.
                if (displaceFunction != null && displaceFunction.weightBufferIndex != null)
                {
                    modifierContext.DetachFaceWeight();
                }
                if (ReadOnlyVertex)
                {
                    modifierContext.GraphicsContext.ResourceBindings.DetachTable(ref readOnlyVertex_Apply);
                }
                else
                {
                    modifierContext.GraphicsContext.ResourceBindings.DetachTable(ref readWriteVertex_Apply);
                }
                // Called last, once every table and the face weight have been detached.
                modifierContext.geometryData.UpdatePostDispatch(modifierContext.GraphicsContext, true);
            });

        }
    }
}

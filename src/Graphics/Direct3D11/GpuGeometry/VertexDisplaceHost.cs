/*
 * Builds a per-vertex compute shader from an optional displace part and an optional operator part,
 * and runs it once per vertex on a geometry context. Each function change reassembles the shader.
 * Macros switch on each part and name its entry call, the parts assembler compiles the bytecode,
 * and reflection of that bytecode plus the functions' variable names feeds a new
 * ShaderBindingHost. Apply queues a command that lets each function write its constants, binds the
 * count and normal read views, the position write view and an optional vertex weight, then
 * dispatches. The shader and binding host belong to this instance and are replaced on each
 * assembly.
 */
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.Functional;
using SharpDX.Direct3D;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// Per-vertex counterpart of FaceModifierHost with only displace and operator parts, one shader
    /// variant and direct slot binding instead of tables.
    /// </summary>
    public class VertexDisplaceHost : IDisposable
    {
        /// <summary>
        /// Set once in the constructor and read again on every Assemble call.
        /// </summary>
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IShaderPartsAssembler shaderPartsAssembler;
        private readonly ShaderDescriptor hostDescriptor;
        private readonly IUniqueIdProvider uniqueIdProvider;
        /// <summary>
        /// A null field means that part is left out of the shader.
        /// </summary>
        private DisplaceFunction displaceFunction;
        private OperatorFunction operatorFunction;
        /// <summary>
        /// Replaced on each Assemble call and released in Dispose.
        /// </summary>
        private ComputeShaderResource computeShader;
        private ShaderBindingHost bindingHost;

        /// <summary>
        /// Appended to the command label, so "Warp" gives "Apply Modifier - Warp".
        /// </summary>
        public string Title = "";
        public VertexDisplaceHost(Direct3D11GraphicsDevice graphicsDevice , IShaderPartsAssembler shaderPartsAssembler, IUniqueIdProvider uniqueIdProvider, ShaderDescriptor hostDescriptor)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaderPartsAssembler = shaderPartsAssembler;
            this.hostDescriptor = hostDescriptor;
            this.uniqueIdProvider = uniqueIdProvider;

            // Both functions start null, so the first assembly defines only HOST_INCLUDE and
            // compiles no parts.
            displaceFunction = null;
            // Unlike FaceModifierHost, an assembly failure here throws out of the constructor.
            Assemble();
        }

        /// <summary>
        /// Write-only, and compared by reference, so the same instance again does not recompile.
        /// The field is stored before Assemble runs, so if assembly throws, the new function stays
        /// set and the shader stays null.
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


       

        void Assemble()
        {
            // Releases the previous shader and bindings before building new ones; an exception
            // afterwards leaves both fields null.
            Utilities.SafeDispose(ref computeShader);
             Utilities.SafeDispose(ref bindingHost);
            List<ShaderMacro> newMacros = new List<ShaderMacro>();
            List<IShaderPart> newShaderParts = new List<IShaderPart>();

            ShaderMacro includeMacro = new ShaderMacro("HOST_INCLUDE", "");
            newMacros.Add(includeMacro);

            // A displace function named "Wave" adds ENABLE_DISPLACE_FUNCTION=1 and
            // DISPLACE_FUNCTION_CALL=Wave and contributes its shader part.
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

            // Macros are ordered with HOST_INCLUDE first, then displace, then operator.
            var descriptor = hostDescriptor.WithMacros(newMacros.ToArray());
            var bytecode = shaderPartsAssembler.Assemble(uniqueIdProvider.UniqueId, descriptor, newShaderParts.ToArray());

            computeShader = graphicsDevice.ResourceFactory.CreateComputeShader(bytecode);

            // The binding host uses this reflection to find where each function's variables sit in
            // the constant buffers.
            var reflection = ShaderReflectionBuilder.ReflectShaderBytecode(bytecode.Data);
            // Names are gathered in the same displace-then-operator order as the shader parts.
            List<string> variables = new List<string>();

            if (displaceFunction != null)
            {
                variables.AddRange(displaceFunction.Variables);
            }

            if (operatorFunction != null)
            {
                variables.AddRange(operatorFunction.Variables);
            }

            bindingHost = new ShaderBindingHost(graphicsDevice, ResourceBindingStageFlags.Compute, reflection, variables);
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
            // Runs deferred on the command encoder, so the current functions and shader are read
            // when the command executes.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Apply Modifier - " + Title, ctx =>
            {
                // Each function writes its own values into the shared binding host before the
                // flush uploads them.
                if (displaceFunction != null)
                {
                    displaceFunction.PrepareCall(modifierContext.GraphicsContext, bindingHost);
                }
                if (operatorFunction != null)
                {
                    operatorFunction.PrepareCall(modifierContext.GraphicsContext, bindingHost);
                }

                // Flushed after both functions have written their constants and before the
                // dispatch reads them.
                bindingHost.FlushConstantBuffers(modifierContext.GraphicsContext);


                // The shader is set only after the constants are flushed, and the buffers are
                // bound after that.
                var geometryData = modifierContext.geometryData;                
                modifierContext.GraphicsContext.SetComputeState(computeShader);

                // Common Inputs
                modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(geometryData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);

                // Normals go to slot 11, matching the normal read slot the face hosts use;
                // position is bound only for writing.
                modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(geometryData.GetVertexBuffer(GeometryVertexAttribute.Normal).ReadView, 11, ResourceBindingStageFlags.Compute);
                


                // Position is output slot 0; the dispatch writes displaced positions here.
                modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.GetVertexBuffer(GeometryVertexAttribute.Position).WriteView, 0);

                // Only a displace function whose weight index has a value gets a weight buffer
                // bound.
                if (displaceFunction != null && displaceFunction.weightBufferIndex != null)
                {
                    modifierContext.AttachVertexWeight(displaceFunction.weightBufferIndex.Value);
                }

                // The thread count comes from the context and covers one invocation per vertex.
                modifierContext.DispatchPerVertex();
             

                // Cleanup
                modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
                // Clears read slots 0 and 1, but the normal view in slot 11 is not in that range.
                modifierContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);

                // Detach is called on the face-weight binding even though a vertex weight was
                // attached.
                if (displaceFunction != null && displaceFunction.weightBufferIndex != null)
                {
                    modifierContext.DetachFaceWeight();
                }
            });

        }

        /// <summary>
        /// Releases only the objects this host created; the attached functions are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
             Utilities.SafeDispose(ref bindingHost);
            Utilities.SafeDispose(ref computeShader);
        }
    }
}

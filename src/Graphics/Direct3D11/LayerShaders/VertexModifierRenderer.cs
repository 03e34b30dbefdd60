/*
 * Turns a compute shader into a geometry modifier delegate that edits vertex buffers in place and
 * then hands the geometry on to parent modifiers. For each of position, normal and texcoord, the
 * constructor checks the shader's resource names to decide whether that buffer is unused,
 * read-only or read-write. It then builds pins from the reflected inputs accepted by
 * VertexModifierReflectionPredicate. Apply, published as the delegate on the "Output" pin, binds
 * the count buffer and the chosen vertex buffers, dispatches once per vertex, unbinds them and
 * then calls the parent modifiers. The slots Apply binds to must match the registers the shader
 * declares.
 */
#region Using Directives
using System;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.Effects.Modifiers;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Graph;
using SharpDX.D3DCompiler;
#endregion

namespace SeldaVik.Graphics.Direct3D11.LayerShaders
{
    public class VertexModifierRenderer : IDisposable
    {
        #region Nested
        /// <summary>
        /// None is the default, so an attribute stays None when the shader declares neither its
        /// read buffer nor its read-write buffer.
        /// </summary>
        enum ReadWriteMode
        {
            None,
            Read,
            ReadWrite
        }
        #endregion

        #region Fields
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IRootNodeContainer container;

        private ComputeShaderResource computeShader;
        private IDataSink<bool> enabled;
        private IDataSink<Spread<GeometryModifierDelegate>> parentModifiers;
        private IDataSource<GeometryModifierDelegate> output;
        private ShaderInputReflector inputReflector;

        private ReadWriteMode position;
        private ReadWriteMode normal;
        private ReadWriteMode texcoord;
        #endregion

        #region Properties
        public bool Enabled
        {
            get { return enabled.Value; }
        }
        public string Name
        {
            get { return "Modifier"; }
        }
        #endregion

        #region Constructors
        public VertexModifierRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;
            enabled = container.CreateDataSink(new PropertyMetadata("Enabled", 0), true);
            // Defaults to a single null delegate, so an unconnected pin still yields a one-item
            // spread for ApplyAll.
            parentModifiers = container.CreateDataSink(new PropertyMetadata("Parent Modifiers", 0), Spread<GeometryModifierDelegate>.SingleItem(null));
            output = container.CreateDataSource<GeometryModifierDelegate>(new PropertyMetadata("Output", 0));
            // The delegate wraps Apply, so each downstream call runs this shader and then the
            // parent chain.
            output.Value = new GeometryModifierDelegate(Apply);

            computeShader = this.graphicsDevice.ResourceFactory.CreateComputeShader(new ShaderByteCode(ShaderByteCodeType.ComputeShader, shaderByteCode));

            ShaderReflectionResult reflection = ShaderReflectionBuilder.ReflectShader(new ShaderReflection(shaderByteCode));
            if (reflection.ShaderResources.Where((sr) => sr.Name == "VertexPositionBuffer").Any())
                position = ReadWriteMode.Read;
            // Each read-write check runs after its read check, so a shader declaring both
            // VertexPositionBuffer and RWVertexPositionBuffer ends up ReadWrite.
            if (reflection.ShaderResources.Where((sr) => sr.Name == "RWVertexPositionBuffer").Any())
                position = ReadWriteMode.ReadWrite;
            if (reflection.ShaderResources.Where((sr) => sr.Name == "VertexNormalBuffer").Any())
                normal = ReadWriteMode.Read;
            if (reflection.ShaderResources.Where((sr) => sr.Name == "RWVertexNormalBuffer").Any())
                normal = ReadWriteMode.ReadWrite;
            if (reflection.ShaderResources.Where((sr) => sr.Name == "VertexTexCoordBuffer").Any())
                texcoord = ReadWriteMode.Read;
            if (reflection.ShaderResources.Where((sr) => sr.Name == "RWVertexTexCoordBuffer").Any())
                texcoord = ReadWriteMode.ReadWrite;


            inputReflector = new ShaderInputReflector(this.graphicsDevice,container, new VertexModifierReflectionPredicate(), reflection, ResourceBindingStageFlags.Compute);
        }
        #endregion

        #region Methods
        public void Dispose()
        {
            Utilities.SafeDispose(ref inputReflector);
            Utilities.SafeDispose(ref computeShader);
        }
        public void Apply(GeometryModifierContext modifierContext)
        {
            // A disabled modifier skips its own shader but still runs the parent modifiers, so
            // the rest of the chain is passed through.
            if (!Enabled)
            {
                parentModifiers.Value.ApplyAll(modifierContext);
                return;
            }
            var gfx = modifierContext.GraphicsContext;
            var geo = modifierContext.geometryData;
            // If the shader uses texcoords but the geometry has none, Apply returns before binding
            // anything, and the parent modifiers are not run on this call.
            if (texcoord != ReadWriteMode.None && !geo.Description.EnableTexCoord)
                return;

            inputReflector.Apply(gfx);
            gfx.SetComputeState(computeShader);
            // siSb counts read slots and siWb counts write slots; both start at 0 and are
            // post-incremented as views are bound.
            var siSb = 0;
            var siWb = 0;

            var siTexCoord = -1;


            // The count buffer always takes read slot 0, so a read-only texcoord buffer lands on
            // slot 1.
            gfx.ResourceBindings.AttachBufferReadView(geo.readCountBuffer.ReadView, siSb++);
            if (position == ReadWriteMode.Read)
                gfx.ResourceBindings.AttachBufferReadView(geo.GetVertexBuffer(GeometryVertexAttribute.Position).ReadView, 10);
            if (normal == ReadWriteMode.Read)
                gfx.ResourceBindings.AttachBufferReadView(geo.GetVertexBuffer(GeometryVertexAttribute.Normal).ReadView, 11);
            if (texcoord == ReadWriteMode.Read)
            {
                // The texcoord slot is remembered so the matching detach below clears that same
                // slot.
                siTexCoord = siSb;
                gfx.ResourceBindings.AttachBufferReadView(geo.GetVertexBuffer(GeometryVertexAttribute.Texcoord).ReadView, siSb++);
            }

            // Write views are packed from slot 0 in the order position, normal, texcoord. Example:
            // position ReadWrite, normal Read and texcoord ReadWrite put position at write slot 0,
            // texcoord at write slot 1 and normal at read slot 11.
            if (position == ReadWriteMode.ReadWrite)
                gfx.ResourceBindings.AttachBufferWriteViewCompute(geo.GetVertexBuffer(GeometryVertexAttribute.Position).WriteView, siWb++);
            if (normal == ReadWriteMode.ReadWrite)
                gfx.ResourceBindings.AttachBufferWriteViewCompute(geo.GetVertexBuffer(GeometryVertexAttribute.Normal).WriteView, siWb++);
            if (texcoord == ReadWriteMode.ReadWrite)
                gfx.ResourceBindings.AttachBufferWriteViewCompute(geo.GetVertexBuffer(GeometryVertexAttribute.Texcoord).WriteView, siWb++);

            modifierContext.DispatchPerVertex();

            if (position == ReadWriteMode.Read)
                gfx.ResourceBindings.DetachResourceReadViews(10, 1, ResourceBindingStageFlags.Compute);
            if (normal == ReadWriteMode.Read)
                gfx.ResourceBindings.DetachResourceReadViews(11, 1, ResourceBindingStageFlags.Compute);
            if (texcoord == ReadWriteMode.Read)
                gfx.ResourceBindings.DetachResourceReadViews(siTexCoord, 1, ResourceBindingStageFlags.Compute);
            // siWb now equals the number of write views bound, so this clears exactly slots 0 to
            // siWb - 1.
            for (var i = 0; i < siWb; i++)
                gfx.ResourceBindings.DetachWriteViewCompute(i);

            inputReflector.Detach(gfx);

            // Parents run after this shader's dispatch and after its bindings are cleared, so they
            // work on the vertex data this shader has just modified.
            parentModifiers.Value.ApplyAll(modifierContext);
        }
        #endregion
    }
}

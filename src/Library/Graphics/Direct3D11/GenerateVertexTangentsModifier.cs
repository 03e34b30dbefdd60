/*
 * Wraps a GPU vertex-tangent generator as a graph node, in the same shape as the normals node. The
 * constructor builds a connection-shader collection and a tangent-shader collection and passes
 * both to one VertexTangentsGenerator. This stores the enabled flag and parent modifiers on that
 * generator and returns Apply as the delegate. Apply either runs the generator or, when disabled,
 * only the parent modifiers. Dispose releases both collections to the device factory.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{

    [ServiceImporter]
    public class GenerateVertexTangentsModifier : IDisposable
    {

        private Direct3D11GraphicsDevice graphicsDevice;

        private VertexTangentsGenerator modifierInstance;

        private BuildVertexConnectionShaders buildConnectionShaders;
        /// <summary>
        /// Despite its name, this field holds the GenerateVertexTangentsShaders collection that the
        /// tangent generator uses.
        /// </summary>
        private GenerateVertexTangentsShaders generateNormalsShaders;

        public GenerateVertexTangentsModifier(Direct3D11GraphicsDevice graphicsDevice) {

            if (graphicsDevice==null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Dispose releases both collections through the same factory that created them here.
            buildConnectionShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BuildVertexConnectionShaders>(SchaderCollectionStorage.Default);
            generateNormalsShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GenerateVertexTangentsShaders>(SchaderCollectionStorage.Default);

            modifierInstance = new VertexTangentsGenerator(graphicsDevice, buildConnectionShaders, generateNormalsShaders);

        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.generatetangents", "GenerateTangents", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)]   bool enabled,
            Spread<GeometryModifierDelegate> parentModifiers
            ) {

            // Repeated This calls reconfigure the same generator in place, and the delegate reads
            // the latest values when it runs.
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            return Apply;

        }

        public void Apply(GeometryModifierContext modifierContext) {

            // When disabled, the generator is not called, but its parent modifiers still run
            // so upstream changes pass through.
            if (modifierInstance.Enabled==false) { modifierInstance.parentModifiers.ApplyAll(modifierContext); return; }

            modifierInstance.Apply(modifierContext);

        }

        /// <summary>
        /// Only the shader collections are released; the generator itself is not disposed here.
        /// </summary>
        public void Dispose() {

            graphicsDevice.ShaderCollectionFactory.Release(buildConnectionShaders);
            graphicsDevice.ShaderCollectionFactory.Release(generateNormalsShaders);

        }

    }

}

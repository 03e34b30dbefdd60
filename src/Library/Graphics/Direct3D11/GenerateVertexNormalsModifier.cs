/*
 * Wraps a GPU vertex-normal generator as a graph node. The constructor creates two shader
 * collections on the device and gives both to one VertexNormalsGenerator. Each This call copies
 * the enabled flag and parent modifiers onto that generator and returns Apply as the node's
 * GeometryModifierDelegate. Apply then runs either the generator or only the parent chain. Dispose
 * hands both shader collections back to the device factory that created them.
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
    public class GenerateVertexNormalsModifier : IDisposable
    {

        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// One generator serves the node's whole lifetime. This overwrites its settings in place,
        /// and Apply reads them later, so the values from the latest This call are the ones used.
        /// </summary>
        private VertexNormalsGenerator modifierInstance;

        private BuildVertexConnectionShaders buildConnectionShaders;
        private GenerateVertexNormalsShaders generateNormalsShaders;

        public GenerateVertexNormalsModifier(Direct3D11GraphicsDevice graphicsDevice) {

            if (graphicsDevice==null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Both collections come from the device's ShaderCollectionFactory, so Dispose must
            // release them through that same factory. The generator built below receives these
            // exact instances.
            buildConnectionShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BuildVertexConnectionShaders>(SchaderCollectionStorage.Default);
            generateNormalsShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GenerateVertexNormalsShaders>(SchaderCollectionStorage.Default);

            modifierInstance = new VertexNormalsGenerator(graphicsDevice, buildConnectionShaders, generateNormalsShaders);

        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.generatenormals", "GenerateNormals", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)]   bool enabled,
            Spread<GeometryModifierDelegate> parentModifiers
            ) {

            // The settings live on the generator rather than in this wrapper, so the delegate
            // returned below sees whatever was last assigned here.
            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            return Apply;

        }

        public void Apply(GeometryModifierContext modifierContext) {

            // When disabled, only the parent modifiers held by the generator run.
            if (modifierInstance.Enabled==false) { modifierInstance.parentModifiers.ApplyAll(modifierContext); return; }

            modifierInstance.Apply(modifierContext);

        }

        /// <summary>
        /// Only the two shader collections are released here.
        /// </summary>
        public void Dispose() {

            graphicsDevice.ShaderCollectionFactory.Release(buildConnectionShaders);
            graphicsDevice.ShaderCollectionFactory.Release(generateNormalsShaders);

        }

    }

}

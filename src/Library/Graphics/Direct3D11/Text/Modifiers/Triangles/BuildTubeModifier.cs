/*
 * Builds tube geometry from triangle edges with one of three compute-shader variants. This stores
 * the tube settings in a small sequential struct and the enabled flag and parents on a
 * FaceModifierWithParents. Apply uploads that struct to a constant buffer on compute slot 0, picks
 * a shader by resolution and preserve-face flag, and passes the shader to the face modifier.
 * Dispose releases the shader collection and the constant buffer.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11.Text.Modifiers.Triangles
{

    [ServiceImporter]
    public class BuildTubeModifier : IDisposable
    {

        /// <summary>
        /// Selects the shader variant in Apply. Three uses CS3, Four uses CS4 and Six uses CS6.
        /// </summary>
        public enum Res { Three, Four, Six }

        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private FaceModifierWithParents modifierInstance;
        private BuildTubeShaders shaders;

        /// <summary>
        /// A constant buffer sized for the settings struct. Apply rewrites it from the setting
        /// field on every run.
        /// </summary>
        private DynamicConstantBuffer cbSettings;
        private settings setting;

        private bool preserveFace;
        private Res res;

        public BuildTubeModifier(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BuildTubeShaders>(SchaderCollectionStorage.Default);
            cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<settings>();

            // This instance holds the enabled flag and parent modifiers, and receives the chosen
            // compute shader on each Apply.
            modifierInstance = new FaceModifierWithParents(graphicsDevice);

        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.buildtube", "BuildTube", "Direct3D11", SubCategory = "Modifiers.Triangles", Author = "daldetro")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(0.01f)] float radius,
            Res res,
            float minEdgeLength,
            [Default(1.0f)] float maxEdgeLength,
            bool preserveFace,
            int generationOffset,
            Spread<GeometryModifierDelegate> parentModifiers
        ) {

            modifierInstance.Enabled = enabled;
            modifierInstance.parentModifiers = parentModifiers;

            this.preserveFace = preserveFace;
            this.res = res;

            this.setting.Radius = radius;
            // The edge limits are stored squared. For example, maxEdgeLength 1.0 becomes 1.0 and
            // minEdgeLength 0.1 becomes 0.01, and a negative input gives the same square as its
            // positive value.
            this.setting.MaxEdgeLengthSq = maxEdgeLength * maxEdgeLength;
            this.setting.MinEdgeLengthSq = minEdgeLength * minEdgeLength;
            this.setting.GenerationStart = generationOffset;

            return Apply;

        }


        private void Apply(GeometryModifierContext modifierContext) {

            // The settings are written before the buffer is attached to slot 0, so the face
            // modifier's pass reads the values from the latest This call.
            modifierContext.GraphicsContext.WriteConstantBuffer(cbSettings, ref setting);
            modifierContext.GraphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.Compute);
            
            // CS3 is the fallback. Any Res value other than Four or Six, including an out-of-range
            // cast integer, keeps this variant.
            ComputeShaderResource computeShader = shaders.CS3(preserveFace);

            if (res == Res.Four) computeShader = shaders.CS4(preserveFace);
            if (res == Res.Six) computeShader = shaders.CS6(preserveFace);

            modifierInstance.Apply(modifierContext, computeShader);

        }

        public void Dispose() {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref cbSettings);
        }

        /// <summary>
        /// Sequential layout keeps the fields in declaration order. Three floats and one int make
        /// 16 bytes, in the same order the constant buffer receives them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct settings {
            public float Radius;
            public float MinEdgeLengthSq;
            public float MaxEdgeLengthSq;
            public int GenerationStart;
        }

    }
}

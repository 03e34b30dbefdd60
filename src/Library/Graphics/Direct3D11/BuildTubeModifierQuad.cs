/*
 * Supplies a modifier that builds tube geometry on quad faces with a compute shader. Each call to
 * This records its settings in fields and returns the Apply method. When the modifier pipeline
 * later invokes that delegate, Apply uploads the settings, picks one of three shader variants, and
 * hands it to a FaceModifierWithParents that also carries the parent modifiers. Because the
 * settings live in fields, the delegate uses the values from the most recent call of This.
 */
#region usings
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;
using System;

#endregion usings

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class BuildTubeModifierQuad : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private FaceModifierWithParents modifierInstance;
        private BuildTubeShadersQuad shaders;
        private DynamicConstantBuffer cbSettings;
        /// <summary>
        /// This is the CPU copy of the constant buffer contents, written to the GPU on each Apply.
        /// </summary>
        private settings setting;
        private bool preserveFace;
        private Res res;
        public BuildTubeModifierQuad(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.shaders =
                graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BuildTubeShadersQuad>(
                    SchaderCollectionStorage.Default);
            this.cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<settings>();
            this.modifierInstance = new FaceModifierWithParents(graphicsDevice);
        }


        [Metadata("flt.library.graphics.direct3d11.gpugeometry.buildtube.quad", "BuildTube", "Direct3D11", SubCategory = "Modifiers.Quad", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)] bool enabled,
            [Default(0.01f)] float radius,
            Res res,
            float minEdgeLength,
            [Default(1.0f)] float maxEdgeLength,
            bool preserveFace,
            int generationOffset,
            Spread<GeometryModifierDelegate> parentModifiers)
        {
            this.modifierInstance.Enabled = enabled;
            this.modifierInstance.parentModifiers = parentModifiers;
            this.preserveFace = preserveFace;
            this.res = res;

            this.setting.Radius = radius;
            // Edge limits are stored squared; for example, maxEdgeLength 1.0 gives 1.0 and
            // minEdgeLength 0.5 gives 0.25.
            this.setting.MaxEdgeLengthSq = maxEdgeLength * maxEdgeLength;
            this.setting.MinEdgeLengthSq = minEdgeLength * minEdgeLength;
            this.setting.GenerationStart = generationOffset;
            return this.Apply;
        }

        public enum Res
        {
            Three,
            Four,
            Six
        }
        private void Apply(GeometryModifierContext modifierContext)
        {
            // The settings are written and bound at compute slot 0 before the modifier instance
            // runs the shader.
            modifierContext.GraphicsContext.WriteConstantBuffer(this.cbSettings, ref this.setting);

            modifierContext.GraphicsContext.ResourceBindings.AttachConstantBuffer(
                   this.cbSettings, 0, ResourceBindingStageFlags.Compute);

            // CS3 is the default. Res.Four and Res.Six replace it, and any other value keeps CS3;
            // preserveFace picks a variant within each.
            ComputeShaderResource cs = this.shaders.CS3(this.preserveFace);
            if (this.res == Res.Four)
            {
                cs = this.shaders.CS4(this.preserveFace);
            }
            if (this.res == Res.Six)
            {
                cs = this.shaders.CS6(this.preserveFace);
            }
            this.modifierInstance.Apply(modifierContext, cs);
        }

        /// <summary>
        /// Releases the shader collection and the constant buffer created in the constructor.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            Utilities.SafeDispose(ref this.cbSettings);
        }

        /// <summary>
        /// Sequential layout keeps the fields in the order they are written into the constant
        /// buffer: three floats, then an int, for 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct settings
        {
            public float Radius;
            public float MinEdgeLengthSq;
            public float MaxEdgeLengthSq;
            public int GenerationStart;
        }
    }
}

/*
 * Exposes a texture-projection post-processor as a graph operator. Apply stores the texture,
 * border, normal and depth options on one reused unit. It also works out the projection direction
 * and the view-projection matrix from the camera or the custom vector, then returns Call. Call
 * applies upstream post-processors before registering the unit when enabled.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;

using SeldaVik;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
	[ServiceImporter()]
	public class ProjectTexture: IDisposable
	{
        private ProjectTextureUnit unit;
        bool enabled;
        Spread<ScenePostProcessorDelegate> postProcessors;

		public ProjectTexture(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) {
				throw new ArgumentNullException("graphicsDevice");
            }
            // Created once per instance and disposed in Dispose.
            unit = new ProjectTextureUnit(graphicsDevice);
		}


		[Metadata("flt.library.graphics.direct3d11.scene.postprocessing.projecttexture", "ProjectTexture", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers")]
		[Operator()]
        public ScenePostProcessorDelegate Apply(
				Spread<ScenePostProcessorDelegate> postProcessors,
				[Default(true)] bool enabled,
                RenderState renderState,
                Texture2dReadView inputTexture,
                Camera camera,
                bool clampBorder,
                SharpDX.Color4 clampBorderColor,
                [Default(new float[] { 0, -1, 0 })] SharpDX.Vector3 customDirection,
                bool useNormalTexture = false,
                float NormalAttenuationFactor = 0f,
                bool useCustomDirection=false,
                bool flipCameraDirection=false,
                float maximumZ=100
				)
		{
            this.enabled = enabled;
            this.postProcessors = postProcessors;
            unit.EffectProperties.RenderState = renderState;
            unit.EffectProperties.BorderClamp = clampBorder;
            unit.EffectProperties.BorderColor = clampBorderColor;
            unit.EffectProperties.InputTexture = inputTexture;
            unit.EffectProperties.MaximumZ = maximumZ;
            unit.EffectProperties.UseNormalTexture = useNormalTexture;
            unit.EffectProperties.NormalAttenuationFactor = NormalAttenuationFactor;
            // The direction is chosen in order: the custom vector if requested, otherwise the
            // camera direction, and the custom vector again when there is no camera. Example: no
            // camera and the default custom (0,-1,0) yield (0,-1,0).
            if(useCustomDirection)
                unit.EffectProperties.CameraDirection = customDirection;
            else
                unit.EffectProperties.CameraDirection = camera==null ? customDirection : camera.Direction;
            // Flipping negates whatever was chosen, so (0,-1,0) becomes (0,1,0); it applies to the
            // custom vector as well as the camera direction.
            if(flipCameraDirection)
                unit.EffectProperties.CameraDirection = -unit.EffectProperties.CameraDirection;

            // View times projection is one matrix applied in view-then-projection order by
            // SharpDX's row-vector multiply. With no camera, Identity is used.
            unit.EffectProperties.ProjectionMatrix = camera==null ? SharpDX.Matrix.Identity : camera.ViewMatrix * camera.ProjectionMatrix;
            return Call;
		}

        public void Call(IScenePostProcessorRegisterContext context)
        {
            // Upstream post-processors register before this unit, and they still do when it is
            // disabled.
            postProcessors.ApplyAll(context);
            if (enabled)
                context.Register(unit);
        }

        public void Dispose()
        {
            unit.Dispose();
        }
	}
}

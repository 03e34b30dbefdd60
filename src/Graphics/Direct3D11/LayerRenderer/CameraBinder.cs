using SharpDX;
 
using SeldaVik.Core.Graphics;
namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    /// <summary>
    /// Used to set camera contexts
    /// </summary>
    public class CameraBinder
    {
        /// <summary>
        /// Used when no camera is given, so a camera is always pushed and End can always pop.
        /// </summary>
        private Camera defaultCamera = new Camera();
        private bool restoreAspect;
        private float aspect = 1f;
 
        /// <summary>
        /// Sets a new camera context.
        /// </summary>
        /// <param name="graphicsContext">Graphics context</param>
        /// <param name="layerContext">GPU-Layer-Context</param>
        /// <param name="camera">Camera to use, may be <c>null</c>.</param>
        /// <param name="renderSize">Render target size</param>
        /// <param name="autoAspect">Automatically adjust camera aspects</param>
        public void Begin(Direct3D11GraphicsContext graphicsContext, RenderLayerContext layerContext, Camera camera, Size2 renderSize, bool autoAspect)
        {
            // With auto aspect on for both the call and the camera, the camera's aspect is
            // overwritten from the target, e.g. 1920x1080 gives about 1.778.
            if (camera != null)
            {
                if (autoAspect && camera.AutoAspectRatio)
                {
                    // The stored value is the aspect the camera had before,
                    // so End writes back the original ratio.
                    this.aspect = camera.AspectRatio;
                    camera.AspectRatio = renderSize.Width / (float)renderSize.Height;
                    this.restoreAspect = true;
                }
                layerContext.PushCamera(graphicsContext, camera);
            }
            else
            {
                if (autoAspect)
                {
                    // A target of zero height divides by zero here and gives an infinite or NaN
                    // aspect.
                    this.defaultCamera.AspectRatio = renderSize.Width / (float)renderSize.Height;
                }
                else
                {
                    this.defaultCamera.AspectRatio = 1;
                }
                layerContext.PushCamera(graphicsContext, this.defaultCamera);
            }
        }
 
        /// <summary>
        /// Releases a camera context.
        /// </summary>
        /// <param name="graphicsContext">Graphics context</param>
        /// <param name="layerContext">GPU-Layer-Context</param>
        /// <param name="camera">Taken camera</param>
        public void End(Direct3D11GraphicsContext graphicsContext, RenderLayerContext layerContext, Camera camera)
        {
            // Must pair with Begin using the same camera; the pop happens in every case because
            // Begin always pushes.
            if (camera != null && this.restoreAspect)
            {
                camera.AspectRatio = this.aspect;
            }
            this.restoreAspect = false;
            layerContext.PopCamera(graphicsContext);
        }
    }
}

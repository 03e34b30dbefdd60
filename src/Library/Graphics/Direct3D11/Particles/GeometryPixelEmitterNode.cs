/*
 * Wraps a GeometryPixelEmitter and feeds it camera, viewport, depth and color settings on each
 * call to This. It also keeps the transform from an earlier call in a field, so the emitter can
 * receive the previous matrix alongside the current one. The first stored call has no history and
 * uses the current transform for both.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SharpDX;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Graphics;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [ComVisible(false)]
    public class GeometryPixelEmitterNode : System.IDisposable
    {
        GeometryPixelEmitter emitter;
        /// <summary>
        /// previousTransform holds the transform from the last call that had storeMatrixForVelocity
        /// set; first marks that no such call has happened yet.
        /// </summary>
        Matrix previousTransform;
        bool first = true;

        public GeometryPixelEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new GeometryPixelEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.geometrypixel", "GeometryPixelEmitter", "Particles", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This([Default(true)] bool enabled, Geometry geometry, Camera camera, Matrix transform, bool storeMatrixForVelocity,
                                    [Default(new float[] { 1, 1, 1, 1 })] Color4 baseColor, [Default(new float[] { 1, 1, 1 })] Vector3 normalToVelocityScale,
                                    [Default(new float[] { 1, 1, 1 })] Vector3 matrixToVelocityScale,
                                    Texture2dReadView texture, [Default(400)] int defaultWidth, [Default(300)] int defaultHeight, Texture2dDepthView depthTexture, GeometryPixelEmitter.DepthMode depthMode, int emitterID)
        {
            // With no camera, the view-projection falls back to identity.
            Matrix matrixViewProjection = camera == null ? Matrix.Identity : camera.ViewMatrix * camera.ProjectionMatrix;
            emitter.Enabled = enabled;
            emitter.Geometry = geometry;
            emitter.ViewProjectionMatrix = matrixViewProjection;
            emitter.Transform = transform;
            emitter.BaseColor = baseColor;
            emitter.InputTexture = texture;

            emitter.VelocityNormalFactor = normalToVelocityScale;
            emitter.EmitterID = emitterID;
            emitter.VelocityTransformFactor = matrixToVelocityScale;

            // The viewport is rebuilt on every call from defaultWidth and defaultHeight, which are
            // 400 by 300 unless set.
            emitter.Viewport = new ViewportF(0,0, defaultWidth,defaultHeight);

            emitter.DepthTexture = depthTexture;
            emitter.ReadDepthMode = depthMode;

            if (storeMatrixForVelocity)
            {
                // On the first stored call, previous and current both equal transform, so the pair
                // shows no difference. Later calls pass the stored matrix and then record the
                // current one. For example, transforms A then B give previous A and current B on
                // the second call.
                if (first)
                {
                    emitter.PreviousTransform = transform;
                    previousTransform = transform;
                    first = false;
                }
                else
                {
                    emitter.PreviousTransform = previousTransform;
                    previousTransform = transform;
                }
            }
            else
            {
                // With storing off, previous equals current, and previousTransform is left
                // unchanged.
                emitter.PreviousTransform = transform;
            }
            return emitter;
        }
    }
}

/*
 * Provides a static node function that sets the maximum emit count on a world texture emitter and
 * then passes that same emitter on, so it can sit between an emitter source and its consumer.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [FunctionLibrary("Emitter functions")]
    [ComVisible(false)]
    public static class EmitterFunctions
    {
        [Metadata("flt.library.particles.worldemitter.setemitcount", "SetEmitCount", "PArticles.WorldEmitter", Author = "Seldavik", Help = "")]
        [Operator(false)]
        public static WorldTextureEmitter Do(WorldTextureEmitter emitter, int newCount = 32, bool enabled=true)
        {
            if (enabled)
            {
                if (emitter != null)
                emitter.MaxEmitCount = newCount;
            }
            // The emitter is returned whether or not it was changed, so a null input or a disabled
            // call passes straight through.
            return emitter;
        }
        
    }
}

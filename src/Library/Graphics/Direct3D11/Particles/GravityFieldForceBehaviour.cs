/*
 * Adapts one GravityFieldForce behaviour to a node. Each call writes the node's inputs onto the
 * instance built in the constructor and returns it. The position input carries a translate
 * viewport tool attribute.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GravityFieldForceBehaviour : System.IDisposable
    {
        private GravityFieldForce behaviour;

        public GravityFieldForceBehaviour(Direct3D11GraphicsDevice graphicsDevice) {
            behaviour = new GravityFieldForce(graphicsDevice);
        }

        /// <summary>
        /// Mass and strength default to 1 when not supplied. The same behaviour object is returned
        /// on every call, so changing it here affects all its users.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.gravityfieldforce", "GravityField", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This([Default(true)] bool enabled, [ViewportTool(ViewportToolType.Translate)] Vector3 position, float mass = 1.0f, float strength = 1.0f) {
            behaviour.Enabled = enabled;
            behaviour.Position = position;
            behaviour.Mass = mass;
            behaviour.Strength = strength;
            return behaviour;
        }

        public void Dispose() {
            behaviour.Dispose();
        }
    }
}

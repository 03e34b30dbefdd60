/*
 * Turns compiled shader library bytecode into a particle force field renderer attached to the
 * node's container. The bytes may arrive before or after the container. LoadBinaryData keeps any
 * non-null bytes but builds a renderer only once a container exists, and AssignContainer replays
 * the stored bytes. Evaluate does nothing; building the renderer is all this node does.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Scripting;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.Graphics.Direct3D11.Particles;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(Name = "ForceFieldScaleShader", Category = "Direct3D11", Author = "daldetro", SystemName = "flt.library.direct3d11.forcefieldscale", Header = "CodeFile")]
    [Script("HLSL", "ForceField.fx", "fx")]
    [Generator("hlsl.functiontoforcefieldscale")]
    [ShaderByteCodeType(ShaderByteCodeType.Library)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ForceFieldScaleShaderNode : IRootNodeInstance, IDisposable, IBinarySerializable
    {
        readonly SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;
        IRootNodeContainer container;
        ParticleForceFieldRenderer renderer;

        /// <summary>
        /// Kept as given, not copied; BinaryData returns this same array.
        /// </summary>
        byte[] currentByteCode;

        public ForceFieldScaleShaderNode(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            if (currentByteCode != null)
            {
                LoadBinaryData(currentByteCode);
            }
        }

        public void Evaluate()
        {
        }

        public byte[] BinaryData
        {
            get { return currentByteCode; }
        }

        public void LoadBinaryData(byte[] data)
        {
            // Null data is ignored, and the current bytes and renderer stay in place.
            if (data != null)
            {
                currentByteCode = data;

                if (container != null)
                {
                    // The old renderer is disposed and cleared before the new one is built. If
                    // construction throws, the field is null rather than pointing at a disposed
                    // renderer.
                    if (renderer != null)
                    {
                        renderer.Dispose();
                        renderer = null;
                    }

                    container.BeginBulkUpdate();
                    renderer = new ParticleForceFieldRenderer(graphicsDevice, container, data, ParticleBehaviourKind.ForceField);
                    container.EndBulkUpdate();
                }
            }
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref renderer);
        }
    }
}

/*
 * Builds a particle force field renderer from compiled shader library bytecode generated from the
 * post-integrate template. Non-null bytes are stored immediately, and a renderer is created only
 * when a container is present. AssignContainer reruns the load with the stored bytes, so the order
 * of loading and attaching does not matter. Evaluate does nothing.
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
    [RootPatchNode(Name = "PostIntegrateShader", Category = "Direct3D11", Author = "daldetro", SystemName = "flt.library.direct3d11.postintegrate", Header = "CodeFile")]
    [Script("HLSL", "ParticleEffect.fx", "fx")]
    [Generator("hlsl.functiontopostintegrate")]
    [ShaderByteCodeType(ShaderByteCodeType.Library)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PostIntegrateParticleShaderNode : IRootNodeInstance, IDisposable, IBinarySerializable
    {
        readonly SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;
        IRootNodeContainer container;
        ParticleForceFieldRenderer renderer;

        /// <summary>
        /// Not copied; BinaryData returns this same array, so changes to it are seen by callers
        /// holding it.
        /// </summary>
        byte[] currentByteCode;

        public PostIntegrateParticleShaderNode(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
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
            // Null data is ignored, keeping the current bytes and renderer.
            if (data != null)
            {
                currentByteCode = data;

                if (container != null)
                {
                    // Disposing and clearing first means that if the new renderer's constructor
                    // throws, the field is null rather than holding a disposed object.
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

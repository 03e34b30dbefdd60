/*
 * Builds a particle force field renderer from compiled shader library bytecode and attaches it to
 * the node's container. Non-null bytes are always stored, but a renderer exists only while a
 * container is assigned. AssignContainer reloads whatever bytes came in earlier, so loading and
 * attaching can happen in either order. Evaluate has no work to do.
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
    [RootPatchNode(Name = "ForceFieldShader", Category = "Direct3D11", Author = "daldetro", SystemName = "flt.library.direct3d11.forcefield", Header="CodeFile")]
    [Script("HLSL", "ForceField.fx", "fx")]
    [Generator("hlsl.functiontoforcefield")]
    [ShaderByteCodeType(ShaderByteCodeType.Library)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ForceFieldShaderNode : IRootNodeInstance, IDisposable, IBinarySerializable
    {
        readonly SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;
        IRootNodeContainer container;
        ParticleForceFieldRenderer renderer;

        /// <summary>
        /// The array passed in, not a copy; BinaryData hands the same reference back.
        /// </summary>
        byte[] currentByteCode;

        public ForceFieldShaderNode(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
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
            // A null argument is a no-op; the previous bytes and renderer are kept.
            if (data != null)
            {
                currentByteCode = data;

                if (container != null)
                {
                    // Clearing the field right after disposal means a failed rebuild leaves null
                    // instead of a disposed renderer.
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

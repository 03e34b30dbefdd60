/*
 * Creates a vertex modifier renderer from compiled shader library bytecode and attaches it to the
 * node's container. The bytes are kept whenever they are non-null. The renderer is rebuilt on
 * every load while a container exists, and AssignContainer replays the stored bytes so an earlier
 * load takes effect. Evaluate does nothing.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(Name = "VertexModifierShader", Category = "Direct3D11", Author = "daldetro", SystemName = "flt.library.direct3d11.vertexmodifier.shader", Header="CodeFile")]
    [Script("HLSL", "ModifyVertex.fx", "fx")]
    [Generator("hlsl.vertexmodifier")]
    [ShaderByteCodeType(ShaderByteCodeType.Library)]
    [ComVisible(false)]
    public class VertexModifierShaderNode : IRootNodeInstance, IDisposable, IBinarySerializable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        IRootNodeContainer container;
        VertexModifierRenderer renderer;

        /// <summary>
        /// Same array that BinaryData returns; it is never copied.
        /// </summary>
        byte[] currentByteCode;

        public VertexModifierShaderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            if (currentByteCode != null)
                LoadBinaryData(currentByteCode);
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
            // Null data leaves both the stored bytes and the renderer unchanged.
            if (data != null)
            {
                currentByteCode = data;
                if (container != null)
                {
                    // Releasing and clearing the old renderer first leaves the field null if the
                    // replacement fails to construct.
                    if (renderer != null)
                    {
                        renderer.Dispose();
                        renderer = null;
                    }

                    container.BeginBulkUpdate();
                    renderer = new VertexModifierRenderer(graphicsDevice, container, data);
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

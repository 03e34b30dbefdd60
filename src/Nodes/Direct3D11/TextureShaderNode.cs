/*
 * Graph node that runs a 2D texture shader effect and exposes its result as Texture. The bytecode
 * can arrive before or after the container; whichever of AssignContainer and LoadBinaryData runs
 * with both present builds a TextureShaderRenderer. Evaluate draws nothing itself. It queues a
 * GraphicsCommand that is tagged with this node and points at the renderer's Apply, handing the
 * work to the device's command encoder.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.TextureShaders;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(
        Name = "TextureShader",
        Category = "DX11.Texture",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.textureshader",
        Header = "CodeFile")]
    [Script("HLSL", "TextureShader.fx", "fx")]
    [ShaderByteCodeType(ShaderByteCodeType.Effect)]
    [Content("Texture", ContentAttributeType.Texture)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TextureShaderNode : IRootNodeInstance, System.IDisposable, IBinarySerializable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;

        IRootNodeContainer container;

        TextureShaderRenderer renderer;
        byte[] currentByteCode;

        public TextureShaderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public Texture2dReadView Texture
        {
            // Reads through the renderer, so bytecode and a container must both have been supplied
            // first.
            get { return this.renderer.textureOutput.Value; }
        }

        #region Root container

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            if (currentByteCode != null)
            {
                // Builds the renderer when the bytecode arrived before the container.
                this.renderer = new TextureShaderRenderer(this.graphicsDevice, this.container, currentByteCode);
            }
        }

        #endregion Root container

        #region Evaluate

        public void Evaluate()
        {
            if (renderer != null)
            {
                // Task holds the renderer's Apply as a delegate, so the queued work is bound to
                // the renderer that exists at the moment of the push.
                var command = new GraphicsCommand();

                // Id and Name tag the command with this node's unique id and title.
                command.Id = this.container.UniqueId;
                command.Name = this.container.Title.Value;
                command.Task = this.renderer.Apply;

                this.graphicsDevice.CommandEncoder.PushCommand(ref command);
            }
        }

        #endregion Evaluate

        #region BinaryData
        public byte[] BinaryData
        {
            get { return currentByteCode; }
        }

        public void LoadBinaryData(byte[] data)
        {
            if (data != null)
            {
                currentByteCode = data;

                if (renderer != null)
                {
                    // The previous renderer is disposed even when no container is set, which
                    // leaves renderer null until AssignContainer runs.
                    renderer.Dispose();
                    renderer = null;
                }

                // With no container yet, only the bytes are kept for AssignContainer to use.
                if (container != null)
                {
                    container.BeginBulkUpdate();
                    renderer = new TextureShaderRenderer(graphicsDevice, container, data);
                    container.EndBulkUpdate();
                }
            }
        }
        #endregion BinaryData

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref renderer);
        }
    }
}

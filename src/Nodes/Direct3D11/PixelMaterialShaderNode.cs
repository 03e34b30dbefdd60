/*
 * Creates a pixel material renderer from compiled pixel shader bytecode and binds it to the node's
 * container. Bytes can come before the container: they are stored, and AssignContainer loads them
 * again once a container exists. Each new load replaces the previous renderer. Evaluate does
 * nothing.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Scripting;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.API;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.LayerShaders;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(Name="PixelMaterialShader", Category="Direct3D11", Author="daldetro", SystemName="flt.library.direct3d11.pixelmaterial2", Header="CodeFile")]
    [Script("HLSL", "PixelMaterial.fx", "fx")]
    [ShaderByteCodeType(ShaderByteCodeType.PixelShader)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PixelMaterialShaderNode : IRootNodeInstance, IDisposable, IBinarySerializable
    {
        readonly SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;
        IRootNodeContainer container;
        PixelMaterialRenderer renderer;

        /// <summary>
        /// The exact array given to LoadBinaryData, and the value BinaryData returns.
        /// </summary>
        byte[] currentByteCode;

        public PixelMaterialShaderNode(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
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
            // Null input changes nothing.
            if (data != null)
            {
                currentByteCode = data;

                if (container != null)
                {
                    // The previous renderer is released before a new one is made, so a failed
                    // construction leaves the field null.
                    if (renderer != null)
                    {
                        renderer.Dispose();
                        renderer = null;
                    }

                    container.BeginBulkUpdate();
                    renderer = new PixelMaterialRenderer(graphicsDevice, container, data);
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

/*
 * Builds a volume shader renderer from compiled effect bytecode. On every Evaluate it queues that
 * renderer's Apply as a graphics command, tagged with the container's unique id and current title.
 * Loading new bytes disposes the old renderer even when no container is assigned, so nothing is
 * queued until AssignContainer builds a renderer again from the stored bytes.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Scripting;
using SeldaVik.Graphics.Direct3D11.VolumeShaders;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(Name = "VolumeShader", Category = "DX11.Texture", Author = "daldetro", SystemName = "flt.library.direct3d11.volumeshader", Header = "CodeFile")]
    [Script("HLSL", "VolumeShader.fx", "fx")]
    [ShaderByteCodeType(ShaderByteCodeType.Effect)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class VolumeShaderNode : IRootNodeInstance, IDisposable, IBinarySerializable
    {
        readonly SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;
        IRootNodeContainer container;
        VolumeShaderRenderer renderer;

        byte[] currentByteCode;

        public VolumeShaderNode(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            if (currentByteCode != null)
            {
                // Built directly here, with no bulk update around it.
                renderer = new VolumeShaderRenderer(graphicsDevice, this.container, currentByteCode);
            }
        }

        public void Evaluate()
        {
            // With no bytes loaded or no container yet, renderer is null and nothing is queued.
            if (renderer != null)
            {
                // The title is read at every evaluation, so after a rename the next command
                // carries the new name.
                var cmd = new GraphicsCommand()
                {
                    Id = container.UniqueId,
                    Name = container.Title.Value,
                    Task = renderer.Apply
                };
                graphicsDevice.CommandEncoder.PushCommand(ref cmd);
            }
        }

        public byte[] BinaryData
        {
            get { return currentByteCode; }
        }

        public void LoadBinaryData(byte[] data)
        {
            if (data != null)
            {
                currentByteCode = data;
                // Disposal happens before the container check, so bytes loaded while no container
                // is assigned still drop the old renderer.
                if (renderer != null)
                {
                    renderer.Dispose();
                    renderer = null;
                }
                if (container != null)
                {
                    container.BeginBulkUpdate();
                    renderer = new VolumeShaderRenderer(graphicsDevice, container, data);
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

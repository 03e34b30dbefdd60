/*
 * Owns a TextureShaderGraphHost built from the most recent shader graph bytes and drives it on
 * every evaluation. The container and the bytes can arrive in either order, and whichever comes
 * second triggers construction. When new bytes arrive, the old host is disposed first, releasing
 * its render target and shader resources before the replacement registers its sinks and output.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.ShaderGraph.Hosts;

namespace SeldaVik.Runtime.ShaderGraph.Nodes
{
    public class TextureShaderPatchNodeInstance : IRootNodeInstance, System.IDisposable, IBinarySerializable
    {
        IRootNodeContainer container;
        Direct3D11GraphicsDevice graphicsDevice;
        TextureShaderGraphHost host;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            // Covers the order where bytes were loaded before any container existed.
            if (currentByteCode != null)
            {
                host = new TextureShaderGraphHost(graphicsDevice, container, currentByteCode);
            }
        }

        byte[] currentByteCode;
        public void LoadBinaryData(byte[] data)
        {
            if (data != null)
            {
                // The bytes are kept so that a container assigned later can still build the host;
                // null data is ignored and leaves the current host in place.
                currentByteCode = data;
                if (host != null)
                {
                    host.Dispose();
                    host = null;
                }
                if (container != null)
                {
                    // Host construction creates sinks and an output on the container, so it runs
                    // inside a bulk update.
                    container.BeginBulkUpdate();
                    host = new TextureShaderGraphHost(graphicsDevice, container, currentByteCode);
                    container.EndBulkUpdate();
                }
            }
        }

        public byte[] BinaryData
        {
            get
            {
                return new byte[0];
            }
        }

        public TextureShaderPatchNodeInstance(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref host);
        }

        public void Evaluate()
        {
            // host exists only once both a container and bytes have been supplied; each call
            // re-renders the texture.
            host.Evaluate();
        }
    }
}

/*
 * Owns a GBufferMaterialShaderGraphHost built from the most recent shader graph bytes. The host
 * needs both a container and bytes, and these can arrive in either order. AssignContainer builds
 * the host if the bytes came first. LoadBinaryData builds it if the container came first,
 * disposing any existing host before that. Evaluate has nothing to do, because the host publishes
 * itself as the output when it is created.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.ShaderGraph.Hosts;

namespace SeldaVik.Runtime.ShaderGraph.Nodes
{
    public class GBUfferShaderPatchNodeInstance : IRootNodeInstance, System.IDisposable, IBinarySerializable
    {
        IRootNodeContainer container;
        Direct3D11GraphicsDevice graphicsDevice;
        GBufferMaterialShaderGraphHost host;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            // Covers the order where bytes were loaded before any container existed.
            if (currentByteCode != null)
            {
                host = new GBufferMaterialShaderGraphHost(graphicsDevice, container, currentByteCode);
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
                    // Host construction registers parameters and an output on the container, so it
                    // runs inside a bulk update.
                    container.BeginBulkUpdate();
                    host = new GBufferMaterialShaderGraphHost(graphicsDevice, container, currentByteCode);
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

        public GBUfferShaderPatchNodeInstance(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref host);
        }

        /// <summary>
        /// Per-frame work happens through the host's pixel material calls, not here.
        /// </summary>
        public void Evaluate()
        {
        }
    }
}

/*
 * Node instance that keeps shader-graph byte code and a container, and builds a
 * GeometryVertexSourceGraphHost once both are present. The two inputs may arrive in either order.
 * The host is created by whichever of AssignContainer or LoadBinaryData supplies the second one.
 * New byte code replaces any existing host.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.ShaderGraph.Hosts;
using SharpDX;

namespace SeldaVik.Runtime.ShaderGraph.Nodes
{
    public class GeometryVertexSourceNodeInstance : IRootNodeInstance, System.IDisposable, IBinarySerializable
    {
        private IRootNodeContainer container;
        private Direct3D11GraphicsDevice graphicsDevice;
        GeometryVertexSourceGraphHost host;
        byte[] currentByteCode;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // Covers byte code loaded before the container was assigned.
            if (currentByteCode != null)
                host = new GeometryVertexSourceGraphHost(graphicsDevice, container, currentByteCode);
        }

        public void LoadBinaryData(byte[] data)
        {
            if (data != null)
            {
                // Null data is ignored and leaves the current byte code and host in place.
                currentByteCode = data;

                if (host != null)
                {
                    host.Dispose();
                    host = null;
                }
                if (container != null)
                {
                    // Host creation is wrapped in a bulk update on the container.
                    container.BeginBulkUpdate();
                    host = new GeometryVertexSourceGraphHost(graphicsDevice, container, currentByteCode);
                    container.EndBulkUpdate();
                }
            }
        }

        public byte[] BinaryData
        {
            // Serialization always yields an empty array, so loaded byte code is not written back.
            get { return new byte[0]; }
        }

        public GeometryVertexSourceNodeInstance(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref host);
        }

        public void Evaluate() { }
    }
}

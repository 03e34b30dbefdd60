/*
 * Graph node that runs HLSL library bytecode through a ShaderWhereComputeRenderer built from the
 * bytes that LoadBinaryData receives. LoadBinaryData reads the container without checking it, so
 * AssignContainer has to run first. It disposes any earlier renderer and builds the new one inside
 * a bulk update. Evaluate calls Process on the current renderer, so bytecode has to be loaded
 * before it.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;


using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.API;
using SeldaVik.Graph;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.TextureShaders;
using SeldaVik.Graphics.Direct3D11.ComputeShaders;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(
        Name = "WhereFunction",
        Category = "Direct3D11",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.wherefunction",
        Header = "CodeFile")]
    [Script("HLSL", "WhereFunction.fx", "fx")]
    [Generator("hlsl.functiontowhere")]
    [ShaderByteCodeType(ShaderByteCodeType.Library)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class WhereFunctionNode : IRootNodeInstance, System.IDisposable
    {
        #region Constructor
        readonly Direct3D11GraphicsDevice graphicsDevice;

        public WhereFunctionNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }
        #endregion Constructor

        #region Root container
        IRootNodeContainer container;
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
        }
        #endregion Root container

        #region Evaluate
        ShaderWhereComputeRenderer renderer;
        public void Evaluate()
        {
            // renderer is null until LoadBinaryData runs, so Evaluate has to follow it.
            renderer.Process();
        }
        #endregion Evaluate

        #region BinaryData
        byte[] currentByteCode;
        public byte[] BinaryData
        {
            get { return currentByteCode; }
        }

        public void LoadBinaryData(byte[] data)
        {
            if (data != null)
            {
                currentByteCode = data;

                // Disposing before rebuilding keeps only one renderer alive for each node.
                if (renderer != null)
                {
                    renderer.Dispose();
                    renderer = null;
                }

                // Container changes made while the renderer is built are grouped into one bulk
                // update.
                container.BeginBulkUpdate();
                renderer = new ShaderWhereComputeRenderer(graphicsDevice, container, data);
                container.EndBulkUpdate();
            }
        }
        #endregion BinaryData

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref renderer);
        }
    }
}

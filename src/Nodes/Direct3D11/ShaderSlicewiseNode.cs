/*
 * Graph node that runs HLSL library bytecode through a ShaderSlicewiseComputeRenderer.
 * LoadBinaryData uses the container without checking it, so AssignContainer has to run first. It
 * disposes any earlier renderer and builds a new one from the bytes inside a bulk update. Evaluate
 * then calls Process on that renderer. The attributes register the script template, a generator
 * and the library bytecode type.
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
        Name = "SlicewiseShader",
        Category = "Direct3D11",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.renderlayerslicewiseshader",
        Header = "CodeFile")]
    [Script("HLSL", "SlicewiseFunction.fx", "fx")]
    [Generator("hlsl.functiontoslicewise")]
    [ShaderByteCodeType(ShaderByteCodeType.Library)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ShaderSlicewiseNode : IRootNodeInstance, System.IDisposable, IBinarySerializable
    {
        #region Constructor
        readonly Direct3D11GraphicsDevice graphicsDevice;

        public ShaderSlicewiseNode(Direct3D11GraphicsDevice graphicsDevice)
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
        ShaderSlicewiseComputeRenderer renderer;
        public void Evaluate()
        {
            // renderer stays null until LoadBinaryData has run, so this call has to come after it.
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

                // The old renderer is released before the new one is built, so this node never
                // holds two renderers at once.
                if (renderer != null)
                {
                    renderer.Dispose();
                    renderer = null;
                }

                // Building the renderer inside a bulk update groups any container changes made
                // while it is constructed.
                container.BeginBulkUpdate();
                renderer = new ShaderSlicewiseComputeRenderer(graphicsDevice, container, data);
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

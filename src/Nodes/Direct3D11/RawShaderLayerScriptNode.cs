/*
 * Declares a raw HLSL script node based on template.fx. When it gets a container, it adds a string
 * parameter named Path, marked as a file; evaluation and disposal do nothing.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(Name = "RawShader", Category = "DX11", SubCategory = "Script", Author = "daldetro", SystemName = "flt.spreadflow.direct3d11.layer.rawshaderscript", Header = "CodeFile")]
    [Script("RawHLSL", "template.fx", "fx")]
    [ComVisible(false)]
    public class RawShaderLayerScriptNode : IRootNodeInstance, IDisposable
    {
        IRootNodeContainer container;
        INodeParameter<string> file;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // Created with an empty default each time a container is assigned.
            file = container.CreateParameter<string>("Path", "")
                .SetStringType(StringType.File);
        }

        public void Evaluate()
        {

        }

        public void Dispose()
        {

        }
    }
}

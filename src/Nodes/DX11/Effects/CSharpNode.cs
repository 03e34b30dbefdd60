/*
 * Hosts a graph node whose behavior comes from a compiled assembly supplied as bytes.
 * LoadBinaryData stores the bytes and reloads them once a container exists. AssignContainer loads
 * the assembly and asks the instance provider for an instance of each exported type that
 * implements IRootNodeInstance. It then disposes the previous inner instance and gives the new one
 * the container. Evaluate and Dispose forward to that inner instance, so the node does nothing
 * until both bytes and a container are present.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Reflection;
using SeldaVik.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Scripting;


namespace SeldaVik.Nodes.DX11.Effects
{
    [RootPatchNode(
        Name = "CSharp",
        Category = "Script",
        Author = "daldetro",
        SystemName = "flt.library.scripting.csharp",
        Header = "CodeFile")]
    [Script("CSharp", "CSharpRootNodeScript.cs", "cs")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CSharpNode : IRootNodeInstance, IDisposable
    {
        IRootNodeContainer container;

        byte[] currentByteCode;

        INodeInstanceProvider nodeInstanceProvider;
        IRootNodeInstance innerInstance;

        public CSharpNode(INodeInstanceProvider nodeInstanceProvider)
        {
            this.nodeInstanceProvider = nodeInstanceProvider;
        }

        #region Root container

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            if (currentByteCode != null)
            {
                var types = Assembly.Load(currentByteCode).GetExportedTypes();
                for (int i = 0, c = types.Length; i < c; i++)
                {
                    Type type = types[i];
                    // If several exported types match, each one replaces the one before it and the
                    // last one wins.
                    if (typeof(IRootNodeInstance).IsAssignableFrom(type))
                    {
                        object instance = this.nodeInstanceProvider.GetInstance(container.UniqueId, type);
                        // The old inner instance is disposed before the field is overwritten, so
                        // only the newest one stays alive.
                        SeldaVik.Core.Utilities.DisposeIfNeeded(innerInstance);
                        innerInstance = (IRootNodeInstance)instance;
                        innerInstance.AssignContainer(container);
                    }
                }
            }
        }

        #endregion Root container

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
                // Without a container the bytes are only kept, and AssignContainer picks them up
                // later.
                if (container != null)
                {
                    // The reload runs between BeginBulkUpdate and EndBulkUpdate, so any container
                    // changes made while reassigning are grouped into one update.
                    container.BeginBulkUpdate();
                    this.AssignContainer(container);
                    container.EndBulkUpdate();
                }
            }
        }
        #endregion BinaryData

        public void Dispose()
        {
            SeldaVik.Core.Utilities.DisposeIfNeeded(this.innerInstance);
        }

        public void Evaluate()
        {
            // Nothing runs until an assembly with a matching type has been loaded.
            if (this.innerInstance != null)
                this.innerInstance.Evaluate();
        }
    }
}

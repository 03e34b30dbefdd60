/*
 * Exposes a compiled shader library function as a graph node output of type TOutput. The function
 * object comes from TextContent, by creating a TOutput from a name, or from AttachFunction. The
 * compiled library bytes come from LoadBinaryData. Once both a container and bytes are present,
 * Process reflects the named function, wraps the container in a ShaderFunctionContainer with the
 * function's reserved names, and attaches it to the function. The function is then published
 * through the "Output" data source.
 */
using System;
using SeldaVik.API;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11.Functional;

namespace SeldaVik.Nodes.Direct3D11
{
    [ClosedGeneric()]
    public class ShaderFunctionNode<TOutput> : IShaderFunctionNode, IRootNodeInstance, IBinarySerializable, ITextSerializableContent
        where TOutput : IShaderFunction
    {
        /// <summary>
        /// This step needs binaryData, function and container to be set. It looks up the reflection
        /// data by the function's name inside the library bytes.
        /// </summary>
        private void Process()
        {
            var reflResult = SeldaVik.Core.D3DCompiler.Reflection.ShaderReflectionBuilder.ReflectLibraryFunctionByName(binaryData, function.Name);
            // make a new function container, inject the needed params into the container
            functionContainer = new ShaderFunctionContainer(container, reflResult, function.ReservedVariableNames);

            // inject the container to the function instance
            function.AttachContainer(functionContainer, reflResult);
        }

        #region IBinarySerializable
        public byte[] BinaryData
        {
            get
            {
                return binaryData;
            }
        }

        /// <summary>
        /// If a container is already assigned, the bytes are processed right away and the output is
        /// recreated inside a bulk update. Otherwise the bytes are only stored until
        /// AssignContainer runs.
        /// </summary>
        public void LoadBinaryData(byte[] data)
        {
            binaryData = data;
            if (container != null)
            {
                container.BeginBulkUpdate();
                Process();
                output = container.CreateDataSource<TOutput>(new PropertyMetadata("Output"));
                output.Value = function;
                container.EndBulkUpdate();
            }
        }
        #endregion

        #region ITextSerializable
        public string TextContent
        {
            get { return function.Name; }
            // Creates the function only once, passing the name and a null second constructor
            // argument. Later assignments leave the existing function and its name unchanged.
            set {
                if (function == null)
                {
                    function = (TOutput)Activator.CreateInstance(typeof(TOutput), new object[] { value, null });
                }
            }
        }
        #endregion

        #region
        /// <summary>
        /// The cast throws InvalidCastException if the function is not a TOutput.
        /// </summary>
        public void AttachFunction(IShaderFunction function)
        {
            this.function = (TOutput)function;
        }
        #endregion

        #region IRootNodeInstance
        /// <summary>
        /// Process runs here only if binary data arrived first. Either way, the output is created
        /// and set to the current function.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // process the binary data if exists
            if (binaryData != null)
            {
                Process();
            }

            output = container.CreateDataSource<TOutput>(new PropertyMetadata("Output"));
            output.Value = function;
        }
        #endregion

        #region IIONodeInstance
        /// <summary>
        /// All work happens while loading and assigning, so evaluation has nothing to do.
        /// </summary>
        public void Evaluate()
        {
            //supposed to be empty
            return;
        }
        #endregion

        /// <summary>
        /// Stays null until LoadBinaryData, and Process is skipped while it is null.
        /// </summary>
        private byte[] binaryData = null;
        private ShaderFunctionContainer functionContainer = null;

        private IRootNodeContainer container;
        private IDataSource<TOutput> output;
        private TOutput function;
    }
}

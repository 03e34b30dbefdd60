/*
 * Holds the compute shader that builds the 3D linked-list grid, handed out through Structured()
 * and Raw(); LinkedList3dBuilder dispatches the one from Structured().
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection("Linkes list spatial grid")]
    [ComVisible(false)]
    public class LinkedListShaders : IDisposable
    {
        [ShaderDescriptor("/fx/algorithms//linkedlist/BuildLinkedList3d.fx", "CS", ShaderByteCodeType.ComputeShader)] private ComputeShaderResource build3dStructured;
        [ShaderDescriptor("/fx/algorithms//linkedlist/BuildLinkedList3d.fx", "CS", ShaderByteCodeType.ComputeShader)] private ComputeShaderResource build3dRaw;

        public ComputeShaderResource Structured()
        {
            return build3dStructured; 
        }

        public ComputeShaderResource Raw()
        {
            return build3dRaw;
        }

        /// <summary>
        /// Releases both compute shader fields through Utilities.SafeDispose.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.build3dStructured);
            Utilities.SafeDispose(ref this.build3dRaw);
        }


    }
}

/*
 * Wraps a ShaderBuilder with an in-memory cache of descriptor and bytecode pairs. GetByteCode
 * first scans the stored pairs for a descriptor that IsEqual reports as matching and returns its
 * bytecode. Only on a miss does it compile through the wrapped builder and append the new pair.
 * Clear drops every pair so later requests compile again, and path resolution goes straight to the
 * wrapped builder.
 */
using SeldaVik.Core.Graphics;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace SeldaVik.Core.D3DCompiler
{
    /// <summary>
    /// A cached ShaderByteCodeBuilder that stores compiles shader bytecode in-memory
    /// </summary>
    [ComVisible(false)]  
    public class MemoryCachedShaderBuilder : IShaderByteCodeBuilder
    {
        private ShaderBuilder shaderBuilder;
        /// <summary>
        /// The capacity of 32 only presizes the list; entries keep being appended past that and
        /// none are ever evicted except by Clear.
        /// </summary>
        private List<ShaderCacheElement> descriptorList = new List<ShaderCacheElement>(32);

        public MemoryCachedShaderBuilder(ShaderBuilder shaderBuilder)
        {
            if(shaderBuilder == null) throw new ArgumentNullException(nameof(shaderBuilder));
            this.shaderBuilder = shaderBuilder;
        }

        private class ShaderCacheElement
        {
            public readonly ShaderDescriptor descriptor;
            public readonly ShaderByteCode bytecode;

            public ShaderCacheElement(ShaderDescriptor descriptor, ShaderByteCode bytecode)
            {
                this.descriptor = descriptor;
                this.bytecode = bytecode;
            }
        }

        public void Clear()
        {
            this.descriptorList.Clear();
        }

        /// <inheritdoc />
        public ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor)
        {
            // A linear search: each lookup costs one IsEqual per cached entry, so with 10 entries
            // a miss runs 10 comparisons before compiling.
            for (int i = 0; i < descriptorList.Count; ++i)
            {
                if (descriptorList[i].descriptor.IsEqual(shaderDescriptor))
                {
                    return descriptorList[i].bytecode;
                }
            }
            // If the wrapped compile throws, nothing is added to the list, so a later call for the
            // same descriptor tries the compile again.
            var compiledCode = this.shaderBuilder.GetByteCode(shaderDescriptor);
            var elem = new ShaderCacheElement(shaderDescriptor, compiledCode);
            descriptorList.Add(elem);
            return compiledCode;
        }

        public string ResolveShaderPath(ShaderDescriptor shaderDescriptor)
        {
            return this.shaderBuilder.ResolveShaderPath(shaderDescriptor);
        }
    }
}

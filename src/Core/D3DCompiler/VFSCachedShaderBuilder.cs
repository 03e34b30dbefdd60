/*
 * Wraps a ShaderBuilder with a disk cache in cacheFileSystem: byte code files live under
 * /bytecode/ and an index of descriptors, file names and source write times lives in /files.json.
 * The constructor loads that index and every listed byte code file into descriptorList.
 * GetByteCode serves a matching fresh entry, or otherwise compiles through shaderBuilder, writes
 * the byte code and rewrites the whole index. The index text is produced and parsed by delegates
 * the caller supplies.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.D3DCompiler
{
    [ComVisible(false)]
    public class VFSCachedShaderBuilder : IShaderByteCodeBuilder
    {
        ShaderBuilder shaderBuilder;
        IFileSystem cacheFileSystem;
        private readonly ILogger logger;
        /// <summary>
        /// Searched linearly by descriptor equality; a stale entry is replaced in place, so its
        /// cache file name stays the same across recompiles.
        /// </summary>
        public List<ShaderCacheElement> descriptorList;
        /// <summary>
        /// Turns the cache entries into the index text for /files.json; GetByteCode passes false as
        /// the second argument.
        /// </summary>
        public Func<List<ShaderCacheDTO>, bool, string> serializeAction;

        /// <summary>
        /// One cached shader: its file name under /bytecode/, the descriptor it was built from, its
        /// byte code, and the source write time recorded when it was compiled.
        /// </summary>
        public class ShaderCacheElement
        {
            public readonly string compiledEffectPath;
            public readonly ShaderDescriptor descriptor;
            public readonly ShaderByteCode bytecode;
            public readonly DateTime LastWriteTime;

            public bool IsInUse;

            public ShaderCacheElement(string compiledEffectPath, ShaderDescriptor descriptor, ShaderByteCode bytecode, DateTime lastWriteTime)
            {
                this.compiledEffectPath = compiledEffectPath;
                this.descriptor = descriptor;
                this.bytecode = bytecode;
                this.LastWriteTime = lastWriteTime;
                this.IsInUse = false;
            }

            /// <summary>
            /// Builds the serializable record without the byte code, which is stored as a separate
            /// file.
            /// </summary>
            public ShaderCacheDTO ToElement()
            {
                ShaderCacheDTO element = new ShaderCacheDTO();

                element.CompiledEffectPath = this.compiledEffectPath;
                element.Defines = this.descriptor.Defines;
                element.EntryPoint = this.descriptor.EntryPoint;
                element.Path = this.descriptor.Path;
                element.ShaderType = this.descriptor.ShaderType;
                element.LastWriteTime = this.LastWriteTime;

                return element;
            }
        }

        public class ShaderCacheDTO
        {
            public string CompiledEffectPath;
            public string Path;
            public ShaderByteCodeType ShaderType;
            public string EntryPoint;
            public ShaderMacro[] Defines;
            public DateTime LastWriteTime;

            public ShaderCacheDTO()
            {
            }

        }

        public string ResolveShaderPath(ShaderDescriptor shaderDescriptor)
        {
            return shaderBuilder.ResolveShaderPath(shaderDescriptor);
        }

        public VFSCachedShaderBuilder(ILogger logger, IFileSystem cacheFileSystem, ShaderBuilder shaderBuilder, Func<List<ShaderCacheDTO>, bool, string> serializeAction, Func<string, List<ShaderCacheDTO>> deSerializeAction)
        {
            // The list is created before the argument checks; cacheFileSystem is not checked and
            // is used at once.
            descriptorList = new List<ShaderCacheElement>(32);

            if (shaderBuilder == null)
            {
                throw new ArgumentNullException("shaderBuilder");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            this.shaderBuilder = shaderBuilder;
            this.cacheFileSystem = cacheFileSystem;

            this.serializeAction = serializeAction;

            this.logger = logger;

            // With no index file the cache starts empty; otherwise every listed byte code file is
            // read eagerly, and a missing file makes the constructor throw.
            if (cacheFileSystem.FileExists("/files.json"))
            {
                var json = cacheFileSystem.ReadAllText("/files.json");

                foreach (var item in deSerializeAction(json))
                {
                    var byteCodePath = "/bytecode/" + item.CompiledEffectPath;
                    var byteCodeData = cacheFileSystem.ReadAllBytes(byteCodePath);
                    descriptorList.Add(new ShaderCacheElement(item.CompiledEffectPath, new ShaderDescriptor(item.Path, item.ShaderType, item.EntryPoint, item.Defines), new ShaderByteCode(item.ShaderType, byteCodeData), item.LastWriteTime));

                }


            }


        }



        /// <summary>
        /// Forgets the in-memory entries only; the files in cacheFileSystem are left as they are.
        /// </summary>
        public void Clear()
        {
            descriptorList.Clear();
        }

        /// <summary>
        /// Finds the first entry whose descriptor equals the request. A fresh entry with byte code
        /// is returned at once. A stale entry, or one without byte code, sets findIndex, and the
        /// shader is then compiled, written and indexed; null is returned if that fails.
        /// </summary>
        public ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor)
        {
            int findIndex = -1;
            for (int i = 0; i < descriptorList.Count; ++i)
            {
                if (descriptorList[i].descriptor.IsEqual(shaderDescriptor))
                {
                    // Example: recorded time T and source written at T plus five minutes, so the
                    // entry is stale and is recompiled under its existing file name.
                    if (shaderBuilder.GetLastWriteTime(shaderDescriptor) > descriptorList[i].LastWriteTime)
                    {
                        findIndex = i;

                        logger.Log(NotificationSeverity.Info, "Found more recent version of shader, recompiling : " + shaderDescriptor.Path);
                        break;
                    }


                    if (descriptorList[i].bytecode == null)
                    {
                        findIndex = i;

                        break;
                    }

                    descriptorList[i].IsInUse = true;

                    return descriptorList[i].bytecode;
                }
            }

            // Restores the entry's byte code from its cache file before compiling, so the entry
            // still has byte code if the compile below throws.
            if(findIndex > -1 && descriptorList[findIndex].bytecode == null)
            {
                var existing = descriptorList[findIndex];

                var byteCodePath = "/bytecode/" + existing.compiledEffectPath;
                var byteCodeData = cacheFileSystem.ReadAllBytes(byteCodePath);
                descriptorList[findIndex] = new ShaderCacheElement(existing.compiledEffectPath, existing.descriptor, new ShaderByteCode(existing.descriptor.ShaderType, byteCodeData), existing.LastWriteTime);
            }

            // Descriptor doesn't exist, compile it
            try
            {
                // Any exception from compiling or writing the cache is logged and gives a null
                // result; the list entry may already be replaced when a later write fails.
                var cachedByteCode = shaderBuilder.GetByteCode(shaderDescriptor);
                var guid = Guid.NewGuid();
                // New entries get a random name such as a GUID followed by .fxc; a stale entry
                // keeps its old name, so the new byte code overwrites its old file.
                var cacheFileName = guid.ToString() + ".fxc";

                if (findIndex != -1)
                {
                    cacheFileName = descriptorList[findIndex].compiledEffectPath;
                }

                // The write time is stored with the entry, and the next lookup compares the source
                // against it.
                var lastWriteSource = shaderBuilder.GetLastWriteTime(shaderDescriptor);

                var cacheElement = new ShaderCacheElement(cacheFileName, shaderDescriptor, cachedByteCode, lastWriteSource);

                cacheElement.IsInUse = true;

                if (findIndex == -1)
                {
                    descriptorList.Add(cacheElement);
                }
                else
                {
                    descriptorList[findIndex] = cacheElement;
                }


                if (!cacheFileSystem.DirectoryExists("/bytecode/"))
                {
                    cacheFileSystem.CreateDirectory("/bytecode/");
                }


                cacheFileSystem.WriteAllBytes("/bytecode/" + cacheFileName, cachedByteCode.Data);

                // The whole index is rewritten after every compile, not just the changed entry.
                var serialized = serializeAction(descriptorList.Select(dl => dl.ToElement()).ToList(), false);

                cacheFileSystem.WriteAllText("/files.json", serialized);

                return cachedByteCode;
            }
            catch (Exception e)
            {
                logger.Log(NotificationSeverity.Error, "Failed to compile shader");
                logger.Log(NotificationSeverity.Error, e.Message);
            }

            return null;
        }
    }
}

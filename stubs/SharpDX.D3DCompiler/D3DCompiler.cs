// Stand-in for SharpDX.D3DCompiler 4.0.1, which no package registry serves. It holds only the
// members the player calls. Compiling goes to D3DCompile of Windows' d3dcompiler_47.dll, as the
// original does. ShaderReflection only carries the bytecode.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
    public enum IncludeType
    {
        Local = 0,
        System = 1,
    }

    [Flags]
    public enum ShaderFlags
    {
        None = 0,
        OptimizationLevel3 = 1 << 15,
    }

    [Flags]
    public enum EffectFlags
    {
        None = 0,
    }

    /// <summary>
    /// Opens and closes the files named by #include while compiling.
    /// </summary>
    public interface Include : ICallbackable
    {
        Stream Open(IncludeType type, string fileName, Stream parentStream);
        void Close(Stream stream);
    }

    public class ShaderBytecode : IDisposable
    {
        public ShaderBytecode(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }

        public static CompilationResult Compile(string shaderSource, string profile, ShaderFlags shaderFlags, EffectFlags effectFlags, ShaderMacro[] defines, Include include)
        {
            return Compile(shaderSource, null, profile, shaderFlags, effectFlags, defines, include);
        }

        public static CompilationResult Compile(string shaderSource, string entryPoint, string profile, ShaderFlags shaderFlags, EffectFlags effectFlags, ShaderMacro[] defines, Include include)
        {
            var source = System.Text.Encoding.ASCII.GetBytes(shaderSource);
            var allocated = new List<IntPtr>();
            var nativeInclude = include == null ? null : new NativeInclude(include);
            try
            {
                var definesPtr = IntPtr.Zero;
                if (defines != null && defines.Length > 0)
                {
                    definesPtr = Marshal.AllocHGlobal(IntPtr.Size * 2 * (defines.Length + 1));
                    allocated.Add(definesPtr);
                    for (int i = 0; i <= defines.Length; i++)
                    {
                        var name = i < defines.Length ? Marshal.StringToHGlobalAnsi(defines[i].Name) : IntPtr.Zero;
                        var definition = i < defines.Length ? Marshal.StringToHGlobalAnsi(defines[i].Definition ?? "") : IntPtr.Zero;
                        allocated.Add(name);
                        allocated.Add(definition);
                        Marshal.WriteIntPtr(definesPtr, IntPtr.Size * 2 * i, name);
                        Marshal.WriteIntPtr(definesPtr, IntPtr.Size * (2 * i + 1), definition);
                    }
                }

                IntPtr code, errors;
                var result = D3DCompile(source, (IntPtr)source.Length, "unknown", definesPtr, nativeInclude == null ? IntPtr.Zero : nativeInclude.Pointer,
                    entryPoint, profile, (int)shaderFlags, (int)effectFlags, out code, out errors);
                // A failed compile comes back here as a result with HasErrors set and the
                // compiler's message. SharpDX's own Compile throws a CompilationException by
                // default instead.
                return new CompilationResult(code == IntPtr.Zero ? null : new ShaderBytecode(ReadBlob(code)), result, errors == IntPtr.Zero ? null : System.Text.Encoding.ASCII.GetString(ReadBlob(errors)).TrimEnd('\0'));
            }
            finally
            {
                foreach (var ptr in allocated)
                {
                    if (ptr != IntPtr.Zero) Marshal.FreeHGlobal(ptr);
                }
                if (nativeInclude != null) nativeInclude.Dispose();
            }
        }

        /// <summary>
        /// Dispose does nothing here, since the bytecode is a managed array. SharpDX's
        /// ShaderBytecode frees the native memory or blob it holds.
        /// </summary>
        public void Dispose()
        {
        }

        private delegate IntPtr BlobPointer(IntPtr blob);
        private delegate int ReleaseBlob(IntPtr blob);

        /// <summary>
        /// Copies an ID3DBlob out and releases it: vtable slots 2 (Release), 3 (GetBufferPointer), 4 (GetBufferSize).
        /// </summary>
        private static byte[] ReadBlob(IntPtr blob)
        {
            var vtable = Marshal.ReadIntPtr(blob);
            var pointer = Marshal.GetDelegateForFunctionPointer<BlobPointer>(Marshal.ReadIntPtr(vtable, 3 * IntPtr.Size))(blob);
            var size = Marshal.GetDelegateForFunctionPointer<BlobPointer>(Marshal.ReadIntPtr(vtable, 4 * IntPtr.Size))(blob);
            var data = new byte[(long)size];
            Marshal.Copy(pointer, data, 0, data.Length);
            Marshal.GetDelegateForFunctionPointer<ReleaseBlob>(Marshal.ReadIntPtr(vtable, 2 * IntPtr.Size))(blob);
            return data;
        }

        [DllImport("d3dcompiler_47.dll", CharSet = CharSet.Ansi)]
        private static extern int D3DCompile(byte[] srcData, IntPtr srcDataSize, string sourceName, IntPtr defines, IntPtr include,
            string entryPoint, string target, int flags1, int flags2, out IntPtr code, out IntPtr errorMsgs);
    }

    /// <summary>
    /// Holds the bytecode to reflect; reading it is left to the caller.
    /// </summary>
    public class ShaderReflection : IDisposable
    {
        public ShaderReflection(byte[] shaderBytecode)
        {
            Bytecode = shaderBytecode;
        }

        public byte[] Bytecode { get; private set; }

        public void Dispose()
        {
        }
    }

    public class CompilationResult
    {
        public CompilationResult(ShaderBytecode bytecode, Result resultCode, string message)
        {
            Bytecode = bytecode;
            ResultCode = resultCode;
            Message = message;
        }

        public ShaderBytecode Bytecode { get; private set; }
        public Result ResultCode { get; private set; }
        public string Message { get; private set; }
        public bool HasErrors { get { return ResultCode.Failure; } }
    }

    /// <summary>
    /// An ID3DInclude for the native compiler: a two-slot vtable (Open, Close) calling the managed Include.
    /// </summary>
    internal sealed class NativeInclude : IDisposable
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int OpenCallback(IntPtr self, IncludeType type, IntPtr fileName, IntPtr parentData, out IntPtr data, out int bytes);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int CloseCallback(IntPtr self, IntPtr data);

        private readonly Include include;
        private readonly OpenCallback open;
        private readonly CloseCallback close;
        private readonly IntPtr vtable;

        public NativeInclude(Include include)
        {
            this.include = include;
            open = Open;
            close = Close;
            vtable = Marshal.AllocHGlobal(IntPtr.Size * 2);
            Marshal.WriteIntPtr(vtable, 0, Marshal.GetFunctionPointerForDelegate(open));
            Marshal.WriteIntPtr(vtable, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(close));
            Pointer = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(Pointer, vtable);
        }

        public IntPtr Pointer { get; private set; }

        private int Open(IntPtr self, IncludeType type, IntPtr fileName, IntPtr parentData, out IntPtr data, out int bytes)
        {
            data = IntPtr.Zero;
            bytes = 0;
            // The parent stream given to Include.Open is always null here. SharpDX passes the
            // stream of the including file.
            var stream = include.Open(type, Marshal.PtrToStringAnsi(fileName), null);
            if (stream == null) return unchecked((int)0x80004005);
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            include.Close(stream);
            bytes = (int)memory.Length;
            data = Marshal.AllocHGlobal(bytes);
            Marshal.Copy(memory.GetBuffer(), 0, data, bytes);
            return 0;
        }

        private int Close(IntPtr self, IntPtr data)
        {
            Marshal.FreeHGlobal(data);
            return 0;
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(Pointer);
            Marshal.FreeHGlobal(vtable);
        }
    }
}

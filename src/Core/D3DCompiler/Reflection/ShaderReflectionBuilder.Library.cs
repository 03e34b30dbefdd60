/*
 * Finds one function in a compiled shader library by calling D3DReflectLibrary and walking the
 * native reflection objects it returns through their vtables. It builds the function's constant
 * buffers, resources, parameters and return value with the class's TryGetResourceKind,
 * GetVariableKind and ReadDefaultValue, so the results match ReflectShaderBytecode.
 * ReflectLibraryFunctionByName owns the library object and releases it in a finally block, while
 * ReflectFunction and ReadParameter only borrow the pointers it hands out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    /// <summary>
    /// Reflection of one function of a compiled shader library, through D3DReflectLibrary of
    /// Windows' d3dcompiler_47.dll. The function reflection objects belong to the library
    /// reflection, so everything is read before it is released.
    /// </summary>
    public static partial class ShaderReflectionBuilder
    {
        /// <summary>
        /// Interface id requested from D3DReflectLibrary. It is a mutable static because it is
        /// passed by ref, which C# does not allow for a static readonly field outside the static
        /// constructor.
        /// </summary>
        private static Guid LibraryReflectionId = new Guid("54384F1B-5B3E-4BB7-AE01-60BA3097CBB6");

        // D3D_PARAMETER_FLAGS
        private const int ParameterIn = 1;
        private const int ParameterOut = 2;

        /// <summary>
        /// Returns an HRESULT and, on success, writes into reflector a reference to the library
        /// reflection object that the caller must release.
        /// </summary>
        [DllImport("d3dcompiler_47.dll")]
        private static extern int D3DReflectLibrary(byte[] srcData, IntPtr srcDataSize, ref Guid riid, out IntPtr reflector);

        /// <summary>
        /// Null when the library holds no function of that name.
        /// </summary>
        public static ShaderFunctionReflection ReflectLibraryFunctionByName(byte[] libraryBinary, string functionName)
        {
            IntPtr library;
            // On a failing HRESULT, ThrowExceptionForHR throws before the try is entered, so a
            // failed call never reaches the Release in the finally block.
            Marshal.ThrowExceptionForHR(D3DReflectLibrary(libraryBinary, (IntPtr)libraryBinary.Length, ref LibraryReflectionId, out library));
            try
            {
                LibraryDesc libraryDesc;
                // Slot 3 of the library object fills LibraryDesc. Slots 0 to 2 are the IUnknown
                // methods, which is why Release is slot 2.
                Method<GetLibraryDesc>(library, 3)(library, out libraryDesc);
                for (int i = 0; i < libraryDesc.FunctionCount; i++)
                {
                    IntPtr function = Method<GetByIndex>(library, 4)(library, i);
                    FunctionDesc desc;
                    Method<GetFunctionDesc>(function, 0)(function, out desc);
                    // Names are compared ordinally and case-sensitively, and the first matching
                    // function is reflected; later functions with the same name are never
                    // examined.
                    if (Marshal.PtrToStringAnsi(desc.Name) == functionName)
                        return ReflectFunction(function, desc, functionName);
                }
                // Reached when no name matched, including for a library with zero functions.
                return null;
            }
            finally
            {
                // Runs only after ReflectFunction has returned, so every borrowed function, buffer
                // and variable pointer has already been read into managed objects.
                Method<Release>(library, 2)(library);
            }
        }

        /// <summary>
        /// Bindings are read before buffers so that each constant buffer's slot, keyed by buffer
        /// name, is known when the buffer itself is built.
        /// </summary>
        private static ShaderFunctionReflection ReflectFunction(IntPtr function, FunctionDesc desc, string name)
        {
            var resources = new List<ShaderResource>();
            var constantBufferSlots = new Dictionary<string, int>();
            for (int i = 0; i < desc.BoundResources; i++)
            {
                InputBindDesc bind;
                Method<GetBindDesc>(function, 3)(function, i, out bind);
                string bindName = Marshal.PtrToStringAnsi(bind.Name);
                // Constant and texture buffers only record their slot and are not returned as
                // resources; TryGetResourceKind would otherwise class them as structured buffers.
                if (bind.Type == InputConstantBuffer || bind.Type == InputTextureBuffer)
                {
                    constantBufferSlots[bindName] = bind.BindPoint;
                    continue;
                }

                ShaderResourceKind kind;
                // Textures with an unmapped dimension make TryGetResourceKind return false and are
                // left out.
                if (TryGetResourceKind(bind.Type, bind.Dimension, out kind))
                {
                    // For example, Flags 1 gives ExplicitlyBound and Flags 0 gives Normal.
                    var mode = (bind.Flags & UserPackedFlag) != 0 ? ShaderResourceMode.ExplicitlyBound : ShaderResourceMode.Normal;
                    resources.Add(new ShaderResource(bindName, kind, mode, bind.BindPoint));
                }
            }

            var constantBuffers = new List<ShaderConstantBuffer>();
            for (int i = 0; i < desc.ConstantBuffers; i++)
            {
                // Slot 1 returns constant buffer i here; on a buffer, slot 1 returns variable v,
                // and on a variable it returns the variable's type object.
                IntPtr buffer = Method<GetByIndex>(function, 1)(function, i);
                BufferDesc bufferDesc;
                Method<GetBufferDesc>(buffer, 0)(buffer, out bufferDesc);
                string bufferName = Marshal.PtrToStringAnsi(bufferDesc.Name);

                var variables = new List<ShaderVariable>();
                for (int v = 0; v < bufferDesc.Variables; v++)
                {
                    IntPtr variable = Method<GetByIndex>(buffer, 1)(buffer, v);
                    VariableDesc variableDesc;
                    Method<GetVariableDesc>(variable, 0)(variable, out variableDesc);
                    IntPtr type = Method<GetObject>(variable, 1)(variable);
                    TypeDesc typeDesc;
                    Method<GetTypeDesc>(type, 0)(type, out typeDesc);

                    var kind = GetVariableKind(typeDesc.Class, typeDesc.Type, typeDesc.Columns);
                    object defaultValue = null;
                    // A null pointer means the variable has no default, so DefaultValue stays
                    // null.
                    if (variableDesc.DefaultValue != IntPtr.Zero)
                    {
                        // The native default is copied into Size managed bytes and decoded from
                        // offset 0; a Vector3, for example, reads floats at offsets 0, 4 and 8.
                        var bytes = new byte[variableDesc.Size];
                        Marshal.Copy(variableDesc.DefaultValue, bytes, 0, bytes.Length);
                        defaultValue = ReadDefaultValue(bytes, 0, kind);
                    }
                    variables.Add(new ShaderVariable(Marshal.PtrToStringAnsi(variableDesc.Name), kind, defaultValue, variableDesc.StartOffset));
                }

                int slot;
                // A buffer with no binding of the same name keeps slot 0, the value TryGetValue
                // leaves.
                constantBufferSlots.TryGetValue(bufferName, out slot);
                constantBuffers.Add(new ShaderConstantBuffer(bufferName, variables, slot, bufferDesc.Size));
            }

            var parameters = new List<ShaderFunctionParameter>();
            for (int i = 0; i < desc.FunctionParameterCount; i++)
            {
                var parameter = ReadParameter(function, i);
                // Flags 3 gives InOut and 1 gives In, while 2 or 0 give Out, because any value
                // without the In bit counts as Out.
                var direction = (parameter.Flags & ParameterIn) != 0
                    ? ((parameter.Flags & ParameterOut) != 0 ? ParameterDirection.InOut : ParameterDirection.In)
                    : ParameterDirection.Out;
                parameters.Add(new ShaderFunctionParameter(Marshal.PtrToStringAnsi(parameter.Name), GetVariableKind(parameter.Class, parameter.Type, parameter.Columns), i, direction, Marshal.PtrToStringAnsi(parameter.SemanticName)));
            }

            FunctionReturnParameter returnParameter = null;
            if (desc.HasReturn != 0)
            {
                // Index -1 reads the return value's description through the same getter used for
                // the parameters.
                var result = ReadParameter(function, -1);
                returnParameter = new FunctionReturnParameter(GetVariableKind(result.Class, result.Type, result.Columns), Marshal.PtrToStringAnsi(result.SemanticName));
            }

            return new ShaderFunctionReflection(name, constantBuffers, resources, parameters, returnParameter);
        }

        /// <summary>
        /// Slot 6 returns the parameter object for the index; that object is borrowed and not
        /// released.
        /// </summary>
        private static ParameterDesc ReadParameter(IntPtr function, int index)
        {
            IntPtr parameter = Method<GetByIndex>(function, 6)(function, index);
            ParameterDesc desc;
            Method<GetParameterDesc>(parameter, 0)(parameter, out desc);
            return desc;
        }

        /// <summary>
        /// The method in the given vtable slot of a native reflection object.
        /// </summary>
        private static T Method<T>(IntPtr instance, int slot)
        {
            // The object's first field points to its vtable, and the function pointer sits at slot
            // * IntPtr.Size in that table, so slot 3 in a 64-bit process is byte 24.
            return Marshal.GetDelegateForFunctionPointer<T>(Marshal.ReadIntPtr(Marshal.ReadIntPtr(instance), slot * IntPtr.Size));
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetLibraryDesc(IntPtr self, out LibraryDesc desc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetFunctionDesc(IntPtr self, out FunctionDesc desc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetBufferDesc(IntPtr self, out BufferDesc desc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetVariableDesc(IntPtr self, out VariableDesc desc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetTypeDesc(IntPtr self, out TypeDesc desc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetParameterDesc(IntPtr self, out ParameterDesc desc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate IntPtr GetByIndex(IntPtr self, int index);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate IntPtr GetObject(IntPtr self);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetBindDesc(IntPtr self, int index, out InputBindDesc desc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint Release(IntPtr self);

        // D3D11_LIBRARY_DESC
        [StructLayout(LayoutKind.Sequential)]
        private struct LibraryDesc
        {
            /// <summary>
            /// The struct must match the native field order and sizes exactly; adding, removing or
            /// reordering a field shifts every later field.
            /// </summary>
            public IntPtr Creator;
            public int Flags;
            public int FunctionCount;
        }

        // D3D11_FUNCTION_DESC; Statistics holds the 21 instruction and register counts.
        [StructLayout(LayoutKind.Sequential)]
        private struct FunctionDesc
        {
            public int Version;
            public IntPtr Creator;
            public int Flags;
            public int ConstantBuffers;
            public int BoundResources;
            /// <summary>
            /// ByValArray makes the marshaller copy the 21 ints inline, so the fields after it land
            /// at the right offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
            public int[] Statistics;
            public int MinFeatureLevel;
            public long RequiredFeatureFlags;
            public IntPtr Name;
            public int FunctionParameterCount;
            public int HasReturn;
            public int Has10Level9VertexShader;
            public int Has10Level9PixelShader;
        }

        // D3D11_SHADER_INPUT_BIND_DESC
        [StructLayout(LayoutKind.Sequential)]
        private struct InputBindDesc
        {
            public IntPtr Name;
            public int Type;
            public int BindPoint;
            public int BindCount;
            public int Flags;
            public int ReturnType;
            public int Dimension;
            public int NumSamples;
        }

        // D3D11_SHADER_BUFFER_DESC
        [StructLayout(LayoutKind.Sequential)]
        private struct BufferDesc
        {
            public IntPtr Name;
            public int Type;
            public int Variables;
            public int Size;
            public int Flags;
        }

        // D3D11_SHADER_VARIABLE_DESC
        [StructLayout(LayoutKind.Sequential)]
        private struct VariableDesc
        {
            public IntPtr Name;
            public int StartOffset;
            public int Size;
            public int Flags;
            public IntPtr DefaultValue;
            public int StartTexture;
            public int TextureSize;
            public int StartSampler;
            public int SamplerSize;
        }

        // D3D11_SHADER_TYPE_DESC
        [StructLayout(LayoutKind.Sequential)]
        private struct TypeDesc
        {
            public int Class;
            public int Type;
            public int Rows;
            public int Columns;
            public int Elements;
            public int Members;
            public int Offset;
            public IntPtr Name;
        }

        // D3D11_PARAMETER_DESC
        [StructLayout(LayoutKind.Sequential)]
        private struct ParameterDesc
        {
            public IntPtr Name;
            public IntPtr SemanticName;
            public int Type;
            public int Class;
            public int Rows;
            public int Columns;
            public int InterpolationMode;
            public int Flags;
            public int FirstInRegister;
            public int FirstInComponent;
            public int FirstOutRegister;
            public int FirstOutComponent;
        }
    }
}

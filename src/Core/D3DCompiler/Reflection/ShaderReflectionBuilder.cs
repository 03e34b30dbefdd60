/*
 * Decodes a compiled DXBC container byte by byte, without the native reflection API. FindChunk
 * locates a chunk by its code. ReflectShaderBytecode walks the resource definitions, reading
 * bindings before constant buffers so each buffer can be given its slot, and ReadSemantics walks a
 * signature chunk. The kind and value helpers are also used for library reflection, and every
 * offset inside a chunk is relative to the start of its data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using SharpDX;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    /// <summary>
    /// Reads the reflection data of a compiled shader (a DXBC container) directly: the resource
    /// definitions chunk gives constant buffers, their variables and the bound resources; the
    /// input and output signature chunks give the semantics.
    /// </summary>
    [ComVisible(false)]
    public static partial class ShaderReflectionBuilder
    {
        private const uint ResourceDefinitionsChunk = 0x46454452; // RDEF
        private const uint InputSignatureChunk = 0x4E475349;      // ISGN
        private const uint InputSignature1Chunk = 0x31475349;     // ISG1
        private const uint OutputSignatureChunk = 0x4E47534F;     // OSGN
        private const uint OutputSignature5Chunk = 0x3547534F;    // OSG5
        private const uint OutputSignature1Chunk = 0x3147534F;    // OSG1

        // D3D_SHADER_INPUT_TYPE
        private const int InputConstantBuffer = 0;
        private const int InputTextureBuffer = 1;
        private const int InputTexture = 2;
        private const int InputSampler = 3;
        private const int InputReadWriteTyped = 4;
        private const int InputByteAddress = 7;
        private const int InputReadWriteByteAddress = 8;

        // D3D_SHADER_INPUT_FLAGS: the register was given in the source.
        private const int UserPackedFlag = 1;

        public static ShaderReflectionResult ReflectShader(ShaderReflection reflection)
        {
            return ReflectShaderBytecode(reflection.Bytecode);
        }

        public static ShaderReflectionResult ReflectShaderBytecode(byte[] bytecode)
        {
            var constantBuffers = new List<ShaderConstantBuffer>();
            var resources = new List<ShaderResource>();

            // A missing chunk, or bytes that are not a DXBC container, yield a result with two
            // empty lists.
            int chunk = FindChunk(bytecode, ResourceDefinitionsChunk);
            if (chunk < 0)
                return new ShaderReflectionResult(constantBuffers, resources);

            // The header holds the constant buffer count and offset, then the binding count and
            // offset, then the version word at byte 16.
            int cbCount = ReadInt(bytecode, chunk);
            int cbOffset = ReadInt(bytecode, chunk + 4);
            int bindCount = ReadInt(bytecode, chunk + 8);
            int bindOffset = ReadInt(bytecode, chunk + 12);
            // Only the low 16 bits are compared. For example, 0x0501 gives 40-byte bindings and
            // 40-byte variables, 0x0500 gives 32-byte bindings and 40-byte variables, and 0x0400
            // gives 32 and 24.
            int version = ReadInt(bytecode, chunk + 16) & 0xFFFF;
            bool shaderModel5 = version >= 0x500;
            int bindStride = version >= 0x501 ? 40 : 32;
            int variableStride = shaderModel5 ? 40 : 24;

            var constantBufferSlots = new Dictionary<string, int>();
            for (int i = 0; i < bindCount; i++)
            {
                // The name offset is at byte 0 and is relative to the chunk, followed by type at
                // 4, dimension at 12, bind point at 20 and flags at 28.
                int desc = chunk + bindOffset + i * bindStride;
                string name = ReadString(bytecode, chunk + ReadInt(bytecode, desc));
                int type = ReadInt(bytecode, desc + 4);
                int dimension = ReadInt(bytecode, desc + 12);
                int bindPoint = ReadInt(bytecode, desc + 20);
                int flags = ReadInt(bytecode, desc + 28);

                // Buffers only record their slot by name for the loop below; they must be filtered
                // out here because TryGetResourceKind would report them as structured buffers.
                if (type == InputConstantBuffer || type == InputTextureBuffer)
                {
                    constantBufferSlots[name] = bindPoint;
                    continue;
                }

                ShaderResourceKind kind;
                if (!TryGetResourceKind(type, dimension, out kind))
                    continue;

                var mode = (flags & UserPackedFlag) != 0 ? ShaderResourceMode.ExplicitlyBound : ShaderResourceMode.Normal;
                resources.Add(new ShaderResource(name, kind, mode, bindPoint));
            }

            for (int i = 0; i < cbCount; i++)
            {
                // Constant buffer records are 24 bytes in every version: name offset, variable
                // count, variable offset and size.
                int desc = chunk + cbOffset + i * 24;
                string name = ReadString(bytecode, chunk + ReadInt(bytecode, desc));
                int variableCount = ReadInt(bytecode, desc + 4);
                int variableOffset = ReadInt(bytecode, desc + 8);
                int size = ReadInt(bytecode, desc + 12);

                var variables = new List<ShaderVariable>();
                for (int v = 0; v < variableCount; v++)
                {
                    // Variable records use the version-dependent stride; only the name, start
                    // offset, type offset and default offset are read.
                    int variable = chunk + variableOffset + v * variableStride;
                    string variableName = ReadString(bytecode, chunk + ReadInt(bytecode, variable));
                    int location = ReadInt(bytecode, variable + 4);
                    int typeOffset = ReadInt(bytecode, variable + 16);
                    int defaultOffset = ReadInt(bytecode, variable + 20);

                    VariableKind variableKind = GetVariableKind(bytecode, chunk + typeOffset);
                    // A default offset of 0 means there is no default, so DefaultValue is null.
                    object defaultValue = defaultOffset != 0 ? ReadDefaultValue(bytecode, chunk + defaultOffset, variableKind) : null;
                    variables.Add(new ShaderVariable(variableName, variableKind, defaultValue, location));
                }

                int slot;
                // If no binding has this buffer's name, slot stays 0.
                constantBufferSlots.TryGetValue(name, out slot);
                constantBuffers.Add(new ShaderConstantBuffer(name, variables, slot, size));
            }

            return new ShaderReflectionResult(constantBuffers, resources);
        }

        public static IReadOnlyList<string> ReflectShaderFunctionInputSemantics(ShaderReflection reflection)
        {
            return ReadSemantics(reflection.Bytecode, InputSignatureChunk, InputSignature1Chunk, 0);
        }

        public static IReadOnlyList<string> ReflectShaderFunctionOutputSemantics(ShaderReflection reflection)
        {
            return ReadSemantics(reflection.Bytecode, OutputSignatureChunk, OutputSignature1Chunk, OutputSignature5Chunk);
        }

        /// <summary>
        /// Signature elements are 24 bytes, or 28 and 32 in the later forms that lead with a
        /// stream index; each semantic name is listed once.
        /// </summary>
        private static IReadOnlyList<string> ReadSemantics(byte[] bytecode, uint plainChunk, uint extendedChunk, uint streamChunk)
        {
            var semantics = new List<string>();
            int stride = 24;
            int nameField = 0;
            int chunk = FindChunk(bytecode, plainChunk);
            // The stream chunk is tried only when the plain chunk is absent and streamChunk is
            // non-zero; the assignment inside the condition keeps its position.
            if (chunk < 0 && streamChunk != 0 && (chunk = FindChunk(bytecode, streamChunk)) >= 0)
            {
                stride = 28;
                nameField = 4;
            }
            if (chunk < 0 && (chunk = FindChunk(bytecode, extendedChunk)) >= 0)
            {
                stride = 32;
                nameField = 4;
            }
            if (chunk < 0)
                return semantics;

            int count = ReadInt(bytecode, chunk);
            for (int i = 0; i < count; i++)
            {
                // Elements begin 8 bytes into the chunk, after the count and one more 4-byte
                // field; with stride 32, for example, element 2 starts at chunk + 72.
                int element = chunk + 8 + i * stride;
                string name = ReadString(bytecode, chunk + ReadInt(bytecode, element + nameField));
                // Several elements can share a name, such as two TEXCOORD elements, which give one
                // entry; the order in which names are first seen is kept.
                if (!semantics.Contains(name))
                    semantics.Add(name);
            }
            return semantics;
        }

        /// <summary>
        /// The container lists its chunk offsets after a 32-byte header; the returned position is
        /// the start of the chunk's data, or -1 when the chunk is absent.
        /// </summary>
        private static int FindChunk(byte[] bytecode, uint fourCC)
        {
            // Null input, input shorter than the 32-byte header, or input not starting with the
            // DXBC code all give -1.
            if (bytecode == null || bytecode.Length < 32 || ReadInt(bytecode, 0) != 0x43425844) // DXBC
                return -1;

            // The chunk count is at byte 28, and the offset table follows at byte 32 with 4 bytes
            // per chunk.
            int chunkCount = ReadInt(bytecode, 28);
            for (int i = 0; i < chunkCount; i++)
            {
                int offset = ReadInt(bytecode, 32 + i * 4);
                // Each chunk starts with its code and a 4-byte size, so its data begins 8 bytes
                // later; the first chunk with a matching code is used.
                if ((uint)ReadInt(bytecode, offset) == fourCC)
                    return offset + 8;
            }
            return -1;
        }

        private static bool TryGetResourceKind(int type, int dimension, out ShaderResourceKind kind)
        {
            // The out parameter must be assigned, but callers ignore its value when false is
            // returned.
            kind = ShaderResourceKind.Texture2D;
            if (type == InputSampler)
            {
                kind = ShaderResourceKind.Sampler;
                return true;
            }
            if (type == InputByteAddress || type == InputReadWriteByteAddress)
            {
                kind = ShaderResourceKind.ByteAddressBuffer;
                return true;
            }
            // Any type other than a texture, typed read-write view, sampler or byte address buffer
            // is reported as StructuredBuffer, including constant and texture buffers unless the
            // caller filters them first.
            if (type != InputTexture && type != InputReadWriteTyped)
            {
                kind = ShaderResourceKind.StructuredBuffer;
                return true;
            }

            // D3D_SRV_DIMENSION
            switch (dimension)
            {
                // Each listed dimension maps to one kind; any other value, such as 0 or 11,
                // returns false.
                case 2:
                case 3:
                    kind = ShaderResourceKind.Texture1D;
                    return true;
                case 4:
                case 5:
                case 6:
                case 7:
                    kind = ShaderResourceKind.Texture2D;
                    return true;
                case 8:
                    kind = ShaderResourceKind.Texture3D;
                    return true;
                case 9:
                case 10:
                    kind = ShaderResourceKind.TextureCube;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// From the type description: class (scalar, vector, matrix...), base type, rows, columns.
        /// </summary>
        private static VariableKind GetVariableKind(byte[] bytecode, int type)
        {
            // Class, base type and columns are unsigned 16-bit fields at bytes 0, 2 and 6 of the
            // type record; rows, at byte 4, is not read.
            return GetVariableKind(ReadShort(bytecode, type), ReadShort(bytecode, type + 2), ReadShort(bytecode, type + 6));
        }

        private static VariableKind GetVariableKind(int variableClass, int baseType, int columns)
        {
            // Class 2 or 3 gives Matrix whatever its size, so a 3x3 matrix default is still read
            // as 16 floats.
            if (variableClass == 2 || variableClass == 3)
                return VariableKind.Matrix;

            // Class 1 with 2 to 4 columns gives a vector kind regardless of base type: class 1,
            // base 2 with 3 columns gives Vector3, while 1 column falls through to the base type
            // and gives Int.
            if (variableClass == 1)
            {
                if (columns == 2)
                    return VariableKind.Vector2;
                if (columns == 3)
                    return VariableKind.Vector3;
                if (columns == 4)
                    return VariableKind.Vector4;
            }

            switch (baseType)
            {
                case 1:
                    return VariableKind.Bool;
                case 2:
                    return VariableKind.Int;
                case 19:
                    return VariableKind.UnsignedInt;
                default:
                    return VariableKind.Float;
            }
        }

        /// <summary>
        /// Reads through BitConverter in the machine's byte order, starting at offset; the kind
        /// fixes how many bytes are read, from 4 up to 64 for Matrix.
        /// </summary>
        private static object ReadDefaultValue(byte[] bytecode, int offset, VariableKind kind)
        {
            switch (kind)
            {
                case VariableKind.Bool:
                    return ReadInt(bytecode, offset) != 0;
                case VariableKind.Int:
                    return ReadInt(bytecode, offset);
                case VariableKind.UnsignedInt:
                    return (uint)ReadInt(bytecode, offset);
                case VariableKind.Vector2:
                    return new Vector2(ReadFloat(bytecode, offset), ReadFloat(bytecode, offset + 4));
                case VariableKind.Vector3:
                    return new Vector3(ReadFloat(bytecode, offset), ReadFloat(bytecode, offset + 4), ReadFloat(bytecode, offset + 8));
                case VariableKind.Vector4:
                    return new Vector4(ReadFloat(bytecode, offset), ReadFloat(bytecode, offset + 4), ReadFloat(bytecode, offset + 8), ReadFloat(bytecode, offset + 12));
                case VariableKind.Matrix:
                    var values = new float[16];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = ReadFloat(bytecode, offset + i * 4);
                    return new Matrix(values);
                default:
                    return ReadFloat(bytecode, offset);
            }
        }

        private static int ReadInt(byte[] bytecode, int offset)
        {
            // BitConverter throws if fewer than 4 bytes remain after offset.
            return BitConverter.ToInt32(bytecode, offset);
        }

        private static int ReadShort(byte[] bytecode, int offset)
        {
            return BitConverter.ToUInt16(bytecode, offset);
        }

        private static float ReadFloat(byte[] bytecode, int offset)
        {
            return BitConverter.ToSingle(bytecode, offset);
        }

        private static string ReadString(byte[] bytecode, int offset)
        {
            int end = offset;
            // Stops at the NUL terminator, or at the end of the array if there is none; an offset
            // that already points at 0 gives an empty string.
            while (end < bytecode.Length && bytecode[end] != 0)
                end++;
            return Encoding.ASCII.GetString(bytecode, offset, end - offset);
        }
    }
}

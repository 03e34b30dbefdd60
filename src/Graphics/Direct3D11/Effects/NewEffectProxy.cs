/*
 * Wraps a native effect library: FromMemory builds an EffectInstance from compiled bytecode on a
 * device, and the technique, pass and variable handles are then reached from it by index through
 * NativeMethods. Each wrapper is a struct holding only a native pointer, and every property or
 * getter calls into native code on each access with nothing cached. Counts come from one call and
 * the items from another, so callers loop from zero to the count and pass each index on.
 * Annotations are themselves EffectVariable values, so the same typed getters read both variables
 * and annotations.
 */
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Effects
{
    /// <summary>
    /// Thin value wrappers over native effect handles. Copies share one native pointer, so only one
    /// copy should call Dispose.
    /// </summary>
    public struct EffectInstance : IDisposable
    {
        /// <summary>
        /// A default-constructed instance has a zero pointer, and no member checks for it before
        /// passing it to native code.
        /// </summary>
        public IntPtr NativePointer;

        public int VariableCount
        {
            // Queried from native code on each access; the result bounds the index given to
            // GetVariableByIndex.
            get { return NativeMethods.flt_fx11_get_variables_count(this.NativePointer); }
        }
        public int TechniqueCount
        {
            // Bounds the index given to GetTechniqueByIndex.
            get { return NativeMethods.flt_fx11_get_techniques_count(this.NativePointer); }
        }


        /// <summary>
        /// Creates an effect on the device from compiled effect bytecode.
        /// </summary>
        public static EffectInstance FromMemory(Direct3D11GraphicsDevice graphicsDevice, byte[] bytecode)
        {
            // Pinning keeps the garbage collector from moving the array while native code reads
            // from its address.
            var handle = GCHandle.Alloc(bytecode, GCHandleType.Pinned);
            try
            {
                IntPtr effect;
                // CheckError turns a failed result into an exception, so on failure no
                // EffectInstance is returned and the finally block still releases the pin.
                NativeMethods.flt_fx11_create_effect(handle.AddrOfPinnedObject(), bytecode.Length, 0, graphicsDevice.NativeDevicePointer, out effect).CheckError();
                return new EffectInstance { NativePointer = effect };
            }
            finally
            {
                // The pin lasts only for the create call, so the array is free to move once
                // FromMemory returns.
                handle.Free();
            }
        }

        public EffectTechnique GetTechniqueByIndex(int index)
        {
            // The index is passed through unchecked; valid values run from zero to TechniqueCount
            // minus one.
            return new EffectTechnique { NativePointer = NativeMethods.flt_fx11_get_technique_by_index(this.NativePointer, index) };
        }

        public EffectVariable GetVariableByIndex(int index)
        {
            return new EffectVariable { NativePointer = NativeMethods.flt_fx11_get_variable_by_index(this.NativePointer, index) };
        }

        public void Dispose()
        {
            // Dispose zeroes the pointer on this copy only; other copies still hold the released
            // handle.
            if (this.NativePointer != IntPtr.Zero)
            {
                NativeMethods.flt_fx11_release_effect(this.NativePointer);
                // With the pointer cleared, a second Dispose on this same copy does nothing.
                this.NativePointer = IntPtr.Zero;
            }
        }
    }

    public struct EffectTechnique
    {
        public IntPtr NativePointer;

        public int PassCount
        {
            // Bounds the index given to GetPassByIndex.
            get { return NativeMethods.flt_fx11_get_pass_count(this.NativePointer); }
        }


        public EffectPass GetPassByIndex(int index)
        {
            return new EffectPass { NativePointer = NativeMethods.flt_fx11_get_pass_by_index(this.NativePointer, index) };
        }


        public string Name
        {
            // Marshal.PtrToStringAnsi returns null when the native call returns a zero pointer.
            get { return Marshal.PtrToStringAnsi(NativeMethods.flt_fx11_get_technique_name(NativePointer)); }
        }
    }

    public struct EffectPass
    {
        public IntPtr NativePointer;

        /// <summary>
        /// The input signature of the pass's vertex shader, to build input layouts with.
        /// </summary>
        public unsafe byte[] Signature
        {
            get
            {
                // The size is read first and the array allocated to fit, then native code fills
                // it; for a size of 0 the array is empty and fixed yields a null pointer.
                var signature = new byte[NativeMethods.flt_fx11_get_pass_signature_size(this.NativePointer)];
                fixed (byte* data = signature)
                    NativeMethods.flt_fx11_copy_signature_data(this.NativePointer, data);
                return signature;
            }
        }

        public int AnnotationCount
        {
            get { return NativeMethods.flt_fx11_get_pass_annotation_count(this.NativePointer); }
        }

        public string Name
        {
            get { return Marshal.PtrToStringAnsi(NativeMethods.flt_fx11_get_pass_name(NativePointer)); }
        }

        public EffectVariable GetAnnotationByIndex(int index)
        {
            return new EffectVariable { NativePointer = NativeMethods.flt_fx11_get_pass_annotation_by_index(this.NativePointer, index) };
        }

        public void Apply(Direct3D11GraphicsContext ctx)
        {
            // Applies the pass to the native context behind ctx, so it takes effect on whatever
            // that context draws or dispatches next.
            NativeMethods.flt_fx11_pass_apply(this.NativePointer, ctx.NativePointer);
        }

        public bool TryGetAnnotationByName(string name, out EffectVariable result)
        {
            // Linear search by name that returns the first annotation whose name matches, or a
            // zero-pointer variable on failure.
            int count = this.AnnotationCount;
            for (int i = 0; i < count; i++)
            {
                EffectVariable anno = this.GetAnnotationByIndex(i);
                // The == comparison is ordinal and case-sensitive, so "Color" does not match
                // "color".
                if (anno.Name == name)
                {
                    result = anno;
                    return true;
                }
            }
            result = new EffectVariable();
            return false;
        }

        public bool IsCompute
        {
            // The native flag is an int; any nonzero value reads as true.
            get { return NativeMethods.flt_fx11_pass_is_compute(NativePointer) != 0; }
        }
    }

    public struct EffectVariable
    {
        public IntPtr NativePointer;

        public string Name
        {
            // Null when the native call returns a zero pointer.
            get { return Marshal.PtrToStringAnsi(NativeMethods.flt_fx11_get_variable_name(NativePointer)); }
        }

        public string Semantic
        {
            // Null when the native call returns a zero pointer.
            get { return Marshal.PtrToStringAnsi(NativeMethods.flt_fx11_get_variable_semantic(NativePointer)); }
        }

        public string TypeName
        {
            // Null when the native call returns a zero pointer.
            get { return Marshal.PtrToStringAnsi(NativeMethods.flt_fx11_get_variable_typename(NativePointer)); }
        }

        public int AnnotationCount
        {
            // Bounds the index given to GetAnnotationByIndex and the search in
            // TryGetAnnotationByName.
            get { return NativeMethods.flt_fx11_get_variable_annotation_count(this.NativePointer); }
        }

        public EffectVariable GetAnnotationByIndex(int index)
        {
            return new EffectVariable { NativePointer = NativeMethods.flt_fx11_get_variable_annotation_by_index(this.NativePointer, index) };
        }

        /// <summary>
        /// Same lookup as the pass version; on failure result holds a zero pointer, which must not
        /// be used.
        /// </summary>
        public bool TryGetAnnotationByName(string name, out EffectVariable result)
        {
            int count = this.AnnotationCount;
            for (int i = 0; i < count; i++)
            {
                EffectVariable anno = this.GetAnnotationByIndex(i);
                if (anno.Name == name)
                {
                    result = anno;
                    return true;
                }
            }
            result = new EffectVariable();
            return false;
        }


        // getters
        public bool TryGetBool(out bool result)
        {
            int tmp;
            bool success = NativeMethods.flt_fx11_variable_try_get_bool(NativePointer, out tmp).Success;
            // The native side reports bools as int; any nonzero value reads as true. result is set
            // even when the call fails.
            result = tmp == 0 ? false : true;
            return success;
        }
        public bool TryGetInt(out int result)
        {
            // The returned flag, not result, tells whether the read worked, so result should only
            // be used when this returns true.
            return NativeMethods.flt_fx11_variable_try_get_int(NativePointer, out result).Success;
        }
        public bool TryGetUInt(out uint result)
        {
            return NativeMethods.flt_fx11_variable_try_get_uint(NativePointer, out result).Success;
        }
        public bool TryGetFloat(out float result)
        {
            // As with TryGetInt, only a true return makes result meaningful.
            return NativeMethods.flt_fx11_variable_try_get_float(NativePointer, out result).Success;
        }
        public bool TryGetString(out string result)
        {
            IntPtr pStr;
            // result is null whenever the native read fails, so a null string means failure rather
            // than an empty value.
            bool success = NativeMethods.flt_fx11_variable_try_get_string(NativePointer, out pStr).Success;
            if (success)
            {
                result = Marshal.PtrToStringAnsi(pStr);
            }
            else
            {
                result = null;
            }
            return success;
        }

        public unsafe bool TryGetVector2(out Vector2 result)
        {
            Vector4 tmp;
            // Every vector getter reads four floats into a stack Vector4 and keeps the leading
            // components; a stored (1, 2, 3, 4) yields (1, 2) here. result is built even when the
            // read fails.
            bool success = NativeMethods.flt_fx11_variable_try_get_float_vector(NativePointer, &tmp).Success;
            result = new Vector2(tmp.X, tmp.Y);
            return success;
        }
        public unsafe bool TryGetVector3(out Vector3 result)
        {
            Vector4 tmp;
            // A stored (1, 2, 3, 4) yields (1, 2, 3); the fourth float is dropped.
            bool success = NativeMethods.flt_fx11_variable_try_get_float_vector(NativePointer, &tmp).Success;
            result = new Vector3(tmp.X, tmp.Y, tmp.Z);
            return success;
        }
        public unsafe bool TryGetVector4(out Vector4 result)
        {
            Vector4 tmp;
            bool success = NativeMethods.flt_fx11_variable_try_get_float_vector(NativePointer, &tmp).Success;
            // The four floats are returned unchanged, and result is set even when the read fails.
            result = tmp;
            return success;
        }

        public bool TrySetBool(bool value)
        {
            // Bools cross to the native side as int, 1 for true and 0 for false.
            var intValue = value ? 1 : 0;
            return NativeMethods.flt_fx11_variable_try_set_bool(NativePointer, intValue).Success;
        }

        public bool TrySetInt(int value)
        {
            return NativeMethods.flt_fx11_variable_try_set_int(NativePointer, value).Success;
        }

        public bool TrySetUInt(uint value)
        {
            return NativeMethods.flt_fx11_variable_try_set_uint(NativePointer, value).Success;
        }
        public bool TrySetFloat(float value)
        {
            return NativeMethods.flt_fx11_variable_try_set_float(NativePointer, value).Success;
        }

        // Vectors cross as four floats; the components a shorter vector lacks are zero.
        public unsafe bool TrySetVector2(Vector2 value)
        {
            // A Vector2 of (5, 6) is sent as (5, 6, 0, 0).
            var tmp = new Vector4(value, 0, 0);
            return NativeMethods.flt_fx11_variable_try_set_float_vector(NativePointer, &tmp).Success;
        }
        public unsafe bool TrySetVector3(Vector3 value)
        {
            // A Vector3 of (5, 6, 7) is sent as (5, 6, 7, 0).
            var tmp = new Vector4(value, 0);
            return NativeMethods.flt_fx11_variable_try_set_float_vector(NativePointer, &tmp).Success;
        }
        public unsafe bool TrySetVector4(Vector4 value)
        {
            // The pointer is the address of the by-value parameter, so it is only valid for the
            // duration of the native call.
            return NativeMethods.flt_fx11_variable_try_set_float_vector(NativePointer, &value).Success;
        }
        public unsafe bool TrySetMatrix(Matrix value)
        {
            // As with TrySetVector4, the matrix is passed by the address of the local copy for the
            // duration of the call only.
            return NativeMethods.flt_fx11_variable_try_set_matrix(NativePointer, &value).Success;
        }

        public bool TrySetSampler(IntPtr value) // must be ID3D11SamplerState*
        {
            // The returned flag reports whether native code accepted the binding; false means the
            // variable was not set.
            return NativeMethods.flt_fx11_variable_try_set_sampler(NativePointer, value).Success;
        }
        public bool TrySetShaderResource(IntPtr value) // must be ID3D11ShaderResourceView*
        {
            // The returned flag reports whether native code accepted the view; false means nothing
            // was bound.
            return NativeMethods.flt_fx11_variable_try_set_shader_view(NativePointer, value).Success;
        }
        public bool TrySetUnorderedView(IntPtr value) // must be ID3D11UnorderedAccessView*
        {
            // The returned flag reports whether native code accepted the view; false means nothing
            // was bound.
            return NativeMethods.flt_fx11_variable_try_set_unordered_view(NativePointer, value).Success;
        }
    }
}

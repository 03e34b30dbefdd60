/*
 * Exposes a native library that wraps Direct3D 11 effects, with every COM object passed as a raw
 * IntPtr. A caller first builds an effect from a compiled effect blob and a device pointer with
 * flt_fx11_create_effect. It then walks the effect by count and index: from the effect to its
 * techniques and passes, and from effects, passes or variables to their annotations. Names come
 * back as const char* pointers. Variable values go through try functions that return a SharpDX
 * Result instead of throwing, passes are applied to a device context, and the effect ends with
 * flt_fx11_release_effect. No call here checks a Result, so callers must test it, for example with
 * Result.CheckError.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Effects
{

  /// <summary>
  /// Under .NET Framework code access security, this removes the unmanaged code permission stack
  /// walk from every call into the imports below. That cuts the per-call cost of the many small
  /// getters and setters. Because the class is public, any code that can see it reaches the native
  /// library without that demand at call time. Runtimes without code access security ignore the
  /// attribute.
  /// </summary>
  [SuppressUnmanagedCodeSecurity]
  public static class NativeMethods
  {

    /// <summary>
    /// This is the file name of the native library that every import in the class binds to. The
    /// loader resolves it through the normal DLL search the first time any import is called, so a
    /// missing file shows up then as DllNotFoundException, not at startup. Every import except
    /// flt_fx11_get_variable_name sets EntryPoint explicitly; that one binds by its C# method name,
    /// so renaming the method breaks its binding. No import takes a string argument, so
    /// CharSet.Auto does not change argument marshaling; returned strings arrive as IntPtr.
    /// </summary>
    private const string flt_dx11_x64 = "flt.dx11.dll";


    /// <unmanaged>R_CODE flt_fx11_create_effect([In, Buffer] const void* start,size_t size,uint32_t FXFlags,ID3D11Device* pDevice,ID3DX11Effect** ppEffect)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_create_effect", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_create_effect([In] IntPtr pData, int DataLength, int FXFlags, IntPtr pDevice, out IntPtr ppEffect);

    /// <unmanaged>void flt_fx11_release_effect(ID3DX11Effect* pEffect)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_release_effect", CharSet = CharSet.Auto)]
    public static extern void flt_fx11_release_effect(IntPtr pEffect);

    /// <unmanaged>uint32_t flt_fx11_get_techniques_count(ID3DX11Effect* pEffect)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_techniques_count", CharSet = CharSet.Auto)]
    public static extern int flt_fx11_get_techniques_count(IntPtr pEffect);

    /// <unmanaged>uint32_t flt_fx11_get_variables_count(ID3DX11Effect* pEffect)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_variables_count", CharSet = CharSet.Auto)]
    public static extern int flt_fx11_get_variables_count(IntPtr pEffect);

    /// <unmanaged>uint32_t flt_fx11_get_pass_count(ID3DX11EffectTechnique* pTechnique)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_pass_count", CharSet = CharSet.Auto)]
    public static extern int flt_fx11_get_pass_count(IntPtr pTechnique);

    /// <summary>
    /// Returns the effect variable at index. Valid indexes run from 0 to
    /// flt_fx11_get_variables_count minus one, so with 3 variables they are 0, 1 and 2. The
    /// returned pointer is the input to the name, semantic, type name and annotation functions and
    /// to every try_get or try_set. The vector and matrix forms read or write through a raw pointer
    /// with no length argument, so the caller must supply storage large enough for the variable's
    /// type. A bool is carried as a 32-bit int.
    /// </summary>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_variable_by_index", CharSet = CharSet.Auto)]
    public static extern IntPtr flt_fx11_get_variable_by_index(IntPtr pEffect, int index);

    /// <summary>
    /// Returns the technique at index, valid from 0 to flt_fx11_get_techniques_count minus one. Its
    /// pointer feeds flt_fx11_get_technique_name, flt_fx11_get_pass_count and
    /// flt_fx11_get_pass_by_index, which is how a caller descends from an effect to its passes.
    /// Enumerating every pass therefore takes one count call and one index loop per technique.
    /// Names come back as const char* pointers, to be read with an ANSI conversion such as
    /// Marshal.PtrToStringAnsi.
    /// </summary>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_technique_by_index", CharSet = CharSet.Auto)]
    public static extern IntPtr flt_fx11_get_technique_by_index(IntPtr pEffect, int index);

    /// <summary>
    /// Returns the pass at index within a technique, valid from 0 to that technique's
    /// flt_fx11_get_pass_count minus one. The pass pointer goes to flt_fx11_pass_apply along with a
    /// device context pointer, and to the pass name, annotation and flt_fx11_pass_is_compute
    /// functions. Annotations come back as variable pointers, so the variable functions read them.
    /// For the signature, call flt_fx11_get_pass_signature_size first and allocate that many bytes.
    /// Then call flt_fx11_copy_signature_data, which takes no length and so relies on the buffer
    /// being at least that size.
    /// </summary>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_pass_by_index", CharSet = CharSet.Auto)]
    public static extern IntPtr flt_fx11_get_pass_by_index(IntPtr pTechnique, int index);

    /// <unmanaged>uint32_t flt_fx11_get_pass_annotation_count(ID3DX11EffectPass* pPass)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_pass_annotation_count", CharSet = CharSet.Auto)]
    public static extern int flt_fx11_get_pass_annotation_count(IntPtr pPass);

    /// <unmanaged>ID3DX11EffectVariable* flt_fx11_get_pass_annotation_by_index(ID3DX11EffectPass* pEffect,uint32_t index)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_pass_annotation_by_index", CharSet = CharSet.Auto)]
    public static extern IntPtr flt_fx11_get_pass_annotation_by_index(IntPtr pPass, int index);

    /// <unmanaged>const char* flt_fx11_get_variable_name(ID3DX11EffectVariable* pEffect)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
    public static extern IntPtr flt_fx11_get_variable_name(IntPtr pVariable);

    /// <unmanaged>const char* flt_fx11_get_technique_name(ID3DX11EffectTechnique* pTechnique)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_technique_name", CharSet = CharSet.Auto)]
    public static extern IntPtr flt_fx11_get_technique_name(IntPtr pTechnique);

    /// <unmanaged>const char* flt_fx11_get_pass_name(ID3DX11EffectPass* pPass)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, EntryPoint = "flt_fx11_get_pass_name")]
    public static extern IntPtr flt_fx11_get_pass_name(IntPtr pPass);

    /// <unmanaged>const char* flt_fx11_get_variable_semantic(ID3DX11EffectVariable* pVariable)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_variable_semantic", CharSet = CharSet.Auto)]
    public static extern IntPtr flt_fx11_get_variable_semantic(IntPtr pVariable);

    /// <unmanaged>const char* flt_fx11_get_variable_typename(ID3DX11EffectVariable* pVariable)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_variable_typename", CharSet = CharSet.Auto)]
    public static extern IntPtr flt_fx11_get_variable_typename(IntPtr pVariable);

    /// <unmanaged>uint32_t flt_fx11_get_variable_annotation_count(ID3DX11EffectVariable* pVariable)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_variable_annotation_count", CharSet = CharSet.Auto)]
    public static extern int flt_fx11_get_variable_annotation_count(IntPtr pVariable);

    /// <unmanaged>ID3DX11EffectVariable* flt_fx11_get_variable_annotation_by_index(ID3DX11EffectVariable* pEffect,uint32_t index)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_variable_annotation_by_index", CharSet = CharSet.Auto)]
    public static extern IntPtr flt_fx11_get_variable_annotation_by_index(IntPtr pVariable, int index);


    /// <unmanaged>void flt_fx11_pass_apply(ID3DX11EffectPass* pPass,ID3D11DeviceContext* pContext)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_pass_apply", CharSet = CharSet.Auto)]
    public static extern void flt_fx11_pass_apply(IntPtr pPass, IntPtr context);

    /// <unmanaged>FXException flt_fx11_variable_try_get_bool(ID3DX11EffectVariable* pVariable,BOOL* result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_get_bool", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_get_bool(IntPtr pVariable, out int result);

    /// <unmanaged>FXException flt_fx11_variable_try_get_int(ID3DX11EffectVariable* pVariable,int32_t* result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_get_int", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_get_int(IntPtr pVariable, out int result);

    /// <unmanaged>FXException flt_fx11_variable_try_get_uint(ID3DX11EffectVariable* pVariable,uint32_t* result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_get_uint", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_get_uint(IntPtr pVariable, out uint result);

    /// <unmanaged>FXException flt_fx11_variable_try_get_float(ID3DX11EffectVariable* pVariable,float* result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_get_float", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_get_float(IntPtr pVariable, out float result);

    /// <unmanaged>FXException flt_fx11_variable_try_get_string(ID3DX11EffectVariable* pVariable,char* result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_get_string", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_get_string(IntPtr pVariable, out IntPtr result);

    /// <unmanaged>FXException flt_fx11_variable_try_get_float_vector(ID3DX11EffectVariable* pVariable,float* result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_get_float_vector", CharSet = CharSet.Auto)]
    public static unsafe extern Result flt_fx11_variable_try_get_float_vector(IntPtr pVariable, void* result);

    /// <unmanaged>FXException flt_fx11_variable_try_get_matrix(ID3DX11EffectVariable* pVariable,matrix* result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_get_matrix", CharSet = CharSet.Auto)]
    public static unsafe extern Result flt_fx11_variable_try_get_matrix(IntPtr pVariable, void* result);

    /// <unmanaged>FXException flt_fx11_variable_try_set_bool(ID3DX11EffectVariable* pVariable,BOOL result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_set_bool", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_set_bool(IntPtr pVariable, int result);

    /// <unmanaged>FXException flt_fx11_variable_try_set_int(ID3DX11EffectVariable* pVariable,int32_t result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_set_int", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_set_int(IntPtr pVariable, int result);

    /// <unmanaged>FXException flt_fx11_variable_try_set_uint(ID3DX11EffectVariable* pVariable,uint32_t result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_set_uint", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_set_uint(IntPtr pVariable, uint result);

    /// <unmanaged>FXException flt_fx11_variable_try_set_float(ID3DX11EffectVariable* pVariable,float result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_set_float", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_set_float(IntPtr pVariable, float result);

    /// <unmanaged>FXException flt_fx11_variable_try_set_float_vector(ID3DX11EffectVariable* pVariable,float* result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_set_float_vector", CharSet = CharSet.Auto)]
    public static unsafe extern Result flt_fx11_variable_try_set_float_vector(IntPtr pVariable, void* result);

    /// <unmanaged>FXException flt_fx11_variable_try_set_matrix(ID3DX11EffectVariable* pVariable,matrix* result)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_set_matrix", CharSet = CharSet.Auto)]
    public static unsafe extern Result flt_fx11_variable_try_set_matrix(IntPtr pVariable, void* result);

    /// <unmanaged>FXException flt_fx11_variable_try_set_sampler(ID3DX11EffectVariable* pVariable,ID3D11SamplerState* sampler)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_set_sampler", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_set_sampler(IntPtr pVariable, IntPtr sampler);

    /// <unmanaged>FXException flt_fx11_variable_try_set_shader_view(ID3DX11EffectVariable* pVariable,ID3D11ShaderResourceView* viewPtr)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_set_shader_view", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_set_shader_view(IntPtr pVariable, IntPtr viewPtr);

    /// <unmanaged>FXException flt_fx11_variable_try_set_unordered_view(ID3DX11EffectVariable* pVariable,ID3D11UnorderedAccessView* viewPtr)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_variable_try_set_unordered_view", CharSet = CharSet.Auto)]
    public static extern Result flt_fx11_variable_try_set_unordered_view(IntPtr pVariable, IntPtr viewPtr);

    /// <unmanaged>int flt_fx11_get_pass_signature_size(ID3DX11EffectPass* pass)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_get_pass_signature_size", CharSet = CharSet.Auto)]
    public static extern int flt_fx11_get_pass_signature_size(IntPtr pass);

    /// <unmanaged>void flt_fx11_copy_signature_data(ID3DX11EffectPass* pass,unsigned char* pdata)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_copy_signature_data", CharSet = CharSet.Auto)]
    public static unsafe extern void flt_fx11_copy_signature_data(IntPtr pass, byte* pdata);

    /// <unmanaged>int flt_fx11_pass_is_compute(ID3DX11EffectPass* pass)</unmanaged>
    [DllImport(flt_dx11_x64, CallingConvention = CallingConvention.StdCall, EntryPoint = "flt_fx11_pass_is_compute", CharSet = CharSet.Auto)]
    public static extern int flt_fx11_pass_is_compute(IntPtr pass);
  }
}

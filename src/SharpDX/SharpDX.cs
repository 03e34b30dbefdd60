using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SharpDX
{
    /// <summary>
    /// IUnknown interface.
    /// </summary>
    [Guid("00000000-0000-0000-C000-000000000046")]
    public interface IUnknown : ICallbackable, IDisposable
    {
        /// <unmanaged, vtbl index=0>HRESULT IUnknown::QueryInterface([In] GUID* riid,[Out, Optional] void** ppvObject)</unmanaged>
        Result QueryInterface(ref System.Guid guid, out System.IntPtr comObject);
        /// <unmanaged, vtbl index=1>ULONG IUnknown::AddRef()</unmanaged>
        int AddReference();
        /// <unmanaged, vtbl index=2>ULONG IUnknown::Release()</unmanaged>
        int Release();
    }

    /// <summary>
    /// Result of a bounding test: no overlap, full containment, or partial overlap.
    /// </summary>
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects
    }

    /// <summary>
    /// Which side of a plane an object lies on, or whether it crosses the plane.
    /// </summary>
    public enum PlaneIntersectionType
    {
        Back,
        Front,
        Intersecting
    }

    /// <summary>
    /// Shadow holds a disposable set from outside. ICallbackable is itself IDisposable.
    /// </summary>
    public interface ICallbackable : IDisposable
    {
        IDisposable Shadow { get; set; }
    }

    /// <summary>
    /// A dedicated delegate allowing to do a get value from an untyped to a typed value in one step.
    /// Avoid boxing for valuetype.
    /// </summary>
    /// <typeparam name="T">Type of the value</typeparam>
    /// <param name="obj">Source object</param>
    /// <param name="value">Output value</param>
    public delegate void GetValueFastDelegate<T>(object obj, out T value);

    /// <summary>
    /// A dedicated delegate allowing to set a value without boxing.
    /// </summary>
    /// <typeparam name="T">Type of the value</typeparam>
    /// <param name="obj">Object</param>
    /// <param name="value">New value to set</param>
    public delegate void SetValueFastDelegate<T>(object obj, ref T value);
}

namespace SharpDX.D3DCompiler
{
    /// <summary>
    /// The unnamed members follow ConstantBuffer = 0, so TextureBuffer is 1 and
    /// ResourceBindInformation is 3.
    /// </summary>
    public enum ConstantBufferType
    {
        /// <summary>
        /// A Constant buffer.
        /// </summary>
        ConstantBuffer = 0,
        /// <summary>
        /// A texture buffer.
        /// </summary>
        TextureBuffer,
        /// <summary>
        /// Interface pointers.
        /// </summary>
        InterfacePointers,
        /// <summary>
        /// Resource bind information.
        /// </summary>
        ResourceBindInformation
    }
    /// <summary>
    /// Flags enum. None is 0, so it marks that no flag is set.
    /// </summary>
    [Flags]
    public enum ConstantBufferFlags
    {
        /// <summary>
        /// None..
        /// </summary>
        None = 0,
        /// <summary>
        /// User packed constant buffer.
        /// </summary>
        ConstantBufferUserpacked=1
    }
}

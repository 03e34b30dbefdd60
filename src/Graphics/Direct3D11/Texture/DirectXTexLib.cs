/*
 * Wraps the native image library's load and save calls for Direct3D 11 textures. Every native call
 * receives the device and its immediate context and returns an HRESULT-style code, which Check
 * turns into a SharpDXException carrying the file path or a short operation name. Loaders get back
 * a raw resource pointer, wrap it in the texture type the caller asked for and return a read view
 * over it, while saving returns the native result structure itself.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    /// <summary>
    /// Loads textures from image files (DDS, TGA and the WIC formats) and saves them, through the
    /// native DirectXTex helper library. Each loader returns a read view; the texture lives as
    /// long as the view.
    /// </summary>
    [ComVisible(false)]
    public static class DirectXTexLib
    {
        /// <summary>
        /// Only negative codes are failures, so success codes other than zero pass without an
        /// exception.
        /// </summary>
        private static void Check(int result, string what)
        {
            if (result < 0)
                throw new SharpDXException(new Result(result), what);
        }

        private static img_load_options LoadOptions(bool generateMips)
        {
            // A mip count of 0 asks for the full chain.
            return new img_load_options { mipLevels = generateMips ? 0 : 1 };
        }

        public static Texture2dReadView LoadFromFile(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, string path, bool generateMips)
        {
            var options = LoadOptions(generateMips);
            IntPtr resource;
            // The path is marshalled as a UTF-16 string and is also the exception message when
            // loading fails.
            Check(NativeMethods.img_load_from_file(device.NativePointer, device.ImmediateContext.NativePointer, path, ref options, out resource), path);

            // Only the local wrapper is disposed here; the returned view is what the caller keeps
            // and disposes.
            using (var texture = new Texture2D(resource))
                return new Texture2dReadView(texture, resourceTracker);
        }

        public static Texture2dReadView LoadTexture2dFromMemory(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, IntPtr dataPointer, int dataSize, bool generateMips)
        {
            // The native call is the same for 1d, 2d and 3d; each memory loader picks the
            // dimension only by the wrapper it builds around the pointer.
            using (var texture = new Texture2D(LoadFromMemory(device, dataPointer, dataSize, generateMips)))
                return new Texture2dReadView(texture, resourceTracker);
        }

        public static Texture3dReadView LoadTexture3dFromMemory(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, IntPtr dataPointer, int dataSize, bool generateMips)
        {
            using (var texture = new Texture3D(LoadFromMemory(device, dataPointer, dataSize, generateMips)))
                return new Texture3dReadView(texture, resourceTracker);
        }

        public static Texture1dReadView LoadTexture1dFromMemory(SharpDX.Direct3D11.Device device, ResourceTracker resourceTracker, IntPtr dataPointer, int dataSize, bool generateMips)
        {
            using (var texture = new Texture1D(LoadFromMemory(device, dataPointer, dataSize, generateMips)))
                return new Texture1dReadView(texture, resourceTracker);
        }

        /// <summary>
        /// The data must stay at a fixed address until this returns, and the returned pointer has
        /// no managed owner until a caller wraps it.
        /// </summary>
        private static IntPtr LoadFromMemory(SharpDX.Direct3D11.Device device, IntPtr dataPointer, int dataSize, bool generateMips)
        {
            var options = LoadOptions(generateMips);
            IntPtr resource;
            Check(NativeMethods.img_load_from_memory(device.NativePointer, device.ImmediateContext.NativePointer, dataPointer, dataSize, ref options, out resource), "image in memory");
            return resource;
        }

        /// <summary>
        /// Encodes the texture in the given format; the result holds the encoded bytes until it is
        /// disposed.
        /// </summary>
        public static img_memory_result SaveToMemory(Direct3D11GraphicsDevice graphicsDevice, Texture2dReadView texture, ImageFormat imageFormat)
        {
            var device = (SharpDX.Direct3D11.Device)graphicsDevice;
            // JPEG quality is fixed at 1.0 and BC7 uses its default mode; only the container
            // format comes from the caller.
            var options = new img_save_options { format = imageFormat, jpegQuality = 1.0f, bc7quality = BC7Mode.Default };
            var result = NativeMethods.img_save_to_memory(device.NativePointer, device.ImmediateContext.NativePointer, texture.ParentTexture.NativePointer, ref options);
            // On failure the result is disposed before Check throws with its code, so a caller
            // only ever receives a successful result.
            if (result.retCode < 0)
            {
                result.Dispose();
                Check((int)result.retCode, "save image");
            }
            return result;
        }
    }

    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the security stack walk that would otherwise run on each
    /// call into the native library.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [ComVisible(false)]
    public static class NativeMethods
    {
        /// <summary>
        /// Loaded by name without extension, like the mesh helper library beside it.
        /// </summary>
        private const string DLLPATH = "DirectXTexLib_x64";

        [DllImport(DLLPATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int img_load_from_file(IntPtr device, IntPtr context, string path, ref img_load_options options, out IntPtr resource);

        /// <summary>
        /// The image bytes go across as a pointer and a size, not as a managed array, so the caller
        /// must keep them pinned for the call.
        /// </summary>
        [DllImport(DLLPATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int img_load_from_memory(IntPtr device, IntPtr context, IntPtr data, int size, ref img_load_options options, out IntPtr resource);

        [DllImport(DLLPATH, CallingConvention = CallingConvention.StdCall)]
        public static extern img_memory_result img_save_to_memory(IntPtr device, IntPtr context, IntPtr resource, ref img_save_options options);

        [DllImport(DLLPATH, CallingConvention = CallingConvention.StdCall)]
        public static extern void DeleteBlob(IntPtr blob);
    }
}

/*
 * Starts the Flex library on an existing Direct3D 11 device and context, and shuts it down once on
 * Dispose.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SharpDX;
using SharpDX.Direct3D11;

using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class FlexLibrary : IDisposable
    {
        IntPtr libraryPointer;
        FlexInitDescription initDescription;

        public FlexInitDescription Description { get { return initDescription; } }

        public FlexLibrary(Device device, DeviceContext context, FlexErrorDelegate errorReport = null)
        {
            var desc = FlexInitDescription.Direct3D11;
            desc.RenderDevice = device.NativePointer;
            desc.RenderContext = context.NativePointer;
            // Native code receives only a function pointer, so the caller has to keep errorReport
            // referenced for as long as the library may report errors.
            var errorPointer = errorReport == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(errorReport);

            libraryPointer = FlexImports.NvFlexInit(120, errorPointer, ref desc);
            // Keeps the description as NvFlexInit left it, since desc is passed by reference.
            initDescription = desc;
        }

        public IntPtr LibraryPointer
        {
            get { return libraryPointer; }
        }


        public void Dispose()
        {
            if (libraryPointer != IntPtr.Zero)
            {
                FlexImports.NvFlexShutdown(libraryPointer);
                libraryPointer = IntPtr.Zero;
            }
        }
    }
}

/*
 * Image that exposes its layout through Descriptor and its pixel data as a raw pointer in
 * DataPointer.
 */
using System;
using System.Resources;

namespace SeldaVik.Core.Multimedia {
	public interface IImage {
		ImageDescriptor Descriptor { get; }
		IntPtr DataPointer { get; }
	}
}

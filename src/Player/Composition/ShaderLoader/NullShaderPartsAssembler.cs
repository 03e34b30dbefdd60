/*
 * Returns the same bytecode for every Assemble call, whatever parts are passed, tagged with the
 * host descriptor's shader type. The bytes are read once at construction from a state file named
 * after the unique id, inside the package loader's file system.
 */
using System;
using Autofac;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO.Package;
using Zio;

namespace SeldaVik.Player.Composition.ShaderLoader
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class NullShaderPartsAssembler : IShaderPartsAssembler
	{
		private byte[] data;

		public NullShaderPartsAssembler(PackageProjectLoader packageProjectLoader,
			IUniqueIdProvider idProvider)
		{
			var fs = packageProjectLoader.GetFileSystem();

			// The Guid is formatted in its default hyphenated form, giving /state/<guid>.bin; a
			// missing file throws here, so resolving the assembler fails.
			data = fs.ReadAllBytes("/state/" + idProvider.UniqueId.ToString() + ".bin");
		}

		public ShaderByteCode Assemble(Guid uniqueId, ShaderDescriptor hostDescriptor,
			params IShaderPart[] shaderParts)
		{
			// The same byte array instance is reused by every ShaderByteCode returned.
			return new ShaderByteCode(hostDescriptor.ShaderType, data);
		}
	}
}

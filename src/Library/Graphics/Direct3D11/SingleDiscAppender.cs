/*
 * Stores one set of disc parameters in a single DiscDescriptor and returns Apply as the delegate.
 * Apply appends that descriptor to a DiscAppender. This overwrites the field on every call, and
 * Apply passes it by ref when it runs, so the appender gets the values from the latest This call.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Og = SeldaVik.Core.Graphics;
using Graphics = System.Drawing.Graphics;
using System.Drawing;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]

	[ComVisible(false)]
	public class SingleDiscAppender
	{
		/// <summary>
		/// A struct held in the instance so Apply can pass it by ref. Only This writes to it.
		/// </summary>
		DiscDescriptor descriptor;


		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.layers.discdescriptor", "DiscDescriptor", "Geometry", SubCategory = "",Author="daldetro",Help="")]
		public DiscAppenderDelegate This([ViewportTool(ViewportToolType.Translate)] Vector3 position, [Default(1f)] float scale, [Default(1f)] float cycles, float innerRadius, float phase, [Default(32)] int resolution, int colorID, float clipValue)
		{
			// Each field is assigned directly, with no reset first. Every field This sets is
			// overwritten on every call.
			descriptor.Position = position;
			descriptor.cycles = cycles;
			descriptor.innerradius = innerRadius;
			descriptor.phase = phase;
			descriptor.resolution = resolution;
			descriptor.Scale = scale;
			descriptor.ColorID = colorID;
			descriptor.clipValue = clipValue;
			return Apply;
		}


		private void Apply(DiscAppender appender)
		{
			appender.Append(ref descriptor);
		}
	}
}

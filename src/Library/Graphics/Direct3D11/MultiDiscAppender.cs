/*
 * Turns parallel spreads of disc parameters into DiscDescriptor values and hands them to a
 * DiscAppender. This fills the descriptors field and returns Apply as the delegate. Apply reads
 * that same field when it runs, so it appends whatever the latest This call stored. It does not
 * use a copy taken when the delegate was created.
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
	public class MultiDiscAppender
	{
		/// <summary>
		/// Reused across calls. This resizes it through SliceCount rather than building a new
		/// spread each time.
		/// </summary>
		Spread<DiscDescriptor> descriptors = new Spread<DiscDescriptor>(32);
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.layers.discdescriptorspread", "DiscDescriptor", "Geometry", SubCategory = "Spread", Author = "daldetro", Help = "")]
		public DiscAppenderDelegate This(
			Spread<Vector3> position, [Default(1f)]Spread<float> scale, [Default(1f)] Spread<float> cycles, Spread<float> innerRadius, 
			Spread<float> phase, [Default(32)] Spread<int> resolution, Spread<int> colorID, Spread<float> clipValue)
		{
			// One descriptor is built for each index below the count SpreadMax gives for all eight
			// inputs, and every input is read with that same index i.
			int spreadMax = SpreadUtilities.SpreadMax(position, scale, cycles, innerRadius, phase, resolution, colorID, clipValue);
			descriptors.SliceCount = spreadMax;

			for (int i = 0; i < spreadMax; i++)
			{
				// Starts from the default value so that no field keeps data from an earlier slice
				// before the eight assignments below.
				DiscDescriptor discDescription = default(DiscDescriptor);
				discDescription.Position = position[i];
				discDescription.cycles = cycles[i];
				discDescription.innerradius = innerRadius[i];
				discDescription.phase = phase[i];
				discDescription.resolution = resolution[i];
				discDescription.Scale = scale[i];
				discDescription.ColorID = colorID[i];
				discDescription.clipValue = clipValue[i];
				descriptors[i] = discDescription;
			}

			return Apply;
		}

		void Apply(DiscAppender appender)
		{
			// Takes the backing array and walks only the first SliceCount entries. Each entry is
			// passed by ref, so Append receives the stored element itself.
			var buffer = descriptors.Buffer;
			int sliceCount = descriptors.SliceCount;
			for (int i = 0; i < sliceCount; i++)
			{
				appender.Append(ref buffer[i]);
			}
		}
	}
}

/*
 * Composites a list of blend units into one texture of the requested size through a single
 * multi-layer mixer, whose pass is queued on the device's command encoder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using DX = SharpDX;
using blendMode = SeldaVik.Graphics.Direct3D11.Compositing.ColorBlendMode;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ComVisible(false)]
	[ServiceImporter]
	public class MultiMixer : IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Created with the device in the constructor and released in Dispose; it carries the
		/// settings from the property call to the queued pass.
		/// </summary>
		private MultiLayerMixer mixer;

		public MultiMixer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}

			this.graphicsDevice = graphicsDevice;
			mixer = new MultiLayerMixer(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.multimixer", "MultiMixer", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply([Default(1280)]int width, [Default(720)]int height, [DataCollector]IReadOnlyList<BlendUnit> blendUnits)
		{
			// Properties are set right away; the drawing itself is queued and runs later. With no
			// unit that has a texture nothing is drawn and there is no result.
			if (!mixer.SetProperties(width, height, blendUnits))
				return null;
			// mixer.Apply is passed as a delegate and draws with the settings stored by
			// SetProperties.
			this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Multi mixer", mixer.Apply);

			// The result view is handed back now, but it holds the mixed image only once the
			// queued pass has run.
			return mixer.Result;
		}

		public void Dispose()
		{
			mixer.Dispose();
		}
	}
}

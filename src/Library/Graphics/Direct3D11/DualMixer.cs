/*
 * Runs two multi-layer mixers on the same device, one for a main output and one for a preview,
 * each with its own size. Apply picks which of two blend-unit lists feeds each mixer and hands
 * each mixer its size and list. It then queues both mixer passes on the device's command encoder
 * and returns both result textures before the queued drawing has run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using DX = SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ComVisible(false)]
	[ServiceImporter]
	public class DualMixer : IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Both mixers are created in the constructor and released together in Dispose.
		/// </summary>
		private MultiLayerMixer mixerMain;
		private MultiLayerMixer mixerPreview;

		public DualMixer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}

			this.graphicsDevice = graphicsDevice;
			mixerMain = new MultiLayerMixer(graphicsDevice);
			mixerPreview = new MultiLayerMixer(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.compositing.multimixerdual", "DualMultiMixer", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply([Default(1280)]int width, [Default(720)]int height,
			[Default(1280)]int previewWidth, [Default(720)]int previewHeight, bool swapBank,
			[DataCollector]IReadOnlyList<BlendUnit> blendUnits1, [DataCollector]IReadOnlyList<BlendUnit> blendUnits2, out Texture2dReadView preview)
		{

			// swapBank exchanges the banks: false sends blendUnits1 to the main output and
			// blendUnits2 to the preview, and true does the reverse.
			var list = swapBank ? blendUnits2 : blendUnits1;
			var previewList = !swapBank ? blendUnits2 : blendUnits1;

			mixerPreview.SetProperties(previewWidth, previewHeight, previewList);
			mixerMain.SetProperties(width, height, list);

			// Main is queued before preview, so its pass runs first when the encoder's commands
			// execute.
			this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Multi mixer Main", mixerMain.Apply);
			this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Multi mixer Preview", mixerPreview.Apply);

			preview = mixerPreview.Result;

			return mixerMain.Result;
		}

		public void Dispose()
		{
			mixerMain.Dispose();
			mixerPreview.Dispose();
		}
	}
}

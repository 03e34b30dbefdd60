/*
 * BlendUnit couples an input texture with its settings and a lookup-mask source. Its constructor
 * creates the settings and the mask source, so only InputTexture starts null. BlendUnitProperties
 * is settable data whose constructor picks the defaults: enabled, Normal blending, static alpha
 * fetch, identity texture transform, zero opacity and the name "Blend". Sampler and Viewport are
 * left unset.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	[ComVisible(false)]
	public class BlendUnit
	{
		private BlendUnitProperties props = null;
		public Texture2dReadView InputTexture = null;
		public LookupMaskSource LookupMaskSource = null;

		public BlendUnitProperties Properties
		{
			get { return this.props; }
			// The setter accepts any value, including null, and replaces the object the
			// constructor created.
			set { this.props = value; }
		}

		public BlendUnit()
		{
			this.props = new BlendUnitProperties();
			this.LookupMaskSource = new LookupMaskSource();
		}
	}

	[ComVisible(false)]
	public class BlendUnitProperties
	{
		public bool Enabled { get; set; }

		public ColorBlendMode BlendMode { get; set; }

		public AlphaFetchMode AlphaChannel { get; set; }

		public SharpDX.Direct3D11.SamplerState Sampler { get; set; }

		public Matrix TexTransform { get; set; }

		public string Name { get; set; }

		public float Opacity { get; set; }

		public bool EnableLookupTexture { get; set; }

		public bool EnableAlphaMask { get; set; }

		public bool InvertAlphaMask { get; set; }

		public bool UseCustomViewport { get; set; }

		public SharpDX.ViewportF Viewport { get; set; }

		public BlendUnitProperties()
		{
			this.BlendMode = ColorBlendMode.Normal;
			this.AlphaChannel = AlphaFetchMode.Static;
			this.Name = "Blend";
			this.Opacity = 0.0f;
			this.TexTransform = Matrix.Identity;
			this.Enabled = true;
			this.EnableLookupTexture = false;
			this.UseCustomViewport = false;
			this.InvertAlphaMask = false;
		}
	}
}

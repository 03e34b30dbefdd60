/*
 * A button that runs an optional command on each click and then reports itself active for a short
 * window, timed by a stopwatch that each click restarts. A DirectWrite layout of the button's name
 * is cached and rebuilt on every rename. MaxWidth and MaxHeight limits go into that layout and
 * carry across rebuilds. Drawing goes to a replaceable view.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Hud.Base.Layout;
using SharpDX;
using SharpDX.DirectWrite;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class BangButton : ButtonBase
	{
		// Fields
		private const float displayTime = 0.2f;
		/// <summary>
		/// Runs from construction, so Elapsed only means time since a click once hasBangedOnce is
		/// set.
		/// </summary>
		private Stopwatch timeSinceLastBang;
		private IElementRenderView<BangButton> view;
		private bool hasBangedOnce;
		public ICommand Command;
		private TextLayout textCache;
		private float maxWidth;
		private float maxHeight;

		// Methods
		public void Click()
		{
			// A disabled button ignores the call. Otherwise the command runs, then the active
			// window restarts, then the click event is raised.
			if (this.Enabled)
			{
				if (this.Command != null)
				{
					this.Command.Execute();
				}
				this.hasBangedOnce = true;
				this.timeSinceLastBang.Restart();
				base.RaiseClickEvent();
			}
		}

		public BangButton(string name) : this(name, new RectangleF(0f, 0f, 20f, 20f))
		{
		}

		public BangButton(string name, float x, float y) : this(name, new RectangleF(x, y, 20f, 20f))
		{
		}

		public BangButton() : this("")
		{
		}

		public BangButton(string name, RectangleF bounds) : base(name, bounds)
		{
			this.timeSinceLastBang = Stopwatch.StartNew();
			this.view = new BangButtonView(this);
			base.Renamed += new EventHandler(this.OnRename);
			// Builds the layout for the initial name directly, since the handler only reacts to
			// later renames.
			this.OnRename(this, EventArgs.Empty);
		}

		protected override void OnClicked()
		{
			if (this.Enabled)
			{
				if (this.Command != null)
				{
					this.Command.Execute();
				}
				this.hasBangedOnce = true;
				this.timeSinceLastBang.Restart();
			}
		}

		protected override void OnDraw(IFlareUIRenderer renderer)
		{
			this.view.Draw(renderer);
		}

		private void OnRename(object sender, EventArgs e)
		{
			if (this.textCache != null)
			{
				this.textCache.Dispose();
				this.textCache = null;
			}
			// Copied to a local because a property cannot be passed by ref, so any change
			// GetTextLayout makes to it is not written back to Bounds.
			RectangleF bounds = this.Bounds;
			this.textCache = InteractionContext.TextProvider.GetTextLayout(this.Name, ref bounds, Alignment.MiddleCenter);
			// A limit set through MaxWidth or MaxHeight carries over to the new layout.
			if (this.maxWidth != 0) this.textCache.MaxWidth = this.maxWidth;
			if (this.maxHeight != 0) this.textCache.MaxHeight = this.maxHeight;
		}

		// Properties
		public bool IsActive
		{
			get
			{
				// Without this check a new button would read as active for its first 0.2 s,
				// because the stopwatch starts in the constructor. For example, after a click
				// restarts it, this returns true at 0.15 s and false at 0.25 s.
				if (!this.hasBangedOnce)
				{
					return false;
				}
				TimeSpan elapsed = this.timeSinceLastBang.Elapsed;
				return (elapsed.TotalSeconds < 0.20000000298023224);
			}
		}

		public IElementRenderView<BangButton> View
		{
			get
			{
				return this.view;
			}
			set
			{
				this.view = value;
			}
		}

		public float MaxWidth
		{
			set
			{
				// Stored only while a layout exists. The limit goes straight into the cached
				// layout, and OnRename reapplies it to later layouts.
				if ((this.maxWidth != value) && (this.textCache != null))
				{
					this.textCache.MaxWidth = value;
					this.maxWidth = value;
				}
			}
		}

		public float MaxHeight
		{
			set
			{
				if ((this.maxHeight != value) && (this.textCache != null))
				{
					this.textCache.MaxHeight = value;
					this.maxHeight = value;
				}
			}
		}

		public SharpDX.DirectWrite.TextLayout CachedText
		{
			get
			{
				return this.textCache;
			}
		}
	}
}

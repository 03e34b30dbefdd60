using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;
using SeldaVik.Core;
using SeldaVik.Hud.Base;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.Hud.Base.Shapes;
using SeldaVik.Hud.Base.Text;
using SeldaVik.UIKit.D2D.Settings;

namespace SeldaVik.UIKit.D2D
{
	/// <summary>
	/// Direct2D renderer
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FlareD2DRenderer : IFlareUIRenderer
	{
		private readonly TextProvider textProvider;
		private readonly RenderBrushes brushes;
		private readonly SharpDX.Direct2D1.RenderTarget renderTarget;
		private SolidColorBrush colorBrush;
		private Dictionary<Guid, SharpDX.Direct2D1.Bitmap> bitmaps = new Dictionary<Guid, SharpDX.Direct2D1.Bitmap>();
		private Stack<Matrix3x2> transformStack = new Stack<Matrix3x2>();
		private List<TextDrawAction> td = new List<TextDrawAction>();
		private List<TextLayoutDrawAction> td2 = new List<TextLayoutDrawAction>();
		private List<Action<IFlareUIRenderer>> overlayTasks = new List<Action<IFlareUIRenderer>>();
		
		/// <summary>
		/// Arbitrary tag object
		/// </summary>
		public object Tag { get; set; }
		
		/// <summary>
		/// Gets or sets a value indicating whether text drawing of this <see cref="FlareD2DRenderer"/> is deferred to the end of the frame
		/// </summary>
		public bool IsLayered;

		/// <summary>
		/// Gets the current theme for this renderer
		/// </summary>
		public WidgetRenderStyle CurrentStyle
		{
			get { return brushes.RenderStyle; }
		}

		/// <summary>
		/// Translates the context by the specified offset.
		/// </summary>
		/// <param name="x">The x offset.</param>
		/// <param name="y">The y axis.</param>
		/// <param name="absolute">if set to <c>true</c> the translation replaces the existing transform.</param>
		public void Move(float x, float y, bool absolute = false)
		{
			// The previous transform is saved on every call, absolute or not, so each Move must be
			// paired with one Restore or the stack grows.
			transformStack.Push(renderTarget.Transform);
			
			if (!absolute)
			{
				// Translation is applied first and then the existing transform, so the offset is
				// in the current local space rather than in screen pixels.
				renderTarget.Transform = Matrix3x2.Translation(x, y) * renderTarget.Transform;
				return;	
			}
			renderTarget.Transform = Matrix3x2.Translation(x, y);
		}
		
		/// <summary>
		/// Gets the origin.
		/// </summary>
		/// <value>
		/// The origin.
		/// </value>
		public Vector2 Origin
		{
			get
			{
				// The translation row of the matrix; under rotation or scale this is the offset of
				// the local origin in target space, not a point after the full transform.
				return new Vector2(renderTarget.Transform.M31, renderTarget.Transform.M32);
			}
		}
		
		/// <summary>
		/// Gets the transform.
		/// </summary>
		/// <value>
		/// The transform.
		/// </value>
		public Matrix3x2 Transform
		{
			get
			{
				return renderTarget.Transform;
			}
		}
		
		/// <summary>
		/// Pushes a clip rectangle to the context.
		/// </summary>
		/// <param name="rectangle">The rectangle.</param>
		public void PushClipRectangle(RectangleF rectangle)
		{
			renderTarget.PushAxisAlignedClip(rectangle, AntialiasMode.Aliased);
		}
		
		/// <summary>
		/// Pops a clip rectangle from the context.
		/// </summary>
		public void PopClipRectangle()
		{
			renderTarget.PopAxisAlignedClip();
		}
		
		/// <summary>
		/// Restores this context.
		/// </summary>
		public void Restore()
		{
			// A Restore without a matching Move does nothing instead of throwing, and the
			// transform is left unchanged.
			if (transformStack.Count > 0)
			{
				renderTarget.Transform = transformStack.Pop();
			}
		}
		
		internal RenderTarget Target
		{
			get { return renderTarget; }
		}
		
		/// <summary>
		/// Switch to the widget rendering context.
		/// Set <paramref name="inPatch"/> to true to set in-patch widget theme
		/// </summary>
		public void SetWidgetContext(bool inPatch)
		{
			brushes.SwitchWidgetContext(inPatch);
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance is in patch
		/// </summary>
		/// <value></value>
		public bool IsInPatch
		{
			get {
				return brushes.InPatch;
			}
		}
		
		/// <summary>
		/// Set the alpha value of the background brush.
		/// </summary>
		/// <param name="alpha"></param>
		public void SetBackBrushAlpha(float alpha)
		{
			brushes.SetBackBrushAlpha(alpha);
		}
		
		/// <summary>
		/// Restore alpha value of the background brush.
		/// </summary>
		public void RestoreBackBrush()
		{
			brushes.RestoreBackBrush();
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FlareD2DRenderer"/> class.
		/// </summary>
		/// <param name='renderTarget'>
		/// Render target.
		/// </param>
		public FlareD2DRenderer(RenderTarget renderTarget, TextProvider textProvider, RenderBrushes brushes, SolidColorBrush colorBrush)
		{
			if (renderTarget == null) 
			{
				throw new ArgumentNullException("renderTarget");
			}
			if (brushes == null)
			{
				throw new ArgumentNullException("brushes");
			}
			if (textProvider == null)
			{
				throw new ArgumentNullException("textProvider");
			}
			this.renderTarget = renderTarget;
			this.brushes = brushes;
			this.textProvider = textProvider;
			this.colorBrush = colorBrush;
		}
		
		public void FillRectangle(ref RectangleF rectangle, ref FillShapeOptions fillOptions)
		{
			// A single shared brush is recoloured before each draw, so every drawing method must
			// set its colour immediately before use.
			Color4 color = fillOptions.UseCustomColor ? fillOptions.CustomFillColor : brushes.GetColor(fillOptions.FillBrush);
			colorBrush.Color = color;
			renderTarget.FillRectangle(rectangle, colorBrush);
		}
		
		public void DrawRectangle(ref RectangleF rectangle, ref DrawShapeOptions drawOptions)
		{
			// None falls back to the theme border colour, Preset looks up the theme colour, and
			// any other kind uses the custom colour.
			Color4 color =
				drawOptions.BrushKind == BrushKind.Default ?
					brushes.GetColor(eCustomBrush.WidgetBorder) :
					drawOptions.BrushKind == BrushKind.Preset ? brushes.GetColor(drawOptions.FillBrush) : drawOptions.CustomFillColor;
			
			colorBrush.Color = color;
				
			var borderWidth = drawOptions.UseCustomWidth ? drawOptions.BorderWidth : CurrentStyle.BorderWidth;
			renderTarget.DrawRectangle(rectangle, colorBrush, borderWidth);
		}
		
		public void FillEllipse(ref SharpDX.Direct2D1.Ellipse ellipse, ref FillShapeOptions fillOptions)
		{
			Color4 color = fillOptions.UseCustomColor ? fillOptions.CustomFillColor : brushes.GetColor(fillOptions.FillBrush);
			colorBrush.Color = color;
			renderTarget.FillEllipse(ellipse, this.colorBrush);
		}
		
		public void DrawEllipse(ref SharpDX.Direct2D1.Ellipse ellipse, ref DrawShapeOptions drawOptions)
		{
			Color4 color =
				drawOptions.BrushKind == BrushKind.Default ?
					brushes.GetColor(eCustomBrush.WidgetBorder) :
					drawOptions.BrushKind == BrushKind.Preset ? brushes.GetColor(drawOptions.FillBrush) : drawOptions.CustomFillColor;
			
			colorBrush.Color = color;
				
			var borderWidth = drawOptions.UseCustomWidth ? drawOptions.BorderWidth : CurrentStyle.BorderWidth;
			renderTarget.DrawEllipse(ellipse, colorBrush, borderWidth);
		}
		
		void ProcessDrawText(string text, ref RectangleF rectangle, Brush brush, Hud.Base.Layout.Alignment textAlignment)
		{
			// The shared default format is changed in place, so the alignment stays set for later
			// users of that format.
			textProvider.DefaultTextFormat.ApplyAlignment(textAlignment);
			renderTarget.DrawText(text, textProvider.DefaultTextFormat, rectangle, brush);
		}
		
		void ProcessDrawTextLayout(Vector2 origin, TextLayout textLayout, Brush brush)
		{
			renderTarget.DrawTextLayout(origin, textLayout, brush);
		}
		
		public PathGeometry CreatePathGeometry()
		{
			return new PathGeometry(renderTarget.Factory);
		}
		
		public void DrawText(string text, ref RectangleF rectangle, ref DrawTextOptions drawOptions, Hud.Base.Layout.Alignment textAlignment)
		{
			Color4 color =
				drawOptions.BrushKind == BrushKind.Default ?
					brushes.GetColor(eCustomBrush.WidgetText) :
					drawOptions.BrushKind == BrushKind.Preset ? brushes.GetColor(drawOptions.FillBrush) : drawOptions.CustomFillColor;
			
			// Deferred text keeps only a translation: the current origin is added to the
			// rectangle, and EndDraw draws it under whatever transform is active then, so rotation
			// or scale at queue time is lost.
			if (IsLayered)
			{
				TextDrawAction tda = new TextDrawAction() { Color = color, Rectangle = rectangle, Text = text, textAlignment = textAlignment };
				tda.Rectangle.X += Origin.X;
				tda.Rectangle.Y += Origin.Y;
				td.Add(tda);
				return;
			}
			colorBrush.Color = color;
			
			ProcessDrawText(text, ref rectangle, this.colorBrush, textAlignment);
		}
		
		public void DrawTextLayout(Vector2 origin, TextLayout textLayout, ref FillShapeOptions fillOptions)
		{
			Color4 color = fillOptions.UseCustomColor ? fillOptions.CustomFillColor : brushes.GetColor(fillOptions.FillBrush);

			if (IsLayered)
			{
				// The layout object is stored by reference and drawn at EndDraw, so the caller
				// must not dispose it before the frame ends.
				TextLayoutDrawAction tda = new TextLayoutDrawAction() { Color = color, Origin = origin + Origin, TextLayout = textLayout };
				td2.Add(tda);
				return;
			}
			colorBrush.Color = color;
			ProcessDrawTextLayout(origin, textLayout, this.colorBrush);
		}
		
		public void FillGeometry(SharpDX.Direct2D1.Geometry geometry, eCustomBrush brush)
		{
			colorBrush.Color = brushes.GetColor(brush);
			renderTarget.FillGeometry(geometry, this.colorBrush);
		}
		
		public void DrawGeometry(SharpDX.Direct2D1.Geometry geometry, eCustomBrush brush, float borderWidth = 1)
		{
			colorBrush.Color = brushes.GetColor(brush);
			renderTarget.DrawGeometry(geometry, this.colorBrush, borderWidth);
		}
		
		public void DrawGeometry(SharpDX.Direct2D1.Geometry geometry, Color4 color, float borderWidth = 1)
		{
			colorBrush.Color = color;
			renderTarget.DrawGeometry(geometry, this.colorBrush, borderWidth);
		}
		
		public void DrawTextLayoutWithEffect(Vector2 origin, TextLayout textLayout, eCustomBrush baseColor, eCustomBrush customColor, TextRange range)
		{
			// The effect brush is disposed at the end of the block, so the effect is cleared
			// before that to keep the layout from holding the brush.
			using (var customEffectBrush = new SolidColorBrush(renderTarget, brushes.GetColor(customColor)))
			{
				textLayout.SetDrawingEffect(customEffectBrush.NativePointer, range);
				this.colorBrush.Color = brushes.GetColor(baseColor);
				ProcessDrawTextLayout(origin, textLayout, this.colorBrush);
				// The range is reset to no drawing effect, so later draws of the same layout use
				// only the base colour.
				textLayout.SetDrawingEffect(null, range);
			}
		}
		
		public void DrawLine(Vector2 from, Vector2 to, ref DrawShapeOptions drawOptions)
		{
			Color4 color =
				drawOptions.BrushKind == BrushKind.Default ?
					brushes.GetColor(eCustomBrush.WidgetBorder) :
					drawOptions.BrushKind == BrushKind.Preset ? brushes.GetColor(drawOptions.FillBrush) : drawOptions.CustomFillColor;

			colorBrush.Color = color;
			
			renderTarget.DrawLine(from, to, colorBrush);
		}
		
		public void DrawFormattedText(string text, RectangleF layoutRectangle, Hud.Base.Layout.Alignment textAlignment, Action<TextLayout> textLayoutFormatAction, eCustomBrush brush = eCustomBrush.WidgetText)
		{
			// Null or empty text draws nothing and leaves the format callback uncalled.
			if (string.IsNullOrEmpty(text))
				return;
			
			using (TextLayout textLayout = textProvider.GetTextLayout(text, ref layoutRectangle, textAlignment))
			{
				// The callback runs before drawing so it can format ranges of the layout; the
				// layout is disposed right after, so the callback must not keep it.
				textLayoutFormatAction(textLayout);
				colorBrush.Color = brushes.GetColor(brush);
				renderTarget.DrawTextLayout(layoutRectangle.TopLeft, textLayout, colorBrush);
			}
		}
		
		public void DrawIcon(string text, RectangleF rect, eCustomBrush brush = eCustomBrush.WidgetText)
		{
			colorBrush.Color = brushes.GetColor(brush);
			this.textProvider.DrawIcon(text, this.renderTarget, this.colorBrush, ref rect);
		}
		
		public void FillLinePath(Vector2[] path, Color4 color, bool closed)
		{
			using (var stream = new PathGeometry(renderTarget.Factory))
			{
				using (var sink = stream.Open())
				{
					// The path needs at least one point, since an empty array throws here; a
					// single point makes a figure with no segments.
					sink.BeginFigure(path[0], FigureBegin.Filled);
					for (int i = 1; i < path.Length; i++)
					{
						sink.AddLine(path[i]);
					}
					
					sink.EndFigure(closed ? FigureEnd.Closed : FigureEnd.Open);
					sink.Close();
					
					colorBrush.Color = color;
					// Filling happens while the sink is still in its using block but after Close,
					// because the geometry can be used only once the sink is closed.
					renderTarget.FillGeometry(stream, colorBrush);
				}
			}
		}
		
		/// <summary>
		/// Measures text in pixels
		/// </summary>
		/// <param name="text"></param>
		/// <param name="textFormat"></param>
		/// <returns></returns>
		public Vector2 MeasureText(string text, TextFormat textFormat)
		{
			return textProvider.MeasureText(text, textFormat);
		}
		
		/// <summary>
		/// Measures text in pixels
		/// </summary>
		/// <param name="text"></param>
		/// <param name="alignment"></param>
		/// <returns></returns>
		public Vector2 MeasureText(string text, Hud.Base.Layout.Alignment alignment)
		{
			return textProvider.MeasureText(text, alignment);
		}
		
		/// <summary>
		/// Attaches an overlay render task to this frame.
		/// </summary>
		/// <param name="overlay">The overlay action which receives the renderer.</param>
		public void AttachOverlayTask(Action<IFlareUIRenderer> overlay)
		{
			overlayTasks.Add(overlay);
		}
		
		/// <summary>
		/// NOT PUBLIC! Marks the end of drawing to the underlying RenderTarget
		/// </summary>
		public void EndDraw()
		{
			// Order at frame end is plain text, then text layouts, then overlays, so overlays are
			// drawn over all deferred text.
			for (int i = 0; i < td.Count; i++) {
				var tda = td[i];
				colorBrush.Color = tda.Color;
				ProcessDrawText(tda.Text, ref tda.Rectangle, this.colorBrush, tda.textAlignment);
			}
			td.Clear();
			
			for (int i = 0; i < td2.Count; i++) {
				var tda = td2[i];
				colorBrush.Color = tda.Color;
				ProcessDrawTextLayout(tda.Origin, tda.TextLayout, this.colorBrush);
			}
			td2.Clear();

			
			var wasLayered = IsLayered;
			IsLayered = false;
			for (int i = 0; i < overlayTasks.Count; i++)
			{
				// Overlays run before the list is cleared, so an overlay that queues another
				// overlay adds to this same loop and it runs in this frame.
				overlayTasks[i](this);
			}
			overlayTasks.Clear();
			IsLayered = wasLayered;
			
			// EndDraw on the target comes last so all deferred drawing still falls inside the
			// BeginDraw and EndDraw pair.
			renderTarget.EndDraw();
		}
		
		/// <summary>
		/// NOT PUBLIC! Warms up this renderer for a new frame
		/// </summary>
		public void BeginDraw()
		{
			renderTarget.BeginDraw();
		}
		
		private struct TextDrawAction
		{
			public Color4 Color;
			public string Text;
			public RectangleF Rectangle;
			public Hud.Base.Layout.Alignment textAlignment;
		}
		
		private struct TextLayoutDrawAction
		{
			public Vector2 Origin;
			public Color4 Color;
			public TextLayout TextLayout;
		}
	}
}

namespace SeldaVik.Graphics.Direct2D
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Maths;
    using SharpDX;
    using SharpDX.Direct2D1;

    /// <summary>
    /// Renderer to draw on a Direct2D surface.
    /// </summary>
    [ComVisible(false)]
    public class ImmediateRenderer : IDisposable
    {
        /// <summary>
        /// The render context.
        /// </summary>
        private Direct2DRenderContext renderContext;

        /// <summary>
        /// Gets the Direct2D factory.
        /// </summary>
        /// <value>
        /// The Direct2D factory.
        /// </value>
        public Factory Factory { get { return renderContext.Factory; } }
        /// <summary>
        /// Gets the Direct2D device context.
        /// </summary>
        /// <value>
        /// The render target.
        /// </value>
        public RenderTarget RenderTarget { get { return renderContext.DeviceContext; } }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ImmediateRenderer"/> class.
        /// </summary>
        /// <param name='renderContext'>
        /// The render context.
        /// </param>
        public ImmediateRenderer(Direct2DRenderContext renderContext)
        {
            if (renderContext == null)
            {
                throw new ArgumentNullException("renderContext");
            }

            this.renderContext = renderContext;
            // The transform and range stacks start empty; Begin does not clear them, so pushes and
            // pops must balance across frames.
            this.transformStack = new Stack<Matrix3x2>();
            this.renderRange = new Stack<Range<int>>();
            // One brush is made per renderer on the context's device context and is released in
            // Dispose.
            this.defaultColorBrush = new SolidColorBrush(renderContext.DeviceContext, new Color4());
        }

        /// <summary>
        /// The transform stack.
        /// </summary>
        private Stack<Matrix3x2> transformStack;

        /// <summary>
        /// Pushes a transform.
        /// </summary>
        /// <param name='transform'>
        /// Transform matrix.
        /// </param>
        /// <param name='pushMode'>
        /// Push mode.
        /// </param>
        public void PushTransform(Matrix3x2 transform, TransformMode pushMode)
        {
            // The transform in effect before the push is saved, so PopTransform restores it
            // exactly, whatever mode was used.
            transformStack.Push(renderContext.DeviceContext.Transform);
            
            if (pushMode == TransformMode.Relative)
            {
                // With SharpDX row vectors the new transform is applied first and the current one
                // after, so the given transform acts in the current local space.
                transform = transform * renderContext.DeviceContext.Transform;
            }
            else if (pushMode == TransformMode.RelativeReverse)
            {
                // Here the current transform is applied first and the given one after it.
                transform = renderContext.DeviceContext.Transform * transform;
            }

            // Any other mode replaces the current transform outright.
            renderContext.DeviceContext.Transform = transform;
        }

        /// <summary>
        /// Presents with the specified bitmap.
        /// </summary>
        /// <param name='bitmap'>
        /// Bitmap.
        /// </param>
        public void Begin(Bitmap bitmap)
        {
            // The target is attached and the transform reset before BeginDraw, so every frame
            // starts from identity.
            renderContext.AttachTarget(bitmap);

            renderContext.DeviceContext.Transform = Matrix3x2.Identity;
            renderContext.DeviceContext.BeginDraw();
        }

        /// <summary>
        /// Ends the drawing operation.
        /// </summary>
        public void End()
        {
            // EndDraw runs before the target is detached, so queued drawing reaches the bitmap
            // that was attached.
            renderContext.DeviceContext.EndDraw();

            renderContext.DetachTarget();

            // The transform is reset again so work done after End does not inherit the last
            // frame's transform.
            renderContext.DeviceContext.Transform = Matrix3x2.Identity;
        }

        /// <summary>
        /// Pops a transform.
        /// </summary>
        public void PopTransform()
        {
            // Popping an empty stack throws InvalidOperationException; every PopTransform needs an
            // earlier PushTransform.
            renderContext.DeviceContext.Transform = transformStack.Pop();
        }

        /// <summary>
        /// The render range stack.
        /// </summary>
        private Stack<Range<int>> renderRange;

        /// <summary>
        /// Pushes a range.
        /// </summary>
        /// <param name='range'>
        /// Range.
        /// </param>
        public void PushRange(Range<int> range)
        {
            renderRange.Push(range);
        }

        /// <summary>
        /// Pops a range.
        /// </summary>
        public void PopRange()
        {
            // Pops need a matching PushRange; an empty stack throws.
            renderRange.Pop();
        }

        /// <summary>
        /// Gets the range.
        /// </summary>
        /// <returns>
        /// The range.
        /// </returns>
        public Range<int> GetRange()
        {
            // Peek throws on an empty stack, so check HasRange before calling.
            return renderRange.Peek();
        }

        /// <summary>
        /// Gets a value indicating whether this instance has range.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has range; otherwise,
        /// <c>false</c>.
        /// </value>
        public bool HasRange
        {
            get { return renderRange.Count > 0; }
        }

        #region Drawing

        /// <summary>
        /// The default color brush.
        /// </summary>
        private SolidColorBrush defaultColorBrush;

        /// <summary>
        /// Pushes a render delegate.
        /// </summary>
        /// <param name='renderItem'>
        /// Render item.
        /// </param>
        public void PushItem(RenderDelegate renderItem)
        {
            // The delegate runs at once, under the transform and range in effect at the call.
            renderItem(this);
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Releases all the allocated resources.
        /// </summary>
        public void Dispose() {
            // Only the brush is released; the render context belongs to the caller and is left
            // untouched.
            SeldaVik.Core.Utilities.SafeDispose(ref defaultColorBrush);
        }

        #endregion
    }
}

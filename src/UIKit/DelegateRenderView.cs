using System;

namespace SeldaVik.UIKit {
	/// <summary>
	/// Represents a delegate render view.
	/// </summary>
	public class DelegateRenderView<TUIElement> : IElementRenderView<TUIElement> where TUIElement : IUIElement {
		/// <summary>
		/// The element is fixed at construction. Draw always renders this element, whatever it is
		/// called for.
		/// </summary>
		private readonly TUIElement element;
		private readonly Action<IFlareUIRenderer, TUIElement> renderAction;

		/// <summary>
		/// Constructs a new <see cref="DelegateRenderView{TUIElement}"/>.
		/// </summary>
		/// <param name="element">Target <see cref="IUIElement"/>.</param>
		/// <param name="renderAction">Dwaw action of the control.</param>
		public DelegateRenderView(TUIElement element, Action<IFlareUIRenderer, TUIElement> renderAction) {
			if (element == null) {
				throw new ArgumentNullException("element");
			}
			if (renderAction == null) {
				throw new ArgumentNullException("renderAction");
			}

			this.element = element;
			this.renderAction = renderAction;
		}

		public void Draw(IFlareUIRenderer renderer) {
			// All drawing is left to the delegate. No visibility check is made here.
			renderAction(renderer, element);
		}
	}
}

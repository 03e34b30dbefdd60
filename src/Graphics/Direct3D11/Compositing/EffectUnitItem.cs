using System.Runtime.InteropServices;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
	/// <summary>
	/// Represents an effect unit item in the <see cref="EffectLayer"/>.
	/// </summary>
	[ComVisible(false)]
	public class EffectUnitItem
	{
		#region Member Variables
		/// <summary>
		/// Determines whether the unit is enabled.
		/// </summary>
		public bool Enabled;
		private IEffectUnit unit;
		#endregion

		#region Parent setter
		/// <summary>
		/// Registers the parent list of delegates.
		/// </summary>
		public Spread<EffectLayerDelegate> parents;
		#endregion

		#region Initialization
		/// <summary>
		/// Initializes a new instance of <see cref="EffectUnitItem"/>.
		/// </summary>
		/// <param name="unit">The unit to be contained by this item.</param>
		public EffectUnitItem(IEffectUnit unit)
		{
			this.unit = unit;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Applies the effect to the <paramref name="context"/>.
		/// </summary>
		/// <param name="context">The effect unit context.</param>
		public void Apply(IEffectLayerContext context)
		{
			// Parent delegates are applied before this unit registers itself, so they take effect
			// first. This happens even when the item is disabled.
			if (parents != null)
			{
				parents.ApplyAll(context);
			}
			if (Enabled)
			{
				// A disabled item registers nothing, but its parents still run.
				context.Register(unit);
			}
		}
		#endregion
	}
}

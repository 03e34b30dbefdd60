using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
	/// <summary>
	/// Provides several utility methods for validating and creating links.
	/// </summary>
	[ComVisible(false)]
	public static class PatchUtilities
	{
		/// <summary>
		/// Returns false when the link would close a cycle, true when it is acyclic; passing the
		/// same node for both pins always returns false because the up and down sets contain the
		/// node itself.
		/// </summary>
		public static bool TestCircularDependency(IPin pin1, IPin pin2)
		{
			if (pin1.Direction == PinDirection.Sink)
			{
                if(pin1.ParentNode.IsUpward(pin2.ParentNode))
				{
					return false;
				}
			}
			else if(pin1.ParentNode.IsDownward(pin2.ParentNode))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determines if pin1 and pin2 belong to different nodes and both allow the connection.
		/// </summary>
		public static bool CanCreate(IPin pin1, IPin pin2, bool replace)
		{
			// Compares by id so pins of the same node never link, even across different wrapper
			// objects.
			if (pin1.ParentNode.Id == pin2.ParentNode.Id)
			{
				return false;
			}

			// Both pins must agree, so the check is symmetric regardless of argument order.
			if (pin1.AllowConnect(pin2, replace))
			{
				if (pin2.AllowConnect(pin1, replace))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines if pin1 and pin2 can be connected without adding circular dependencies.
		/// </summary>
		public static bool CanCreateNonCircular(IPin pin1, IPin pin2)
		{
			// The cycle test runs first, and links are never created with replace enabled here.
			return TestCircularDependency(pin1, pin2) ? CanCreate(pin1, pin2, false) : false;
		}
	}
}

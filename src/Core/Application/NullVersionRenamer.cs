
/*
 * Implements IVersionRenamer as an identity mapping that returns every type, system name and pin
 * name unchanged.
 */
namespace SeldaVik.Core.Application
{
	public class NullVersionRenamer : IVersionRenamer
	{
		public string GetClosedType(string type)
		{
			return type;
		}

		public string GetPinName(string systemName, string pinName)
		{
			return pinName;
		}

		public string GetSystemName(string systemName)
		{
			return systemName;
		}
	}
}

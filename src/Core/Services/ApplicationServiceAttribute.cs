/*
 * Attribute holding one name string, fixed at construction in a readonly field.
 */
using System;

namespace SeldaVik.Core.Services
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ApplicationServiceAttribute:Attribute
	{
		public readonly string Name;
		public ApplicationServiceAttribute(string name)
		{
			Name = name;
		}
	}
}

/*
 * Marks a class or method, possibly several times, with a titled parameter that accepts one
 * content type.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
	[ComVisible(false)]
	public class ContentDropHandlerAttribute : Attribute
	{
		public readonly string Title;
		public readonly string ParameterName;
		public readonly Guid ContentTypeId;

		public ContentDropHandlerAttribute(string parameterName, string title, string contentTypeId)
		{
			this.ParameterName = parameterName;
			this.Title = title;
			// Parsing throws FormatException when the string is not a valid GUID.
			this.ContentTypeId = new Guid(contentTypeId);
		}
	}
}

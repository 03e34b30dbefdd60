/*
 * Names the content type id a parameter accepts, given as a Guid or parsed from a string, which
 * throws FormatException when malformed.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
	[ComVisible(false)]
	public sealed class ContentItemAttribute : Attribute
	{
		public readonly Guid ContentItemTypeId;

		public ContentItemAttribute(Guid contentItemTypeId)
		{
			this.ContentItemTypeId = contentItemTypeId;
		}

		public ContentItemAttribute(string contentItemTypeId)
		{
			this.ContentItemTypeId = new Guid(contentItemTypeId);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.API
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class NodeAttribute : Attribute
	{
		public string SystemName { get; set; }

		/// <summary>
		/// Determines if the Node the attribute decorates is exposed in user facing parts of the API.
		/// </summary>
		public bool ShowInList { get; set; }

		/// <summary>
		/// Determines the pretty name of the Node returned from a user only facing part of the API.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Categories default to empty strings rather than null.
		/// </summary>
		public string Category { get; set; }

		public string SubCategory { get; set; }

		/// <summary>
		/// The name of the developer/product designer.
		/// </summary>
		public string Author { get; set; }

		/// <summary>
		/// List of tags associated with the Node for filter searches.
		/// </summary>
		public string[] Tags { get; set; }

		/// <summary>
		/// Optional urls to be displayed in front end.
		/// </summary>
		public string Header { get; set; }

		/// <summary>
		/// Optional urls point to further help information.
		/// </summary>
		public string Help { get; set; }

		public bool DoNotCollect { get; set; }

		/// <summary>
		/// Not set by the constructor, so it defaults to false, as does SingleInstance.
		/// </summary>
		public bool AlwaysRun { get; set; }

		public bool SingleInstance { get; set; }

		/// <summary>
		/// Initialises strings to empty and Tags to an empty array so readers never see null;
		/// ShowInList defaults to true.
		/// </summary>
		public NodeAttribute()
		{
			ShowInList = true;
			Category = "";
			Name = "";
			SystemName = "";
			SubCategory = "";
			Author = "";
			Tags = new string[] { };
			Header = "";
			Help = "";
			DoNotCollect = false;
		}
	}
}

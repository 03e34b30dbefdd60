/*
 * Holds the listing data for one node, copied once at construction from either a NodeAttribute or
 * a MetadataAttribute, together with the patch type and the builder that creates instances. The
 * NodeAttribute path takes every field, including AlwaysRun and SystemName, from the attribute.
 * The MetadataAttribute path takes those two, and optionally the subcategory, from the caller
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Runtime.Graph
{
	/// <summary>
	/// Metadata of a listed node, read from its NodeAttribute or MetadataAttribute, with the patch
	/// type it belongs to and the builder that creates its instances.
	/// </summary>
	[ComVisible(false)]
	public class NodeMetadata : INodeMetadata
	{
		public string Name { get; private set; }
		public string Category { get; private set; }
		public string SubCategory { get; private set; }
		public string SystemName { get; private set; }
		public string Author { get; private set; }
		public string[] Tags { get; private set; }
		public string Help { get; private set; }
		public Type PatchType { get; private set; }
		public INodeBuilder NodeBuilder { get; private set; }
		public bool ShowInList { get; private set; }
		public string HeaderKey { get; private set; }
		public bool AlwaysRun { get; private set; }
		/// <summary>
		/// This is the only property with a public setter; every constructor starts it as an empty
		/// array, so any extra attributes are attached after construction.
		/// </summary>
		public IReadOnlyList<Attribute> AdditionalAttributes { get; set; }
		public IReadOnlyList<IGenericConstraint> GenericConstraints { get; private set; }

		/// <summary>
		/// Passes a new empty list, so GenericConstraints is never null on this path.
		/// </summary>
		public NodeMetadata(NodeAttribute attribute, Type patchType, INodeBuilder nodeBuilder)
			: this(attribute, patchType, nodeBuilder, new List<IGenericConstraint>())
		{
		}

		public NodeMetadata(NodeAttribute attribute, Type patchType, INodeBuilder nodeBuilder, List<IGenericConstraint> genericConstraints)
		{
			Name = attribute.Name;
			Category = attribute.Category;
			SubCategory = attribute.SubCategory;
			SystemName = attribute.SystemName;
			Author = attribute.Author;
			Tags = attribute.Tags;
			Help = attribute.Help;
			ShowInList = attribute.ShowInList;
			HeaderKey = attribute.Header;
			AlwaysRun = attribute.AlwaysRun;
			PatchType = patchType;
			NodeBuilder = nodeBuilder;
			// Stores the caller's list itself, so later changes to that list show through this
			// property.
			GenericConstraints = genericConstraints;
			AdditionalAttributes = new Attribute[] { };
		}

		/// <summary>
		/// Uses the attribute's own SubCategory; the six-argument overload lets a caller replace
		/// it.
		/// </summary>
		public NodeMetadata(MetadataAttribute attribute, Type patchType, INodeBuilder nodeBuilder, bool alwaysRun, string systemName)
			: this(attribute, patchType, nodeBuilder, alwaysRun, systemName, attribute.SubCategory)
		{
		}

		public NodeMetadata(MetadataAttribute attribute, Type patchType, INodeBuilder nodeBuilder, bool alwaysRun, string systemName, string subcategory)
		{
			Name = attribute.Name;
			Category = attribute.Category;
			SubCategory = subcategory;
			SystemName = systemName;
			Author = attribute.Author;
			// The attribute's Keywords fill Tags.
			Tags = attribute.Keywords;
			Help = attribute.Help;
			ShowInList = attribute.ShowInList;
			HeaderKey = attribute.HeaderKey;
			AlwaysRun = alwaysRun;
			PatchType = patchType;
			NodeBuilder = nodeBuilder;
			// The MetadataAttribute path always starts without generic constraints.
			GenericConstraints = new List<IGenericConstraint>();
			AdditionalAttributes = new Attribute[] { };
		}
	}
}

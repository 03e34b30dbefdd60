/*
 * Registers a graph node named Text that loads a library asset of the default text content type
 * and outputs it as a string. Loading, reloading and error reporting all come from the base
 * loader.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Nodes;
using SeldaVik.Runtime.Graph;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[RootPatchNode(SystemName = "flt.library.assets.text", Name = "Text", Category = "Direct3D11", SubCategory = "Assets", Author = "daldetro", Help = "")]
	[ContentDropHandler(AssetId, "Text", "E3F9B657-4736-4749-BF1F-9C9B74BB3469")]
	[ComVisible(false)]
	public class AssetText : AssetItemLoader<string>
	{
		public AssetText(
			ContentLoader contentLoader,
			ISystemNotification systemNotification)
			: base(contentLoader, systemNotification)
		{
		}

		/// <summary>
		/// The base class puts this id on the Asset Id parameter's metadata.
		/// </summary>
		protected override Guid ContentTypeId => DefaultContentTypes.Text;
	}
}

using System;
using System.Text;
using SeldaVik.Core;
using SeldaVik.Core.IO.Package;
using SeldaVik.Core.Library;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Player.Composition;
using Xunit;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Tests
{
	public class AppTests
	{
		[Fact]
		public void PackagedProjectIsReadBeforeTheLooseAppFolder()
		{
			var data = new MemoryFileSystem();
			data.CreateDirectory("/app");
			data.WriteAllText("/app/root.flt", "loose");
			data.WriteAllText("/app/extra.json", "only loose");
			data.WriteAllBytes("/app.flasset", PackageWriter.PackItems(
				Item(DefaultContentTypes.Timeline, Guid.NewGuid(), "{}"),
				Item(DefaultContentTypes.Clips, Guid.NewGuid(), "{}"),
				Item(DefaultContentTypes.GlobalLayout, Guid.NewGuid(), "{}"),
				Item(DefaultContentTypes.Patch, RootPatch.RootPatchId, "packed")));

			var fileSystem = new PackageProjectLoader(data, new NullLogger()).GetFileSystem();

			Assert.Equal("packed", fileSystem.ReadAllText("/root.flt"));
			Assert.Equal("only loose", fileSystem.ReadAllText("/extra.json"));
			Assert.True(fileSystem.DirectoryExists("/state"));
		}

		private static PackageItem Item(Guid typeId, Guid id, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			return new PackageItem { Info = new PackageItemInfo { Id = id, TypeId = typeId, UncompressedLength = bytes.Length }, Data = bytes };
		}
	}
}

/*
 * xUnit tests for the player's start-up path: the node registry and lister, the loader that reads
 * a packaged project ahead of the loose app folder, the cached-shader lookup, the embedded data
 * and assembly resources, and a full run of the player in its own AppDomain. Several tests reach
 * private fields by reflection, so renaming nodeList, application or compositionRoot breaks them
 * at run time, not at compile time. The end-to-end test and its callback share state only through
 * AppDomain data slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Autofac;
using Newtonsoft.Json;
using SeldaVik.App.Bootstrapper;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Core.IO.Package;
using SeldaVik.Core.Library;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Player.BootStrap;
using SeldaVik.Player.Composition;
using SeldaVik.Player.Composition.ShaderLoader;
using SeldaVik.Runtime;
using SharpDX.Direct3D;
using Xunit;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Tests
{
	public class AppTests
	{
		[Fact]
		public void NodeListerReportsMetadataOnlyForSystemNamesTheRegistryHolds()
		{
			var lister = new AppNodeLister(new TypeRegistry(), null, null);

			INodeMetadata metadata;
			Assert.True(lister.TryFindBySystemName("flt.root.dx11.window", out metadata));
			Assert.Equal("flt.root.dx11.window", metadata.SystemName);

			Assert.False(lister.TryFindBySystemName("flt.root.dx11.nowindow", out metadata));
			Assert.Null(metadata);
		}

		[Fact]
		public void EveryEntryMethodTypeDeclaresTheMethodTheEntryNames()
		{
			// Reads the registry's private map directly. Entries whose method type is void, or
			// whose method name is the string "null", have no method to bind and are skipped.
			var nodeList = (Dictionary<string, TypeRegistry.NodeInfo>)typeof(TypeRegistry)
				.GetField("nodeList", BindingFlags.Instance | BindingFlags.NonPublic)
				.GetValue(new TypeRegistry());

			// The lister binds with GetMethod(name), so a name that is missing or overloaded fails there.
			var unbound = nodeList
				.Where(e => e.Value.methodType != typeof(void) && e.Value.methodInfo != "null")
				.Where(e => e.Value.methodType.GetMethods().Count(m => m.Name == e.Value.methodInfo) != 1)
				.Select(e => e.Key + " -> " + e.Value.methodType.Name + "." + e.Value.methodInfo)
				.ToList();

			Assert.Empty(unbound);
		}

		[Fact]
		public void PackagedProjectIsReadBeforeTheLooseAppFolder()
		{
			var data = new MemoryFileSystem();
			data.CreateDirectory("/app");
			data.WriteAllText("/app/root.flt", "loose");
			data.WriteAllText("/app/extra.json", "only loose");
			// The patch stored under the root patch id holds the text "packed". The test expects
			// that text at /root.flt, shadowing the loose file of the same name.
			data.WriteAllBytes("/app.flasset", PackageWriter.PackItems(
				Item(DefaultContentTypes.Timeline, Guid.NewGuid(), "{}"),
				Item(DefaultContentTypes.Clips, Guid.NewGuid(), "{}"),
				Item(DefaultContentTypes.GlobalLayout, Guid.NewGuid(), "{}"),
				Item(DefaultContentTypes.Patch, RootPatch.RootPatchId, "packed")));

			var fileSystem = new PackageProjectLoader(data, new NullLogger()).GetFileSystem();

			Assert.Equal("packed", fileSystem.ReadAllText("/root.flt"));
			Assert.Equal("only loose", fileSystem.ReadAllText("/extra.json"));
			// The loader must provide /state, though neither the app folder nor the package
			// contains it.
			Assert.True(fileSystem.DirectoryExists("/state"));
		}

		[Fact]
		public void ShaderCacheServesTheVariantWhoseEntryPointAndDefinesMatch()
		{
			var assets = new MemoryFileSystem();
			assets.CreateDirectory("/data/shadercache/bytecode");
			assets.WriteAllBytes("/data/shadercache/bytecode/plain.bin", new byte[] { 1 });
			assets.WriteAllBytes("/data/shadercache/bytecode/defined.bin", new byte[] { 2 });
			assets.WriteAllText("/data/shadercache/files.json", JsonConvert.SerializeObject(new List<EmbeddedShaderBuilder.ShaderCacheDTO>
			{
				new EmbeddedShaderBuilder.ShaderCacheDTO { CompiledEffectPath = "plain.bin", Path = "/fx/blit.fx", ShaderType = ShaderByteCodeType.PixelShader, EntryPoint = "PS", Defines = new ShaderMacro[0] },
				new EmbeddedShaderBuilder.ShaderCacheDTO { CompiledEffectPath = "defined.bin", Path = "/fx/blit.fx", ShaderType = ShaderByteCodeType.PixelShader, EntryPoint = "PS", Defines = new[] { new ShaderMacro("CHANNEL", "1") } },
			}));
			// The same memory file system is passed for each of the provider's first four
			// arguments.
			var builder = new EmbeddedShaderBuilder(new FileSystemProvider(assets, assets, assets, assets, null), new NullLogger());

			// Both cache entries share path, stage and entry point and differ only in defines, so
			// the lookup must compare defines. No macros picks plain.bin; CHANNEL=1 picks
			// defined.bin. A known path with an unmatched entry point throws
			// InvalidOperationException, while an unknown path throws KeyNotFoundException.
			Assert.Equal(new byte[] { 1 }, builder.GetByteCode(new ShaderDescriptor("/fx/blit.fx", ShaderByteCodeType.PixelShader, "PS")).Data);
			Assert.Equal(new byte[] { 2 }, builder.GetByteCode(new ShaderDescriptor("/fx/blit.fx", ShaderByteCodeType.PixelShader, "PS", new ShaderMacro("CHANNEL", "1"))).Data);
			Assert.Throws<InvalidOperationException>(() => builder.GetByteCode(new ShaderDescriptor("/fx/blit.fx", ShaderByteCodeType.PixelShader, "VS")));
			Assert.Throws<KeyNotFoundException>(() => builder.GetByteCode(new ShaderDescriptor("/fx/other.fx", ShaderByteCodeType.PixelShader, "PS")));
		}

		[Fact]
		public void EveryFileUnderTheDataFolderIsEmbeddedUnderThePathThePlayerReads()
		{
			// As FlareApplication reads them: the entry assembly's resources under <RootNamespace>.data.
			var embedded = new AssemblyResourcesFileSystem(typeof(FlareApplication).Assembly, "SeldaVik.Player.data");
			// Five levels up from the test's output folder is taken to be the repository root,
			// where src/data lives. The test depends on that folder layout.
			var data = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/data"));

			// Each file's path relative to the data folder, with a leading slash and backslashes
			// turned to slashes, must be served by the embedded file system with identical bytes.
			foreach (var file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
				Assert.Equal(File.ReadAllBytes(file), embedded.ReadAllBytes("/" + file.Substring(data.Length + 1).Replace('\\', '/')));
		}

		[Fact]
		public void AssemblyThatIsNotEmbeddedResolvesToNull()
		{
			var loader = new EmbeddedAssemblyLoader("SeldaVik.Player");
			// Both handlers are removed from the current domain first, so this loader stays out of
			// the domain's own loading and resolving, and the resolve handler is then called
			// directly.
			AppDomain.CurrentDomain.AssemblyLoad -= loader.CurrentDomain_AssemblyLoad;
			AppDomain.CurrentDomain.AssemblyResolve -= loader.CurrentDomain_AssemblyResolve;

			// A satellite resources assembly that is not embedded must resolve to null, the value
			// that tells the domain this handler did not find it.
			Assert.Null(loader.CurrentDomain_AssemblyResolve(null, new ResolveEventArgs("SeldaVik.App.resources, Version=1.0.0.0, Culture=de, PublicKeyToken=null")));
		}

		[Theory]
		[InlineData("request")]
		[InlineData("close")]
		public void PlayerLoadsTheEmbeddedProjectPlaysFramesAndQuits(string quit)
		{
			// The player reads its project from the entry assembly's resources, so it runs as the entry assembly of
			// a domain of its own, through its own Main, over the stand-ins of Windows' renderer.
			var domain = AppDomain.CreateDomain("player", null, AppDomain.CurrentDomain.SetupInformation);
			// The quit mode goes to the player's domain as data, because the callback that reads
			// it runs there as a static method and cannot capture locals from this domain.
			domain.SetData("quit", quit);
			Exception failure = null;
			var player = new Thread(() =>
			{
				try { domain.ExecuteAssembly(typeof(FlareApplication).Assembly.Location); }
				catch (Exception e) { failure = e; }
			});
			// Windows Forms needs a single-threaded apartment. A background thread keeps a hung
			// player from holding the test process open.
			player.SetApartmentState(ApartmentState.STA);
			player.IsBackground = true;
			player.Start();

			// Polls up to 600 times at 100 ms, about a minute, and injects the hook each time. The
			// hook returns early until the project is loaded and installs only once, thanks to the
			// hooked flag. The loop stops early once frames is set or the player thread ends.
			for (int i = 0; i < 600 && player.IsAlive && domain.GetData("frames") == null; i++)
			{
				domain.DoCallBack(QuitAfterThreeFrames);
				Thread.Sleep(100);
			}

			Assert.True(player.Join(TimeSpan.FromSeconds(60)), "the player did not quit");
			Assert.Null(failure);
			// frames is stored only when the count reaches three. A missing value means the hook
			// never fired, and the unboxing cast fails here.
			Assert.Equal(3, (int)domain.GetData("frames"));
		}

		// Runs in the player's domain: once the project is loaded, counts frames at their end and at the third
		// requests the quit, as the timeline service's auto quit does, or closes the window.
		private static void QuitAfterThreeFrames()
		{
			// The static application field and the composition root stay null until start-up sets
			// them, so early calls return without hooking.
			var application = (FlareApplication)Type.GetType("SeldaVik.App.Program, SeldaVik.App")
				.GetField("application", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			var root = application == null ? null : (CompositionRoot)typeof(FlareApplication)
				.GetField("compositionRoot", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(application);
			if (root?.AppContainer == null || AppDomain.CurrentDomain.GetData("hooked") != null)
				return;
			AppDomain.CurrentDomain.SetData("hooked", true);
			var quit = root.AppContainer.Resolve<ApplicationQuitRequest>();
			int frames = 0;
			// The captured counter counts only frames that end after the hook is attached.
			root.AppContainer.Resolve<SeldaVik.Core.Application.FlareApplicationContext>().OnEndFrame += (s, e) =>
			{
				if (++frames == 3)
				{
					AppDomain.CurrentDomain.SetData("frames", frames);
					// "close" shuts down through the window, and any other mode goes through the
					// quit request service.
					if ((string)AppDomain.CurrentDomain.GetData("quit") == "close")
						application.RenderWindow.RenderForm.Close();
					else
						quit.RequestQuit();
				}
			};
		}

		/// <summary>
		/// The recorded uncompressed length is the UTF-8 byte count, which equals the character
		/// count only for ASCII text.
		/// </summary>
		private static PackageItem Item(Guid typeId, Guid id, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			return new PackageItem { Info = new PackageItemInfo { Id = id, TypeId = typeId, UncompressedLength = bytes.Length }, Data = bytes };
		}

		[Fact]
		public void MissingEmbeddedFileThrowsFileNotFound()
		{
			var embedded = new AssemblyResourcesFileSystem(typeof(FlareApplication).Assembly, "SeldaVik.Player.data");

			// /app.flasset is not among the embedded data, so both reading it and asking its
			// length must throw FileNotFoundException.
			Assert.Throws<FileNotFoundException>(() => embedded.ReadAllBytes("/app.flasset"));
			Assert.Throws<FileNotFoundException>(() => embedded.GetFileLength("/app.flasset"));
		}
	}
}

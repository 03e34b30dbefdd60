/*
 * Wires up the DirectWrite and Direct2D factories, the Direct3D 11 device and a Direct2D render
 * context, then picks the window and shader setup according to
 * PlayerConfiguration.EnableSlashScreen. The device depends on IShaderByteCodeBuilder, which is
 * EmbeddedShaderBuilder in both branches. In the splash branch it is registered by type, so
 * Autofac chooses its constructor. In the other branch it is built explicitly from
 * FileSystemProvider, which loads the shader cache immediately.
 */
using System.IO;
using System.Reflection;
using Autofac;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SeldaVik.Player.Composition.ShaderLoader;
using SeldaVik.Player.Composition.SplashScreen;
using SharpDX.Direct2D1;
using SharpDX.Direct3D11;
using SharpDX.DirectWrite;
using SharpDX.DXGI;
using Zio;

namespace SeldaVik.Player.Composition.Modules
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Direct3d11Module : Module
	{
		private readonly IFileSystem embeddedFs;

		public Direct3d11Module(IFileSystem embeddedFs)
		{
			this.embeddedFs = embeddedFs;
		}

		protected override void Load(ContainerBuilder builder)
		{
			// Without SingleInstance, each resolve creates a new multithreaded Direct2D factory.
			builder.Register(c => new SharpDX.Direct2D1.Factory(SharpDX.Direct2D1.FactoryType.MultiThreaded)).As<SharpDX.Direct2D1.Factory>();
			// One DirectWrite factory registration answers requests for both Factory1 and its base
			// Factory type.
			builder.Register(c => new SharpDX.DirectWrite.Factory1(SharpDX.DirectWrite.FactoryType.Shared))
				.As<SharpDX.DirectWrite.Factory1>()
				.As<SharpDX.DirectWrite.Factory>();
			
			// The argument false tells DirectWrite not to check for font updates; this
			// registration is also not a singleton, so each resolve queries the collection again.
			builder.Register(c => c.Resolve<SharpDX.DirectWrite.Factory1>().GetSystemFontCollection(false))
				.As<FontCollection>();

			// BGRA support is required for Direct2D to draw on surfaces of a Direct3D 11 device.
			var creationFlags = DeviceCreationFlags.BgraSupport;
			if (PlayerConfiguration.UseDebugDevice)
				creationFlags |= DeviceCreationFlags.Debug;
			
			// This configuration object is captured by the device factory below. Hot reload is off
			// and shared shader storage is forced.
			var deviceConfig = new GraphicsDeviceConfiguration
			{
				EnableShaderHotReload = false,
				ShaderCollectionStorage = ShaderCollectionFactoryStorage.ForceShared
			};

			builder.Register(c => new Direct3D11GraphicsDevice(c.Resolve<IShaderByteCodeBuilder>(),creationFlags,deviceConfig))
				.SingleInstance();
			
			
			
				builder.Register(c =>
				{
				    // The DXGI interface obtained by QueryInterface is released once the render
				    // context is built; the device registration itself stays alive as a singleton.
				    using (var device = c.Resolve<Direct3D11GraphicsDevice>().QueryInterface<SharpDX.DXGI.Device>())
					{
						return new Direct2DRenderContext(device);
					}
				})
				.SingleInstance();


			// This assembler is not a singleton, so each resolve runs its constructor again,
			// including the state-file read.
			builder.RegisterType<NullShaderPartsAssembler>()
				.As<IShaderPartsAssembler>();

			if (PlayerConfiguration.EnableSlashScreen)
			{
				builder.RegisterType<SplashScreenRenderWindowFactory>()
					.As<IRenderWindowFactory>()
					.SingleInstance();

				// The splash file system wraps the embedded file system given to this module.
				builder.Register(c => new SplashFileSystem(embeddedFs))
					.SingleInstance();
				
				builder.RegisterType<EmbeddedShaderBuilder>()
					.AsSelf()
					.As<IShaderByteCodeBuilder>()
					.SingleInstance();
			
			}
			else
			{
				builder.RegisterType<RenderWindowFactory>()
					.As<IRenderWindowFactory>()
					.SingleInstance();

				builder.Register(c => new EmbeddedShaderBuilder(c.Resolve<FileSystemProvider>(),c.Resolve<ILogger>()))
					.AsSelf()
					.As<IShaderByteCodeBuilder>()
					.SingleInstance();
				
			}
		}

		/// <summary>
		///     Registers the given font in the font collection.
		/// </summary>
		/// <param name="dwFactory">The factory.</param>
		/// <returns></returns>
		private static FontCollection RegisterFont(SharpDX.DirectWrite.Factory1 dwFactory)
		{
			var currentDirectory = Path.GetDirectoryName(global::System.Windows.Forms.Application.ExecutablePath);
			// Fonts are loaded from the executing assembly's embedded resources rather than from
			// disk.
			var fontLoader = DelegateFontLoader.FromAssemblyResource(dwFactory, Assembly.GetExecutingAssembly());
			// The loader's key identifies this custom collection to DirectWrite.
			return new FontCollection(dwFactory, fontLoader, fontLoader.Key);
		}
	}
}

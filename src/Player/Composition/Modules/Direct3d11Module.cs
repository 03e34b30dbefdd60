/*
 * Autofac module that registers the Direct2D, DirectWrite and Direct3D 11 objects the player
 * renders with. The Direct3D device is a singleton built from the registered shader byte-code
 * builder. The Direct2D render context is created from that same device's DXGI interface, so both
 * share one GPU device. PlayerConfiguration flags choose the debug layer and whether the
 * splash-screen window factory and splash file system are used. In both branches
 * EmbeddedShaderBuilder serves as the shader builder, registered either by type or with explicit
 * file-system and logger arguments.
 */
using Autofac;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SeldaVik.Player.Composition.ShaderLoader;
using SeldaVik.Player.Composition.SplashScreen;
using SharpDX.Direct2D1;
using SharpDX.Direct3D11;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;
using System.Windows.Forms;

using Factory = SharpDX.Direct2D1.Factory;
using FactoryType = SharpDX.Direct2D1.FactoryType;
using Factory1 = SharpDX.DirectWrite.Factory1;
using Device = SharpDX.Direct3D11.Device;
using Zio;
namespace SeldaVik.Player.Composition.Modules {
	public class Direct3d11Module : Module {
		
		Zio.IFileSystem embeddedFs;
		public Direct3d11Module(IFileSystem embeddedFs) {
			this.embeddedFs = embeddedFs;
		}

		protected override void Load(ContainerBuilder builder) {

			// These factory registrations set no lifetime, so Autofac's default creates a new
			// factory on each resolve.
			builder.Register(c => new Factory(FactoryType.MultiThreaded))
				.As<Factory>();

			builder.Register(c =>
					new Factory1(SharpDX.DirectWrite.FactoryType.Shared))
					.As<Factory1>()
					.As<SharpDX.DirectWrite.Factory>(); // FONTS!!

			// The system font collection comes from the DirectWrite factory; false is passed as
			// the checkForUpdates argument.
			builder.Register(c => c.Resolve<Factory1>().GetSystemFontCollection(new RawBool(false)))
				.As<FontCollection>();
			// BgraSupport is required for Direct2D to render onto the Direct3D device.
			DeviceCreationFlags creationFlags = DeviceCreationFlags.BgraSupport;

			if(PlayerConfiguration.UseDebugDevice) {
				creationFlags |= DeviceCreationFlags.Debug;
			}
			GraphicsDeviceConfiguration config = new GraphicsDeviceConfiguration {
				EnableShaderHotReload =false,
				ShaderCollectionStorage = ShaderCollectionFactoryStorage.ForceShared
			};
			// The lambda captures creationFlags and config, so their values from registration time
			// apply when the device is first resolved.
			builder.Register(c => new Direct3D11GraphicsDevice(c.Resolve<IShaderByteCodeBuilder>(),  creationFlags,config))
				.SingleInstance();

			builder.Register<Direct2DRenderContext>(c => {
				var dev = (Device)(c.Resolve<Direct3D11GraphicsDevice>());
				// The using block releases only this query's reference to the DXGI interface, once
				// the render context has been constructed.
				using(var dxgiDev = dev.QueryInterface<SharpDX.DXGI.Device>()) {
					return new Direct2DRenderContext(dxgiDev);
				}
			}).SingleInstance();
			builder.RegisterType<NullShaderPartsAssembler>().As<IShaderPartsAssembler>();
			if(PlayerConfiguration.EnableSlashScreen) {
				builder.RegisterType<SplashScreenRenderWindowFactory>().As<IRenderWindowFactory>().SingleInstance();
				builder.Register(c => new SplashScreen.SplashFileSystem(embeddedFs)).SingleInstance();
				builder.RegisterType<EmbeddedShaderBuilder>()
					.AsSelf()
					.As<IShaderByteCodeBuilder>()
					.SingleInstance();
			} else {
				builder.RegisterType<RenderWindowFactory>().As<IRenderWindowFactory>().SingleInstance();
				builder.Register(c => new EmbeddedShaderBuilder(
					c.Resolve<SeldaVik.Core.IO.FileSystemProvider>(),
					c.Resolve<ILogger>()
					))
					.AsSelf()
					.As<IShaderByteCodeBuilder>()
					.SingleInstance();
			}
		}

		/// <summary>
		/// Builds a font collection from fonts embedded as resources in the executing assembly,
		/// using a DelegateFontLoader whose Key is passed to DirectWrite as the collection key.
		/// </summary>
		private static FontCollection RegisterFont(Factory1 dwFactory) {
			FontCollection collection;

			string dir = System.IO.Path.GetDirectoryName(Application.ExecutablePath);

			var loader = DelegateFontLoader.FromAssemblyResource(dwFactory, System.Reflection.Assembly.GetExecutingAssembly());

			collection = new FontCollection(dwFactory, loader, loader.Key);
			return collection;
		}
	}
}

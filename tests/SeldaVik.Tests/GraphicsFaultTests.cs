/*
 * Tests for separate pieces of the graphics library: global resolution, orbit and matrix-built
 * cameras, a controllable camera, GPU geometry modifiers, a texture coordinate layer, scene
 * combining, render pass clear colours and text outline underlines. Device-backed tests reuse
 * GraphicsBTests.BlankShaders, so no real shader code is built. The texture coordinate test reads
 * a private field by name through reflection, so renaming that field breaks the lookup.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Library.Graphics;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Library.Graphics.Scene;
using SharpDX;
using SharpDX.Direct3D11;
using Xunit;

namespace SeldaVik.Tests
{
	public class GraphicsFaultTests
	{
		/// <summary>
		/// Get overwrites the same variables that Set filled, so the assertions show the values
		/// come back through Get.
		/// </summary>
		[Fact]
		public void GetResolutionReadsWhatGlobalResolutionSet()
		{
			int width, height;
			new GlobalResolution().Set(640, 480, true, out width, out height);
			GetResolution.Get(out width, out height);
			Assert.Equal(640, width);
			Assert.Equal(480, height);
		}
	
		/// <summary>
		/// Seen from the camera, the target must sit on the view axis at the orbit distance, (0, 0,
		/// 15). The second check shows that changing the yaw turns the camera around the target
		/// without moving it off that axis.
		/// </summary>
		[Fact]
		public void OrbitCameraPutsItsTargetOnTheViewAxisAtItsDistance()
		{
			var orbit = new OrbitCamera { Target = new Vector3(1, 2, 3), Distance = 15 };
			var seen = Vector3.TransformCoordinate(orbit.Target, orbit.Transform);
			Assert.True(Vector3.NearEqual(new Vector3(0, 0, 15), seen, new Vector3(1e-4f)), seen.ToString());
			orbit.Yaw = 0.7f;
			seen = Vector3.TransformCoordinate(orbit.Target, orbit.Transform);
			Assert.True(Vector3.NearEqual(new Vector3(0, 0, 15), seen, new Vector3(1e-4f)), seen.ToString());
		}
	
		/// <summary>
		/// Blending a matrix-built camera with itself at zero weights must give back the posed view
		/// matrix, compared element by element to three decimals across all 16 indices.
		/// </summary>
		[Fact]
		public void CameraFromMatricesInterpolatesBackToItsOwnView()
		{
			var posed = new Camera { Position = new Vector3(1, 2, -5) };
			posed.SetOrientation(30, 20, 0);
			var fromMatrices = new CameraLibrary().CameraMatrices(posed.ViewMatrix, posed.ProjectionMatrix, 0.01f, 200f);
			var blended = new CameraLibrary().Lerp(fromMatrices, fromMatrices, 0, 0);
			var expected = posed.ViewMatrix;
			var actual = blended.ViewMatrix;
			for (int i = 0; i < 16; i++)
				Assert.Equal(expected[i], actual[i], 3);
		}
	
		[Fact]
		public void CameraFromMatricesLooksWhereThePosedCameraLooks()
		{
			var posed = new Camera { Position = new Vector3(1, 2, -5) };
			posed.SetOrientation(30, 20, 0);
			var fromMatrices = new CameraLibrary().CameraMatrices(posed.ViewMatrix, posed.ProjectionMatrix, 0.01f, 200f);
			Vector3 direction;
			CameraUtils.Direction(fromMatrices, out direction);
			Assert.True(Vector3.NearEqual(posed.Direction, direction, new Vector3(1e-4f)), direction + " vs " + posed.Direction);
		}
	
		/// <summary>
		/// The first call applies an action that moves the camera. The second call, with reset set
		/// and a null default camera, must fall back to a camera at the origin.
		/// </summary>
		[Fact]
		public void ControllableCameraResetsWithNoDefaultCamera()
		{
			var node = new ControllableCamera();
			node.Controllable(null, false, new List<Action<Camera>> { c => c.Position = new Vector3(1, 2, 3) });
			Assert.Equal(Vector3.Zero, node.Controllable(null, true, new List<Action<Camera>>()).Position);
		}
	
		/// <summary>
		/// Both modifiers are passed false as their first argument and a single parent that counts
		/// its calls. Each modifier must still call that parent once, so the count reaches 2.
		/// </summary>
		[Fact]
		public void DisabledModifiersStillRunTheirParents()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var objectIdToWeight = new ObjectIdToWeightModifier(device))
			using (var projectUV = new ProjectUVPlanarModifier(device))
			{
				int ran = 0;
				var parents = new Spread<GeometryModifierDelegate>(new GeometryModifierDelegate[] { c => ran++ });
				objectIdToWeight.This(false, null, 0, false, 1f, parents)(null);
				projectUV.This(false, Vector2.Zero, Vector2.One, PlaneAxis.XY, parents)(null);
				Assert.Equal(2, ran);
			}
		}
	
		/// <summary>
		/// The textureTransform field must still hold the transform given after two frames, not a
		/// value combined again on each frame.
		/// </summary>
		[Fact]
		public void TextureCoordsLayerDrawsTheSameTextureTransformEveryFrame()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var layer = new TextureCoordsLayer(device))
			using (var context = new RenderLayerContext(device, device.GraphicsContext))
			{
				var textureTransform = Matrix.Scaling(2f, 3f, 1f) * Matrix.Translation(0.25f, 0f, 0f);
				var item = layer.SolidColor(null, new GeometricPrimitives2d(device).Rectangle(Vector2.One, PlaneAxis.XY, false), Matrix.Identity, textureTransform);
				item.RenderAction(context);
				item.RenderAction(context);
	
				Assert.Equal(textureTransform, typeof(TextureCoordsLayer).GetField("textureTransform", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(layer));
			}
		}
	
		/// <summary>
		/// The same colour view is passed as both scenes with null depths, and the combiner must
		/// still return a result.
		/// </summary>
		[Fact]
		public void CombineScenesTakesColoursWithoutDepths()
		{
			using (var device = new Direct3D11GraphicsDevice(new GraphicsBTests.BlankShaders(), DeviceCreationFlags.BgraSupport, new GraphicsDeviceConfiguration()))
			using (var target = device.ResourceFactory.CreateRenderTarget(new Size2(4, 4), SharpDX.DXGI.Format.R8G8B8A8_UNorm))
			using (var combine = new CombineScenes(device))
			{
				var colour = target.AcquireReadView();
				Assert.NotNull(combine.Apply(colour, colour, null, null));
			}
		}

		/// <summary>
		/// Index 2 selects rt2; the other slots keep their default colour.
		/// </summary>
		[Fact]
		public void RenderPassSetsTheClearColourOfTheGivenTarget()
		{
			var pass = new RenderPass();
			pass.SetClearColor(new Color4(1f, 0f, 0f, 1f), 2);
			Assert.Equal(new Color4(1f, 0f, 0f, 1f), pass.ClearColors.rt2);
			Assert.Equal(default(Color4), pass.ClearColors.rt0);
		}

		/// <summary>
		/// The underline geometry must be moved by exactly the baseline origin (5, 20), the same
		/// translation its glyphs get. The underline's own offset of 2 does not appear in the
		/// transform.
		/// </summary>
		[Fact]
		public void TextOutlineUnderlineIsMovedOntoTheBaselineLikeItsGlyphs()
		{
			using (var factory = new SharpDX.Direct2D1.Factory1())
			using (var builder = new SeldaVik.Graphics.Direct2D.TextOutlineGeometryBuilder(factory))
			{
				var underline = new SharpDX.DirectWrite.Underline { Width = 10, Thickness = 1, Offset = 2 };
				builder.DrawUnderline(null, 5, 20, ref underline, null);
				Assert.Equal(Matrix3x2.Translation(5, 20), (Matrix3x2)((SharpDX.Direct2D1.TransformedGeometry)builder.Geometries[0]).Transform);
			}
		}
	}
}

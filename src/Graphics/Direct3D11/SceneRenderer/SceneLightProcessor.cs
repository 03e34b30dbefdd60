/*
 * Gathers the enabled point, directional and spot lights of a frame into one LightCollector,
 * frustum-culls them, and uploads the result through a SceneLightBuffers instance. That buffer set
 * can then be bound to and unbound from a graphics context. The per-frame order is
 * ApplyCulledLights, then Write, then Attach before the draws and Detach after. Write uploads
 * whatever the collector holds at that moment.
 */
using System;
using System.Collections.Generic;

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;

using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer {

	/// <summary>
	/// mainly responsible for storing compiled light set for efficiency
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SceneLightProcessor : IDisposable {
		LightCollector lightCollector = new SeldaVik.Core.Graphics.Lights.LightCollector();
		Direct3D11GraphicsDevice graphicsDevice;
		SceneLightBuffers lightBuffers;

		#region public properties

		/// <summary>
		/// These counts read the collector live, so after ApplyCulledLights they describe the
		/// collector as FrustumCull left it.
		/// </summary>
		public int DirectionalLightCount { get{ return lightCollector.DirectionalLights.Count; } }
		public int PointLightCount { get{ return lightCollector.PointLights.Count; } }
		public int SpotLightCount { get{ return lightCollector.SpotLights.Count; } }

		#endregion------------------------------------------------

		public SceneLightProcessor(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			// The buffer set is created once, with 512 passed to its constructor, and is reused
			// every frame.
			lightBuffers = new SceneLightBuffers(this.graphicsDevice, 512);
		}

		/// <summary>
		/// Overload for lights grouped per object: every slice of every spread is visited. Clear
		/// runs first, so each call replaces the previous set instead of appending. Disabled
		/// lights, and types other than the three handled, are skipped silently.
		/// </summary>
		public void ApplyCulledLights(IReadOnlyList<Spread<Light>> lights, BoundingFrustum boundingFrustum) {
			lightCollector.Clear();

			for (int i = 0; i < lights.Count; i++) {
				var objectLights = lights[i];
				for (int j = 0; j < objectLights.SliceCount; j++) {
					var light = objectLights[j];
					if (!light.Enabled) {continue;}
					
					if (light.LightType == SeldaVik.Core.Graphics.Lights.LightType.Point) {
						var pointLight = light.GetPointLightForInterop();
						lightCollector.Add(ref pointLight);
					}
					else if (light.LightType == SeldaVik.Core.Graphics.Lights.LightType.Directional) {
						var directionalLight = light.GetDirectionalForInterop();
						lightCollector.Add(ref directionalLight);
					}
					else if (light.LightType == SeldaVik.Core.Graphics.Lights.LightType.Spot) {
						var spotLight = light.GetSpotLightForInterop();
						lightCollector.Add(ref spotLight);
					}
				}
			}

			lightCollector.FrustumCull(boundingFrustum);
		}

		/// <summary>
		/// Same steps as the grouped overload, for a flat list of lights.
		/// </summary>
		public void ApplyCulledLights(IReadOnlyList<Light> lights, BoundingFrustum boundingFrustum) {
			lightCollector.Clear();

			for (int i = 0; i < lights.Count; i++) {
				var light = lights[i];
				if (!light.Enabled) {continue;}
				
				if (light.LightType == SeldaVik.Core.Graphics.Lights.LightType.Point) {
					var pointLight = light.GetPointLightForInterop();
					lightCollector.Add(ref pointLight);
				}
				else if (light.LightType == SeldaVik.Core.Graphics.Lights.LightType.Directional) {
					var directionalLight = light.GetDirectionalForInterop();
					lightCollector.Add(ref directionalLight);
				}
				else if (light.LightType == SeldaVik.Core.Graphics.Lights.LightType.Spot) {
					var spotLight = light.GetSpotLightForInterop();
					lightCollector.Add(ref spotLight);
				}
			}

			lightCollector.FrustumCull(boundingFrustum);
		}

		/// <summary>
		/// Uploads the collector's current content, so it must follow ApplyCulledLights to reflect
		/// this frame.
		/// </summary>
		public void Write(Direct3D11GraphicsContext graphicsContext) {
			lightBuffers.WriteFromCollector(graphicsContext, lightCollector);
		}

		public void Attach(Direct3D11GraphicsContext graphicsContext) {
			lightBuffers.Attach(graphicsContext);
		}
		public void Detach(Direct3D11GraphicsContext graphicsContext) {
			lightBuffers.Detach(graphicsContext);
		}

		/// <summary>
		/// Only the light buffers hold device resources here; SafeDispose takes the field by ref.
		/// </summary>
		public void Dispose() {
			Utilities.SafeDispose(ref lightBuffers);
		}
	}
}

/*
 * Gathers light structs into six buckets, split by type (directional, point, spot) and by whether
 * shadow settings come with them. Callers Add lights, may then FrustumCull to drop invisible point
 * and spot lights, and may Transform to move every stored light by one matrix before reading the
 * lists through the properties. Clear empties all six buckets before the next gather. The
 * properties return the live lists, so changes made through them are seen by the collector.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SharpDX;

namespace SeldaVik.Core.Graphics.Lights
{
    public class LightCollector
    {
        public StructList<DirectionalLight> DirectionalLights { get { return directionalLights; } }
        public StructList<PointLight> PointLights { get { return pointLights; } }
        public StructList<SpotLight> SpotLights { get { return spotLights; } }
        public StructSettingsList<PointLight, ShadowCubeSettings> ShadowPointLights { get { return shadowPointLights; } }
        public StructSettingsList<SpotLight, ShadowMapSettings> ShadowSpotLights { get { return shadowSpotLights; } }
        public StructSettingsList<DirectionalLight, ShadowMapSettings> ShadowDirectionalLights { get { return shadowDirectionalLights; } }

        // all lights that this collector knows
        private StructList<DirectionalLight> directionalLights = new StructList<DirectionalLight>(4);
        private StructList<PointLight> pointLights = new StructList<PointLight>(256);
        private StructList<SpotLight> spotLights = new StructList<SpotLight>(256);

        /// <summary>
        /// Shadow lists keep each light struct paired with its settings object at the same index,
        /// read back through ItemAt and SettingsAt.
        /// </summary>
        private StructSettingsList<PointLight, ShadowCubeSettings> shadowPointLights = new StructSettingsList<PointLight, ShadowCubeSettings>();
        private StructSettingsList<SpotLight, ShadowMapSettings> shadowSpotLights = new StructSettingsList<SpotLight, ShadowMapSettings>();
        private StructSettingsList<DirectionalLight, ShadowMapSettings> shadowDirectionalLights = new StructSettingsList<DirectionalLight, ShadowMapSettings>();

        public int TotalLightCount
        {
            get
            {
                // Counts every bucket, shadowed ones included; a light added twice is counted
                // twice.
                return
                    directionalLights.Count +
                    pointLights.Count +
                    spotLights.Count +
                    shadowDirectionalLights.Count +
                    shadowPointLights.Count +
                    shadowSpotLights.Count;
            }
        }

        /// <summary>
        /// Resets all six buckets so lights from an earlier gather are not carried over.
        /// </summary>
        public void Clear()
        {
            directionalLights.Clear();
            pointLights.Clear();
            spotLights.Clear();

            shadowDirectionalLights.Clear();
            shadowPointLights.Clear();
            shadowSpotLights.Clear();
        }

        /// <summary>
        /// Culls all lights against a frustum. Only lights within the frustum will be kept in the list, all others are removed
        /// </summary>
        public void FrustumCull(BoundingFrustum frustum)
        {
            // cull spot lights
            {
                // Compacts the list in place: the count is saved, the list is cleared, and each
                // surviving light is re-added in order. The write position never passes the read
                // position, so an unread light is never overwritten; this relies on Clear leaving
                // the stored items readable. With lights A, B, C where only B and C pass, B is
                // written to slot 0 and C to slot 1.
                int spotLightCount = spotLights.Count;
                spotLights.Clear();
                for (int i = 0; i < spotLightCount; i++)
                {
                    SpotLight light = spotLights[i];
                    // A light survives when the sphere of its range around its position intersects
                    // or lies inside the frustum; spheres fully outside are dropped.
                    if (light.InFrustum(ref frustum))
                    {
                        spotLights.Add(light);
                    }
                }
            }

            // cull normal point lights
            {
                int pointLightCount = pointLights.Count;
                pointLights.Clear();
                for (int i = 0; i < pointLightCount; i++)
                {
                    PointLight light = pointLights[i];
                    if (light.InFrustum(ref frustum))
                    {
                        pointLights.Add(light);
                    }
                }
            }

            // cull shadow point lights
            {
                // Shadowed point lights are compacted the same way, each survivor re-added with
                // the settings object from its old index so the pairs stay aligned.
                int shadowPointLightCount = shadowPointLights.Count;
                shadowPointLights.Clear();
                for (int i = 0; i < shadowPointLightCount; i++)
                {
                    PointLight light = shadowPointLights.ItemAt(i);
                    if (light.InFrustum(ref frustum))
                    {
                        shadowPointLights.Add(shadowPointLights.ItemAt(i), shadowPointLights.SettingsAt(i));
                    }
                }
            }


            // cull shadow spot lights
            {
                // Shadowed spot lights are culled the same way. Neither directional list is
                // touched by this method.
                int shadowSpotlights = shadowSpotLights.Count;
                shadowSpotLights.Clear();
                for (int i = 0; i < shadowSpotlights; i++)
                {
                    SpotLight spotLight = shadowSpotLights.ItemAt(i);
                    if (spotLight.InFrustum(ref frustum))
                    {
                        shadowSpotLights.Add(shadowSpotLights.ItemAt(i), shadowSpotLights.SettingsAt(i));
                    }
                }
            }
        }

        /// <summary>
        /// Transforms the position and direction of all lights
        /// </summary>
        public void Transform(ref Matrix matrix)
        {
            // directional lights
            {
                // Works on the backing arrays so the structs are changed in place. Only the first
                // Count entries hold lights, so the loop stops at Count rather than at the array
                // length.
                DirectionalLight[] lights = directionalLights.InternalArray;
                for (int i = 0; i < directionalLights.Count; i++)
                {
                    // Directions go through TransformNormal, which ignores the matrix translation,
                    // so moving the scene does not tilt a light. They are not renormalized, so a
                    // scaling matrix changes their length.
                    Vector3.TransformNormal(ref lights[i].Direction, ref matrix, out lights[i].Direction);
                }
            }

            // normal point lights
            {
                PointLight[] lights = pointLights.InternalArray;
                for (int i = 0; i < pointLights.Count; i++)
                {
                    // Positions go through TransformCoordinate, which applies translation and
                    // divides by w.
                    Vector3.TransformCoordinate(ref lights[i].Position, ref matrix, out lights[i].Position);
                }
            }

            // normals spot lights
            {
                SpotLight[] lights = spotLights.InternalArray;
                for (int i = 0; i < spotLights.Count; i++)
                {
                    Vector3.TransformCoordinate(ref lights[i].Position, ref matrix, out lights[i].Position);
                    Vector3.TransformNormal(ref lights[i].Direction, ref matrix, out lights[i].Direction);
                }
            }

            // shadow directional lights
            {
                // Shadowed lists expose their structs through Items and are transformed the same
                // way; their settings objects are left untouched.
                DirectionalLight[] lights = shadowDirectionalLights.Items.InternalArray;
                for (int i = 0; i < shadowDirectionalLights.Count; i++)
                {
                    Vector3.TransformNormal(ref lights[i].Direction, ref matrix, out lights[i].Direction);
                }
            }

            // shadow point lights
            {
                PointLight[] lights = shadowPointLights.Items.InternalArray;
                for (int i = 0; i < shadowPointLights.Count; i++)
                {
                    Vector3.TransformCoordinate(ref lights[i].Position, ref matrix, out lights[i].Position);
                }
            }

            // shadow spot lights
            {
                SpotLight[] lights = shadowSpotLights.Items.InternalArray;
                for (int i = 0; i < shadowSpotLights.Count; i++)
                {
                    Vector3.TransformCoordinate(ref lights[i].Position, ref matrix, out lights[i].Position);
                    Vector3.TransformNormal(ref lights[i].Direction, ref matrix, out lights[i].Direction);
                }
            }
        }

        /// <summary>
        /// These three overloads add to the unshadowed buckets.
        /// </summary>
        public void Add(ref PointLight light)
        {
            pointLights.Add(light);
        }
        public void Add(ref DirectionalLight light)
        {
            directionalLights.Add(light);
        }
        public void Add(ref SpotLight light)
        {
            spotLights.Add(light);
        }

        /// <summary>
        /// A null settings object routes the point light into the unshadowed list instead of
        /// storing a null pair.
        /// </summary>
        public void Add(ref PointLight pointLight, ShadowCubeSettings shadowSettings)
        {
            if (shadowSettings == null)
            {
                pointLights.Add(pointLight);
                return;
            }
            shadowPointLights.Add(ref pointLight, shadowSettings);
        }

        /// <summary>
        /// Spot and directional lights passed with settings always go to their shadow lists.
        /// </summary>
        public void Add(ref SpotLight spotLight, ShadowMapSettings shadowSettings)
        {
            shadowSpotLights.Add(ref spotLight, shadowSettings);
        }

        public void Add(ref DirectionalLight directionalLight, ShadowMapSettings shadowSettings)
        {
            shadowDirectionalLights.Add(ref directionalLight, shadowSettings);
        }
    }
}

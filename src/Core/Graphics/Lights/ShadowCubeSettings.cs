/*
 * Shadow settings for point lights rendered into a cube map: a face width that must be positive on
 * set and defaults to 512, and a depth bias of 0.001.
 */
using System;

namespace SeldaVik.Core.Graphics.Lights
{
    public class ShadowCubeSettings
    {
        private int shadowMapWith;
        public float Bias;

        public ShadowCubeSettings()
        {
            shadowMapWith = 512;
            Bias = 0.001f;
        }

        public int ShadowMapWidth { get { return shadowMapWith; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("ShadowMapWidth", "Must be greater than 0");
                shadowMapWith = value;
            }
        }
    }
}

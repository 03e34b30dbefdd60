/*
 * Holds the shadow map options for spot and directional lights, including cascade split distances;
 * width and cascade count must be positive on set.
 */
using System;
using System.Collections.Generic;

using SharpDX;

namespace SeldaVik.Core.Graphics.Lights
{
    public class ShadowMapSettings
    {
        private int shadowMapWidth;
        private int cascadeCount;
        private float[] cascadeDistances;
        public ShadowFilter Filter;
        public ShadowFitMode FitMode;
        public BoundingBox FitUserBoundingBox;
        public float FilterWidth;
        public float Bias;
        public float InflateBounds = 3;

        public ShadowMapSettings()
        {
            Filter = ShadowFilter.None;
            cascadeCount = 1;
            cascadeDistances = new float[0];
            shadowMapWidth = 512;
            Bias = 0.001f;
            FilterWidth = 1.0f;
            InflateBounds = 3;
        }

        public int ShadowMapWidth
        {
            get { return shadowMapWidth; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("ShadowMapWidth", "Must be greater than 0");
                shadowMapWidth = value;
            }
        }

        public int CascadeCount
        {
            get { return cascadeCount; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("CascadeCount", "Must be greater than 0");
                cascadeCount = value;
                // Cascades need one split distance between each neighbouring pair, so 3 cascades
                // allocate 2 distances. The array is recreated on every set, discarding distances
                // set earlier.
                cascadeDistances = new float[value - 1];
            }
        }

        public IReadOnlyList<float> CascadeDistances
        {
            get { return cascadeDistances; }
        }

        public void SetCascadeDistance(int index, float value)
        {
            // The index must be below CascadeCount minus 1. With the default single cascade the
            // array is empty and any index throws.
            cascadeDistances[index] = value;
        }
    }
}

/*
 * Reads a spot light's view matrix, its projection matrix and its axis as a line segment, all
 * taken from the Light's own properties.
 */
namespace SeldaVik.Library.Graphics.Lights
{
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Graphics.Lights;
    using SeldaVik.Core.Maths;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;

    /// <summary>
    /// Describes functions for spot lights.
    /// </summary>
    [FunctionLibrary("Spotlight")]
    [ComVisible(false)]
    public static class SpotLights
    {
        [Metadata("flt.library.graphics.lights.spot.viewmatrix", "View", "SpotLight", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static Matrix ViewMatrix(Light spotLight)
        {
            return spotLight.ViewLH;
        }

        [Metadata("flt.library.graphics.lights.spot.projectionatrix", "Projection", "SpotLight", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static Matrix ProjectionMatrix(Light spotLight, float nearPlane, float farPlane, bool useCustomFar)
        {
            // farPlane is used only when useCustomFar is true; otherwise the far plane is the
            // light's Radius. For example, Radius 10 with farPlane 50 and useCustomFar false gives
            // a far plane of 10.
            return spotLight.ProjectionLH(nearPlane, useCustomFar ? farPlane : spotLight.Radius);
        }

        [Metadata("flt.library.graphics.lights.spot.segment", "Segment", "SpotLight", SubCategory = "", Author = "author")]
        [Operator(false)]
        [Slicewise(false)]
        public static LineSegment3 Segment(Light spotLight)
        {
            // Runs from Position along Direction for Radius times Direction's length. With
            // Position (0,5,0), Direction (0,-1,0) and Radius 1, it ends at (0,4,0).
            return new LineSegment3(spotLight.Position, spotLight.Position + (spotLight.Direction * spotLight.Radius));
        }
    }
}

/*
 * Builds the same centred rectangle as one four-index quad per copy instead of two triangles.
 * GetPrimitiveInfo reports four vertices, four indices and an XY bounding box. Construct appends
 * the vertices and one Int4 through callbacks, instanceCount times.
 */
using System;

using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry.Quads
{
    public class RectangleArrayBuilder
    {
        public PrimitiveInfo GetPrimitiveInfo(Quad settings)
        {
            var size = settings.Size;
            var halfWidth = 0.5f * size.X;
            var halfHeight = 0.5f * size.Y;
            return new PrimitiveInfo( 4 , 4 , new BoundingBox( new Vector3( -halfWidth , -halfHeight , 0.0f ) , new Vector3( halfWidth , halfHeight , 0.0f ) ) );
        }
        public void Construct(Quad descriptor , int instanceCount, Action<Vector3 , Vector3 , Vector2> appendVertex , Action<Int4> appendQuad)
        {
            var size = descriptor.Size;
            var planeAxis = descriptor.PlaneAxis;

            var halfWidth = 0.5f * size.X;
            var halfHeight = 0.5f * size.Y;
            //Default normal (PlaneAxis.XY or invalid)
            Vector3 normal = new Vector3( 0.0f , 0.0f , -1.0f );
            // The normal is taken from a fixed choice per plane axis rather than computed. Any
            // axis other than XZ or YZ keeps the -Z default.
            if ( planeAxis == PlaneAxis.XZ )
                normal = Vector3.Up;
            else if ( planeAxis == PlaneAxis.YZ )
                normal = Vector3.Right;

            int baseIndex = 0;
            for ( int i = 0 ; i < instanceCount ; i++ ) {
                // Seen in XY, the vertices run counter-clockwise from bottom-left: (-w,-h),
                // (w,-h), (w,h), (-w,h). V is flipped, so the top edge has v = 0.
                appendVertex( planeAxis.RemapFromXY( -halfWidth , -halfHeight ) , normal , new Vector2( 0.0f , 1.0f ) );
                appendVertex( planeAxis.RemapFromXY( halfWidth , -halfHeight ) , normal , new Vector2( 1.0f , 1.0f ) );
                appendVertex( planeAxis.RemapFromXY( halfWidth , halfHeight ) , normal , new Vector2( 1.0f , 0.0f ) );
                appendVertex( planeAxis.RemapFromXY( -halfWidth , halfHeight ) , normal , new Vector2( 0.0f , 0.0f ) );

                // The Int4 lists the four vertices in perimeter order, offset by 4 per copy, so
                // the second copy refers to indices 4 to 7.
                appendQuad( new Int4( baseIndex , baseIndex + 1 , baseIndex + 2 , baseIndex + 3 ) );

                baseIndex += 4;
            }
        }
    }
}

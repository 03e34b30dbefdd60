/*
 * Builds flat quad geometry in the plane the descriptor selects. GetPrimitiveInfo reports four
 * vertices, six indices and a bounding box centred on the origin in the XY plane. Construct emits
 * the vertices and two triangles through the caller's callbacks, once per instance.
 */
using System;


using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class QuadArrayBuilder : IGeometryBuilder<Quad>
    {
        /// <summary>
        /// Number of copies that Construct emits. Every copy uses the same positions, so the copies
        /// overlap and differ only in their index offset.
        /// </summary>
        public int instanceCount = 1;

        public PrimitiveInfo GetPrimitiveInfo( Quad settings ) {
            var size = settings.Size;
            var halfWidth = 0.5f * size.X;
            var halfHeight = 0.5f * size.Y;
            return new PrimitiveInfo( 4 , 6 , new BoundingBox( new Vector3( -halfWidth , -halfHeight , 0.0f ) , new Vector3( halfWidth , halfHeight , 0.0f ) ) );
        }

        public void Construct( Quad descriptor , Action<Vector3 , Vector3 , Vector2> appendVertex , Action<Int3> appendTriangle ) {
            var size = descriptor.Size;
            var planeAxis = descriptor.PlaneAxis;

            var halfWidth = 0.5f * size.X;
            var halfHeight = 0.5f * size.Y;
            // Normal is built from the remapped plane axes, so it follows the positions.
            var normal = Vector3.Normalize( Vector3.Cross( planeAxis.RemapFromXY( 1.0f , 0.0f ) , planeAxis.RemapFromXY( 0.0f , 1.0f ) ) );

            // Indices are relative to the first vertex this call appends. baseIndex advances by 4
            // per copy, so the triangles of the second copy use indices 4 to 7.
            int baseIndex = 0;
            for ( int i = 0 ; i < instanceCount ; i++ ) {
                // The vertex order is top-left, top-right, bottom-left, bottom-right, with the UV
                // origin at the top-left corner.
                appendVertex( planeAxis.RemapFromXY( -halfWidth , halfHeight ) , normal , new Vector2( 0.0f , 0.0f ) );
                appendVertex( planeAxis.RemapFromXY( halfWidth , halfHeight ) , normal , new Vector2( 1.0f , 0.0f ) );
                appendVertex( planeAxis.RemapFromXY( -halfWidth , -halfHeight ) , normal , new Vector2( 0.0f , 1.0f ) );
                appendVertex( planeAxis.RemapFromXY( halfWidth , -halfHeight ) , normal , new Vector2( 1.0f , 1.0f ) );

                // The two triangles are (0,1,3) and (3,2,0). Together they cover the quad and
                // share the diagonal from top-left to bottom-right.
                appendTriangle( new Int3( baseIndex , baseIndex + 1 , baseIndex + 3 ) );
                appendTriangle( new Int3( baseIndex + 3 , baseIndex + 2 , baseIndex ) );

                baseIndex += 4;
            }
        }
    }
}

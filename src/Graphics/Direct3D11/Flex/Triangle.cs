/*
 * Edge and Triangle are the mesh helpers ClothMesh uses to find shared edges. An Edge is
 * identified only by its sorted vertex pair and records up to two adjacent triangles. A Triangle
 * can test whether it contains an edge and find the vertex opposite one.
 */
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public struct Edge
    {
        public int vertices0;
        public int vertices1;
        public int tris0;
        public int tris1;
        public int stretchConstraint;
        public int bendingConstraint;

        public Edge(int a, int b)
        {
            vertices0 = Math.Min(a, b);
            vertices1 = Math.Max(a, b);
            tris0 = -1;
            tris1 = -1;
            bendingConstraint = -1;
            stretchConstraint = -1;
        }

        /// <summary>
        /// Fills tris0, then tris1. Returns false once both are taken, or when the second triangle
        /// equals the first.
        /// </summary>
        public bool AddTri(int index)
        {
            if (tris0 == -1)
            {
                tris0 = index;
                return true;
            }
            if (tris1 == -1)
            {
                if (index == tris0) return false;
                tris1 = index;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Equality compares only the vertex pair; the triangle slots and constraint indices are
        /// ignored, matching Equals and GetHashCode.
        /// </summary>
        public static bool operator ==(Edge a, Edge b)
        {
            if (a.vertices0 == b.vertices0)
                return a.vertices1 == b.vertices1;
            return false;
        }

        public static bool operator !=(Edge a, Edge b)
        {
            if (a.vertices0 == b.vertices0)
                return a.vertices1 != b.vertices1;
            return true;
        }

        public override bool Equals(object obj)
        {
            // Because obj is unboxed directly, a null or non-Edge argument throws rather than
            // returning false.
            var otherEdge = (Edge)obj;
            if (vertices0 == otherEdge.vertices0)
                return vertices1 == otherEdge.vertices1;
            return false;
        }


        public override int GetHashCode()
        {
            return new Size2(vertices0, vertices1).GetHashCode();
        }
    }


    public struct Triangle
    {
        public int v0;
        public int v1;
        public int v2;

        public Triangle(int a, int b, int c)
        {
            v0 = a;
            v1 = b;
            v2 = c;
        }

        public Triangle(Int3 t)
        {
            this.v0 = t.X;
            this.v1 = t.Y;
            this.v2 = t.Z;
        }

        public bool FindEdge(Edge edge)
        {
            Edge a = new Edge(v0, v1);
            Edge b = new Edge(v1, v2);
            Edge c = new Edge(v2, v0);
            if (edge == a ||  edge == b || edge == c)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the first corner not on the given edge: triangle (4,7,9) with edge (4,9) gives
        /// 7. Returns -1 only when every corner is one of the two.
        /// </summary>
        public int GetOppositeVertex(int v0, int v1)
        {
            if (this.v0 != v0 && this.v0 != v1) return this.v0;
            if (this.v1 != v0 && this.v1 != v1) return this.v1;
            if (this.v2 != v0 && this.v2 != v1) return this.v2;
            return -1;
        }

        public int GetOppositeVertex(Edge edge)
        {
            return GetOppositeVertex(edge.vertices0, edge.vertices1);
        }
    }

}

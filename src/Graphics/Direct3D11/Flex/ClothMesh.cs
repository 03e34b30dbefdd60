/*
 * Builds cloth constraints from an indexed triangle mesh and measures the volume it encloses. The
 * constructor finds each distinct edge and gives it one stretch constraint between its two
 * vertices. When a second triangle shares that edge, it also adds one bend constraint between the
 * two vertices opposite the edge. ComputeVolume must be called separately; until then RestVolume
 * and ConstraintScale are zero.
 */
using SeldaVik.Core.Collections;
using SharpDX;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class ClothMesh
    {
        private readonly Vector3[] vertices;
        private readonly Int3[] indices;

        /// <summary>
        /// Filled in edge order: each edge's stretch constraint comes first, followed by its bend
        /// constraint if it has one.
        /// </summary>
        public StructList<ClothConstraint> constraints = new StructList<ClothConstraint>();

        int mNumVertices;

        // volume (computed from mesh)
        float restVolume;
        float constraintScale;

        public float RestVolume => restVolume;

        public float ConstraintScale => constraintScale;

        public bool IsInflatable { get; set; }

        public ClothMesh(Vector3[] vertices, Int3[] indices)
        {
            this.vertices = vertices;
            this.indices = indices;

            mNumVertices = vertices.Length;

            //build adjacencies
            var edges = new List<Edge>();
            var triangles = new List<Triangle>();
            for (int i = 0; i < indices.Length; ++i)
            {
                // Edge stores the smaller index first, so (5,2) and (2,5) compare equal and the
                // Contains checks below merge both windings of a shared edge.
                Edge e0 = new Edge(indices[i].X, indices[i].Y);
                Edge e1 = new Edge(indices[i].Y, indices[i].Z);
                Edge e2 = new Edge(indices[i].Z, indices[i].X);
                if (!e0.AddTri(i))
                    return;
                if (!e1.AddTri(i))
                    return;
                if (!e2.AddTri(i))
                    return;
                // Shared edges are added only once, so an inner edge gives one stretch
                // constraint.
                if (!edges.Contains(e0))
                    edges.Add(e0);
                if (!edges.Contains(e1))
                    edges.Add(e1);
                if (!edges.Contains(e2))
                    edges.Add(e2);
                triangles.Add(new Triangle(indices[i]));
            }

            for (int i = 0; i < edges.Count; ++i)
            {
                var edge = edges[i];

                var constraint = new ClothConstraint();
                constraint.Index0 = edge.vertices0;
                constraint.Index1 = edge.vertices1;
                constraint.Kind = ClothConstraintKind.Stretch;
                constraints.Add(constraint);

                // Every triangle is scanned for every edge, so the cost grows with edges times
                // triangles. tris0 holds the first triangle that added the edge, and only the
                // first other triangle found fills tris1. An edge shared by three or more
                // triangles therefore gets a single bend constraint.
                for (int k = 0; k < triangles.Count; k++)
                {
                    var tri = triangles[k];
                    if (tri.FindEdge(edge))
                    {
                        if (k != edge.tris0)
                        {
                            if (edge.tris1 == -1)
                            {
                                edge.tris1 = k;
                                // Edge is a struct, so the updated copy has to be written back
                                // into the list.
                                edges[i] = edge;

                               
                                // Example: triangles (0,1,2) and (2,1,3) share edge (1,2); their
                                // opposite vertices 0 and 3 become the bend pair.
                                var opp0 = triangles[edge.tris0].GetOppositeVertex(edge.vertices0, edge.vertices1);
                                var opp1 = triangles[k].GetOppositeVertex(edge.vertices0, edge.vertices1);
                                constraint = new ClothConstraint();
                                constraint.Index0 = opp0;
                                constraint.Index1 = opp1;
                                constraint.Kind = ClothConstraintKind.Bend;
                                constraints.Add(constraint);



                            }

                     }

                    }
                }
            }

        }


        public void ComputeVolume()
        {
            restVolume = 0;
            constraintScale = 0;

            var avgNormals = new Vector3[vertices.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                var p0 = vertices[indices[i].X];
                var p1 = vertices[indices[i].Y];
                var p2 = vertices[indices[i].Z];

                var normal = Vector3.Cross(p1 - p0, p2 - p0);
                // p0 · ((p1-p0) × (p2-p0)) is six times the signed volume of the tetrahedron from
                // the origin to this triangle. For a closed, consistently wound mesh, restVolume
                // therefore ends as six times the enclosed volume.
                var volume = Vector3.Dot(p0, normal);

                restVolume += volume;

                // Unnormalised face normals, whose length is twice the triangle area, are summed
                // per vertex.
                avgNormals[indices[i].X] += normal;
                avgNormals[indices[i].Y] += normal;
                avgNormals[indices[i].Z] += normal;
            }

            // calculate constraint scale
            for (int i = 0; i < vertices.Length; ++i)
                constraintScale += Vector3.Dot(avgNormals[i], avgNormals[i]);

            // This is the inverse of the summed squared normal lengths. With no triangles the sum
            // is zero and the float division gives infinity.
            constraintScale = 1.0f / constraintScale;
        }
   }
}

/*
 * Builds quadtrees from 2d points and octrees from 3d points, then queries them for points near
 * given positions or for their node rectangles. Each builder sizes the root either from the
 * points' bounds or from a caller rectangle, then inserts each point. Each query passes Traverse
 * two callbacks: one prunes nodes whose region misses the search circle or sphere, and the other
 * keeps only points strictly inside the radius. Null or invalid builder input yields an empty tree
 * with a default region and a maxElements of 1 rather than null, so downstream queries still
 * receive a node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Attributes;
using SharpDX;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Maths.Spatial
{
    using SeldaVik.Runtime.Attributes;
    using SeldaVik.Core.Maths.Spatial;
    using System.Runtime.InteropServices;
    [FunctionLibrary("NTrees")]
    [ComVisible(false)]
    public static class NTrees
    {
        [Metadata("flt.automaton.generators.quadtree.frompoints","QuadTree", "FromPoints")]
        [Operator(false)]
        public static QuadTreeNode FromPoints(Spread<Vector2> input, [Default(1)] int maxElements)
        {
            // A maxElements below 1 is treated like missing input, and the fallback tree gets a
            // default rectangle and a limit of 1.
            if (input == null || maxElements < 1)
                return new QuadTreeNode(new RectangleF(), 1);
            // Root bounds are computed from the input points before any point is inserted.
            var tree = new QuadTreeNode(SeldaVik.Core.Maths.BoundsBuilders.BoundingRectangleFromPointList(input), maxElements);
            for (int i = 0; i < input.SliceCount; i++)
            {
                tree.AddPoint(input[i]);
            }
            return tree;
        }
        [Metadata("flt.automaton.generators.quadtree.frompointsbounded", "QuadTree", "FromPoints.Bounded")]
        [Operator(false)]
        public static QuadTreeNode FromPointsBounded(Spread<Vector2> input, [Default(1)] int maxElements, RectangleF boundingRectangle)
        {
            if (input == null || maxElements < 1)
                return new QuadTreeNode(new RectangleF(), 1);
            // The caller's rectangle is used as given, with no check against the extent of the
            // points.
            var tree = new QuadTreeNode(boundingRectangle, maxElements);
            for (int i = 0; i < input.Count; i++)
            {
                tree.AddPoint(input[i]);
            }
            return tree;
        }
        [Metadata("flt.automaton.generators.quadtree.lookuppoints", "LookupPoints", "QuadTree")]
        [Operator(false)]
        public static IReadOnlyList<Vector2> Lookup(QuadTreeNode input, Vector2 position, float radius = 5e-2f)
        {
            var result = new List<Vector2>(128);
            // Squared distances avoid a square root per point. With the default radius 0.05, rsq
            // is 0.0025, so a point 0.03 away (0.0009) is kept, while one exactly 0.05 away is
            // not, because the test is strict.
            float rsq = radius * radius;
            Action<Vector2> distanceCheck = v =>
            {
                if (Vector2.DistanceSquared(position, v) < rsq)
                {
                    result.Add(v);
                }
            };

            if (input != null)
            {
                // Nodes are pruned by the region test, and each point reached is still filtered by
                // the exact distance check.
                input.Traverse(r => r.Intersect(position, radius), v => distanceCheck(v));
            }
            return result;
        }
        [Metadata("flt.automaton.generators.quadtree.connectpoints", "ConnectPoints", "QuadTree")]
        [Operator(false)]
        public static IReadOnlyList<LineSegment2> Connect(QuadTreeNode input, IReadOnlyList<Vector2> positions, float radius = 5e-2f)
        {
            var result = new List<LineSegment2>(128);
            // A null tree yields an empty list. Positions is enumerated without a null check, so
            // it must not be null.
            if (input == null)
                return result;
            float rsq = radius * radius;
            
            // Each query position produces one segment per stored point within radius. A position
            // that is itself stored therefore gives a zero-length segment, and two stored
            // positions within range of each other give two opposite segments.
            foreach (var q in positions)
            {
                var position = q;
                Action<Vector2> distanceCheck = v =>
                {
                    if (Vector2.DistanceSquared(position, v) < rsq)
                    {
                        result.Add(new LineSegment2(position, v));
                    }
                };
                input.Traverse(r => r.Intersect(position, radius), v => distanceCheck(v));

                
            }
            return result;
        }
        [Metadata("flt.automaton.generators.quadtree.allleaf", "AllLeaf", "QuadTree")]
        [Operator(false)]
        public static Spread<RectangleF> AllLeaf(QuadTreeNode input)
        {
            var result = new StructList<RectangleF>(128);
            if (input == null)
                return new Spread<RectangleF>();

            // Collects the Bounds of every node this single-callback Traverse overload visits, in
            // visit order.
            input.Traverse(qn => result.Add(qn.Bounds));

            // The list's backing array is passed together with Count, which marks how many of its
            // slots hold node bounds.
            return new Spread<RectangleF>(result.InternalArray, result.Count);
        }
        [Metadata("flt.automaton.generators.quadtree.allleafvec3", "AllLeaf", "QuadTree.Vector3")]
        [Operator(false)]
        public static Spread<Vector3> AllLeafVec3(QuadTreeNode input)
        {
            var result = new StructList<Vector3>(128);
            if (input == null)
                return new Spread<Vector3>();

            // Packs each node into one Vector3, with X and Y as the rectangle centre and Z as its
            // width; bounds at (0, 0) sized 4 by 2 give (2, 1, 4).
            input.Traverse(qn => result.Add(new Vector3(qn.Bounds.Center, qn.Bounds.Width)));
            return new Spread<Vector3>(result.InternalArray, result.Count);
        }
        [Metadata("flt.automaton.generators.octtree.frompoints", "OctTree", "FromPoints")]
        [Operator(false)]
        public static OctTreeNode FromPoints3(IReadOnlyList<Vector3> input, [Default(1)] int maxElements)
        {
            if (input == null || maxElements < 1)
                return new OctTreeNode(new BoundingBox(), 1);
            var tree = new OctTreeNode(SeldaVik.Core.Maths.BoundsBuilders.BoundingBoxFromPointList(input), maxElements);
            for (int i = 0; i < input.Count; i++)
            {
                tree.AddPoint(input[i]);
            }
            return tree;
        }
        [Metadata("flt.automaton.generators.octtree.lookup", "LookupPoints", "OctTree")]
        [Operator(false)]
        public static List<Vector3> Lookup3(OctTreeNode input, Vector3 position, float radius = 5e-2f)
        {
            var result = new List<Vector3>(128);
            float rsq = radius * radius;
            // The sphere prunes octree nodes, and the squared-distance test then applies the same
            // strict radius rule as the 2d lookup.
            BoundingSphere bsp = new BoundingSphere(position, radius);
            Action<Vector3> distanceCheck = v =>
            {
                if (Vector3.DistanceSquared(position, v) < rsq)
                {
                    result.Add(v);
                }
            };

            if (input != null)
            {
                input.Traverse(r => r.Intersects(bsp), v => distanceCheck(v));
            }
            return result;
        }
        [Metadata("flt.automaton.generators.octtree.connectpoints", "Connect", "OctTree")]
        [Operator(false)]
        public static List<LineSegment3> ConnectOctTree3(OctTreeNode input, IReadOnlyList<Vector3> positions, float radius = 5e-2f)
        {
            var result = new List<LineSegment3>(128);
            if (input == null)
                return result;
            float rsq = radius * radius;

            foreach (var position in positions)
            {
                BoundingSphere bsp = new BoundingSphere(position, radius);
                Action<Vector3> distanceCheck = v =>
                {
                    if (Vector3.DistanceSquared(position, v) < rsq)
                    {
                        result.Add(new LineSegment3(position, v));
                    }
                };
                input.Traverse(r => r.Intersects(bsp), v => distanceCheck(v));


            }
            return result;
        }
    }
}

/*
 * Generates random walks across the edges of a triangle mesh to produce spline control points. The
 * builder's geometry is collected into a reused TriangleGeometryAppender. Per-vertex adjacency is
 * computed from its index list. Each spline then starts at a random vertex and steps to a random
 * connected vertex controlPointCount - 1 times. Visited positions go to the returned spread, with
 * normals in normalBuffer at the same indices. Optional flags restrict starting vertices by
 * height, forbid reusing a starting vertex, prefer neighbours that are not lower, or avoid
 * stepping straight back.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [SeldaVik.Runtime.Attributes.ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SplineVertexGenerator : IDisposable
    {
        /// <summary>
        /// Candidate starting-vertex indices; the list is reused across calls and cleared before
        /// each fill.
        /// </summary>
        private List<int> initial = new List<int>();
        TriangleGeometryAppender appender = new TriangleGeometryAppender();

        [Metadata("flt.library.graphics.direct3d11.primitives.splinevertexgenerator", "SplineVertex", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public Spread<Vector3> Apply(IGeometryBuilder builder, ref Spread<Vector3> normalBuffer, int splineCount = 1, int controlPointCount = 4, int seed = 0, bool preventIdenticalInitial = false, bool tryGoUpIfPossible = false, bool tryNoGoBack = false, bool useMaxY = false, float maxYInitial = 1000f)
        {
            Dispose();
            if (builder != null)
            {
                // Each spline writes exactly controlPointCount entries, one start plus one per
                // step, so spline i occupies entries i × controlPointCount onward. For example, 2
                // splines of 4 points fill 8 slots, at 0 to 3 and 4 to 7.
                int bufferLength = splineCount * controlPointCount;
                Spread<Vector3> buffer = new Spread<Vector3>(bufferLength);
                normalBuffer = new Spread<Vector3>(bufferLength);

                appender.Reset();
                builder.Construct(appender.AppendVertex, appender.AppendTriangle);

                int[] connectionCount = new int[appender.TotalVertexCount];
                // The triangle count is TotalIndexCount / 3; counts per vertex are computed first
                // because the table builder takes them as input.
                VertexConnections.ComputeConnectionCount(appender.Indices, appender.TotalIndexCount / 3, connectionCount);
                VertexConnectionsTable connectionTable = VertexConnections.BuildConnectionTable(appender.Indices, appender.TotalIndexCount / 3, connectionCount);
                int indexInBuffer = 0;

                int lastIndex = 0;
                int index = 0;

                initial.Clear();
                // With useMaxY, only vertices whose Y is strictly below maxYInitial can start a
                // spline.
                if (useMaxY)
                {
                    for (int i = 0; i < appender.TotalVertexCount; i++)
                    {
                        if (appender.Positions[i].Y < maxYInitial)
                        {
                            initial.Add(i);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < appender.TotalVertexCount; i++)
                    {
                        initial.Add(i);
                    }
                }
                // With no candidates, an empty spread is returned, though normalBuffer has already
                // been replaced by a full-length spread.
                if (initial.Count == 0)
                {
                    return new Spread<Vector3>();
                }

                for (int i = 0; i < splineCount; i++)
                {
                    // Seeding with seed + i makes each spline reproducible for a given seed and
                    // independent of how many splines precede it.
                    var rnd = new Random(seed + i);
                    if (preventIdenticalInitial)
                    {
                        if (initial.Count == 0)
                        {
                            return new Spread<Vector3>();
                        }
                        // Removing the chosen candidate gives each spline a distinct start; once
                        // the candidates run out, the whole call returns an empty spread instead
                        // of the partly filled buffer.
                        int r = rnd.Next(0, initial.Count);
                        index = initial[r];
                        // lastIndex starts equal to the start vertex, so the first step has no
                        // earlier vertex to avoid.
                        lastIndex = index;
                        initial.RemoveAt(r);
                    }
                    else
                    {
                        index = initial[rnd.Next(0, initial.Count)];
                        lastIndex = index;
                    }

                    buffer[indexInBuffer] = appender.Positions[index];
                    normalBuffer[indexInBuffer] = appender.Normals[index];
                    indexInBuffer++;
                    for (int j = 0; j < controlPointCount - 1; j++)
                    {
                        int startOffset = connectionTable.vertexStartOffset[index];
                        int len = connectionTable.vertexConnectionCount[index];
                        if (tryGoUpIfPossible || tryNoGoBack)
                        {
                            var possible = new List<int>();
                        
                            // Scans 2 × vertexConnectionCount table entries from
                            // vertexStartOffset, the same range the unfiltered branch samples
                            // from.
                            for (int k = startOffset; k < startOffset + len * 2; k++)
                            {
                                var connIndex = connectionTable.vertexConnectionTable[k];
                                var conn = appender.Positions[connIndex];
                                bool isValid = true;
                                // Only strictly lower neighbours are rejected, so neighbours at
                                // equal height remain valid when going up is requested.
                                if (tryGoUpIfPossible && conn.Y < appender.Positions[index].Y)
                                    isValid = false;
                                if (isValid && tryNoGoBack && connIndex == lastIndex)
                                    isValid = false;
                                if (isValid)
                                    possible.Add(connIndex);
                            }
                            // If filtering leaves no neighbour, the step falls back to an
                            // unfiltered random neighbour, so a spline never stops early.
                            if (possible.Count > 0)
                            {
                                int ii = rnd.Next(0, possible.Count);
                                int conIndex = possible[ii];
                                buffer[indexInBuffer] = appender.Positions[conIndex];
                                normalBuffer[indexInBuffer] = appender.Normals[conIndex];                               
                                indexInBuffer++;
                                lastIndex = index;
                                index = conIndex;
                            }
                            else
                            {
                                // Random.Next excludes its upper bound, so the pick lies within
                                // the scanned range.
                                int randomConnIndex1 = rnd.Next(startOffset, startOffset + len * 2);
                                int conIndex = connectionTable.vertexConnectionTable[randomConnIndex1];
                                buffer[indexInBuffer] = appender.Positions[conIndex];
                                normalBuffer[indexInBuffer] = appender.Normals[conIndex];
                                indexInBuffer++;
                                lastIndex = index;
                                index = conIndex;
                            }
                        }
                        else
                        {
                            int randomConnIndex = rnd.Next(startOffset, startOffset + len * 2);
                            int conIndex = connectionTable.vertexConnectionTable[randomConnIndex];
                            buffer[indexInBuffer] = appender.Positions[conIndex];
                            normalBuffer[indexInBuffer] = appender.Normals[conIndex];

                            indexInBuffer++;
                            lastIndex = index;
                            index = conIndex;
                        }
                    }
                }

                // Returned spread holds positions; the matching normals were written to
                // normalBuffer.
                return buffer;
            }
            else
            {
                return new Spread<Vector3>();
            }

        }

        public void Dispose()
        {
        }
    }
}

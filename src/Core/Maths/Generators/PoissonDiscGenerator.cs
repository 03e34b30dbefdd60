/*
 * Scatters random points in a rectangle, circle or ellipse so that no two lie closer than a
 * minimum distance, optionally widened per point by ModulateFunc. Each public overload reduces to
 * Sample with a bounding box and an accept predicate. Sample seeds one random point, keeping a
 * background grid and an active list. It then picks active points at random, tries candidates in a
 * ring around each and keeps those clear of nearby points. An active point is retired when no
 * candidate fits. Settings and State go by ref so the helpers share one grid and list set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using SharpDX;

namespace SeldaVik.Core.Maths.Generators {
    [ComVisible(false)]
    public static class PoissonDiscGenerator {
        /// <summary>
        /// The cell size is the minimum distance over √2, so a cell's diagonal equals the minimum
        /// distance.
        /// </summary>
        private static readonly float SquareRootTwo = (float)Math.Sqrt(2);

        public const Int32 DefaultPointsPerIteration = 30;

        public static List<Vector2> SampleCircle(Vector2 center, Single radius, Single minimumDistance, Func<Vector2, Single> ModulateFunc, Random random) {
            return SampleCircle(center, radius, minimumDistance, PoissonDiscGenerator.DefaultPointsPerIteration, ModulateFunc, random);
        }

        public static List<Vector2> SampleEllipse(Vector2 center, Vector2 radius, Single minimumDistance, Int32 pointsPerIteration, Func<Vector2, Single> ModulateFunc, Random random) {
            // Accepts points with (dx/rx)² + (dy/ry)² ≤ 1; with radius (4, 2), an offset of (4, 0)
            // gives exactly 1 and is kept.
            Predicate<Vector2> acceptPoint = p => {
                Single xx = (p.X - center.X);
                Single yy = (p.Y - center.Y);
                Single ellipseEquation = ((xx * xx) / (radius.X * radius.X)) + ((yy * yy) / (radius.Y * radius.Y));
                return ellipseEquation <= 1;
            };
            // The box is a square sized by the larger radius, so it always encloses the ellipse;
            // the predicate trims it.
            var sampleRadius = new Vector2(Math.Max(radius.X, radius.Y));
            return Sample(center - sampleRadius, center + sampleRadius, acceptPoint, minimumDistance, pointsPerIteration, ModulateFunc, random);
        }

        public static List<Vector2> SampleCircle(Vector2 center, Single radius, Single minimumDistance, Int32 pointsPerIteration, Func<Vector2, Single> ModulateFunc, Random random) {
            Predicate<Vector2> isInCircle = v => {
                return Vector2.DistanceSquared(center, v) <= radius * radius;
            };
            return Sample(center - new Vector2(radius), center + new Vector2(radius), isInCircle, minimumDistance, pointsPerIteration, ModulateFunc, random);
        }

        public static List<Vector2> SampleRectangle(RectangleF rectangle, float minimumDistance, Func<Vector2, Single> ModulateFunc, Random random) {
            return SampleRectangle(rectangle, minimumDistance, DefaultPointsPerIteration, ModulateFunc, random);
        }

        public static List<Vector2> SampleRectangle(RectangleF rectangle, Single minimumDistance, Int32 pointsPerIteration, Func<Vector2, Single> ModulateFunc, Random random) {
            // A null predicate is replaced by accept-all in Sample, so every point in the
            // rectangle counts.
            return Sample(rectangle.TopLeft, rectangle.BottomRight, null, minimumDistance, pointsPerIteration, ModulateFunc, random);
        }

        /// <summary>
        /// Generates sample points in a region for a given minimum distance.  
        /// </summary>
        /// <param name="topLeft">The upper left corner of the sampling region.</param>
        /// <param name="lowerRight">The lower right corner of the sampling region.</param>
        /// <param name="acceptPredicate">The accept predicate.</param>
        /// <param name="minimumDistance">The minimum allowed distance between sample points.</param>
        /// <param name="pointsPerIteration">How many points around a given sample should be considered.  Higher numbers may pack space better, but lower numbers perform faster.</param>
        /// <param name="ModulateFunc">The modulate func.</param>
        /// <returns></returns>
        private static List<Vector2> Sample(Vector2 topLeft, Vector2 lowerRight, Predicate<Vector2> acceptPredicate, Single minimumDistance, Int32 pointsPerIteration, Func<Vector2, Single> ModulateFunc, Random random) {
            // A null ModulateFunc becomes a function returning 0, and a null random becomes a new
            // unseeded Random, so results repeat only when the caller passes a seeded generator.
            var settings = new PoissonDiscGenerator.Settings {
                TopLeft = topLeft,
                LowerRight = lowerRight,
                Dimensions = lowerRight - topLeft,
                Center = (topLeft + lowerRight) / 2,
                CellSize = minimumDistance / SquareRootTwo,
                MinimumDistance = minimumDistance,
                AcceptPredicate = acceptPredicate ?? (f => true),
                ModulateFunc = ModulateFunc ?? (ce => 0),
                RandomGenerator = random ?? new Random(),
            };
            // The +1 covers the truncated remainder; a box 10 wide with minimum distance 1 has a
            // cell size of ≈ 0.707, giving (int)14.14 + 1 = 15 columns.
            settings.GridWidth = (Int32)((settings.Dimensions.X / settings.CellSize)) + 1;
            settings.GridHeight = (Int32)((settings.Dimensions.Y / settings.CellSize)) + 1;
            var state = new PoissonDiscGenerator.State {
                Grid = new List<Vector2>[settings.GridWidth, settings.GridHeight],
                ActivePoints = new List<Vector2>(),
                Points = new List<Vector2>()
            };
            PoissonDiscGenerator.AddFirstPoint(ref settings, ref state);
            while (state.ActivePoints.Count != 0) {
                Int32 listIndex = settings.RandomGenerator.Next(state.ActivePoints.Count);
                Vector2 point = state.ActivePoints[listIndex];
                // All k attempts run even after one succeeds, since |= evaluates its right side
                // every time, so one pick can add several points; the point is retired only when
                // every attempt fails.
                Boolean found = false;
                // Generate up to k points chosen uniformly at random from the
                // spherical annulus between radius r and 2r around p.
                for (Int32 k = 0; k < pointsPerIteration; ++k)
                    found |= PoissonDiscGenerator.AddNextPoint(point, ref settings, ref state);
                // none of k candidates were accepted
                if (!found)
                    state.ActivePoints.RemoveAt(listIndex);
            }
            // Points are in insertion order, starting with the random seed point.
            return state.Points;
        }

        /// <summary>
        /// Adds the first point from a random position.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="state">The state.</param>
        private static void AddFirstPoint(ref PoissonDiscGenerator.Settings settings, ref PoissonDiscGenerator.State state) {
            Boolean added = false;
            // Retries until AcceptPredicate passes; if the predicate accepts nothing in the box,
            // this loop does not end.
            while (!added) {
                Double d = settings.RandomGenerator.NextDouble();
                // NextDouble stays below 1, so the point stays inside the box and its cell index
                // stays below the grid size.
                Double xr = settings.TopLeft.X + settings.Dimensions.X * d;
                d = settings.RandomGenerator.NextDouble();
                Double yr = settings.TopLeft.Y + settings.Dimensions.Y * d;
                var p = new Vector2((Single)xr, (Single)yr);
                if (!settings.AcceptPredicate(p))
                    continue;
                added = true;
                var index = Denormalize(p, settings.TopLeft, settings.CellSize);
                var cell = state.Grid[(Int32)index.X, (Int32)index.Y];
                if (cell == null)
                    state.Grid[(Int32)index.X, (Int32)index.Y] = cell = new List<Vector2>();
                cell.Add(p);
                state.ActivePoints.Add(p);
                state.Points.Add(p);
            }
        }

        /// <summary>
        /// Adds the next point near another point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="state">The state.</param>
        /// <returns>System.Boolean.</returns>
        private static Boolean AddNextPoint(Vector2 point, ref PoissonDiscGenerator.Settings settings, ref PoissonDiscGenerator.State state) {
            Boolean found = false;
            // The candidate lies at distance m to 2m in a random direction, where m is the minimum
            // distance plus ModulateFunc at the active point.
            var q = PoissonDiscGenerator.GenerateRandomAround(point, settings.MinimumDistance, settings.ModulateFunc, settings.RandomGenerator);

            // The upper bounds are strict so that Denormalize gives a column below GridWidth and a
            // row below GridHeight.
            if (q.X >= settings.TopLeft.X && q.X < settings.LowerRight.X && /*in rectangle*/
                    q.Y > settings.TopLeft.Y && q.Y < settings.LowerRight.Y && settings.AcceptPredicate(q)) {
                Vector2 qindex = PoissonDiscGenerator.Denormalize(q, settings.TopLeft, settings.CellSize);
                Boolean tooClose = false;
                // look in the neighborhood of the point in a 5 x 5 square
                for (Int32 i = (Int32)Math.Max(0, qindex.X - 2); i < Math.Min(settings.GridWidth, qindex.X + 3) && !tooClose; ++i) {
                    for (Int32 j = (Int32)Math.Max(0, qindex.Y - 2); j < Math.Min(settings.GridHeight, qindex.Y + 3) && !tooClose; ++j) {
                        var gij = state.Grid[i, j];
                        if (gij == null)
                            continue;
                        foreach (Vector2 p in gij) {
                            // The exclusion distance is modulated at the candidate q, while the
                            // ring radius was modulated at the active point.
                            Single dist = settings.MinimumDistance;
                            if (settings.ModulateFunc != null) {
                                dist += settings.ModulateFunc(q);
                            }
                            if (Vector2.Distance(p, q) < dist) {
                                tooClose = true;
                            }
                        }
                    }
                }
                // no points in the square of side 2R are at a distance less than R from q
                if (!tooClose) {
                    found = true;
                    state.ActivePoints.Add(q);
                    state.Points.Add(q);
                    // Cells are created lazily, so grid entries stay null until a point lands in
                    // them.
                    var gqindex = state.Grid[(Int32)qindex.X, (Int32)qindex.Y];
                    if (gqindex == null)
                        state.Grid[(Int32)qindex.X, (Int32)qindex.Y] = gqindex = new List<Vector2>();
                    gqindex.Add(q);
                }
            }
            return found;
        }

        /// <summary>
        /// Generates a random sample around a point.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="minimumDistance">The minimum distance.</param>
        /// <param name="ModulateFunc">The modulate func.</param>
        /// <returns>Vector2.</returns>
        private static Vector2 GenerateRandomAround(Vector2 center, Single minimumDistance, Func<Vector2, Single> ModulateFunc, Random random) {
            Double randomDouble = random.NextDouble();
            Single m = minimumDistance;
            if (ModulateFunc != null) {
                m += ModulateFunc(center);
            }
            // Example: minimum 1 with modulation 0.5 gives m = 1.5 and a radius between 1.5 and 3.
            Double radius = m + m * randomDouble;

            randomDouble = random.NextDouble();
            Double angle = MathUtil.TwoPi * randomDouble;
            Double offsetX = radius * Math.Sin(angle);
            Double offsetY = radius * Math.Cos(angle);

            return new Vector2((Single)(center.X + offsetX), (Single)(center.Y + offsetY));
        }

        private struct Settings {
            public Vector2 TopLeft, LowerRight, Center, Dimensions;
            public Predicate<Vector2> AcceptPredicate;
            public Single MinimumDistance;
            public Func<Vector2, Single> ModulateFunc;
            public Single CellSize;
            public Int32 GridWidth, GridHeight;
            public Random RandomGenerator;
        }

        private struct State {
            public List<Vector2>[,] Grid;
            public List<Vector2> ActivePoints, Points;
        }


        /// <summary>
        /// Returns integer cell coordinates held in a Vector2; the cast truncates toward zero, so
        /// points at or past the origin map to non-negative cells.
        /// </summary>
        private static Vector2 Denormalize(Vector2 point, Vector2 origin, Double cellSize) {
            return new Vector2((Int32)((point.X - origin.X) / cellSize), (Int32)((point.Y - origin.Y) / cellSize));
        }
    }
}

/*
 * Adds particles, spring constraints, collision triangles and, optionally, display geometry to a
 * FlexEnvironmentHost, to build cloth patches, particle discs, spheres, boxes, subdivided
 * triangles and inflatable meshes. Each public method first reads the host's current particle
 * count as a base, appends its particles, and then offsets every local index by that base. The
 * triangles and springs it adds therefore refer to the particles it just added, even when earlier
 * shapes are already in the buffers. The rigid variants collect one point description per particle
 * and append a single rigid body at the end. The grid, circle and sphere layouts come from nested
 * loops, while the subdivided triangle uses two fixed index tables over a 15-point layout.
 */
using System;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// Various generator on <see cref="FlexEnvironmentHost"/> to instantiate triangle meshes, spheres...
    /// </summary>
    public static class Generators
    {
        /// <summary>
        /// Index a grid position
        /// </summary>
        /// <returns>The index in the linear array</returns>
        private static int GridIndex(int x, int y, int dx)
        {
            // Row-major index of the point at column x, row y: for example, with dx = 4 the point
            // (1, 2) maps to 2 * 4 + 1 = 9.
            return y * dx + x;
        }


        /// <summary>
        /// Create a grid of stiff edge constraints, and a triangle mesh to be rendered
        /// </summary>
        /// <param name="invMass">Inverse mass of particles.<br/>
        ///  Why not mass? 1. because it means we can create particles with 0 mass to omit from solver, 2. it's faster as it saves us a division in the solver
        /// </param>
        public static void CreateSpringGridFromPatchUv(FlexEnvironmentHost host,
            Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3,
            Vector2 u0, Vector2 u1, Vector2 u2, Vector2 u3,
            int dx, int dy, int phase, float stretchStiffness, float bendStiffness, float shearStiffness, Vector3 velocity,
            float invMass, bool pinCorners, bool buildgeo)
        {
            // Particle count before anything is appended; every grid index below is local to this
            // patch and is shifted by this base.
            int baseIndex = host.bufferHost.ParticleCount;
            // Current length of the display index list, which becomes the StartIndex of the
            // geometry description appended after the loop.
            int baseTri = host.geometryDisplayHost.geometryIndices.Count;
            int numTris = 0;

            // Index of the last column and of the last row, which the corner-pinning checks
            // compare against.
            int stretchx = dx - 1;
            int stretchy = dy - 1;

            // calculate normalized urange
            Vector2 perRow = new Vector2( 1.0f / ( dx - 1 ), 1.0f / ( dy - 1 ) );

            // Particles are appended row by row, j outer and i inner, which matches the row-major
            // order of GridIndex; dx and dy need to be at least 2 for perRow to span 0 to 1.
            for ( int j = 0; j < dy; ++j )
            {
                for ( int i = 0; i < dx; ++i )
                {
                    // Grid position scaled into the 0..1 range: for example, with dx = 5 the step
                    // is 0.25, so column 2 gets u = 0.5.
                    Vector2 uv = new Vector2( i, j ) * perRow;

                    float mass = invMass;

                    // With pinCorners set, the two corners of the last row (j = dy - 1) get
                    // inverse mass 0.
                    if ( pinCorners && j == stretchy && i == stretchx )
                        mass = 0.0f;
                    if ( pinCorners && j == stretchy && i == 0 )
                        mass = 0.0f;

                    // The particle's position comes from bilinear interpolation of the four patch
                    // corners at the normalized grid coordinate.
                    var p = MathUtils.BilinearInterpolation( p0, p1, p2, p3, uv.X, uv.Y );

                    // The texture coordinate is interpolated the same way from the four UV
                    // corners, so a sub-range of a texture can be mapped onto the patch.
                    Vector2 newUv = MathUtils.BilinearInterpolation( u0, u1, u2, u3, uv.X, uv.Y );

                    // The particle is appended before the triangles below, because those triangles
                    // reference the current point (i, j).
                    host.AppendParticle( p, mass, velocity, newUv );

                    // quad
                    if ( i > 0 && j > 0 )
                    {
                        // Each cell whose lower-right corner is (i, j) is split into two triangles
                        // along its (i-1, j-1) to (i, j) diagonal; row 0 and column 0 only
                        // contribute corners, so a 3 x 3 grid yields 4 cells and 8 triangles.
                        host.AppendTriangle( baseIndex + GridIndex( i - 1, j - 1, dx ), baseIndex + GridIndex( i, j - 1, dx ), baseIndex + GridIndex( i, j, dx ), Vector3.Up );
                        host.AppendTriangle( baseIndex + GridIndex( i - 1, j - 1, dx ), baseIndex + GridIndex( i, j, dx ), baseIndex + GridIndex( i - 1, j, dx ), Vector3.Up );
                        if ( buildgeo )
                        {
                            // The display index list repeats the same two triangles in the same
                            // winding, so rendering matches the collision triangles.
                            host.AppendDisplayIndex( baseIndex + GridIndex( i - 1, j - 1, dx ) );
                            host.AppendDisplayIndex( baseIndex + GridIndex( i, j - 1, dx ) );
                            host.AppendDisplayIndex( baseIndex + GridIndex( i, j, dx ) );

                            host.AppendDisplayIndex( baseIndex + GridIndex( i - 1, j - 1, dx ) );
                            host.AppendDisplayIndex( baseIndex + GridIndex( i, j, dx ) );
                            host.AppendDisplayIndex( baseIndex + GridIndex( i - 1, j, dx ) );

                            // This counts indices rather than triangles: each cell adds 6, so a 3
                            // x 3 grid ends with 24.
                            numTris += 6;
                        }

                    }
                }
            }

            //can append geometry data to the previous geo commands
            if ( buildgeo )
            {
                // Describes the range of display indices appended by this call, starting at the
                // count captured before the loop, as a triangle list.
                GeometryDisplayDescription desc = new GeometryDisplayDescription
                {
                    IndexCount = numTris,
                    StartIndex = baseTri,
                    topology = PrimitiveTopology.TriangleList
                };

                host.AppendGeometryDescription( desc );
            }

            //horizontal
            for ( int j = 0; j < dy; ++j )
            {
                // For each particle, the horizontal pass links it back to its left neighbour
                // (stretch), to the point two columns left (bend), and to both diagonal neighbours
                // in the row above (shear).
                for ( int i = 0; i < dx; ++i )
                {
                    int index0 = j * dx + i;

                    // Stretch spring to the left neighbour; column 0 has none.
                    if ( i > 0 )
                    {
                        int index1 = j * dx + i - 1;

                        host.AppendString( baseIndex + index0, baseIndex + index1, stretchStiffness );
                    }

                    // Bend spring spanning two columns, which resists folding across the middle
                    // particle.
                    if ( i > 1 )
                    {
                        int index2 = j * dx + i - 2;

                        host.AppendString( baseIndex + index0, baseIndex + index2, bendStiffness );
                    }

                    // Shear spring to the up-right diagonal; it is skipped in the first row and in
                    // the last column.
                    if ( j > 0 && i < dx - 1 )
                    {
                        int indexDiag = ( j - 1 ) * dx + i + 1;

                        host.AppendString( baseIndex + index0, baseIndex + indexDiag, shearStiffness );
                    }

                    // Shear spring to the up-left diagonal; with the previous one, each cell gets
                    // both diagonals. For example, a 3 x 3 grid gets 8 shear springs.
                    if ( j > 0 && i > 0 )
                    {
                        int indexDiag = ( j - 1 ) * dx + i - 1;
                        host.AppendString( baseIndex + index0, baseIndex + indexDiag, shearStiffness );
                    }
                }
            }

            //vertical
            for ( int i = 0; i < dx; ++i )
            {
                // The vertical pass, column by column, adds stretch springs to the point one row
                // up and bend springs to the point two rows up. A 3 x 3 grid totals 6 + 3 + 8 + 6
                // + 3 = 26 springs.
                for ( int j = 0; j < dy; ++j )
                {
                    int index0 = j * dx + i;

                    // Stretch spring to the point directly in the previous row.
                    if ( j > 0 )
                    {
                        int indexp1 = ( j - 1 ) * dx + i;

                        host.AppendString( baseIndex + index0, baseIndex + indexp1, stretchStiffness );
                    }

                    // Bend spring spanning two rows.
                    if ( j > 1 )
                    {
                        int indexp2 = ( j - 2 ) * dx + i;

                        host.AppendString( baseIndex + index0, baseIndex + indexp2, bendStiffness );
                    }

                }
            }
        }



        /// <summary>
        /// Generates a random unit vector. Used for adding noise to initial point placements
        /// </summary>
        private static Vector3 RandomUnitVector( Random rnd )
        {
            // Both angles are drawn from 0 to 2π using the supplied generator, so the sequence
            // depends only on that generator's seed.
            float phi = rnd.NextFloat( 0.0f, (float)(Math.PI * 2.0f) );
            float theta = rnd.NextFloat( 0.0f, (float)(Math.PI * 2.0f) );

            float cosTheta = (float)Math.Cos( theta );
            float sinTheta = (float)Math.Sin( theta );
            float cosPhi = (float)Math.Cos( phi );
            float sinPhi = (float)Math.Sin( phi );

            // The result has length 1, since cos²θ sin²φ + cos²φ + sin²θ sin²φ = sin²φ + cos²φ.
            // Multiplying by jitter therefore moves a point by exactly the jitter distance.
            return new Vector3( cosTheta * sinPhi, cosPhi, sinTheta * sinPhi );
        }

        /// <param name="radius">Particle radius</param>
        public static void CreateParticleCircle(FlexEnvironmentHost host,
            Matrix transform, Vector3 center, int dim, float radius, Vector3 velocity,
            float invMass, bool rigid, float rigidStiffness, float jitter = 0.005f )
        {
            // Collects one point description per particle and is only handed to the rigid body
            // host when rigid is set.
            RigidBodyDesc desc = new RigidBodyDesc( );

            // Fixed seed 0, so the same arguments always produce the same jittered layout.
            var rnd = new Random(0);

            for ( int x = 0; x <= dim; ++x )
            {
                for ( int y = 0; y <= dim; ++y )
                {
                    // Offsets centre the (dim + 1) x (dim + 1) lattice on the origin; for dim = 4
                    // both offsets run from -2 to 2.
                    float i = x - dim * 0.5f;
                    float j = y - dim * 0.5f;

                    // Keeps lattice points within radius dim / 2: for dim = 4, (2, 0) passes (4 <=
                    // 4) but (2, 1) fails (5 > 4), leaving 13 points.
                    if ( i * i + j * j <= dim * dim * 0.25f )
                    {
                        if ( rigid )
                        {
                            // The index is read before the Append below, so it records the
                            // particle count at the moment this particle is added.
                            desc.Points.Add( new RigidBodyPointDesc
                            {
                                Index = host.bufferHost.ParticleCount,
                                RestPosition = Vector3.Zero,
                                RestNormal = Vector4.Zero
                            } );
                        }

                        // Lattice offsets are scaled by radius, so neighbouring particles sit one
                        // radius apart in the XY plane before the jitter is added.
                        Vector3 p = center + radius * new Vector3( i, j, 0 ) + RandomUnitVector( rnd ) * jitter;
                        // The transform is applied after the jitter and spacing, so it can rotate,
                        // scale or move the whole disc together.
                        p = Vector3.TransformCoordinate(p, transform);

                        host.bufferHost.Append( p, invMass, velocity, Vector2.Zero );
                    }
                }
            }

            // All rigid points form a single body whose stiffness is set once, after every
            // particle has been appended.
            if ( rigid )
            {
                desc.Stiffness = rigidStiffness;
                host.rigidBodyHost.Append( desc );
            }
        }

        /// <param name="radius">Particle radius</param>
        public static void CreateParticleSphere(FlexEnvironmentHost host,
            Matrix transform, Vector3 center, int dim, float radius, Vector3 velocity,
            float invMass, bool rigid, float rigidStiffness, float jitter = 0.005f)
        {
            RigidBodyDesc desc = new RigidBodyDesc();

            var rnd = new Random(0);

            // Same as the disc but over a (dim + 1)³ lattice, keeping points with i² + j² + k² <=
            // dim² / 4.
            for (int x = 0; x <= dim; ++x)
            {
                for (int y = 0; y <= dim; ++y)
                {
                    for (int z = 0; z <= dim; ++z)
                    {
                        float i = x - dim * 0.5f;
                        float j = y - dim * 0.5f;
                        float k = z - dim * 0.5f;

                        // For dim = 2, the offsets run from -1 to 1 and the limit is 1, so only
                        // the centre and its 6 axis neighbours are kept.
                        if (i * i + j * j + k * k <= dim * dim * 0.25f)
                        {
                            if (rigid)
                            {
                                desc.Points.Add(new RigidBodyPointDesc
                                {
                                    Index = host.bufferHost.ParticleCount,
                                    RestPosition = Vector3.Zero,
                                    RestNormal = Vector4.Zero
                                });
                            }

                            Vector3 p = center + radius * new Vector3(i, j, k) + RandomUnitVector(rnd) * jitter;
                            p = Vector3.TransformCoordinate(p, transform);

                            host.bufferHost.Append(p, invMass, velocity, Vector2.Zero);
                        }
                    }
                }
            }

            if (rigid)
            {
                desc.Stiffness = rigidStiffness;
                host.rigidBodyHost.Append(desc);
            }
        }




        /// <param name="radius">Particle radius</param>
        public static void CreateParticleGrid(FlexEnvironmentHost host,
            Matrix transform, Vector3 lower, int dimx, int dimy, int dimz, float radius, Vector3 velocity,
            float invMass, bool rigid, float rigidStiffness, float jitter = 0.005f)
        {
            RigidBodyDesc desc = new RigidBodyDesc();

            var rnd = new Random(0);

            // Unlike the disc and sphere, no point is rejected: exactly dimx * dimy * dimz
            // particles are appended, the lowest one (before jitter) at lower.
            for (int x = 0; x < dimx; ++x)
            {
                for (int y = 0; y < dimy; ++y)
                {
                    for (int z = 0; z < dimz; ++z)
                    {
                        if (rigid)
                        {
                            desc.Points.Add(new RigidBodyPointDesc
                            {
                                Index = host.bufferHost.ParticleCount,
                                RestPosition = Vector3.Zero,
                                RestNormal = Vector4.Zero
                            });
                        }

                        // Spacing is one radius per step from lower, with the same unit-length
                        // jitter as above.
                        Vector3 p = lower + new Vector3(x, y, z) * radius + RandomUnitVector(rnd) * jitter;
                        p = Vector3.TransformCoordinate(p, transform);

                        host.bufferHost.Append(p, invMass, velocity, Vector2.Zero);

                    }
                }
            }

            if (rigid)
            {
                desc.Stiffness = rigidStiffness;
                host.rigidBodyHost.Append(desc);
            }
        }








        /// <summary>
        /// Create a grid of stiff edge constraints, and a triangle mesh to be rendered
        /// </summary>
        /// <param name="invMass">Inverse mass of particles.<br/>
        ///  Why not mass? 1. because it means we can create particles with 0 mass to omit from solver, 2. it's faster as it saves us a division in the solver
        /// </param>
        public static void CreateSpringGridFromPatch(FlexEnvironmentHost host, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3,
            int dx, int dy, int phase, float stretchStiffness, float bendStiffness, float shearStiffness, Vector3 velocity,
            float invMass, bool pinCorners, bool buildgeo )
        {
            // Same construction as CreateSpringGridFromPatchUv, except that the particle UV is the
            // normalized grid coordinate itself rather than one interpolated from UV corners.
            int baseIndex = host.bufferHost.ParticleCount;
            int baseTri = host.geometryDisplayHost.geometryIndices.Count;
            int numTris = 0;

            // calculate normalized urange
            Vector2 perRow = new Vector2( 1.0f / ( dx - 1 ), 1.0f / ( dy - 1 ) );

            for ( int j = 0; j < dy; ++j )
            {
                for ( int i = 0; i < dx; ++i )
                {
                    Vector2 uv = new Vector2( i, j ) * perRow;

                    float w = invMass;

                    // Here pinning applies to the two corners of the first row (j = 0), not the
                    // last row.
                    if ( pinCorners && j == 0 && i == 0 )
                        w = 0.0f;
                    if ( pinCorners && j == 0 && i == dx - 1 )
                        w = 0.0f;

                    var p = MathUtils.BilinearInterpolation( p0, p1, p2, p3, uv.X, uv.Y );

                    // The UV passed to the particle is the raw 0..1 grid coordinate.
                    host.AppendParticle( p, w, velocity, uv );

                    // quad
                    if ( i > 0 && j > 0)
                    {
                        host.AppendTriangle( baseIndex + GridIndex( i - 1, j - 1, dx ), baseIndex + GridIndex( i, j - 1, dx ), baseIndex + GridIndex( i, j, dx ), Vector3.Up );
                        host.AppendTriangle( baseIndex + GridIndex( i - 1, j - 1, dx ), baseIndex + GridIndex( i, j, dx ), baseIndex + GridIndex( i - 1, j, dx ), Vector3.Up );
                        if ( buildgeo )
                        {
                            host.AppendDisplayIndex( baseIndex + GridIndex( i - 1, j - 1, dx ) );
                            host.AppendDisplayIndex( baseIndex + GridIndex( i, j - 1, dx ) );
                            host.AppendDisplayIndex( baseIndex + GridIndex( i, j, dx ) );

                            host.AppendDisplayIndex( baseIndex + GridIndex( i - 1, j - 1, dx ) );
                            host.AppendDisplayIndex( baseIndex + GridIndex( i, j, dx ) );
                            host.AppendDisplayIndex( baseIndex + GridIndex( i - 1, j, dx ) );

                            numTris += 6;
                        }

                    }
                }
            }

            //can append geometry data to the previous geo commands
            if ( buildgeo )
            {
                // The geometry range covers the display indices this call appended, from baseTri
                // onward.
                GeometryDisplayDescription desc = new GeometryDisplayDescription
                {
                    IndexCount = numTris,
                    StartIndex = baseTri,
                    topology = PrimitiveTopology.TriangleList
                };

                host.AppendGeometryDescription( desc );
            }

            //horizontal
            for ( int j = 0; j < dy; ++j )
            {
                for ( int i = 0; i < dx; ++i )
                {
                    int index0 = j * dx + i;

                    if ( i > 0 )
                    {
                        int index1 = j * dx + i - 1;

                        host.AppendString( baseIndex + index0, baseIndex + index1, stretchStiffness );
                    }

                    if ( i > 1 )
                    {
                        int index2 = j * dx + i - 2;

                        host.AppendString( baseIndex + index0, baseIndex + index2, bendStiffness );
                    }

                    if ( j > 0 && i < dx - 1 )
                    {
                        int indexDiag = ( j - 1 ) * dx + i + 1;

                        host.AppendString( baseIndex + index0, baseIndex + indexDiag, shearStiffness );
                    }

                    if ( j > 0 && i > 0 )
                    {
                        int indexDiag = ( j - 1 ) * dx + i - 1;

                        host.AppendString( baseIndex + index0, baseIndex + indexDiag, shearStiffness );
                    }
                }
            }

            //vertical
            for ( int i = 0; i < dx; ++i )
            {
                for ( int j = 0; j < dy; ++j )
                {
                    int index0 = j * dx + i;

                    if ( j > 0 )
                    {
                        int indexp1 = ( j - 1 ) * dx + i;

                        host.AppendString( baseIndex + index0, baseIndex + indexp1, stretchStiffness );
                    }

                    if ( j > 1 )
                    {
                        int indexp2 = ( j - 2 ) * dx + i;

                        host.AppendString( baseIndex + index0, baseIndex + indexp2, bendStiffness );
                    }

                }
            }
        }

        /// <summary>
        /// No display is generated
        /// </summary>
        public static void CreateSpringGrid( FlexEnvironmentHost host, Vector3 lower, int dx, int dy, float radius, int phase, float stretchStiffness, float bendStiffness, float shearStiffness, Vector3 velocity, float invMass )
        {
            // Builds a flat grid with the same triangle and spring layout as the patch versions,
            // but with no display geometry and no pinning.
            int baseIndex = host.bufferHost.ParticleCount;

            // calculate normalized urange
            Vector2 perRow = new Vector2( 1.0f / ( dx - 1 ), 1.0f / ( dy - 1 ) );

            for ( int j = 0; j < dy; ++j )
            {
                for ( int i = 0; i < dx; ++i )
                {
                    // Particles lie in a plane one radius above lower in Y, spaced one radius
                    // apart along X (columns) and Z (rows).
                    Vector3 p = lower + radius * new Vector3( i, 1.0f, j );

                    // The UV is the grid coordinate normalized to 0..1, as in the patch builders.
                    host.AppendParticle( p, invMass, velocity, new Vector2( i, j ) * perRow );

                    // quad
                    if ( i > 0 && j > 0 )
                    {
                        // Only collision triangles are added; nothing is appended to the display
                        // index list.
                        host.AppendTriangle( baseIndex + GridIndex( i - 1, j - 1, dx ), baseIndex + GridIndex( i , j - 1, dx ), baseIndex + GridIndex( i , j , dx ), Vector3.Up );
                        host.AppendTriangle( baseIndex + GridIndex( i - 1, j - 1, dx ), baseIndex + GridIndex( i , j , dx ), baseIndex + GridIndex( i - 1, j , dx ), Vector3.Up );
                    }
                }
            }

            //horizontal
            for ( int j = 0; j < dy; ++j )
            {
                for ( int i = 0; i < dx; ++i )
                {
                    int index0 = j * dx + i;

                    if ( i > 0 )
                    {
                        int index1 = j * dx + i - 1;

                        host.AppendString( baseIndex + index0, baseIndex + index1, stretchStiffness );
                    }

                    if ( i > 1 )
                    {
                        int index2 = j * dx + i - 2;

                        host.AppendString( baseIndex + index0, baseIndex + index2, bendStiffness );
                    }

                    if ( j > 0 && i < dx - 1 )
                    {
                        int indexDiag = ( j - 1 ) * dx + i + 1;

                        host.AppendString( baseIndex + index0, baseIndex + indexDiag, shearStiffness );
                    }

                    if ( j > 0 && i > 0 )
                    {
                        int indexDiag = ( j - 1 ) * dx + i - 1;

                        host.AppendString( baseIndex + index0, baseIndex + indexDiag, shearStiffness );
                    }
                }
            }

            //vertical
            for ( int i = 0; i < dx; ++i )
            {
                for ( int j = 0; j < dy; ++j )
                {
                    int index0 = j * dx + i;

                    if ( j > 0 )
                    {
                        int indexp1 = ( j - 1 ) * dx + i ;

                        host.AppendString( baseIndex + index0, baseIndex + indexp1, stretchStiffness );
                    }

                    if ( j > 1 )
                    {
                        int indexp2 = ( j - 2 ) * dx + i ;

                        host.AppendString( baseIndex + index0, baseIndex + indexp2, bendStiffness );
                    }

                }
            }
        }

        /// <summary>
        /// Places 15 points on a triangle split into 4 steps per edge, in rows of 5, 4, 3, 2 and 1.
        /// Indices 0–4 run from p0 to p1, the left edge (p0 to p2) is 0, 5, 9, 12, 14, and the
        /// right edge (p1 to p2) is 4, 8, 11, 13, 14.
        /// </summary>
        private static Vector3[] InterpolatePosition( Vector3 p0, Vector3 p1, Vector3 p2 )
        {
            var p = new Vector3[ 15 ];

            p[ 0 ] = p0;
            p[ 1 ] = Vector3.Lerp( p0, p1, 0.25f );
            p[ 2 ] = Vector3.Lerp( p0, p1, 0.5f );
            p[ 3 ] = Vector3.Lerp( p0, p1, 0.75f );
            p[ 4 ] = p1;

            p[ 5 ] = Vector3.Lerp( p0, p2, 0.25f );
            p[ 9 ] = Vector3.Lerp( p0, p2, 0.5f );
            p[ 12 ] = Vector3.Lerp( p0, p2, 0.75f );

            p[ 8 ] = Vector3.Lerp( p1, p2, 0.25f );
            p[ 11 ] = Vector3.Lerp( p1, p2, 0.5f );
            p[ 13 ] = Vector3.Lerp( p1, p2, 0.75f );

            p[ 14 ] = p2;

            // Interior points are blended between edge points. For example, p[6] = (2/3)(0.75 p0 +
            // 0.25 p1) + (1/3)(0.25 p1 + 0.75 p2) = 0.5 p0 + 0.25 p1 + 0.25 p2, the second point
            // of row 1.
            p[ 6 ] = Vector3.Lerp( p[ 1 ], p[ 13 ], 1.0f / 3.0f );
            p[ 7 ] = Vector3.Lerp( p[ 3 ], p[ 12 ], 1.0f / 3.0f );
            p[ 10 ] = Vector3.Lerp( p[ 1 ], p[ 13 ], 2.0f / 3.0f );

            return p;
        }

        /// <summary>
        /// Uses the same 15-point layout and blends as InterpolatePosition, so uvs[i] belongs to
        /// position p[i].
        /// </summary>
        private static Vector2[] InterpolateUv( Vector2 p0, Vector2 p1, Vector2 p2 )
        {
            var p = new Vector2[ 15 ];

            p[ 0 ] = p0;
            p[ 1 ] = Vector2.Lerp( p0, p1, 0.25f );
            p[ 2 ] = Vector2.Lerp( p0, p1, 0.5f );
            p[ 3 ] = Vector2.Lerp( p0, p1, 0.75f );
            p[ 4 ] = p1;

            p[ 5 ] = Vector2.Lerp( p0, p2, 0.25f );
            p[ 9 ] = Vector2.Lerp( p0, p2, 0.5f );
            p[ 12 ] = Vector2.Lerp( p0, p2, 0.75f );

            p[ 8 ] = Vector2.Lerp( p1, p2, 0.25f );
            p[ 11 ] = Vector2.Lerp( p1, p2, 0.5f );
            p[ 13 ] = Vector2.Lerp( p1, p2, 0.75f );

            p[ 14 ] = p2;

            p[ 6 ] = Vector2.Lerp( p[ 1 ], p[ 13 ], 1.0f / 3.0f );
            p[ 7 ] = Vector2.Lerp( p[ 3 ], p[ 12 ], 1.0f / 3.0f );
            p[ 10 ] = Vector2.Lerp( p[ 1 ], p[ 13 ], 2.0f / 3.0f );

            return p;
        }




        /// <summary>
        /// 16 triangles, three indices each, tiling the 15-point layout: 7 in the first strip, 5 in
        /// the second, 3 in the third and 1 at the apex.
        /// </summary>
        private static readonly int[] triangleIndices =
        {
            0, 1, 5, 1, 6, 5, 1, 2, 6, 2, 7, 6, 2, 3, 7, 3, 8, 7, 3, 4, 8,
            5, 6, 9, 6, 10, 9, 6, 7, 10, 7, 11, 10, 7, 8, 11, 9, 10, 12, 10, 13, 12, 10, 11, 13, 12, 13, 14
        };

        /// <summary>
        /// 33 index pairs: 10 edges along rows, 10 parallel to p0–p2, 10 parallel to p1–p2, and 3
        /// long springs joining the corners 0, 4 and 14.
        /// </summary>
        private static readonly int[] springIndices =
        {
            0, 1, 1, 2, 2, 3, 3, 4, 5, 6, 6, 7, 7, 8, 9, 10, 10, 11, 12, 13,
            0, 5, 5, 9, 9, 12, 12, 14, 1, 6, 6, 10, 10, 13, 2, 7, 7, 11, 3, 8,
            1, 5, 2, 6, 6, 9, 3, 7, 7, 10, 10, 12, 4, 8, 8, 11, 11, 13, 13, 14,
            0, 14, 0, 4, 4, 14
        };

        public static void CreateSubDivTriangle( FlexEnvironmentHost host, Vector3 p0, Vector3 p1, Vector3 p2,
            int phase, float stiffness, Vector3 velocity, float invMass )
        {
            // bake to triangles
            int baseIndex = host.bufferHost.ParticleCount;

            // Local indices in the tables refer to this array's order, and particles are appended
            // in the same order so baseIndex + i matches p[i].
            var p = InterpolatePosition( p0, p1, p2 );

            // One face normal from the winding p0, p1, p2 is shared by all 16 sub-triangles, since
            // they lie in one plane.
            Vector3 normal = Vector3.Normalize( Vector3.Cross( p1 - p0, p2 - p0 ) );

            for ( int i = 0; i < p.Length; ++i )
            {
                host.AppendParticle( p[ i ], invMass, velocity );
            }

            for ( int i = 0; i < triangleIndices.Length / 3; ++i )
            {
                // Reads the table three entries at a time and shifts each index by the base.
                host.AppendTriangle( baseIndex + triangleIndices[ i * 3 ],
                    baseIndex + triangleIndices[ i * 3 + 1 ],
                    baseIndex + triangleIndices[ i * 3 + 2 ],
                    normal );
            }

            // Reads the table two entries at a time, adding every pair as a spring with the same
            // stiffness.
            for ( int i = 0; i < springIndices.Length / 2; ++i )
            {
                int i0 = baseIndex + springIndices[ i * 2 ];
                int i1 = baseIndex + springIndices[ i * 2 + 1 ];

                host.AppendString( i0, i1, stiffness );
            }
        }

        public static void CreateSubDivTriangleUV( FlexEnvironmentHost host,
            Vector3 p0, Vector3 p1, Vector3 p2,
            Vector2 u0, Vector2 u1, Vector2 u2,
            int phase, float stiffness, Vector3 velocity, float invMass )
        {
            // bake to triangles
            int baseIndex = host.bufferHost.ParticleCount;

            var p = InterpolatePosition( p0, p1, p2 );
            // UVs are interpolated with the same layout, so each particle gets the texture
            // coordinate of its position.
            var uvs = InterpolateUv( u0, u1, u2 );

            Vector3 normal = Vector3.Normalize( Vector3.Cross( p1 - p0, p2 - p0 ) );

            for ( int i = 0; i < p.Length; ++i )
            {
                host.AppendParticle( p[ i ], invMass, velocity, uvs[ i ] );
            }

            for ( int i = 0; i < triangleIndices.Length / 3; ++i )
            {
                host.AppendTriangle( baseIndex + triangleIndices[ i * 3 ],
                    baseIndex + triangleIndices[ i * 3 + 1 ],
                    baseIndex + triangleIndices[ i * 3 + 2 ] ,
                    normal );
            }

            for ( int i = 0; i < springIndices.Length / 2; ++i )
            {
                int i0 = baseIndex + springIndices[ i * 2 ];
                int i1 = baseIndex + springIndices[ i * 2 + 1 ];

                host.AppendString( i0, i1, stiffness );
            }
        }

        public static void CreateClothMesh(FlexEnvironmentHost host,ClothMesh mesh)
        {
            
        }
       
        /// <param name="p">positions, one per point</param>
        /// <param name="triangleIndices">per-triangle vertex indices</param>
        public static void CreateTriangleMesh(FlexEnvironmentHost host, Vector3[] p, Vector2[] uvs, Int3[] triangleIndices, 
            int phase, float stretchStiffness, float bendStiffness, Vector3 velocity, float invMass, float pressure, bool flipNormals)
        {
            // The particle base offsets constraint and triangle indices; the triangle base is
            // where this mesh's triangles start, which the inflatable record afterwards refers to.
            int baseIndex = host.bufferHost.ParticleCount;
            int baseTriangle = host.triangleHost.TriangleCount;

            // The cloth mesh is built from the local positions and indices; its constraints, rest
            // volume and constraint scale are used below.
            var mesh = new ClothMesh(p, triangleIndices);
            mesh.ComputeVolume();

            //append particles
            for (int i = 0; i < p.Length; ++i)
            {
                // A null uvs array gives every particle a zero UV; otherwise uvs needs at least as
                // many entries as p.
                Vector2 uv = uvs == null ? Vector2.Zero : uvs[i];

                host.bufferHost.Append(p[i], invMass, velocity, uv);
            }

            //append constraints
            for (int i = 0; i < mesh.constraints.Count; ++i)
            {
                // Takes a reference into the constraint storage, so each struct is read in place.
                ref var c = ref mesh.constraints.InternalArray[i];

                // Stretch and bend constraints get their matching stiffness, while any other kind
                // gets the 0 passed as shear.
                float stiffness = c.GetStiffness(stretchStiffness, bendStiffness,0.0f);

                host.AppendString(c.Index0 + baseIndex, c.Index1 + baseIndex, stiffness);
            }

            //append triangles
            for (int i = 0; i < triangleIndices.Length; ++i)
            {
                // Normals come from the input winding: cross(v1 - v0, v2 - v0) points to the side
                // from which v0, v1, v2 run counter-clockwise in a right-handed frame.
                var v0 = p[triangleIndices[i].X];
                var v1 = p[triangleIndices[i].Y];
                var v2 = p[triangleIndices[i].Z];

                var e0 = v1 - v0;
                var e1 = v2 - v0;

                var normal = Vector3.Normalize(Vector3.Cross(e0, e1));

                // flipNormals negates each normal so that inward-wound meshes can face outward.
                if (flipNormals)
                    normal = -normal;

                // Triangles are appended in input order, forming the contiguous run of
                // triangleIndices.Length triangles from baseTriangle that the inflatable record
                // covers.
                host.AppendTriangle(baseIndex + triangleIndices[i].X, baseIndex + triangleIndices[i].Y, baseIndex + triangleIndices[i].Z, normal);
            }

            //append inflatable
            host.inflatableHost.Append(baseTriangle, triangleIndices.Length, mesh.RestVolume, pressure, mesh.ConstraintScale);
        }


    }

}

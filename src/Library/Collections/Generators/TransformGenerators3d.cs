/*
 * Builds a spread of transform matrices from three separately generated spreads: positions,
 * rotations in degrees and scales. Positions come either from RandomGenerator or from a Poisson
 * disc sample on the XZ plane with random heights. Rotations and scales come from RandomGenerator
 * with their own seeds and counts. The number of matrices follows the position count, and every
 * spread is a field reused across calls.
 */
using System.ComponentModel.Composition;
using System.Linq;

using SeldaVik.Core.Maths.Generators;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;

namespace SeldaVik.Library.Collections.Generators
{
    [ServiceImporter]
    public class TransformGenerators3d
    {
        [Metadata("flt.library.collections.generators.distributor3d", "Distributor3d", "Generators", SubCategory = "", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public Spread<Matrix> Generate(
            [Default(1)] int elementCount,
            // Position
            int positionSeed,
            Vector3 positionOffset,
            [Default(1f)] Vector3 randomPositionWidth,
            Distribution positionDistribution,
            DiscKind discDistribution,
            [Default(1f)] float discRadius,
            [Default(1f)] float discMinimumDistance,
            int discYCount,
            int discYSeed,
            // Rotation
            [Default(1)] int rotationCount,
            int rotationSeed,
            Vector3 randomRotationOffset,
            Vector3 randomRotationWidth,
            // Scale
            [Default(1)] int scaleCount,
            ScaleRandomizeMode scaleRandomizeMode,
            int scaleSeed,
            Vector3 scaleWidth,
            Vector3 scaleOffset,
            // Output
            bool transpose = true
            )
        {
            // Position
            if (positionDistribution == Distribution.Random)
            {
                // In random mode, elementCount sets how many positions are made.
                position.SliceCount = elementCount;
                RandomGenerator.GenerateVector3(positionOffset, randomPositionWidth, positionSeed, position.Buffer, 0, position.SliceCount);
            }
            else
            {
                // Any mode other than Random samples a disc. positionOffset X and Z give its
                // centre on the horizontal plane, and the sampler decides how many points exist.
                var random = new System.Random(positionSeed);
                var circlePositions = PoissonDiscGenerator.SampleCircle(new Vector2(positionOffset.X, positionOffset.Z), discRadius, discMinimumDistance, null, random);
                var yCount = discYCount;
                // A discYCount of 0, or one larger than the sample, means every sampled point is
                // used. 5 with 40 samples keeps the first 5.
                if (yCount == 0 || yCount > circlePositions.Count)
                {
                    yCount = circlePositions.Count;
                }
                // Heights use their own seed, along with the Y parts of the random width and of
                // the offset.
                var yValues = RandomGenerator.GenerateFloat(yCount, discYSeed, randomPositionWidth.Y, positionOffset.Y);

                var circle = new Spread<Vector2>(circlePositions);
                var yValuesSpread = new Spread<float>(yValues);

                position.SliceCount = yCount;
                for (int i = 0; i < position.SliceCount; i++)
                {
                    // The 2d sample's Y becomes the 3d Z, so the disc lies flat with the heights
                    // along Y.
                    position[i] = new Vector3(circle[i].X, yValuesSpread[i], circle[i].Y);
                }
            }

            // Rotation
            rotation.SliceCount = rotationCount;
            RandomGenerator.GenerateVector3(randomRotationOffset, randomRotationWidth, rotationSeed, rotation.Buffer, 0, rotation.SliceCount);

            // Scale
            scaling.SliceCount = scaleCount;
            if (scaleRandomizeMode == ScaleRandomizeMode.PerAxis)
            {
                RandomGenerator.GenerateVector3(scaleOffset, scaleWidth, scaleSeed, scaling.Buffer, 0, scaling.SliceCount);
            }
            else
            {
                // Uniform mode still draws full vectors, then copies each X into all three axes so
                // every element scales evenly.
                RandomGenerator.GenerateVector3(scaleOffset, scaleWidth, scaleSeed, scaling.Buffer, 0, scaling.SliceCount);
                for (int i = 0; i < scaling.SliceCount; i++)
                {
                    scaling[i] = new Vector3(scaling[i].X);
                }
            }

            // The matrix count equals the position count, and rotation and scaling are read at the
            // same index i.
            data.SliceCount = position.SliceCount;
            for (int i = 0; i < data.SliceCount; i++)
            {
                // Yaw takes the Y angle, pitch X and roll Z, each converted from degrees to
                // radians.
                var rot = Matrix.RotationYawPitchRoll(rotation[i].Y * ConstsF.DegreesToRadians, rotation[i].X * ConstsF.DegreesToRadians, rotation[i].Z * ConstsF.DegreesToRadians);
                var transl = Matrix.Translation(position[i]);
                var scale = Matrix.Scaling(scaling[i]);
                // In SharpDX's row-vector convention this product scales first, then rotates, then
                // translates.
                data[i] = scale * rot * transl;

                // Transposing, which is on by default, swaps the rows and columns of each finished
                // matrix.
                if (transpose)
                {
                    data[i] = Matrix.Transpose(data[i]);
                }
            }

            return data;
        }

        public enum Distribution
        {
            Random,
            Disc
        }

        public enum DiscKind
        {
            Circle,
            Rectangle,
        }

        public enum ScaleRandomizeMode
        {
            Uniform,
            PerAxis
        }

        private Spread<Matrix> data = new Spread<Matrix>();
        private Spread<Vector3> position = new Spread<Vector3>();
        private Spread<Vector3> rotation = new Spread<Vector3>();
        private Spread<Vector3> scaling = new Spread<Vector3>();
    }
}

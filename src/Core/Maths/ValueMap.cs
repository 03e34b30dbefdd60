using System;
using System.Linq;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public static class ValueMap
    {
        /// <summary>
        /// The plain float comparisons here give the lower and upper output bound even when the
        /// output range is reversed.
        /// </summary>
        static float Min(float a, float b)
        {
            return (float)(a < b ? a : b);
        }

        static float Max(float a, float b)
        {
            return (float)(a > b ? a : b);
        }

        /// <summary>
        /// Maps a value from one range to another clamping at output range bounds
        /// </summary>
        public static float MapClamp(float input, float inputMin, float inputMax, float outputMin, float outputMax)
        {
            float outputValue;
            // A zero-width input range yields 0 rather than dividing by zero; the output range is
            // ignored in that case.
            if ((inputMax - inputMin) == 0)
            {
                outputValue = 0;
            }
            else
            {
                float range = inputMax - inputMin;
                float percent = (input - inputMin) / range;
                outputValue = outputMin + percent * (outputMax - outputMin);

                // Clamping uses the ordered bounds so a reversed output range, e.g. 10 to 0, still
                // clamps to 0..10.
                float minValue = Min(outputMin, outputMax);
                float maxValue = Max(outputMin, outputMax);
                outputValue = MathUtil.Clamp(outputValue, minValue, maxValue);
            }
            return outputValue;
        }

        /// <summary>
        /// Maps a value from one range to another
        /// </summary>
        public static float MapFloat(float input, float inputMin, float inputMax, float outputMin, float outputMax)
        {
            float outputValue;
            // A zero-width input range yields 0; otherwise the result is unclamped and
            // extrapolates, e.g. input 2 in 0..1 to 0..10 gives 20.
            if ((inputMax - inputMin) == 0)
            {
                outputValue = 0;
            }
            else
            {
                float range = inputMax - inputMin;
                float percent = (input - inputMin) / range;
                outputValue = outputMin + percent * (outputMax - outputMin);
            }
            return outputValue;
        }

        /// <summary>
        /// Maps a value from one range to another wrapping around at range bounds
        /// </summary>
        public static float MapWrap(float input, float inputMin, float inputMax, float outputMin, float outputMax)
        {
            float outputValue;
            if ((inputMax - inputMin) == 0)
            {
                outputValue = 0;
            }
            else
            {
                float range = inputMax - inputMin;
                float percent = (input - inputMin) / range;
                // Removing the whole-number part keeps the fraction in 0..1, also for negative
                // input: percent -0.25 floors to -1 and becomes 0.75.
                int iteration = (int)Math.Floor(percent);
                percent -= iteration;
                outputValue = outputMin + percent * (outputMax - outputMin);
            }
            return outputValue;
        }

        /// <summary>
        /// Maps a value from one range to another mirroring at range bounds
        /// </summary>
        public static float MapMirror(float input, float inputMin, float inputMax, float outputMin, float outputMax)
        {
            float outputValue;
            if ((inputMax - inputMin) == 0)
            {
                outputValue = 0;
            }
            else
            {
                float range = inputMax - inputMin;
                float percent = (input - inputMin) / range;
                int iteration = (int)Math.Floor(percent);
                // Rounding down to an even period makes the fraction 0..2, where 1..2 is the
                // mirrored half.
                iteration -= (iteration & 1);  // make it an even number
                percent -= iteration;
                // Folds the second half back: percent 1.25 becomes 0.75, so the output runs back
                // toward outputMin.
                if (percent > 1) percent = 2 - percent;
                outputValue = outputMin + percent * (outputMax - outputMin);
            }
            return outputValue;
        }

        /// <summary>
        /// Maps a vector's X and Y from one rectangle space to another
        /// </summary>
        /// <param name="inputRect">Input rectangle space</param>
        /// <param name="outputRect">Output rectangle space</param>
        /// <returns>Mapped vector</returns>
        public static Vector2 MapRectangleInvertY(Vector2 input, ref RectangleF inputRect, ref RectangleF outputRect)
        {
            // Input bottom maps to output top, flipping Y between a bottom-up space and a top-down
            // space; both axes are clamped.
            return new Vector2(
                MapClamp(input.X, inputRect.Left, inputRect.Right, outputRect.Left, outputRect.Right),
                MapClamp(input.Y, inputRect.Bottom, inputRect.Top, outputRect.Top, outputRect.Bottom)
            );
        }

        /// <summary>
        /// Maps a vector's X and Y from one rectangle space to another with no clamp
        /// </summary>
        /// <param name="inputRect">Input rectangle space</param>
        /// <param name="outputRect">Output rectangle space</param>
        /// <returns>Mapped vector</returns>
        public static Vector2 MapRectangleInvertY_Float(Vector2 input, ref RectangleF inputRect, ref RectangleF outputRect)
        {
            return new Vector2(
                MapFloat(input.X, inputRect.Left, inputRect.Right, outputRect.Left, outputRect.Right),
                MapFloat(input.Y, inputRect.Bottom, inputRect.Top, outputRect.Top, outputRect.Bottom)
            );
        }

        /// <summary>
        /// Maps a vector from (-1,1) screen-space to a viewport
        /// </summary>
        /// <param name="viewport">The target view port</param>
        /// <returns>The mapped vector</returns>
        /// <remarks>Typically the source is either clip-space or NDC</remarks>
        public static Vector2 ScreenToViewport(ref Vector2 position, ref RectangleF viewport)
        {
            // Map from +/-1 to viewport coordinates
            float vpX = MapFloat(position.X, -1.0f, +1.0f, viewport.Left, viewport.Right);
            // Screen +1 is the top, so Y is flipped; for example (0,0) lands at the center of the
            // viewport.
            float vpY = MapFloat(position.Y, +1.0f, -1.0f, viewport.Top, viewport.Bottom);

            return new Vector2(vpX, vpY);
        }

        /// <summary>
        /// Returns the world scale that makes the given direction appear pixelSize pixels long on
        /// screen, measured from the projected origin.
        /// </summary>
        public static float ScaleToViewport(ref Vector3 direction, ref Matrix viewProjection, ref RectangleF viewport, float pixelSize)
        {
            // on screen pos origin
            Vector3 screenCenter = Vector3.TransformCoordinate(Vector3.Zero, viewProjection);
            Vector3 screenDirection = Vector3.TransformCoordinate(direction, viewProjection);

            var screenCenter2 = new Vector2(screenCenter.X, screenCenter.Y);
            var screenDirection2 = new Vector2(screenDirection.X, screenDirection.Y);
            Vector2 viewPortCenter = ScreenToViewport(ref screenCenter2, ref viewport);
            Vector2 viewPortDirection = ScreenToViewport(ref screenDirection2, ref viewport);

            viewPortDirection -= viewPortCenter;
            float pixelDistance = viewPortDirection.Length();

            // When the direction projects to no length, 0 is returned instead of dividing by zero.
            return (pixelDistance == 0) ? 0 : (pixelSize / pixelDistance);
        }

        /// <summary>
        /// Maps float x between four points x and y using bilinear interpolation
        /// </summary>
        /// <param name="p_topleft">value at (0, 0) position</param>
        /// <param name="p_topright">value at (1, 0) position</param>
        /// <param name="p_bottomleft">value at (0, 1) position</param>
        /// <param name="p_bottomright">value at (1, 1) position</param>
        /// <param name="p_amtx">amount along x axis</param>
        /// <param name="p_amty">amount along y axis</param>
        public static float BiLerp(float p_topleft, float p_topright, float p_bottomleft, float p_bottomright, float p_amtx, float p_amty)
        {
            return MathUtil.Lerp(
                        MathUtil.Lerp(p_topleft, p_topright, p_amtx), 
                        MathUtil.Lerp(p_bottomleft, p_bottomright, p_amtx), 
                        p_amty);
        }

        /// <summary>
        /// Maps Vector x between four points x and y using bilinear interpolation
        /// </summary>
        /// <param name="p_topleft">value at (0, 0) position</param>
        /// <param name="p_topright">value at (1, 0) position</param>
        /// <param name="p_bottomleft">value at (0, 1) position</param>
        /// <param name="p_bottomright">value at (1, 1) position</param>
        /// <param name="p_amt">amount along both axes</param>
        public static Vector2 BiLerp(Vector2 p_topleft, Vector2 p_topright, Vector2 p_bottomleft, Vector2 p_bottomright, Vector2 p_amt)
        {
            float x = ValueMap.BiLerp(p_topleft.X, p_topright.X, p_bottomleft.X, p_bottomright.X, p_amt.X, p_amt.Y);
            float y = ValueMap.BiLerp(p_topleft.Y, p_topright.Y, p_bottomleft.Y, p_bottomright.Y, p_amt.X, p_amt.Y);

            return new Vector2(x, y);
        }
    }
}

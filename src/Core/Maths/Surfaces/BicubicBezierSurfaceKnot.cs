/*
 * Holds one patch corner: its position, texture coordinate, interpolation mode and four handles
 * stored as offsets from the position.
 */
using SharpDX;

namespace SeldaVik.Core.Maths.Surfaces
{
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public struct BicubicBezierSurfaceKnot
    {
        public Vector2 Position;
        public Vector2 TextureCoordinate;

        public Vector2 LeftHandle;
        public Vector2 RightHandle;
        public Vector2 TopHandle;
        public Vector2 BottomHandle;

        public ControlPointInterpolationMode InterpolationMode;
        
        public Vector2[] AbsoluteHandlePositions
        {
            get
            {
                // Builds a new array on every call, in the order left, right, top, bottom, with
                // each handle added to Position.
                Vector2[] absoluteHandles = new Vector2[4] { 
                    Position + LeftHandle, 
                    Position + RightHandle,
                    Position + TopHandle, 
                    Position + BottomHandle 
                };
                return absoluteHandles;
            }
        }

        public void SetHandlePosition(HandleDirection direction, Vector2 position)
        {
            // The position argument is stored as given, as an offset rather than an absolute
            // point. A direction matching none of the four leaves every handle unchanged. As a
            // struct method, it changes only the copy it is called on.
            if (direction == HandleDirection.Bottom)
            {
                BottomHandle = position;
            }

            if (direction == HandleDirection.Left)
            {
                LeftHandle = position;
            }

            if (direction == HandleDirection.Right)
            {
                RightHandle = position;
            }

            if (direction == HandleDirection.Top)
            {
                TopHandle = position;
            }
        }
    }
}

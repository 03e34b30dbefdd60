using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths
{
    [ComVisible(false)]
    public static class ConstsF
    {
        /// <summary>
        /// The float constant rounds to about 3.1415927.
        /// </summary>
        public const float PI = 3.1415926535897931f;
        public const float TwoPI = 6.283185307179586f;
        /// <summary>
        /// Reciprocal of TwoPI, about 0.159155, for multiplying instead of dividing.
        /// </summary>
        public const float InvTwoPI = (1f / TwoPI);

        /// <summary>
        /// Half of PI.
        /// </summary>
        public const float HalfPI = 1.570796326794897f;

        /// <summary>
        /// 1 degree equals 1/360 revolution (rev) or 2*PI/360 rad.
        /// </summary>
        public const float DegreesToRadians = 0.0174533f;

        /// <summary>
        /// 1 rev equals 2*PI rad or 360 degree.
        /// </summary>
        public const float RadiansToDegrees = 57.2958f;
                                            
        /// <summary>
        /// Multiply revolutions to get degrees: 0.25 rev times 360 is 90 degrees.
        /// </summary>
        public const float RevolutionsToDegrees = 360f;

        /// <summary>
        /// Multiply degrees to get revolutions: 90 times 1/360 is 0.25.
        /// </summary>
        public const float DegreesToRevolutions = 1f / 360f;
    }
}

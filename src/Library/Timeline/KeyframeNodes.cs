#region Using Directives

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

#endregion Using Directives

namespace SeldaVik.Library.Timeline
{
    /// <summary>
    /// Basic nodes for keyframes.
    /// </summary>
    [FunctionLibrary("Keyframes")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class KeyframeNodes
    {
        /// <summary>
        /// Splits a bezier keyframe into its time and value.
        /// </summary>
        /// <param name="input">The keyframe to split.</param>
        /// <param name="time">The time of the keyframe, 0 if there is none.</param>
        /// <param name="value">The value of the keyframe, 0 if there is none.</param>
        [Metadata("flt.library.base.timeliner.bezierkeyframe.split", "SplitBezierKeyframe", "Timeline", SubCategory = "", Author="daldetro")]
        [Slicewise(false)]
        [Operator(false)]        
        public static void Split(FloatBezierKeyframe input, out float time, out float value)
        {
            // A null keyframe yields 0 for both outputs instead of throwing.
            if (input != null){
                time = input.Time;
                value = input.Value;
            }else{
                time = 0;
                value = 0;
            }
        }

    }
}

using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [ComVisible(false)]
    public class BoolTimeAnimations
    {
        /// <summary>
        /// The previous time starts at 0, so the first closed frame's delta is the whole time
        /// value.
        /// </summary>
        float lastTime;
        bool isOpened;
        float openTime;

        /// <summary>
        /// Gate, keeps value open for a certain time
        /// </summary>
        /// <param name="time">Time input</param>
        /// <param name="open">Opens the gate</param>
        /// <param name="keepTime">Time to keep gate open</param>
        /// <param name="keepOpen">Keep the gate open if the gate is set to open before gate closes</param>
        /// <param name="reset">Resets this node</param>
        /// <returns>Returns true if gate is open</returns>
        [Operator]
        [Slicewise(false)]
        [Metadata("flt.library.base.animation.gate", "Gate", "Animation",
            Author = "Seldavik",
            Help = "Gate, keeps value open for a certaint time")]
        public bool Gate(
            [Time]float time,
            [BoolBehaviour(BoolBehaviour.Bang)] bool open,
            float keepTime = 2.0f,
            bool keepOpen = true,
            [BoolBehaviour(BoolBehaviour.Bang)] bool reset = false)
        {
            if (reset)
            {
                isOpened = false;
                openTime = 0.0f;
            }

            if (open)
            {
                // With keepOpen, every open restarts the countdown, extending a gate that is
                // already open.
                if (keepOpen)
                {
                    openTime = 0.0f;
                    isOpened = true;

                }
                else if (!isOpened) // if isn't opened (will keep gate closed until gate is closed at certain duration)
                {
                    openTime = 0.0f;
                    isOpened = true;
                }
            }
            else
            {
                // Elapsed time accumulates only on frames without an open pulse; a time that goes
                // backwards makes the delta negative and lengthens the gate.
                var deltaTime = time - lastTime;
                openTime += deltaTime;

                // Strictly greater than, so with keepTime 2 the gate closes on the first frame
                // where more than 2 units have passed since the open.
                if (isOpened && (openTime > keepTime))
                {
                    isOpened = false;
                }
            }

            // The time is stored on every path, so an open frame also sets the base for the next
            // delta.
            lastTime = time;
            return isOpened;
        }
    }
}

using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [ComVisible(false)]
    public class BoolAnimations
    {
        /// <summary>
        /// One state field is shared by OneOff, Toggle and UpDown, so using several of them on the
        /// same instance makes them interfere.
        /// </summary>
        bool state;

        /// <summary>
        /// One off trigger, stays true when set until reset
        /// </summary>
        /// <param name="set">Sets state to true</param>
        /// <param name="reset">Sets the state to false and wait for another set</param>
        /// <param name="output">Our current state</param>
        /// <param name="invOutput">Our inverse current state</param>
        [Operator]
        [Slicewise(false)]
        [Metadata("flt.library.base.animation.oneoff", "OneOff", "Animation",
            Author = "Seldavik",
            Help = "One off trigger, stays true when set until reset")]
        public void OneOff(
            [BoolBehaviour(BoolBehaviour.Bang)] bool set,
            [BoolBehaviour(BoolBehaviour.Bang)] bool reset,
            [Name("Output")] out bool output,
            [Name("Inverse Output")] out bool invOutput)
        {
            // Set is checked before reset, so when both arrive in one frame reset wins and the
            // output is false.
            if (set)
            {
                state = true;
            }

            if (reset)
            {
                state = false;
            }

            output = state;
            invOutput = !state;
        }

        /// <summary>
        /// Toggles state when set is true
        /// </summary>
        /// <param name="set">Toggles the state</param>
        /// <param name="reset">Sets the state to false and wait for another set</param>
        /// <param name="output">Our current state</param>
        /// <param name="invOutput">Our inverse current state</param>
        [Operator]
        [Slicewise(false)]
        [Metadata("flt.library.base.animation.toggle", "Toggle", "Animation",
            Author = "Seldavik",
            Help = "Toggles state when set is true")]
        public void Toggle(
            [BoolBehaviour(BoolBehaviour.Bang)] bool set,
            [BoolBehaviour(BoolBehaviour.Bang)] bool reset,
            [Name("Output")] out bool output,
            [Name("Inverse Output")] out bool invOutput)
        {
            // Reset is applied after the toggle, so set and reset in the same frame always leave
            // the state false.
            if (set)
            {
                state = !state;
            }

            if (reset)
            {
                state = false;
            }

            output = state;
            invOutput = !state;
        }

        /// <summary>
        /// Toggles state when we go up and down
        /// </summary>
        /// <param name="input">Input bool</param>
        /// <param name="up">Gets triggered when input goes up</param>
        /// <param name="down">Gets triggered when input goes down</param>
        [Operator]
        [Slicewise(false)]
        [Metadata("flt.library.base.animation.updown", "UpDown", "Animation",
            Author = "Seldavik",
            Help = "Toggles state when we go up and down")]
        public void UpDown([BoolBehaviour(BoolBehaviour.Bang)] bool input, out bool up, out bool down)
        {
            // Both outputs start false, so each is true only on the frame the input changes.
            up = false;
            down = false;

            // The state starts false, so an input that is true on the first frame reports up.
            if (state != input)
            {
                if (input)
                {
                    up = true;
                }
                else
                {
                    down = true;
                }
            }

            // The current input is stored so the next call can detect an edge against it.
            state = input;
        }

        /// <summary>
        /// Starts true so that the first evaluation fires, whatever the value of force.
        /// </summary>
        bool first = true;

        /// <summary>
        /// Triggered once on the first frame
        /// </summary>
        /// <param name="force">Forces a trigger</param>
        /// <returns>Returns true when on open</returns>
        [Operator]
        [Slicewise(false)]
        [Metadata("flt.library.base.animation.firstframe", "FirstFrame", "Animation",
            Author = "Seldavik",
            Help = "Triggered once on open")]
        public bool FirstFrame([BoolBehaviour(BoolBehaviour.Bang)] bool force)
        {
            if (first)
            {
                first = false;
                return true;
            }

            // After the first frame only force produces true.
            return force;
        }
    }
}

/*
 * Evaluates a periodic function at a single input: a sine, a cosine, or a square wave taking the
 * sign of either.
 */
namespace SeldaVik.Library.Maths
{
    using System;
    using System.Runtime.InteropServices;
	using SeldaVik.Core.Attributes;
	using SeldaVik.Runtime.Attributes;

    //the actual node
    [FunctionLibrary("Waves")]
    [ComVisible(false)]
    public static class Waves
    {
        public enum WaveType
        {
            Sine,
            Cosine,
            SquareSine,
            SquareCosine
        }

        [Metadata("flt.library.base.waves", "Wave", "Value",
            Author = "Seldavik",
            Help = "Gets waveform value for a specific input")]
        [Slicewise(false)]
        [Operator(false)]
        public static float Wave(float input, float frequency = 1f, float phase = 0f,WaveType waveType=WaveType.Sine)
        {
            // The input is scaled before the phase is added, so the phase is in radians of the
            // scaled argument; input 0.5, frequency 2 and phase 0.25 evaluate at 1.25.
            input *= frequency;
            input += phase;
            // The square variants test for strictly positive values, so wherever the sine or
            // cosine is exactly 0 they return -1.
            if(waveType==WaveType.Sine)
            return (float)Math.Sin(input);
            else if(waveType==WaveType.Cosine)
            return (float)Math.Cos(input);
            
			else if(waveType==WaveType.SquareSine)
            return ((float)Math.Sin(input) > 0) ?1f:-1f;
            
			else
            return ((float)Math.Cos(input) > 0) ?1f:-1f;
        }
    }
}

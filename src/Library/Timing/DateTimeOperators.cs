/*
 * Two stateless libraries of date and time operators built on System.DateTime and System.TimeSpan.
 * DateTimeOperators reads the local clock and derives the weekday and leap-year status from a
 * date. TimespanOperators builds, splits, converts and adds or subtracts TimeSpan values. It also
 * tests where a current time falls relative to a start–end window or a single reference time.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Timing
{
	/// <summary>
	/// This library can be referenced via flt.library dll and contains nodes to handle date and timespan arithmetic.
	/// </summary>
	[FunctionLibrary("Datetime")]
	[ComVisible(false)]
	public static class DateTimeOperators
	{
		/// <summary>
		/// Local time including the time of day. Today below returns the same date at midnight.
		/// </summary>
		[Metadata("flt.library.datetime.now",
		          "Now", "Date",
		          Author="Seldavik")]
		[Operator]
		public static DateTime Now()
		{ return DateTime.Now; }

		[Metadata("flt.library.datetime.today",
		          "Today", "Date",
		          Author="Seldavik")]
		[Operator]
		public static DateTime Today()
		{
			return DateTime.Today;
		}
		
		[Metadata("flt.library.datetime.dayofweek", "DayOfWeek", "Date",
		          Author="Seldavik")]
		[Operator(false),
		 Slicewise(false)]
		public static DayOfWeek DOW(DateTime date)
		{
			return date.DayOfWeek;
		}

		[Metadata("flt.library.datetime.isleapyear", "IsLeapYear", "Date",
		          Author="Seldavik")]
		[Operator(false),
		 Slicewise(false)]
		public static bool IsLeapYear(DateTime date)
		{
			// Only the year is used. 2024 gives true; 1900 gives false, because it divides by 100
			// but not by 400.
			return DateTime.IsLeapYear(date.Year);
		}
	}
	
	[FunctionLibrary("TimeSpan")]
	[ComVisible(false)]
	public static class TimespanOperators
	{
		[Metadata("flt.library.timing.timespan.create",
				  "TimeSpan", "Create", Author="Seldavik")]
		[Slicewise(false)]
		[Operator]
		public static TimeSpan CreateTimeSpan(int days, int hours, int minutes, int seconds, int milliseconds)
		{
			// Components outside their usual range are normalized: 0 days and 25 hours gives 1 day
			// 1 hour. A total beyond the TimeSpan range throws ArgumentOutOfRangeException.
			return new TimeSpan(days, hours, minutes, seconds, milliseconds);
		}
		
		[Metadata("flt.library.timing.timespan.split", "TimeSpan", "Split", Author="Seldavik")]
		[Slicewise(false)]
		[Operator]
		public static void SplitTimespan(TimeSpan Input, 
		                                 out int Days,
		                                 out int Hours,
		                                 out int Minutes,
		                                 out int Seconds,
		                                 out int Milliseconds)
		{
			// These are the component parts, not totals: 90 minutes gives Hours 1 and Minutes 30.
			// For a negative span, every component is negative.
			Days = Input.Days;
			Hours = Input.Hours;
			Minutes = Input.Minutes;
			Seconds = Input.Seconds;
			Milliseconds = Input.Milliseconds;
		}

		[Metadata("flt.library.timing.timespan.totalmilliseconds",
				  "TotalMilliseconds", 
				  "TimeSpan",
				  SubCategory="",
		          Author="Seldavik")]
		[Slicewise(false)]
		[Operator]
		public static float TotalMilliSeconds(TimeSpan input)
		{ return (float)input.TotalMilliseconds; }

		[Metadata("flt.library.timing.timespan.totalseconds",
				  "TotalSeconds", 
				  "TimeSpan",
				  SubCategory="",
		          Author="Seldavik")]
		[Slicewise(false)]
		[Operator]
		public static float TotalSeconds(TimeSpan input)
		{ return (float)input.TotalSeconds; }

		[Metadata("flt.library.timing.timespan.add",
				  "+", "TimeSpan", SubCategory = "",
		          Author = "Seldavik")]
		[Slicewise(false)]
		[Operator]
		public static TimeSpan AddTimespan(TimeSpan input1, TimeSpan input2)
		{ return input1 + input2; }

		[Metadata("flt.library.timing.timespan.subtract",
		          "-", "TimeSpan", SubCategory = "",
		          Author = "Seldavik")]
		[Slicewise(false)]
		[Operator]
		public static TimeSpan SubtractTimespan(TimeSpan input1, TimeSpan input2)
		{ return input1 - input2; }

		[Metadata("flt.library.timing.timespan.between", "Between", "TimeSpan", SubCategory = "",
		          Author = "Seldavik")]
		[Slicewise(false)]
		[Operator]
		public static void BetweenTimeSpan(
			TimeSpan current,
			TimeSpan startTime, 
			TimeSpan endTime, 
			out bool output, 
			out TimeSpan elapsed,
			out float progress)
		{
			// Before the window: the output is false, elapsed is zero and progress is 0.
			if (current < startTime)
			{
				elapsed = new TimeSpan(0);
				progress = 0;
				output = false;
				return;
			}
				
			// After the window: the output is false, elapsed is clamped to the full window length
			// and progress is 1.
			if (current > endTime)
			{
				elapsed = endTime - startTime;
				progress = 1;
				output = false;
				return;
			}
			
			// Both ends count as inside. For example, start 10 s, end 20 s and current 15 s give
			// output true, elapsed 5 s and progress 0.5.
			output = true;
			elapsed = current - startTime;
			progress = Core.Maths.ValueMap.MapClamp((float)current.TotalMilliseconds,
			                                        (float)startTime.TotalMilliseconds,
			                                        (float)endTime.TotalMilliseconds,
			                                        0, 1);
			
		}	

		[Metadata("flt.library.timing.timespan.crossover", "CrossOver", "TimeSpan", SubCategory = "",
		          Author = "Seldavik")]
		[Slicewise(false)]
		[Operator]
		public static void Crossover(TimeSpan current, TimeSpan reference, out bool crossed, out TimeSpan overtime)
		{
			// Crossed is true only when current is strictly after reference. A current of 12 s
			// against a reference of 10 s gives overtime 2 s. Equal times give false and zero
			// overtime.
			var delta = current - reference;
			
			crossed = delta.TotalMilliseconds > 0;
			overtime = crossed ? delta : new TimeSpan(0);
		}	
	}
}

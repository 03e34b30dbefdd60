/*
 * Compiles and evaluates a text expression as a double with the System.Math members available,
 * then narrows it to float.
 */
using System;
using System.Runtime.InteropServices;
using Flee.PublicTypes;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class ValueExpressionBuilder
	{
		public static bool TryGetValue (string text, out float value)
		{
			double v;
			bool  result;

			try
			{
				ExpressionContext context = new ExpressionContext();
				context.Imports.AddType(typeof(Math));

				// Compile the expression
				IGenericExpression<double> e = context.CompileGeneric<double>(text);
				
				v = e.Evaluate();
				
				value = (float)v;
				result = true;
			}
			catch
			{
				// Any compile or evaluation failure is swallowed, returning false with value 0.
				value = 0;
				result = false;
			}
			
			return result;
		}
	}
}

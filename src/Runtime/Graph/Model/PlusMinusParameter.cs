/*
 * Steps an integer node parameter up or down by one, and honours the parameter's bounds when it
 * also implements ILimit<int>. A null parameter, as produced by Null, makes both operations do
 * nothing.
 */
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;

namespace SeldaVik.Runtime.Graph.Model
{
    [ComVisible(false)]
    public class PlusMinusParameter
    {
        INodeParameter<int> plusMinusParam;
        ILimit<int> pmLimit;

        /// <summary>
        /// defines whether a certain node parameter supports parameter incrementation/decrementation.
        /// </summary>
        public PlusMinusParameter( INodeParameter<int> parameter )
        {
            plusMinusParam = parameter;
            if (parameter is ILimit<int>)
                pmLimit = (ILimit<int>)parameter;
        }

        public void Increment()
        {
            if (plusMinusParam !=null)
                if (pmLimit != null)
                {
                    // Example: with MaximumValue 5, a value of 4 becomes 5 while a value of 5
                    // stays 5; without limits the value always changes.
                    if (plusMinusParam.Value + 1 <= pmLimit.MaximumValue) { plusMinusParam.Value++;}
                }
                else {plusMinusParam.Value++;}
        }

        public void Decrement()
        {
            if (plusMinusParam != null)
                if (pmLimit != null)
                {
                    // The lower bound is checked the same way, so with MinimumValue 0 a value of 0
                    // is left unchanged.
                    if (plusMinusParam.Value - 1 >= pmLimit.MinimumValue) { plusMinusParam.Value--; }
                }
                else {plusMinusParam.Value--;}
        }

        /// <summary>
        /// Returns a new inert instance on each access rather than a shared one.
        /// </summary>
        public static PlusMinusParameter Null { get { return new PlusMinusParameter(null); } }
    }
}

/*
 * Subscribes one action to the ValueChanged event of every given parameter, forwarding the sender
 * and arguments unchanged.
 */
using System;
using SeldaVik.Core.IO;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [ComVisible(false)]
    public static class ParameterUtilities
    {
        public static void AttachChangedDelegate(Action<object, EventArgs> eventAction, params IParameter[] parameters)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                var param = parameters[i];
                // Each subscription is a separate lambda, so passing eventAction to -= cannot
                // remove it.
                param.ValueChanged += (sender, args) =>
                {
                    eventAction(sender, args);
                };
            }
        }
    }
}

/*
 * Offers a pass-through converter for any type pair where to.IsCastable(from) holds, so the value
 * object is handed on unchanged and only its static type changes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class CastableConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return to.IsCastable(from);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            // The guard stops a converter from being built for a pair that CanConvert rejects.
            if (!this.CanConvert(from, to)) throw new InvalidOperationException("This converter cannot be created for those types, CanConvert should be called first.");
            return new PassConverter("Cast converter", false);
        }
    }
}

/*
 * Marks a class or method, once each, with optional argument names and, through the first
 * constructor, a constraint provider type. Both constructors reject a null array, so
 * OptionalArgument is never null. The string-only constructor leaves ConstraintProviderType null.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class OpenGenericAttribute : Attribute
    {
        private readonly Type constraintProviderType;
        private readonly string[] optionalArguments;

        public Type ConstraintProviderType { get { return constraintProviderType; } }
        public string[] OptionalArgument { get { return optionalArguments; } }

        public OpenGenericAttribute(Type constraintProviderType, params string[] optionalArguments)
        {
            // Null only reaches this point if null is passed explicitly for the params array;
            // leaving the arguments out gives an empty array.
            if (optionalArguments == null)
                throw new ArgumentNullException("optionalArguments");

            this.constraintProviderType = constraintProviderType;
            this.optionalArguments = optionalArguments;
        }

        public OpenGenericAttribute(params string[] optionalArguments)
        {
            if (optionalArguments == null)
                throw new ArgumentNullException("optionalArguments");

            this.optionalArguments = optionalArguments;
        }
    }
}

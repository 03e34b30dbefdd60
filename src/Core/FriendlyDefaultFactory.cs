/*
 * Looks up a default value for a type by asking an ordered list of providers. The first provider
 * that has a factory for the type supplies the value, and Null gives a factory with no providers.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class FriendlyDefaultFactory
    {
        public FriendlyDefaultFactory(IReadOnlyList<IFriendlyDefaultProvider> defaultProviders)
        {
            if (defaultProviders == null) 
            {
                throw new ArgumentNullException("defaultProviders");
            }

            this.defaultProviders = defaultProviders;
        }

        public bool TryGetDefault(Type t, out object defaultValue)
        {
            // Order matters: for a type served by two providers, the one earlier in the list wins
            // and later ones are not asked.
            for (int i = 0; i < defaultProviders.Count; i++)
            {
                Func<object> provider;
                if (defaultProviders[i].TryGetProvider(t, out provider))
                {
                    // The provider function runs on each lookup, so each call may return a fresh
                    // object.
                    defaultValue = provider();
                    return true;
                }
            }
            defaultValue = null;
            return false;
        }

        public static FriendlyDefaultFactory Null
        {
            get
            {
                // A new instance on each access; with the empty list, TryGetDefault returns false
                // and null for any type.
                return new FriendlyDefaultFactory(Array.Empty<IFriendlyDefaultProvider>());
            }
        }

        private IReadOnlyList<IFriendlyDefaultProvider> defaultProviders;
    }
}

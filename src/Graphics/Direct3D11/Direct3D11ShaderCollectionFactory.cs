/*
 * Hands out shader collection objects whose shader fields are filled in by the graphics device,
 * and decides per request whether a collection is shared or built fresh. CreateShaderCollection
 * takes the storage preference from its argument, or else from the type's
 * ShaderCollectionAttribute, and combines it with the factory's own storage mode. Shared
 * collections are cached by type in sharedCollections, while isolated ones belong to the caller.
 * Release disposes only collections whose type has no shared entry, and Dispose disposes the
 * cached shared ones.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using System;
    using System.Collections.Generic;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class Direct3D11ShaderCollectionFactory : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly ShaderCollectionFactoryStorage storage;
        /// <summary>
        /// Cache of shared collections keyed by the generic type argument, so this factory holds at
        /// most one shared instance per type.
        /// </summary>
        private Dictionary<Type, object> sharedCollections = new Dictionary<Type, object>();

        public Direct3D11ShaderCollectionFactory(Direct3D11GraphicsDevice graphicsDevice, ShaderCollectionFactoryStorage storage)
        {
            this.graphicsDevice = graphicsDevice;
            this.storage = storage;
        }

        public T CreateShaderCollection<T>(Func<T> collectionContructor, SchaderCollectionStorage collectionStorage = SchaderCollectionStorage.Default)
        {
            // Only an explicit Default looks at the attribute. The first ShaderCollectionAttribute
            // declared directly on T replaces it, and inherited ones are not read. Without an
            // attribute the value stays Default, which is shared only under the ForceShared or
            // Shared factory modes.
            if (collectionStorage == SchaderCollectionStorage.Default)
            {
                var attr = typeof(T).GetCustomAttributes(typeof(ShaderCollectionAttribute), false);
                if (attr.Length > 0)
                {
                    collectionStorage = ((ShaderCollectionAttribute)attr[0]).Storage;
                }
            }

            bool sharedCollection = false;

            // The factory-wide storage mode decides together with the collection's preference:
            // ForceShared ignores the preference, Isolated shares only on PreferShared, Shared
            // shares unless PreferIsolated. Any other factory mode leaves the collection isolated.
            if (storage == ShaderCollectionFactoryStorage.ForceShared)
            {
                sharedCollection = true;
            }
            else if (storage == ShaderCollectionFactoryStorage.Isolated)
            {
                sharedCollection = collectionStorage == SchaderCollectionStorage.PreferShared;
            }
            else if (storage == ShaderCollectionFactoryStorage.Shared)
            {
                sharedCollection = collectionStorage != SchaderCollectionStorage.PreferIsolated;
            }

            if (sharedCollection)
                return GetCollectionOrCreateAndRegister(collectionContructor);

            // On the isolated path a new instance is created and injected on every call, and the
            // caller is expected to hand it back to Release.
            var isolated = collectionContructor();
            graphicsDevice.InjectShaders(isolated);
            return isolated;
        }

        public T CreateShaderCollection<T>(SchaderCollectionStorage collectionStorage = SchaderCollectionStorage.Default)
            where T : new() => CreateShaderCollection<T>( () => new T(), collectionStorage);

        /// <summary>
        /// Membership is tested by the runtime type, so an isolated instance whose type also has a
        /// shared entry is not disposed here.
        /// </summary>
        public void Release(IDisposable shaderCollection)
        {
            if (!this.sharedCollections.ContainsKey(shaderCollection.GetType()))
            {
                shaderCollection.Dispose();
            }
        }

        public void Dispose()
        {
            foreach (var collection in this.sharedCollections.Values)
            {
                if (collection is IDisposable)
                    Utilities.DisposeIfNeeded(collection);
            }
        }

        private T GetCollectionOrCreateAndRegister<T>(Func<T> collectionContructor)
        {
            // The constructor runs and shaders are injected only on the first request for T. Later
            // calls return the cached instance and ignore the constructor that was passed in.
            if (!sharedCollections.ContainsKey(typeof(T)))
            {
                var instance = collectionContructor();
                graphicsDevice.InjectShaders(instance);
                sharedCollections.Add(typeof(T), instance);
            }

            return (T)sharedCollections[typeof(T)];
        }
    }
}

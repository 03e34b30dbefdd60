using System;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Applies to classes only, once per class. Inherited keeps its default of true, so derived
    /// classes see it too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ShaderCollectionAttribute : Attribute
    {
        /// <summary>
        /// Name of the collection.
        /// </summary>
        public string Name;
        /// <summary>
        /// Storage mode of the collection.
        /// </summary>
        public readonly SchaderCollectionStorage Storage;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ShaderCollectionAttribute"/> class.
        /// </summary>
        /// <param name="name">Name of the collection.</param>
        /// <param name="storage">Storage mode of the collection.</param>
        public ShaderCollectionAttribute(string name, SchaderCollectionStorage storage = SchaderCollectionStorage.Default)
        {
            // Name is a writable field, so an attribute usage can also set it as a named argument.
            // Storage can only come from the constructor.
            this.Name = name;
            this.Storage = storage;
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Scripting
{
    /// <summary>
    /// Represent a type that is a graph can be editable in an editor supporting script edition
    /// </summary>
    [ComVisible(false)]
    public class EditableGraphAttribute : Attribute
    {
        public readonly string Key;
        public readonly string TemplatePath;
        public readonly string Extension;

        /// <summary>
        /// Values are stored without checks. With no AttributeUsage, the attribute fits any target,
        /// once per target, and is inherited.
        /// </summary>
        public EditableGraphAttribute(string key, string templatePath, string extension)
        {
            this.Key = key;
            this.TemplatePath = templatePath;
            this.Extension = extension;
        }
    }
}

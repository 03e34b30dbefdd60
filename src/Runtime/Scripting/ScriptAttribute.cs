using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Scripting
{
    /// <summary>
    /// Marks a type that gives access to a script used as graph
    /// </summary>
    [ComVisible(false)]
    public class ScriptAttribute : Attribute
    {
        public readonly string Language;
        public readonly string TemplatePath;
        public readonly string Extension;

        /// <summary>
        /// Language, template path and extension are stored as given, with no null or format
        /// checks.
        /// </summary>
        public ScriptAttribute(string language, string templatePath, string extension)
        {
            this.Language = language;
            this.TemplatePath = templatePath;
            this.Extension = extension;
        }
    }
}

/*
 * Describes a file-drop handler on a class or method. AllowMultiple lets one target carry several,
 * each with a parameter name, a title, a preference for absolute paths and the accepted
 * extensions. The params array becomes AllowedExtensions without a copy, and giving no extensions
 * leaves an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class FileDropHandlerAttribute : Attribute
    {
        public readonly string Title;
        public readonly string ParameterName;
        public readonly bool PreferAbsolutePath;
        public readonly IReadOnlyList<string> AllowedExtensions;

        /// <summary>
        /// Arguments come in the order parameter name, title, flag, extensions, which differs from
        /// the order of the fields above.
        /// </summary>
        public FileDropHandlerAttribute(string parameterName, string title, bool preferAbsolutePath, params string[] allowedExtensions)
        {
            ParameterName = parameterName;
            Title = title;
            AllowedExtensions = allowedExtensions;
            PreferAbsolutePath = preferAbsolutePath;
        }
    }
}

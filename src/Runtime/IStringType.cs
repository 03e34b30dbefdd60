/*
 * Sets and reports how a string is edited, with a supplier of string-pair choices and a file
 * filter.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [ComVisible(false)] // not visible to COM components
    public interface IStringType
    {
        StringType StringType { get; }
        void SetType(StringType type);

        Func<Tuple<string,string>[]> ChoicesSelector { get; set; }
        string FileFilter { get; set; }
    }
}

/*
 * Load outcome codes in which Success is 0 and every failure kind is negative, so a result below
 * zero means failure.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
    [ComVisible(false)]
    public enum ContentItemLoadResultKind
    {
        Success = 0,
        AssetNotFound = -1,
        AssetFileNotFound = -2,
        Exception = -3,
        InvalidAssetType = -4
    }
}

/*
 * Lists the subfolders of BaseFolder in an ItemBrowser, each shown relative to that folder. Search
 * feeds the inherited DataSource with a sorted list, and Format trims each displayed path.
 * Changing BaseFolder or Recurse calls the inherited Scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharpDX;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Browse folders
    /// </summary>
    /// <see cref="T:SeldaVik.UIKit.ItemBrowser"/>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FolderBrowser : ItemBrowser
    {
        private string baseFolder;
        private bool recurse;

        public string BaseFolder
        {
            get { return baseFolder; }
            set
            {
                // Scan runs only on an actual change, so assigning the same folder again does
                // nothing.
                if (baseFolder != value)
                {
                    baseFolder = value;
                    Scan();
                }
            }
        }

        public bool Recurse
        {
            get { return recurse; }
            set
            {
                if (recurse != value)
                {
                    recurse = value;
                    Scan();
                }
            }
        }

        private string Format(string s)
        {
            // Removes every occurrence of the base folder followed by a backslash, so with base
            // "root" the entry "root\a\b" shows as "a\b".
            return s.Replace(baseFolder + "\\", "");
        }

        public FolderBrowser(int elementCount = 8)
            : base(Vector2.Zero, elementCount)
        {
            Formatter = Format;

            DataSource = Search;
        }

        private IReadOnlyList<string> Search()
        {
            var opt = SearchOption.TopDirectoryOnly;

            if (recurse)
            {
                opt = SearchOption.AllDirectories;
            }

            try
            {
                var d = new List<string>(Directory.GetDirectories(baseFolder, "*.*", opt));
                d.Sort();
                return d;
            }
            catch
            {
                // Any failure, including a null or missing folder, yields an empty list instead of
                // an exception.
                return new List<string>();
            }
        }
    }
}

/*
 * Browses the files under BaseFolder, either the top level only or every subfolder depending on
 * Recurse. It shows the paths sorted, with the base folder prefix removed. Changing either
 * property triggers a new scan.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SharpDX;

namespace SeldaVik.UIKit
{
    public class FileBrowser : ItemBrowser
    {
        string baseFolder;
        bool recurse;

        public string BaseFolder
        {
            get { return baseFolder; }
            set
            {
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
            // Removes every occurrence of the base folder followed by a backslash. For example,
            // with base root, root\sub\a.txt becomes sub\a.txt.
            return s.Replace(baseFolder + "\\", "");
        }

        private IReadOnlyList<string> Search()
        {
            System.IO.SearchOption op = System.IO.SearchOption.TopDirectoryOnly;
            if (recurse)
                op = System.IO.SearchOption.AllDirectories;

            IReadOnlyList<string> res;
            try
            {
                var fileList = new List<string>(System.IO.Directory.GetFiles(baseFolder, "*.*", op));
                fileList.Sort();
                res = fileList;
            }
            catch
            {
                // Any failure gives an empty list. This includes the null BaseFolder during
                // construction, when the DataSource assignment first scans.
                res = new string[0];
            }


            return res;
        }

        public FileBrowser(Vector2 origin, int elementCount = 8) : base(origin, elementCount)
        {
            Formatter = Format;
            DataSource = Search;
        }
    }
}

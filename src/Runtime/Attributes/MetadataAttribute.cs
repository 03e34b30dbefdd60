/*
 * Holds descriptive data for whatever it marks. A system name, a name and a category are required
 * constructor arguments; SubCategory, Author, Keywords, HeaderKey and Help are optional named
 * properties. Each optional value starts empty rather than null, and its setter throws on null, so
 * readers never see null. With no AttributeUsage, the default targets and rules apply.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)]
    public class MetadataAttribute : Attribute
    {
        public readonly string Name;
        public readonly string Category;
        public readonly string SystemName;

        public bool ShowInList;

        /// <summary>
        /// Starts as an empty string, so SubCategory reads as empty when an attribute usage leaves
        /// it out.
        /// </summary>
        string subCategory = "";
        public string SubCategory
        {
            get
            {
                return subCategory;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("SubCategory");

                subCategory = value;
            }
        }

        string author = "";
        public string Author
        {
            get
            {
                return author;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Author");

                author = value;
            }
        }

        /// <summary>
        /// Starts as an empty array; the setter stores the caller's array itself, without copying
        /// it.
        /// </summary>
        string[] keywords = new string[0];
        public string[] Keywords
        {
            get
            {
                return keywords;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Keywords");

                keywords = value;
            }
        }

        string headerKey = "";
        public string HeaderKey
        {
            get
            {
                return headerKey;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("HeaderKey");

                headerKey = value;
            }
        }

        string help = "";
        public string Help
        {
            get
            {
                return help;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Help");

                help = value;
            }
        }

        /// <summary>
        /// The parameter order is system name, name, category, but the null checks run name first.
        /// So if every argument is null, the exception reports "name".
        /// </summary>
        public MetadataAttribute(string systemName, string name, string category)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (category == null)
                throw new ArgumentNullException("category");
            if (systemName == null)
                throw new ArgumentNullException("systemName");

            Name = name;
            Category = category;
            SystemName = systemName;

            // Set here because a bool field would otherwise start false. A named argument
            // ShowInList = false still overrides it, since named arguments are applied after the
            // constructor runs.
            ShowInList = true;
        }
    }
}

/*
 * Exposes a WinForms IDataObject through IDragDropDataReader by forwarding format listing, lookup
 * and retrieval straight to it. A null data object is refused at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SeldaVik.Core.Input
{
    public class WindowsDragDropDataReader : IDragDropDataReader
    {
        private readonly IDataObject dataObject;

        public WindowsDragDropDataReader(IDataObject dataObject)
        {
            if (dataObject == null) throw new ArgumentNullException("dataObject");

            this.dataObject = dataObject;
        }

        /// <summary>
        /// GetFormats is queried on every read, so the list reflects the data object at that moment
        /// rather than a copy taken at construction.
        /// </summary>
        public IReadOnlyList<string> DataFormats { get { return dataObject.GetFormats(); } }

        public object GetData(string format)
        {
            return dataObject.GetData(format);
        }

        public bool ContainsData(string format)
        {
            return dataObject.GetDataPresent(format);
        }
    }
}

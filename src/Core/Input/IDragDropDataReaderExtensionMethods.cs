/*
 * Helpers over IDragDropDataReader that read dropped file paths stored under one fixed format
 * name, and read the data when a drag carries exactly one format.
 */
using System.Collections.Generic;

namespace SeldaVik.Core.Input
{
    public static class IDragDropDataReaderExtensionMethods
    {
        const string FILENAME = "FileNameW";

        public static IReadOnlyList<string> GetFiles(this IDragDropDataReader dataReader)
        {
            if(dataReader.ContainsData(FILENAME))
            {
                return (string[])dataReader.GetData(FILENAME);
            }

            return new string[0];
        }

        public static string GetFile(this IDragDropDataReader dataReader)
        {
            if(dataReader.ContainsData(FILENAME))
            {
                // Returns the first path when several files are dropped. An empty string means no
                // file list is present.
                return ((string[])dataReader.GetData(FILENAME))[0];
            }

            return "";
        }

        public static bool IsSingleFile(this IDragDropDataReader dataReader)
        {
            if(dataReader.ContainsData(FILENAME))
            {
                return ((string[])dataReader.GetData(FILENAME)).Length == 1;
            }

            return false;
        }

        public static bool TryGetDataWithUniqueFormat<TData>(this IDragDropDataReader dataReader, out TData data)
        {
            // With zero formats or several, the method returns false. A failed cast, such as
            // asking for a string when the single format holds a string array, also returns false,
            // with data set to default.
            if (dataReader.DataFormats.Count == 1)
            {
                try
                {
                    data = (TData)dataReader.GetData(dataReader.DataFormats[0]);
                    return true;
                }
                catch
                {
                    data = default(TData);
                    return false;
                }
            }

            data = default(TData);
            return false;
        }
    }
}

/*
 * Shared file-name helpers for the input filters: one checks a name's extension against an
 * accepted set, the other extracts the base name; both return null for a null or empty name.
 */
using System.Collections.Generic;
using System.IO;
using log4net;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters
{
    public static class InputFilterHelper
    {
        /// <summary>
        /// Null if not valid
        /// </summary>
        public static string GetExtensionIfValid(string fileName, ICollection<string> validExtensions)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                var extension = Path.GetExtension(fileName);
                // The extension keeps its leading dot and the file's own casing, so "Data.CSV"
                // gives ".CSV" if the set's comparer accepts it; a name without an extension gives
                // null.
                if (!string.IsNullOrEmpty(extension) && validExtensions.Contains(extension))
                {
                    return extension;
                }
            }
            return null;
        }

        /// <summary>
        /// Null if not valid
        /// </summary>
        public static string GetName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            // Strips the directory and only the last extension, so "dir/a.b.csv" gives "a.b".
            return Path.GetFileNameWithoutExtension(fileName);
        }
    }
}

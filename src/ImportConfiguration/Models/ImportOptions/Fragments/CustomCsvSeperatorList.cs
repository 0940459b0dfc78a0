using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// List of selected separators.
    /// </summary>
    public class CustomCsvSeperatorList : List<CustomCsvSeparator>
    {
        /// <summary>
        /// Tries to get a <see cref="char"/> separation character (eg. ',' or ';') inside the list.
        /// </summary>
        /// <param name="c">The character to look for.</param>
        /// <param name="found">Returns the found entry or null.</param>
        /// <returns>Whether the character exists or not.</returns>
        public bool TryGetSeparator(char c, out CustomCsvSeparator found)
        {
            // Returns the first entry with that character, so a duplicate character later in the
            // list is never found.
            found = this.FirstOrDefault(separator => separator.Separator == c);
            return found != null;
        }

        /// <summary>
        /// Gets a list of checked separators.
        /// </summary>
        /// <returns>A list of checked separators.</returns>
        public List<CustomCsvSeparator> GetCheckedSeparators()
        {
            // Returns a new list, so adding to or removing from the result leaves this list
            // unchanged.
            return this.FindAll(seperator => seperator.IsChecked);
        }
    }
}

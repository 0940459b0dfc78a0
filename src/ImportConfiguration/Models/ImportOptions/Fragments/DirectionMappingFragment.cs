/*
 * Holds a user-editable string-to-string direction mapping, created either empty or as a copy of
 * the given entries.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure a direction mapping.
    /// </summary>
    public class DirectionMappingFragment
    {
        public DirectionMappingFragment(IDictionary<string, string> initialEntries)
        {
            // The entries are copied, so later changes to initialEntries do not reach this
            // mapping. A null argument throws.
            CustomDirectionMapping = new Dictionary<string, string>(initialEntries);
        }

        public DirectionMappingFragment()
        {
            CustomDirectionMapping = new Dictionary<string, string>();
        }

        public Dictionary<string, string> CustomDirectionMapping { get; set; }
    }
}

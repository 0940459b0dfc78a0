/*
 * Holds the Holos Evlelix import switches, which are all true by default except
 * CreateSubpartPerLabel, and a section-name list that a helper turns into a case-insensitive set.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure the Holos Evlelix import parsing.
    /// </summary>
    public class HolosEvlelixFragment
    {
        public bool UseSpecialExtensionRule { get; set; } = true;

        public bool ApplySectionNameWhiteList { get; set; } = true;

        public List<string> SectionNameWhiteList { get; set; } = new List<string>();

        public bool CreateSubpartPerLabel { get; set; }

        public bool IgnoreMeasurementPointsWithoutCharacteristics { get; set; } = true;

    }

    public static class HolosEvlelixFragmentHelper
    {
        /// <summary>
        /// Builds a new set on each call using ordinal case-insensitive comparison, so "Top" and
        /// "TOP" collapse into one entry. A null fragment or a null list gives an empty set.
        /// </summary>
        public static HashSet<String> GetSectionNameWhiteList(this HolosEvlelixFragment fragment)
        {
            HashSet<string> whiteList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (fragment?.SectionNameWhiteList == null)
                return whiteList;

            foreach (var value in fragment.SectionNameWhiteList)
                whiteList.Add(value);

            return whiteList;
        }
    }
}

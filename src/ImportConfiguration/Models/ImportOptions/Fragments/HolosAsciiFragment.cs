/*
 * Holds Holos ASCII import settings as mappings keyed by tolerance name, and reads the nested
 * extension mapping with a per-statement lookup that falls back to a default entry.
 */
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Definitions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure the HolosAsciiFragment import parsing.
    /// </summary>
    public class HolosAsciiFragment
    {
        public HolosAsciiFragment()
        {
            CustomExtensionMapping = new InsertionOrderedDictionary<string, InsertionOrderedDictionary<string, string>>();
            // Starts with the Diameter tolerance name mapped to a null list, so values in this
            // mapping may be null.
            IgnoreCharacteristicsMapping = new InsertionOrderedDictionary<string, List<ushort>>()
            {
                {EnumHolosTolerances.Diameter.ToString(), null}
            };
        }

        public InsertionOrderedDictionary<string, InsertionOrderedDictionary<string, string>> CustomExtensionMapping { get; set; }

        public InsertionOrderedDictionary<string, List<ushort>> IgnoreCharacteristicsMapping { get; set; }
    }

    public static class HolosAsciiFragmentHelper
    {
        /// <summary>
        /// Looks up the tolerance name first, then the statement id as invariant-culture text, then
        /// the key "default". For a Diameter entry {"12":"a","default":"b"}, statement 12 gives "a"
        /// and statement 7 gives "b". A null mapping, a missing tolerance entry or a null inner
        /// mapping returns false with a null result.
        /// </summary>
        public static bool TryGetCustomExtensionMapping(this HolosAsciiFragment fragment, ushort statementId, EnumHolosTolerances toleranceType, out string result)
        {
            result = null;
            if (fragment?.CustomExtensionMapping == null)
                return false;

            if (!fragment.CustomExtensionMapping.TryGetValue(toleranceType.ToString(), out var innerDict))
                return false;

            if (innerDict == null)
                return false;

            // try to get the entry for the statement id
            if (innerDict.TryGetValue(statementId.ToString(CultureInfo.InvariantCulture), out result))
                return true;

            // try to get the default entry
            return innerDict.TryGetValue("default", out result);
        }
    }
}

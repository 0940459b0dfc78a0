/*
 * Holds the FaroTxt import settings: a header delimiter, whether parent names are prepended to
 * children, an extension mapping and whether empty sub-characteristics are allowed.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure the FaroTxt import parsing.
    /// </summary>
    public class FaroTxtFragment
    {
        /// <summary>
        /// Defaults to ':'. AllowEmptySubCharacteristics stays false.
        /// </summary>
        public char FileHeaderDelimeter { get; set; } = ':';

        public bool PrependParentCharacteristicNameOnChildren { get; set; } = true;

        public FaroTxtFragment()
        {
            CustomExtensionMapping = new InsertionOrderedDictionary<string, string>();
        }

        public InsertionOrderedDictionary<string, string> CustomExtensionMapping { get; set; }

        public bool AllowEmptySubCharacteristics { get; set; }
    }
}

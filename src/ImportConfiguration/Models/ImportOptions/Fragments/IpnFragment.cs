/*
 * Holds the IPN import settings: which data types to import or ignore and how to report them, an
 * extension mapping, and switches that filter the data.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure the IpnFragment import parsing.
    /// </summary>
    public class IpnFragment
    {
        public bool EnableDataTypeCheck { get; set; } = true;

        public InsertionOrderedSet<string> DataTypesToImport { get; set; } = new InsertionOrderedSet<string> { "AUTO" };

        public InsertionOrderedSet<string> DataTypesToIgnore { get; set; } = new InsertionOrderedSet<string> { "MAN" };

        /// <summary>
        /// Severities are stored as DataTypeSeverity names: "Info" for ignored types and "Error"
        /// for other types.
        /// </summary>
        public string OnIgnoredDataType { get; set; } = DataTypeSeverity.Info.ToString();

        public string OnOtherDataType { get; set; } = DataTypeSeverity.Error.ToString();

        public IpnFragment()
        {
            CustomExtensionMapping = new Dictionary<string, string>();
            // Set in the constructor, whereas the data-type settings use property initializers
            // that run before it. ImportOtherDataTypes stays false.
            IsDataWithHashPrefixIgnored = true;
        }

        public Dictionary<string, string> CustomExtensionMapping { get; set; }

        public bool IsDataWithHashPrefixIgnored { get; set; }

        public bool ImportOtherDataTypes { get; set; }
    }
}

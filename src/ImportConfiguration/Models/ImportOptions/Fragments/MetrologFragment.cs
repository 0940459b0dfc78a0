namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Separator settings are stored as strings and turned into enums on read, so unknown text
    /// never fails loading.
    /// </summary>
    public class MetrologFragment
    {
        /// <summary>
        /// Candidate separators tried when automatic detection is chosen; the same instance is
        /// returned each call, so callers changing it change it for this fragment.
        /// </summary>
        private readonly HashSet<string> _PossibleHeaderVariablesSeparators = new HashSet<string> { ":", "=" };
        private readonly HashSet<string> _PossibleTableColumnsSeparators = new HashSet<string> { ",", ";" };
        /// <summary>
        /// Gets or sets the separator options for header variables and table columns.
        /// </summary>
        public string HeaderVariablesSeparatorOption { get; set; } = HeaderVariablesSeparators.AutomaticDetection.ToString();
        public string TableColumnsSeparatorOption { get; set; } = TableColumnsSeparators.AutomaticDetection.ToString();

        /// <summary>
        /// Gets or sets a value indicating whether child characteristics will get prepended by their parent characteristic name.
        /// </summary>
        public bool PrependParentCharacteristicNameOnChildren { get; set; }

        /// <summary>
        /// Gets or sets the name of the characteristic where to find the nominal value.
        /// </summary>
        public string NominalValueVariable { get; set; }

        /// <summary>
        /// Gets or sets the name of the characteristic where to find the negative tolerance value.
        /// </summary>
        public string LowerAllowanceVariable { get; set; }

        /// <summary>
        /// Gets or sets the name of the characteristic where to find the positive tolerance value.
        /// </summary>
        public string UpperAllowanceVariable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an empty direction column will be accepted or not.
        /// </summary>
        public bool AllowEmptyDirectionColumn { get; set; }

        public HeaderVariablesSeparators GetHeaderVariablesSeparatorEnum()
        {
            // An unknown or null option name falls back to automatic detection.
            var result = Enum.TryParse(HeaderVariablesSeparatorOption, out HeaderVariablesSeparators type) ? type : HeaderVariablesSeparators.AutomaticDetection;
            return result;
        }

        public TableColumnsSeparators GetTableColumnsSeparatorEnum()
        {
            var tableColumnSeparator = Enum.TryParse(TableColumnsSeparatorOption, out TableColumnsSeparators type) ? type : TableColumnsSeparators.AutomaticDetection;
            return tableColumnSeparator;
        }

        public string GetHeaderVariablesSeparatorString()
        {
            switch (GetHeaderVariablesSeparatorEnum())
            {
                case HeaderVariablesSeparators.Colon:
                    return ":";
                case HeaderVariablesSeparators.EqualSign:
                    return "=";
                default:
                    // Null means automatic detection; the caller must then try the possible
                    // separators.
                    return null;
            }
        }

        public string GetTableColumnsSeparatorString()
        {
            switch (GetTableColumnsSeparatorEnum())
            {
                case TableColumnsSeparators.Comma:
                    return ",";
                case TableColumnsSeparators.Semicolon:
                    return ";";
                default:
                    // Null signals automatic detection, as for header variables.
                    return null;
            }
        }

        public HashSet<string> GetPossibleHeaderVariablesSeparators()
        {
            return _PossibleHeaderVariablesSeparators;
        }   
        
        public HashSet<string> GetPossibleTableColumnsSeparators()
        {
            return _PossibleTableColumnsSeparators;
        }
    }
}

using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules
{
    /// <summary>
    /// Describes one level of the generated part hierarchy: an expression for the part name, a
    /// fallback name and optional mappings applied to the evaluated name.
    /// </summary>
    public sealed class PathRule
    {
        public PathRule(string value, IEnumerable<ReplacementTableEntry> valueMappings = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            this.DefaultValue = string.Empty;
            this.Value = value;
            // The mappings are copied into a new list, so later changes to the caller's sequence
            // do not affect the rule; null gives an empty list.
            this.ValueMappings = valueMappings != null ? new List<ReplacementTableEntry>(valueMappings) : new List<ReplacementTableEntry>();
        }

        /// <summary>
        /// Parameterless form for deserialization; the value defaults to the expression "Part".
        /// </summary>
        public PathRule()
        : this("Part", null)
        {
        }

        /// <summary>
        /// This value is used to determine the name of the subpart.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The subpart with this name will also be created if the
        /// Value expression yields no result or empty string.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// A list of ValueMappings for the path rule.
        /// </summary>
        public List<ReplacementTableEntry> ValueMappings { get; set; }
    }
}

/*
 * Builds default options for the Weldetro transfer parser. There is a path-rule fragment, a
 * mapping fragment seeded with three entries, a Weldetro fragment and empty mandatory-field and
 * encoding fragments. The mapping entries read source keys $K4, $K2120 and $K2121 into
 * WeldetroFeatures members, cast to ushort. Dispatch routes the object to the matching Call
 * overload of an IParserOptionsDispatchTarget. All properties have public setters, so a caller or
 * loader can replace any fragment after construction, null included, which would undo the
 * constructor's defaults.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    /// <summary>
    /// Options for the WELDETRO transfer parser; all fragments are created by the constructor, so none
    /// start as null.
    /// </summary>
    public class WeldetroTransferParserOptions : ParserOptionsBase
    {
        public PathRuleFragment PathRuleFragment { get; set; }

        public MappingFragment MappingFragment { get; set; }

        public WeldetroFragment WeldetroFragment { get; set; }

        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }

        public EncodingFragment EncodingFragment { get; set; }

        public WeldetroTransferParserOptions()
        {
            PathRuleFragment = new PathRuleFragment();
            // Three default mappings: $K4 fills the Measurement's MeasurementNumber, while $K2120
            // and $K2121 fill the Characteristic's DataSetName3 and DataSetName4. Only the two
            // Characteristic entries pass the extra arguments true and "Index".
            MappingFragment = new MappingFragment(new List<MappingEntry>
            {
                new MappingEntry("Measurement", (ushort)WeldetroFeatures.MeasurementNumber, new MappingValue("$K4", null)),
                new MappingEntry("Characteristic", (ushort)WeldetroFeatures.DataSetName3, new MappingValue("$K2120", null), true, "Index"),
                new MappingEntry("Characteristic", (ushort)WeldetroFeatures.DataSetName4, new MappingValue("$K2121", null), true, "Index"),
            });
            // These three fragments use their parameterless constructors; only the mapping
            // fragment gets seeded content.
            WeldetroFragment = new WeldetroFragment();
            MandatoryFieldFragment = new MandatoryFieldFragment();
            EncodingFragment = new EncodingFragment();
        }

        /// <summary>
        /// Hands the concrete type to the target, so it receives the WELDETRO transfer overload.
        /// </summary>
        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            dispatchTarget.Call(this);
        }
    }
}

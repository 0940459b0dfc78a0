/*
 * Holds the default settings for the MDM parser. The constructor gives each fragment property a
 * new default instance, and it builds MappingFragment with no preset entries, unlike the HGV and
 * Metrolog options. Dispatch passes this instance to the target's Call overload for this sealed
 * type.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    public sealed class MdmParserOptions : ParserOptionsBase
    {
        public MdmParserOptions()
        {
            PathRuleFragment = new PathRuleFragment();

            MappingFragment = new MappingFragment();

            MdmFragment = new MdmFragment();
            MandatoryFieldFragment = new MandatoryFieldFragment();

            EncodingFragment = new EncodingFragment();
        }

        public PathRuleFragment PathRuleFragment { get; set; }
        public MappingFragment MappingFragment { get; set; }
        public MdmFragment MdmFragment { get; set; }

        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }

        public EncodingFragment EncodingFragment { get; set; }

        public override void Dispatch(IParserOptionsDispatchTarget optionsDispatchTarget) => optionsDispatchTarget.Call(this);
    }
}

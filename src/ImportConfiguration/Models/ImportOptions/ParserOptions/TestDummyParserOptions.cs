/*
 * Builds default options for the TestDummy parser. The constructor fills a mapping fragment with
 * two entries, plus empty mandatory-field and encoding fragments. No property starts as null.
 * Dispatch hands the object to the target's TestDummyParserOptions overload. The mapping entries
 * name TestDummyFeatures members cast to ushort, so each entry refers to a feature by its numeric
 * value.
 */
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.TestDummy;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    /// <summary>
    /// Options for the test parser, carrying the same mapping, mandatory-field and encoding
    /// fragments as the WELDETRO set.
    /// </summary>
    public class TestDummyParserOptions : ParserOptionsBase
    {
        public MappingFragment MappingFragment { get; set; }

        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }

        public EncodingFragment EncodingFragment { get; set; }

        public TestDummyParserOptions()
        {
            // The first entry copies $Comment to the Comment feature of a Characteristic. The
            // second sets the Feature entity's CharacteristicName from the expression
            // String.Left($Comment, 5), so both defaults draw on the same comment value.
            MappingFragment = new MappingFragment(new[]
            {
                new MappingEntry("Characteristic", (ushort)TestDummyFeatures.Comment, new MappingValue("$Comment", null)),
                new MappingEntry("Feature", (ushort)TestDummyFeatures.CharacteristicName,
                    new MappingValue("${String.Left( $Comment, 5 )}", null))
            });

            MandatoryFieldFragment = new MandatoryFieldFragment();

            EncodingFragment = new EncodingFragment();
        }

        /// <summary>
        /// Because the static type here is TestDummyParserOptions, the compiler picks the target's
        /// Call overload for that type.
        /// </summary>
        public override void Dispatch(IParserOptionsDispatchTarget optionsDispatchTarget)
        {
            optionsDispatchTarget.Call(this);
        }
    }
}

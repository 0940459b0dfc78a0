/*
 * Builds the default option set for the parser registered under the Dmo definition name. The
 * constructor assigns all eight fragment properties, so none starts out null. Only the mapping
 * fragment gets preset content: a table that mixes SysExp expressions, Match pattern expressions,
 * dollar-prefixed references and one literal. Dispatch hands the object to the target's overload
 * for this type.
 */
using Newtonsoft.Json;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Attributes;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    [Parser(Constants.ParserDefinitionNames.Dmo)]
    [ParserPlugin(true)]
    public class DmoParserOptions : ParserOptionsBase
    {
        public ExtendedFragment ExtendedFragment { get; set; }

        public PathRuleFragment PathRuleFragment { get; set; }

        public MappingFragment MappingFragment { get; set; }

        public TruncationFragment TruncationFragment { get; set; }

        public PidFragment PidFragment { get; set; }

        public DmoFragment DmoFragment { get; set; }

        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }

        public EncodingFragment EncodingFragment { get; set; }


        public DmoParserOptions()
        {
            ExtendedFragment = new ExtendedFragment();


            PathRuleFragment = new PathRuleFragment();


            // The array holds Measurement, Part, Characteristic and FeatureCharacteristic entries.
            // Characteristic keys 2540 to 2545 take the direction and then the position
            // expressions, each in X, Y, Z order. FeatureCharacteristic key 2101 is the fixed
            // literal "0" rather than an expression. LowerAllowance feeds both 2112 and 2110, and
            // UpperAllowance feeds both 2113 and 2111, so editing one key of a pair leaves the
            // other as it was.
            MappingFragment = new MappingFragment(
            #region Default mapping

                new MappingEntry[] {new MappingEntry("MeasurementValue", 1,
                    new MappingValue(ImportParserHelper.SysExp("Deviation"))),
                new MappingEntry("Measurement", 4,
                    new MappingValue("${ Combine( DateTime(DATE), DateTime(TIME) ) }")),
                new MappingEntry("Measurement", 8,
                    new MappingValue(@"${ Match(""OP(*)"") }")),
                new MappingEntry("Measurement", 6,
                    new MappingValue("$PS_TEILID")),
                new MappingEntry("Part", 1001,
                    new MappingValue(@"${ Match(""PN(*)"") }")),
                new MappingEntry("Characteristic", 2540,
                    new MappingValue(ImportParserHelper.SysExp("XDirection"))),
                new MappingEntry("Characteristic", 2541,
                    new MappingValue(ImportParserHelper.SysExp("YDirection"))),
                new MappingEntry("Characteristic", 2542,
                    new MappingValue(ImportParserHelper.SysExp("ZDirection"))),
                new MappingEntry("Characteristic", 2543,
                    new MappingValue(ImportParserHelper.SysExp("XPosition"))),
                new MappingEntry("Characteristic", 2544,
                    new MappingValue(ImportParserHelper.SysExp("YPosition"))),
                new MappingEntry("Characteristic", 2545,
                    new MappingValue(ImportParserHelper.SysExp("ZPosition"))),
                new MappingEntry("Characteristic", 2344,
                    new MappingValue(@"${ Match(""DI(CR)"" ) }")),
                new MappingEntry("Characteristic", 2342,
                    new MappingValue("$PN_MODUL")),
                //Feature Characteristics
                new MappingEntry("FeatureCharacteristic", 2003,
                    new MappingValue(ImportParserHelper.SysExp("BaseName"))),
                new MappingEntry("FeatureCharacteristic", 2100,
                    new MappingValue(ImportParserHelper.SysExp("TargetValue"))),
                new MappingEntry("FeatureCharacteristic", 2101, new MappingValue("0")),
                new MappingEntry("FeatureCharacteristic", 2112,
                    new MappingValue(ImportParserHelper.SysExp("LowerAllowance"))),
                new MappingEntry("FeatureCharacteristic", 2113,
                    new MappingValue(ImportParserHelper.SysExp("UpperAllowance"))),
                new MappingEntry("FeatureCharacteristic", 2110,
                    new MappingValue(ImportParserHelper.SysExp("LowerAllowance"))),
                new MappingEntry("FeatureCharacteristic", 2111,
                    new MappingValue(ImportParserHelper.SysExp("UpperAllowance")))}

            #endregion
            );

            // The truncation, pid, dmo, mandatory-field and encoding fragments start from their
            // parameterless constructors. Any non-default settings must be applied to them after
            // construction.
            TruncationFragment = new TruncationFragment();

            PidFragment = new PidFragment();

            DmoFragment = new DmoFragment();

            MandatoryFieldFragment = new MandatoryFieldFragment();

            EncodingFragment = new EncodingFragment();
        }

       

        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            // Overload resolution uses the static type of this, so this reaches the Call overload
            // that takes DmoParserOptions. Each options class needs its own override like this one
            // to reach its own handler on the target.
            dispatchTarget.Call(this);
        }
    }

}

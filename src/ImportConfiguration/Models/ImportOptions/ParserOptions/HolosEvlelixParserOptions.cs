/*
 * Supplies the default option set for the HOLOS Evlelix parser. The constructor builds a format
 * fragment, a path rule fragment left at its defaults, an attribute mapping table, a direction
 * mapping table, and mandatory-field and encoding defaults. Unlike the ASCII options, it adds a
 * DirectionMappingFragment and adds no path rules of its own. Dispatch works the same way, passing
 * this class's own type to the target.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    /// <summary>
    /// Represents parser options for the HOLOS Evlelix importer.
    /// </summary>
    public class HolosEvlelixParserOptions : ParserOptionsBase
    {
        public HolosEvlelixParserOptions()
        {
            HolosEvlelixFragment = new HolosEvlelixFragment();
            PathRuleFragment = new PathRuleFragment();
            // Two entries use plain literals instead of SysExp: the date entry takes the string
            // $Datum as given, and key 2101 always gets the constant 0 rather than a value read
            // from input.
            MappingFragment = new MappingFragment(new List<MappingEntry>
            {
                new MappingEntry("MeasurementValue", 1, new MappingValue(ImportParserHelper.SysExp("Deviation"))),
                new MappingEntry("Measurement", 4, new MappingValue("$Datum")),
                new MappingEntry("FeatureCharacteristic", 2100, new MappingValue(ImportParserHelper.SysExp("NominalValue"))),
                new MappingEntry("FeatureCharacteristic", 2101, new MappingValue("0")),
                new MappingEntry("FeatureCharacteristic", 2110, new MappingValue(ImportParserHelper.SysExp("LowerAllowance"))),
                new MappingEntry("FeatureCharacteristic", 2111, new MappingValue(ImportParserHelper.SysExp("UpperAllowance"))),

                new MappingEntry("Characteristic", 2543, new MappingValue(ImportParserHelper.SysExp("XPosition"))),
                new MappingEntry("Characteristic", 2544, new MappingValue(ImportParserHelper.SysExp("YPosition"))),
                new MappingEntry("Characteristic", 2545, new MappingValue(ImportParserHelper.SysExp("ZPosition"))),

            });
            // Maps direction codes to axis letters. DX, DY and DZ map one-to-one to X, Y and Z,
            // while W, WX, WY and WZ all collapse to A. The collection initializer calls Add, so
            // adding a repeated key would throw at construction.
            DirectionMappingFragment = new DirectionMappingFragment(new Dictionary<string, string>
            {
                { "DX", "X" },
                { "DY", "Y" },
                { "DZ", "Z" },
                { "W", "A" },
                { "WX", "A" },
                { "WY", "A" },
                { "WZ", "A" }
            });
            MandatoryFieldFragment = new MandatoryFieldFragment();
            EncodingFragment = new EncodingFragment();
        }

        public HolosEvlelixFragment HolosEvlelixFragment { get; set; }
        public PathRuleFragment PathRuleFragment { get; set; }
        public MappingFragment MappingFragment { get; set; }
        public DirectionMappingFragment DirectionMappingFragment { get; set; }
        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }
        public EncodingFragment EncodingFragment { get; set; }

        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            dispatchTarget.Call(this);
        }
    }
}

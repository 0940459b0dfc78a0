/*
 * Supplies the default option set for the HOLOS ASCII parser. The constructor builds a format
 * fragment, a path rule, an attribute mapping table, mandatory-field settings and encoding
 * settings. The properties are public and settable, so these defaults only hold until
 * configuration replaces them. Dispatch hands the object to a dispatch target, so code that holds
 * only a ParserOptionsBase can reach the handling written for this concrete type.
 */
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    /// <summary>
    /// Represents parser options for the HOLOS ASCII importer.
    /// </summary>
    public class HolosAsciiParserOptions : ParserOptionsBase
    {
        public HolosAsciiParserOptions()
        {
            HolosAsciiFragment = new HolosAsciiFragment();
            // The path rule fragment stores its policy as the enum member's name string, not as
            // the enum value. It starts with a single rule built from the system expression for
            // WNAME, with null as the second argument.
            PathRuleFragment = new PathRuleFragment
            {
                Policy = CreateParentPartPolicy.BuildHierarchyOnImportRoot.ToString(),
                Rules = new List<PathRule>
                {
                    new PathRule(ImportParserHelper.SysExp("WNAME"), null)
                }
            };
            // Each entry pairs an entity name and a numeric key with a value source, mostly a
            // system expression built by ImportParserHelper.SysExp. Keys 2100 and 2101 both read
            // TargetValue, so one source fills two targets. Only the DATE entry carries a culture
            // (de-DE); every other entry here is created without one.
            MappingFragment = new MappingFragment(new List<MappingEntry>
            {
                new MappingEntry("MeasurementValue", 1, new MappingValue(ImportParserHelper.SysExp("Actual"))),
                new MappingEntry("Measurement", 4, new MappingValue(ImportParserHelper.SysExp("DATE"), new MappingCultureItem(CultureInfo.GetCultureInfo("de-DE")))),
                new MappingEntry("Measurement", 8, new MappingValue(ImportParserHelper.SysExp("USER"))),
                new MappingEntry("Measurement", 9, new MappingValue(ImportParserHelper.SysExp("REMARK"))),
                new MappingEntry("Measurement", 53, new MappingValue(ImportParserHelper.SysExp("ORDERNR"))),

                new MappingEntry("FeatureCharacteristic", 2110, new MappingValue(ImportParserHelper.SysExp("LowerLimitValue"))),
                new MappingEntry("FeatureCharacteristic", 2111, new MappingValue(ImportParserHelper.SysExp("UpperLimitValue"))),
                new MappingEntry("FeatureCharacteristic", 2112, new MappingValue(ImportParserHelper.SysExp("LowerAllowance"))),
                new MappingEntry("FeatureCharacteristic", 2113, new MappingValue(ImportParserHelper.SysExp("UpperAllowance"))),
                new MappingEntry("FeatureCharacteristic", 2101, new MappingValue(ImportParserHelper.SysExp("TargetValue"))),
                new MappingEntry("FeatureCharacteristic", 2100, new MappingValue(ImportParserHelper.SysExp("TargetValue"))),
                new MappingEntry("FeatureCharacteristic", 2004, new MappingValue(ImportParserHelper.SysExp("Direction"))),

                new MappingEntry("Characteristic", 2540, new MappingValue(ImportParserHelper.SysExp("XDirection"))),
                new MappingEntry("Characteristic", 2541, new MappingValue(ImportParserHelper.SysExp("YDirection"))),
                new MappingEntry("Characteristic", 2542, new MappingValue(ImportParserHelper.SysExp("ZDirection"))),
                new MappingEntry("Characteristic", 2543, new MappingValue(ImportParserHelper.SysExp("XPosition"))),
                new MappingEntry("Characteristic", 2544, new MappingValue(ImportParserHelper.SysExp("YPosition"))),
                new MappingEntry("Characteristic", 2545, new MappingValue(ImportParserHelper.SysExp("ZPosition"))),
                new MappingEntry("Characteristic", 2342, new MappingValue(ImportParserHelper.SysExp("MeasuringProcess"))),
                new MappingEntry("Characteristic", 2003, new MappingValue(ImportParserHelper.SysExp("BaseName"))),
                new MappingEntry("Characteristic", 2546, new MappingValue(ImportParserHelper.SysExp("Angle"))),
                new MappingEntry("Characteristic", 2547, new MappingValue(ImportParserHelper.SysExp("Length"))),
                new MappingEntry("Characteristic", 2548, new MappingValue(ImportParserHelper.SysExp("Length2"))),
                new MappingEntry("Characteristic", 2549, new MappingValue(ImportParserHelper.SysExp("Diameter"))),

                new MappingEntry("Part", 1001, new MappingValue(ImportParserHelper.SysExp("PARTNR"))),
                new MappingEntry("Part", 1041, new MappingValue(ImportParserHelper.SysExp("DRAWNO")))
            });
            // The mandatory-field and encoding fragments keep their own parameterless defaults,
            // and nothing in this constructor overrides them.
            MandatoryFieldFragment = new MandatoryFieldFragment();
            EncodingFragment = new EncodingFragment();
        }

        public HolosAsciiFragment HolosAsciiFragment { get; set; }
        public PathRuleFragment PathRuleFragment { get; set; }
        public MappingFragment MappingFragment { get; set; }
        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }
        public EncodingFragment EncodingFragment { get; set; }

        /// <summary>
        /// Double dispatch: `this` has the static type HolosAsciiParserOptions here, so the
        /// compiler picks the target's Call overload for this class. An inherited Dispatch would
        /// pass a different static type, which is why the override sits in this class.
        /// </summary>
        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            dispatchTarget.Call(this);
        }
    }
}

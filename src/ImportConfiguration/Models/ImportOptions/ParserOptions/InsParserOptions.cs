/*
 * Holds the settings for one parser kind as a group of option fragments, each created in the
 * constructor so a new instance can be used without further setup. The mapping fragment gets a
 * fixed default table that links an entity kind ("Part", "Characteristic", "Feature" or
 * "FeatureCharacteristic") and a numeric key to a value. That value is either built by the
 * statically imported SysExp from a field name or given as a literal. Dispatch passes the instance
 * to a dispatch target, which lets the target choose the handling that matches this options type.
 */
using System.Globalization;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using static Zenlelio.WELVIREL.Qdb.Import.Parsers.ImportParserHelper;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    public class InsParserOptions : ParserOptionsBase
    {
        /// <summary>
        /// Every fragment is assigned here rather than left null, so code that reads a property
        /// right after construction finds an object.
        /// </summary>
        public InsParserOptions()
        {
            PathRuleFragment = new PathRuleFragment();
            ExtendedFragment = new ExtendedFragment();
            // The same field name can serve more than one key: "LowerAllowance" is mapped under
            // both 2112 and 2110, and "UpperAllowance" under both 2113 and 2111, all for
            // "FeatureCharacteristic". The "Date" entry is the only one given a culture item,
            // fixed to de-DE rather than the current culture. Key 2101 is the only entry with a
            // literal "0" instead of a SysExp expression.
            MappingFragment = new MappingFragment(
                new MappingEntry[]
                {
                    new MappingEntry("Part", 1507, new MappingValue(SysExp("Creator"))),
                    new MappingEntry("Part", 1510, new MappingValue(SysExp("Company"))),
                    new MappingEntry("Part", 1931, new MappingValue(SysExp("PhoneNumber"))),
                    new MappingEntry("Part", 1506, new MappingValue(SysExp("Date"), new MappingCultureItem(CultureInfo.GetCultureInfo("de-DE")))),
                    new MappingEntry("Part", 1001, new MappingValue(SysExp("PartNumber"))),
                    new MappingEntry("Part", 1002, new MappingValue(SysExp("PartDescription"))),
                    new MappingEntry("Part", 1932, new MappingValue(SysExp("RevisionState"))),
                    new MappingEntry("Part", 1933, new MappingValue(SysExp("State"))),
                    new MappingEntry("Part", 1034, new MappingValue(SysExp("BemiNumber"))),
                    new MappingEntry("Part", 1035, new MappingValue(SysExp("BemiDescription"))),
                    new MappingEntry("Part", 1936, new MappingValue(SysExp("BemiRevisionState"))),
                    new MappingEntry("Part", 1937, new MappingValue(SysExp("BemiOperation"))),
                    new MappingEntry("Part", 1038, new MappingValue(SysExp("PositionDescription"))),
                    new MappingEntry("Part", 1939, new MappingValue(SysExp("PositionNumber"))),
                    new MappingEntry("Part", 1900, new MappingValue(SysExp("Comment"))),
                    new MappingEntry("Part", 1942, new MappingValue(SysExp("Model"))),
                    new MappingEntry("Part", 1943, new MappingValue(SysExp("Axis"))),
                    new MappingEntry("Characteristic", 2543, new MappingValue(SysExp("XPosition"))),
                    new MappingEntry("Characteristic", 2544, new MappingValue(SysExp("YPosition"))),
                    new MappingEntry("Characteristic", 2545, new MappingValue(SysExp("ZPosition"))),
                    new MappingEntry("Characteristic", 2540, new MappingValue(SysExp("XDirection"))),
                    new MappingEntry("Characteristic", 2541, new MappingValue(SysExp("YDirection"))),
                    new MappingEntry("Characteristic", 2542, new MappingValue(SysExp("ZDirection"))),
                    new MappingEntry("Characteristic", 2003, new MappingValue(SysExp("BaseName"))),
                    new MappingEntry("Feature", 13001, new MappingValue(SysExp("Text1"))),
                    new MappingEntry("Feature", 13002, new MappingValue(SysExp("Text2"))),
                    new MappingEntry("Feature", 13003, new MappingValue(SysExp("Text3"))),
                    new MappingEntry("Feature", 2932, new MappingValue(SysExp("Offset"))),
                    new MappingEntry("Feature", 2933, new MappingValue(SysExp("ERule"))),
                    new MappingEntry("Characteristic", 2342, new MappingValue(SysExp("Category"))),
                    new MappingEntry("FeatureCharacteristic", 2112, new MappingValue(SysExp("LowerAllowance"))),
                    new MappingEntry("FeatureCharacteristic", 2113, new MappingValue(SysExp("UpperAllowance"))),
                    new MappingEntry("FeatureCharacteristic", 2110, new MappingValue(SysExp("LowerAllowance"))),
                    new MappingEntry("FeatureCharacteristic", 2111, new MappingValue(SysExp("UpperAllowance"))),
                    new MappingEntry("FeatureCharacteristic", 2100, new MappingValue(SysExp("TargetValue"))),
                    new MappingEntry("FeatureCharacteristic", 2101, new MappingValue("0"))
                });
            // These fragments come from their parameterless constructors, unlike the mapping
            // fragment, which is handed an explicit table.
            TruncationFragment = new TruncationFragment();
            InsFragment = new InsFragment();
            MandatoryFieldFragment = new MandatoryFieldFragment();
            EncodingFragment = new EncodingFragment();
        }

        /// <summary>
        /// Each property has a public setter, so any fragment set by the constructor can later be
        /// replaced or set to null; nothing in this class checks for that.
        /// </summary>
        public PathRuleFragment PathRuleFragment { get; set; }
        public MappingFragment MappingFragment { get; set; }
        public ExtendedFragment ExtendedFragment { get; set; }
        public TruncationFragment TruncationFragment { get; set; }
        public InsFragment InsFragment { get; set; }
        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }
        public EncodingFragment EncodingFragment { get; set; }
        /// <summary>
        /// This is double dispatch: Call(this) is bound at compile time to the target's overload
        /// for InsParserOptions. A subclass that inherited this override without its own would
        /// still be dispatched as InsParserOptions. A null dispatchTarget throws a
        /// NullReferenceException.
        /// </summary>
        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            dispatchTarget.Call(this);
        }
    }
}

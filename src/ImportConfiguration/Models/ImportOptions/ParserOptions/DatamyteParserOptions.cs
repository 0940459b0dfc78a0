/*
 * Builds the default option set for the parser registered under the Datamyte definition name. The
 * constructor assigns every fragment property, so none starts out null, and gives the mapping
 * fragment a preset table. Dispatch passes the object to a visitor-style target. The properties
 * are public get/set, so callers can replace any fragment after construction.
 */
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Attributes;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    [Parser(Constants.ParserDefinitionNames.Datamyte)]
    [ParserPlugin(true)]
    public class DatamyteParserOptions : ParserOptionsBase
    {
        public DatamyteParserOptions()
        {
            PathRuleFragment = new PathRuleFragment();


            // Each entry pairs a target name and numeric key with a value. Three values come from
            // SysExp on a source name. The Measurement key-4 value is a literal expression string
            // that joins two DateTime conversions with Combine.
            MappingFragment = new MappingFragment(
            #region Default mapping

                new MappingEntry[] {new MappingEntry("MeasurementValue", 1,
                    new MappingValue(ImportParserHelper.SysExp( "Actual"))),
                new MappingEntry("Measurement", 4,
                    new MappingValue("${ Combine( DateTime(Date), DateTime(Time) ) }")),
                new MappingEntry("Measurement", 8,
                      new MappingValue(ImportParserHelper.SysExp( "Operator"))),
                new MappingEntry("Measurement", 850,
                      new MappingValue(ImportParserHelper.SysExp( "Shift")))
                }

            #endregion
            );

            MandatoryFieldFragment = new MandatoryFieldFragment();
            EncodingFragment = new EncodingFragment();
        }
        
        [ParserConfigurationElement]
        public PathRuleFragment PathRuleFragment { get; set; }
      
        [ParserConfigurationElement]
        public MappingFragment MappingFragment { get; set; }
     
        [ParserConfigurationElement]
        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }

        [ParserConfigurationElement]
        public EncodingFragment EncodingFragment { get; set; }
        
         
        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            // Overload resolution uses the static type of this, so this calls the Call overload
            // that takes DatamyteParserOptions and reaches the target's handler for this parser
            // without any runtime type checks.
            dispatchTarget.Call(this);
        }
    }
}

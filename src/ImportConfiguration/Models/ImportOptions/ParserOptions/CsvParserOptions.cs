/*
 * Holds the default settings for importing CSV data: a general and a custom CSV fragment, a
 * mapping fragment pre-filled with four entries, and path-rule, mandatory-field and encoding
 * fragments left at their own defaults. Every fragment is a public settable property, so the
 * constructor only supplies starting values that a loaded configuration can overwrite. Dispatch
 * hands the instance to a dispatch target's Call overload.
 */
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    public class CsvParserOptions : ParserOptionsBase
    {
        #region Constructors

        public CsvParserOptions()
        {
            GeneralCsvFragment = new GeneralCsvFragment();
            CustomCsvFragment = new CustomCsvFragment();
            // The four entries read $Batch, $LT, $UT and $Nominal into one Measurement attribute
            // and three Characteristic attributes. They all pass the same trailing arguments
            // (true, "Default", 0, "Create", false, "") and differ only in target, attribute
            // number and source, so a new entry should keep that argument order.
            MappingFragment = new MappingFragment(new MappingEntry[]
                {
                    new MappingEntry("Measurement", 6, // Serialnumber
                    new MappingValue("$Batch"),
                        true,
                        "Default", 0,
                        "Create",
                        false, ""),
                    new MappingEntry("Characteristic", 2110, // Lower Tolerance Limit
                    new MappingValue("$LT"),
            true,
                        "Default", 0,
                        "Create",
                        false, ""),
                    new MappingEntry("Characteristic", 2111, // Upper Tolerance Limit
                    new MappingValue("$UT"),
                        true,
                        "Default", 0,
                        "Create",
                        false, ""),
                    new MappingEntry("Characteristic", 2101, // Nominal Value
                    new MappingValue("$Nominal"),
                        true,
                        "Default", 0,
                        "Create",
                        false, ""),

                });
            PathRuleFragment = new PathRuleFragment();
            MandatoryFieldFragment = new MandatoryFieldFragment();
            EncodingFragment = new EncodingFragment();
        }

        #endregion Constructors

        #region Properties

        public GeneralCsvFragment GeneralCsvFragment { get; set; }

        public CustomCsvFragment CustomCsvFragment { get; set; }

        public MappingFragment MappingFragment
        {
            get;
            set;
        }

        public PathRuleFragment PathRuleFragment { get; set; }

        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }

        public EncodingFragment EncodingFragment { get; set; }

        #endregion Properties

        #region Methods

        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            // Inside this class, this has the static type CsvParserOptions, so overload resolution
            // picks the Call overload that best fits that type, which is why each options class
            // repeats this one-line override.
            dispatchTarget.Call(this);
        }

        #endregion Methods
    }
}

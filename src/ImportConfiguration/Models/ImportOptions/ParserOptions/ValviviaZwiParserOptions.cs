/*
 * Supplies the default configuration for one parser type: a path-rule fragment, a mapping fragment
 * with twenty preset entries, a format-specific fragment, an external-tools fragment with one tool
 * entry switched off, and mandatory-field and encoding fragments at their defaults. Nineteen
 * mapping entries target Measurement attributes and one targets MeasurementValue. Most entries
 * read a named field through SysExp. The timestamp entry combines DateTime(DATE) and
 * DateTime(TIME) and is given a de-DE culture item. Eight entries read single characters of
 * Variantencodierung and translate them through the private static replacement tables at the end
 * of the class. All fragments are settable properties, so these values stand only until a loaded
 * configuration replaces them.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using static Zenlelio.WELVIREL.Qdb.Import.Parsers.ImportParserHelper;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    /// <summary>
    /// Like the CSV options, it exposes each group of settings as a separate fragment property and
    /// overrides Dispatch from ParserOptionsBase.
    /// </summary>
    public class ValviviaZwiParserOptions : ParserOptionsBase
    {
        #region Constructors

        /// <summary>
        /// Each fragment is built independently and none receives another, so the order of the
        /// assignments below does not matter.
        /// </summary>
        public ValviviaZwiParserOptions()
        {
            PathRuleFragment = new PathRuleFragment();
            // Every entry passes the same trailing arguments true, "Default", 0, "Create", false,
            // "" and differs only in target, attribute number and source. The Variantencodierung
            // entries pass a null culture and a replacement table as extra MappingValue arguments.
            // They read indices 0 to 4 and 6 to 8, so index 5 has no entry, and index n pairs with
            // the table named Pos(n+1). The tables are static readonly fields, which the runtime
            // initializes before any constructor body reads them. They are therefore non-null
            // here, and the same list objects are passed to every instance rather than rebuilt.
            MappingFragment = new MappingFragment(new MappingEntry[]
            {
                new MappingEntry("Measurement", 6, // Serialnumber
                    new MappingValue(SysExp("Identnummer")),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 4, // Timestamp
                    new MappingValue("${ Combine( DateTime(DATE), DateTime(TIME) ) }", new MappingCultureItem(System.Globalization.CultureInfo.GetCultureInfo("de-DE"))),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 858, // Production line
                    new MappingValue(SysExp("Linie")),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 853, // Tool number
                    new MappingValue(SysExp("Werkzeugnummer")),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 850, //Shift
                    new MappingValue(SysExp("Schicht")),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 854, // Production group1
                    new MappingValue(SysExp("Untergruppe1")),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 855, // Production group2
                    new MappingValue(SysExp("Untergruppe2")),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 856, // Production group3
                    new MappingValue(SysExp("Untergruppe3")),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 857, // Production group4
                    new MappingValue(SysExp("Untergruppe4")),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 870, // Machine production2
                    new MappingValue(SysExp("Identnummer2")),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 871, // Production line2
                    new MappingValue(SysExp("Linie2")),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 860, // Machine type
                    new MappingValue("${Variantencodierung[0]}", null, VariantCodingPos1TranslationTable),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 861, // Motor type
                    new MappingValue("${Variantencodierung[1]}", null, VariantCodingPos2TranslationTable),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 862, // Choice of type
                    new MappingValue("${Variantencodierung[2]}", null, VariantCodingPos3TranslationTable),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 863, // Front axle
                    new MappingValue("${Variantencodierung[3]}", null, VariantCodingPos4TranslationTable),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 864, // Wheelbase
                    new MappingValue("${Variantencodierung[4]}", null, VariantCodingPos5TranslationTable),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 866, // Roof
                    new MappingValue("${Variantencodierung[6]}", null, VariantCodingPos7TranslationTable),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 867, // Sunroof
                    new MappingValue("${Variantencodierung[7]}", null, VariantCodingPos8TranslationTable),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("Measurement", 868, // Skeleton design
                    new MappingValue("${Variantencodierung[8]}", null, VariantCodingPos9TranslationTable),
                    true,
                    "Default", 0,
                    "Create",
                    false, ""),
                new MappingEntry("MeasurementValue", 1,
                    new MappingValue(SysExp("Deviation")),
                    true,
                    "Default", 0,
                    "Create",
                    false, "")
            });
            // The format-specific fragment keeps whatever its parameterless constructor sets, and
            // nothing here overrides it.
            ValviviaZwiFragment = new ValviviaZwiFragment();
            // One external tool configuration is preset with IsToolUsed set to false, so it starts
            // switched off. Its argument string holds the $SourcePath and $TargetPath
            // placeholders. The object initializer assigns a new one-element list to
            // ExternalToolConfigurations after the fragment is constructed.
            ExternalToolsFragment = new ExternalToolsFragment() { ExternalToolConfigurations = new List<ExternalToolsFragment.ExternalToolConfiguration>() { new ExternalToolsFragment.ExternalToolConfiguration() { IsToolUsed = false, ToolPath = @"C:/Tools/ValviviaParser/rddmis.exe", ToolArguments = @"i $SourcePath $TargetPath" } } };
            // Mandatory-field and encoding fragments start from their parameterless defaults, the
            // same as in CsvParserOptions.
            MandatoryFieldFragment = new MandatoryFieldFragment();
            EncodingFragment = new EncodingFragment();
        }

        #endregion Constructors

        #region properties

        /// <summary>
        /// The path-rule fragment is left at its parameterless defaults by the constructor.
        /// </summary>
        public PathRuleFragment PathRuleFragment { get; set; }

        /// <summary>
        /// The twenty default entries built in the constructor; assigning a new fragment replaces
        /// all of them at once.
        /// </summary>
        public MappingFragment MappingFragment { get; set; }

        /// <summary>
        /// Settings specific to this parser type, created with defaults only.
        /// </summary>
        public ValviviaZwiFragment ValviviaZwiFragment { get; set; }

        /// <summary>
        /// Contains the single disabled tool entry preset in the constructor until a loaded
        /// configuration replaces it.
        /// </summary>
        public ExternalToolsFragment ExternalToolsFragment { get; set; }

        /// <summary>
        /// Mandatory-field rules, created empty of any overrides here.
        /// </summary>
        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }

        /// <summary>
        /// Encoding settings, created with the fragment's own defaults.
        /// </summary>
        public EncodingFragment EncodingFragment { get; set; }

        #endregion properties

        #region Methods

        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            // Because this has the static type ValviviaZwiParserOptions here, overload resolution
            // picks the Call overload that best fits this class, so the target receives the
            // concrete type without a cast.
            dispatchTarget.Call(this);
        }

        #endregion Methods

        #region private Members

        //VariantCoding1 -> Machinetype
        private static readonly List<ReplacementTableEntry> VariantCodingPos1TranslationTable = new List<ReplacementTableEntry>
        {
            new ReplacementTableEntry("R", "Allroad"),
            new ReplacementTableEntry("A", "Avant"),
            new ReplacementTableEntry("B", "Cabrio"),
            new ReplacementTableEntry("C", "Coupe"),
            new ReplacementTableEntry("L", "Lim."),
            new ReplacementTableEntry("O", "Open Sky")
        };


        //VariantCoding2 -> Motor Type
        private static readonly List<ReplacementTableEntry> VariantCodingPos2TranslationTable = new List<ReplacementTableEntry>
        {
            new ReplacementTableEntry("4", "4-Zyl."),
            new ReplacementTableEntry("5", "5-Zyl."),
            new ReplacementTableEntry("6", "6-Zyl."),
            new ReplacementTableEntry("8", "8-Zyl."),
            new ReplacementTableEntry("H", "PHEV"),
            new ReplacementTableEntry("C", "CNG")
        };

        //VariantCoding3 -> Choice of Type
        private static readonly List<ReplacementTableEntry> VariantCodingPos3TranslationTable = new List<ReplacementTableEntry>
        {
             new ReplacementTableEntry("L", "LL"),
             new ReplacementTableEntry("R", "RL"),
             new ReplacementTableEntry("N", "NAR"),
             new ReplacementTableEntry("E", "ECE"),
             new ReplacementTableEntry("W", "RdW")
        };

        //VariantCoding4 -> Front Axle
        private static readonly List<ReplacementTableEntry> VariantCodingPos4TranslationTable = new List<ReplacementTableEntry>
        {
             new ReplacementTableEntry("F", "Frontantr."),
             new ReplacementTableEntry("M", "Front ML"),
             new ReplacementTableEntry("V", "Front VL"),
             new ReplacementTableEntry("Q", "quattro")
        };

        //VariantCoding5 -> Wheelbase
        private static readonly List<ReplacementTableEntry> VariantCodingPos5TranslationTable = new List<ReplacementTableEntry>
        {
             new ReplacementTableEntry("E", "EZT"),
             new ReplacementTableEntry("S", "SGR"),
             new ReplacementTableEntry("Z", "ZSB"),
             new ReplacementTableEntry("B", "Li+Re"),
             new ReplacementTableEntry("L", "Links"),
             new ReplacementTableEntry("R", "Rechts"),
             new ReplacementTableEntry("M", "m. Scharn."),
             new ReplacementTableEntry("O", "o. Scharn.")
        };

        //VariantCoding7 -> Roof
        private static readonly List<ReplacementTableEntry> VariantCodingPos7TranslationTable = new List<ReplacementTableEntry>
        {
             new ReplacementTableEntry("R", "Dachreling"),
             new ReplacementTableEntry("D", "Durchlader"),
             new ReplacementTableEntry("S", "St. Rückw."),
             new ReplacementTableEntry("N", "Normaldach"),
             new ReplacementTableEntry("H", "Schiebedach"),
             new ReplacementTableEntry("P", "Panoramadach")
        };

        //VariantCoding8 -> Sunroof
        private static readonly List<ReplacementTableEntry> VariantCodingPos8TranslationTable = new List<ReplacementTableEntry>
        {
             new ReplacementTableEntry("S", "S line")
        };

        //VariantCoding9 -> Skeleton Design
        private static readonly List<ReplacementTableEntry> VariantCodingPos9TranslationTable = new List<ReplacementTableEntry>
        {
             new ReplacementTableEntry("S", "Skelettpr.")
        };
        #endregion private Members
    }
}

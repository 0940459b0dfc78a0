using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    /// <summary>
    /// Options for the ASCII/TXT parser
    /// </summary>
    public sealed class TxtParserOptions : ParserOptionsBase
    {
        /// <summary>
        /// Gets or sets the configuration fragment for the path rules.
        /// </summary>
        /// <value>The path rule fragment.</value>
        public PathRuleFragment PathRuleFragment { get; set; }

        /// <summary>
        /// Gets or sets the mapping fragment configures the mapping of file and header element to template attributes.
        /// </summary>
        /// <value>The mapping fragment.</value>
        public MappingFragment MappingFragment { get; set; }

        /// <summary>
        /// Gets or sets the extended fragment configures the creation of data that are not present in the file.
        /// </summary>
        /// <value>The extended fragment.</value>
        public ExtendedFragment ExtendedFragment { get; set; }

        /// <summary>
        /// Gets or sets the fragment for external tools.
        /// </summary>
        /// <value>The external tools fragment.</value>
        public ExternalToolsFragment ExternalToolsFragment { get; set; }

        /// <summary>
        /// Gets or sets the fragment for mandatory fields.
        /// </summary>
        /// <value>The mandatory field fragment.</value>
        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }

        /// <summary>
        /// Gets or sets the encoding fragment for the TXT parser.
        /// </summary>
        /// <value>The encoding fragment.</value>
        public EncodingFragment EncodingFragment { get; set; }

        /// <summary>
        /// Creates the default options.
        /// </summary>
        public TxtParserOptions() : base()
        {
            // Parent parts are built under the import root, one hierarchy level per rule in list
            // order: TYPE, then SECTION, BLDLEVEL and ALIGNMENT. Reordering the rules reorders the
            // levels. A null second argument leaves the path rule without value mappings.
            this.PathRuleFragment = new PathRuleFragment()
            {
                Policy = CreateParentPartPolicy.BuildHierarchyOnImportRoot.ToString(),
                Rules = new List<PathRule>()
                {
                    new PathRule(ImportParserHelper.SysExp("TYPE"), null), 
                    new PathRule(ImportParserHelper.SysExp("SECTION"), null), 
                    new PathRule(ImportParserHelper.SysExp("BLDLEVEL"), null),
                    new PathRule(ImportParserHelper.SysExp("ALIGNMENT"), null)
                },
            };
            // Starts empty, so no data that is missing from the file is created until the user
            // configures it.
            this.ExtendedFragment = new ExtendedFragment();
            // Each entry maps one file or header field to an attribute key of the named entity.
            // The keys are written partly in hex (0xa is 10, 0x35 is 53, 0x926 is 2342), so
            // compare them by value, not by spelling. The Characteristic entry reads TYPE again,
            // which the first path rule also uses.
            this.MappingFragment = new MappingFragment(new[]
            {
                new MappingEntry("MeasurementValue", 1, new MappingValue(ImportParserHelper.SysExp("MeasurementValue"), null, null)),
                new MappingEntry("Measurement", 4, new MappingValue("${ Combine( DateTime(DATE), DateTime(TIME) ) }", new MappingCultureItem(System.Globalization.CultureInfo.GetCultureInfo("de-DE")), null)),
                new MappingEntry("Measurement", 8, new MappingValue(ImportParserHelper.SysExp("OPERATOR"), null, null)),
                new MappingEntry("Measurement", 9, new MappingValue(ImportParserHelper.SysExp("TEXT"), null, null)),
                new MappingEntry("Measurement", 0xa, new MappingValue(ImportParserHelper.SysExp("TOOL"), null, null)),
                new MappingEntry("Measurement", 0xc, new MappingValue(ImportParserHelper.SysExp("EQUIP"), null, null)),
                new MappingEntry("Measurement", 0xe, new MappingValue(ImportParserHelper.SysExp("PARTNUM"), null, null)),
                new MappingEntry("Measurement", 15, new MappingValue(ImportParserHelper.SysExp("INSPTYPE"), null, null)),
                new MappingEntry("Measurement", 0x10, new MappingValue(ImportParserHelper.SysExp("PRODNUM"), null, null)),
                new MappingEntry("Measurement", 0x35, new MappingValue(ImportParserHelper.SysExp("JOBNUM"), null, null)),
                new MappingEntry("Characteristic", 0x926, new MappingValue(ImportParserHelper.SysExp("TYPE"), null, null))
            });
            // A single sample tool entry with placeholder arguments, so the settings start from a
            // filled-in example. $SourcePath and $TargetPath are left as they stand here, to be
            // filled in when the tool runs.
            this.ExternalToolsFragment = new ExternalToolsFragment()
            {
                ExternalToolConfigurations = new List<ExternalToolsFragment.ExternalToolConfiguration>()
                {
                    new ExternalToolsFragment.ExternalToolConfiguration()
                    {
                        // Disabled by default, so the placeholder path is never launched unless
                        // the user turns it on.
                        IsToolUsed = false,
                        ToolPath = "C:/Tools/ExampleParser/rddmis.exe",
                        ToolArguments = "I $SourcePath $TargetPath"
                    }
                }
            };
            // Starts empty, so no fields are mandatory until they are configured.
            this.MandatoryFieldFragment = new MandatoryFieldFragment();
            this.EncodingFragment = new EncodingFragment();
        }

        /// <summary>
        /// Dispatches to the specified dispatch target.
        /// </summary>
        /// <remarks>
        /// This is the classical double dispatch pattern. It is necessary because we have a bunch of
        /// different ImportParsers with different Options. The Option setup gui window is displayed using
        /// a dispatch call in v.<see cref="IParserOptionsDispatchTarget.Call"/>.
        /// </remarks>
        /// <param name="dispatchTarget">The dispatch target.</param>
        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget) { dispatchTarget.Call(this); }
    }
}

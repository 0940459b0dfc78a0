/*
 * Supplies default settings for a parser of Faro text input: the constructor fills each fragment
 * property, so a freshly built instance is ready to use, and callers may replace any fragment
 * afterwards through its public setter. The mapping fragment holds the field assignments, and
 * Dispatch hands this object to a target typed for it.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using System;
using System.Globalization;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    /// <summary>
    /// Extends ParserOptionsBase with the fragment set this parser reads.
    /// </summary>
    public class FaroTxtParserOptions : ParserOptionsBase
    {
        public FaroTxtParserOptions()
        : base()
        {
            this.PathRuleFragment = new PathRuleFragment();
            // Builds eighteen default entries: one for "Part", thirteen for "Measurement", one for
            // "MeasurementValue" and three for "FeatureCharacteristic". The same
            // SysExp("Teilenummer") source feeds both the "Part" entry and a "Measurement" entry,
            // so a single input value fills two targets. Every entry shares the same trailing
            // arguments. The "Measurement" key 4 entry passes a literal expression instead of a
            // SysExp call; it combines DateTime(Datum) and DateTime(Uhrzeit) into one value.
            // Entries carrying a de-DE MappingCultureItem read text with German number formatting,
            // where the comma is the decimal separator, so "1,5" becomes 1.5.
            this.MappingFragment = new MappingFragment(new MappingEntry[] {
                new MappingEntry("Part", (UInt16)1001, new MappingValue(ImportParserHelper.SysExp("Teilenummer")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)6, new MappingValue(ImportParserHelper.SysExp("Ident")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)42, new MappingValue(ImportParserHelper.SysExp("Derivat")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)861, new MappingValue(ImportParserHelper.SysExp("Antrieb")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)17, new MappingValue(ImportParserHelper.SysExp("Teilenummer")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)19, new MappingValue(ImportParserHelper.SysExp("Aenderungsstand")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)32, new MappingValue(ImportParserHelper.SysExp("Benennung")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)12, new MappingValue(ImportParserHelper.SysExp("Produktionsnnummer")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)26, new MappingValue(ImportParserHelper.SysExp("laufende_Nummer")) , true, "Default", 0, "Create", false),			
                new MappingEntry("Measurement", (UInt16)51, new MappingValue(ImportParserHelper.SysExp("Kunde")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)10, new MappingValue(ImportParserHelper.SysExp("Messmaschine")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)8, new MappingValue(ImportParserHelper.SysExp("Pruefer")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)3, new MappingValue(ImportParserHelper.SysExp("Bemerkung")) , true, "Default", 0, "Create", false),
                new MappingEntry("Measurement", (UInt16)4, new MappingValue("${ Combine( DateTime(Datum), DateTime(Uhrzeit) ) }", new MappingCultureItem(CultureInfo.GetCultureInfo("de-DE"))) , true, "Default", 0, "Create", false),
                new MappingEntry("MeasurementValue", (UInt16)1, new MappingValue(ImportParserHelper.SysExp("Ist"),new MappingCultureItem(CultureInfo.GetCultureInfo("de-DE"))), true, "Default", 0, "Create", false),
                new MappingEntry("FeatureCharacteristic", (UInt16)2100, new MappingValue(ImportParserHelper.SysExp("Soll"), new MappingCultureItem(CultureInfo.GetCultureInfo("de-DE"))), true, "Default", 0, "Create", false),
                new MappingEntry("FeatureCharacteristic", (UInt16)2110, new MappingValue(ImportParserHelper.SysExp("UntTol"), new MappingCultureItem(CultureInfo.GetCultureInfo("de-DE"))), true, "Default", 0, "Create", false),
                new MappingEntry("FeatureCharacteristic", (UInt16)2111, new MappingValue(ImportParserHelper.SysExp("ObTol"), new MappingCultureItem(CultureInfo.GetCultureInfo("de-DE"))), true, "Default", 0, "Create", false),
            });
            // Created in the constructor like the other fragments, so this property is not null
            // after construction.
            FaroTxtFragment = new FaroTxtFragment();
            this.MandatoryFieldFragment = new MandatoryFieldFragment();
            this.EncodingFragment = new EncodingFragment();
        }

        public PathRuleFragment PathRuleFragment { get; set; }

        public MappingFragment MappingFragment { get; set; }

        public FaroTxtFragment FaroTxtFragment { get; set; }

        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }

        public EncodingFragment EncodingFragment { get; set; }
        /// <summary>
        /// Uses double dispatch. Because `this` has the static type FaroTxtParserOptions here, C#
        /// overload resolution picks the Call overload for this class, so the target gets the
        /// concrete options type without casting.
        /// </summary>
        public override void Dispatch(IParserOptionsDispatchTarget optionsDispatchTarget)
        {
            optionsDispatchTarget.Call(this);
        }
    }
}

/*
 * Builds the default options for one parser type. It combines path rule, IPN, mandatory-field and
 * encoding fragments with a mapping that sends parsed fields and template expressions into
 * numbered entries for Measurement, MeasurementValue and FeatureCharacteristic. The constructor
 * fills every part, and the mapping pulls its translation text from static replacement tables
 * declared lower in the class. Those static fields are initialised before any instance constructor
 * runs, so their position after the constructor is harmless. Dispatch passes the object on to a
 * dispatch target.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
	public class IpnParserOptions : ParserOptionsBase
	{
		public IpnParserOptions()
		{
			PathRuleFragment = new PathRuleFragment();

			// Most entries wrap one source field via ImportParserHelper.SysExp; the 2100 entry is
			// the fixed text "0", and the Messdatum entry also carries the de-DE culture. In the
			// ID2 entries the doubled braces emit literal braces and { "ID2" } inserts ID2, so the
			// 861 entry stores
			// ${List.FirstOrNull(List.Intersection(String.Chunk(ID2,2),["P_","R_","1","2"]))}.
			// Each ID2 entry lists a different set of codes and passes its result through
			// Id2TranslationTable. The numbers 861, 862 and 866 get entries from both ID2 and
			// AuxID2.
			MappingFragment = new MappingFragment(new[]
			{
				new MappingEntry("Measurement", 6, new MappingValue(ImportParserHelper.SysExp("WSKNr")), true),
				new MappingEntry("Measurement", 6, new MappingValue(ImportParserHelper.SysExp("Bauteilnummer")), true),
				new MappingEntry("Measurement", 6, new MappingValue(ImportParserHelper.SysExp("JSN")), true),
				new MappingEntry("Measurement", 4, new MappingValue(ImportParserHelper.SysExp("Messdatum"), new MappingCultureItem(CultureInfo.GetCultureInfo("de-DE"))), true),
				new MappingEntry(
								"Measurement",
								844,
								new MappingValue(ImportParserHelper.SysExp("ID1"), replacementTable: Id1TranslationTable),
								true),
				new MappingEntry(
								"Measurement",
								844,
								new MappingValue(ImportParserHelper.SysExp("AuxID1"), replacementTable: Id1TranslationTable),
								true),
				new MappingEntry(
								"Measurement",
								844,
								new MappingValue(ImportParserHelper.SysExp("MessArt"), replacementTable: Id1TranslationTable),
								true),
				new MappingEntry("Measurement", 861, new MappingValue($"${{List.FirstOrNull(List.Intersection(String.Chunk({ "ID2" },2),[\"P_\",\"R_\",\"1\",\"2\"]))}}", replacementTable: Id2TranslationTable), true),
				new MappingEntry("Measurement", 862, new MappingValue($"${{List.FirstOrNull(List.Intersection(String.Chunk({ "ID2" },2),[\"LL\",\"RL\"]))}}", replacementTable: Id2TranslationTable), true),
				new MappingEntry("Measurement", 863, new MappingValue($"${{List.FirstOrNull(List.Intersection(String.Chunk({ "ID2" },2),[\"FR\",\"QU\",\"FV\",\"FM\",\"QM\",\"GA\"]))}}", replacementTable: Id2TranslationTable), true),
				new MappingEntry("Measurement", 866, new MappingValue($"${{List.FirstOrNull(List.Intersection(String.Chunk({ "ID2" },2),[\"ND\",\"PD\"]))}}", replacementTable: Id2TranslationTable), true),
				new MappingEntry("Measurement", 867, new MappingValue($"${{List.FirstOrNull(List.Intersection(String.Chunk({ "ID2" },2),[\"_S\",\"3\"]))}}", replacementTable: Id2TranslationTable), true),
				new MappingEntry("Measurement", 862, new MappingValue("${AuxID2[0]}", replacementTable: AuxId2Pos1TranslationTable), true),
				new MappingEntry("Measurement", 862, new MappingValue("${AuxID2[1]}", replacementTable: AuxId2Pos2TranslationTable), true),
				new MappingEntry("Measurement", 866, new MappingValue("${AuxID2[2]}", replacementTable: AuxId2Pos3TranslationTable), true),
				new MappingEntry("Measurement", 861, new MappingValue($"${{List.FirstOrNull(List.Intersection([{ "AuxID2" }[3]],[\"C\"]))}}", replacementTable: AuxId2Pos4TranslationTable), true),
				new MappingEntry("Measurement", 863, new MappingValue($"${{List.FirstOrNull(List.Intersection([{ "AuxID2" }[3]],[\"F\",\"Q\"]))}}", replacementTable: AuxId2Pos4TranslationTable), true),
				new MappingEntry("Measurement", 873, new MappingValue(ImportParserHelper.SysExp("Farbcode")), true),
				new MappingEntry("Measurement", 9, new MappingValue(ImportParserHelper.SysExp("AUX1")), true),
				new MappingEntry("MeasurementValue", 1, new MappingValue(ImportParserHelper.SysExp("Deviation")), true),
				new MappingEntry("FeatureCharacteristic", 2101, new MappingValue(ImportParserHelper.SysExp("TargetValue")), true),
				new MappingEntry("FeatureCharacteristic", 2100, new MappingValue("0"), true),
				new MappingEntry("FeatureCharacteristic", 2112, new MappingValue(ImportParserHelper.SysExp("LowerAllowance")), true),
				new MappingEntry("FeatureCharacteristic", 2113, new MappingValue(ImportParserHelper.SysExp("UpperAllowance")), true),
				new MappingEntry("FeatureCharacteristic", 2110, new MappingValue(ImportParserHelper.SysExp("LowerLimitValue")), true),
				new MappingEntry("FeatureCharacteristic", 2111, new MappingValue(ImportParserHelper.SysExp("UpperLimitValue")), true),
				new MappingEntry("FeatureCharacteristic", 2114, new MappingValue(ImportParserHelper.SysExp("LowerRejectLimit")), true),
				new MappingEntry("FeatureCharacteristic", 2115, new MappingValue(ImportParserHelper.SysExp("UpperRejectLimit")), true),
			});

			// Each remaining fragment starts as a fresh default, so every property holds an object
			// once construction finishes.
			IpnFragment = new IpnFragment();
			MandatoryFieldFragment = new MandatoryFieldFragment();
			EncodingFragment = new EncodingFragment();
		}

		/// <summary>
		/// The setters let a caller swap in a configured fragment in place of the default built by
		/// the constructor.
		/// </summary>
		public PathRuleFragment PathRuleFragment { get; set; }
		public MappingFragment MappingFragment { get; set; }
		public IpnFragment IpnFragment { get; set; }
		public MandatoryFieldFragment MandatoryFieldFragment { get; set; }
		public EncodingFragment EncodingFragment { get; set; }

		/// <summary>
		/// Because `this` has the static type IpnParserOptions here, overload resolution picks the
		/// Call overload for this options type without any type check in the target.
		/// </summary>
		public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
		{
			dispatchTarget.Call(this);
		}

		/// <summary>
		/// Text for the two-letter codes in ID1. The ID1, AuxID1 and MessArt entries all share this
		/// table, and all three are mapped under 844.
		/// </summary>
		private static readonly List<ReplacementTableEntry> Id1TranslationTable = new List<ReplacementTableEntry>
		{
			new ReplacementTableEntry("SE", "Serienmessung"),
			new ReplacementTableEntry("KE", "KMG Messteil einschl"),
			new ReplacementTableEntry("KA", "KMG Messteil ausschl"),
			new ReplacementTableEntry("TD", "Teildynamischer Test"),
			new ReplacementTableEntry("VD", "Volldynamischer Test"),
			new ReplacementTableEntry("NA", "Nacharbeit"),
		};

		/// <summary>
		/// A single table serves all five ID2 entries, grouped in the same order as their code
		/// lists in the mapping. A two-character code and a one-character code can share a text:
		/// "P_" and "2" both give "PHEV". "LL" and "RL" map to themselves, so a matched code comes
		/// out unchanged.
		/// </summary>
		private static readonly List<ReplacementTableEntry> Id2TranslationTable = new List<ReplacementTableEntry>
		{
			new ReplacementTableEntry("P_", "PHEV"),
			new ReplacementTableEntry("R_", "RS"),
			new ReplacementTableEntry("1", "RS"),
			new ReplacementTableEntry("2", "PHEV"),

			new ReplacementTableEntry("LL", "LL"),
			new ReplacementTableEntry("RL", "RL"),

			new ReplacementTableEntry("FR", "Frontantr."),
			new ReplacementTableEntry("QU", "quattro"),
			new ReplacementTableEntry("FV", "Front VL"),
			new ReplacementTableEntry("FM", "Front ML"),
			new ReplacementTableEntry("QM", "quattro"),
			new ReplacementTableEntry("GA", "Gas"),

			new ReplacementTableEntry("ND", "Normaldach"),
			new ReplacementTableEntry("PD", "Panoramadach"),

			new ReplacementTableEntry("_S", "S line"),
			new ReplacementTableEntry("3", "S line"),
		};

		/// <summary>
		/// AuxID2 is read one character at a time. Positions 0, 1 and 2 each use their own table.
		/// Position 3 is first split by intersection, with C going to 861 and F or Q to 863, and
		/// then goes through AuxId2Pos4TranslationTable. In every AuxID2 table "_" maps to the text
		/// "${null}". For example, AuxID2 "_R__" looks up "${null}" for position 0 and "RL" for
		/// position 1.
		/// </summary>
		private static readonly List<ReplacementTableEntry> AuxId2Pos1TranslationTable = new List<ReplacementTableEntry>
		{
			new ReplacementTableEntry("N", "NAR"),
			new ReplacementTableEntry("_", "${null}")
		};
		/// <summary>
		/// Position 1 of AuxID2 feeds 862, the same number as the ID2 "LL"/"RL" entry, and gives
		/// the same texts.
		/// </summary>
		private static readonly List<ReplacementTableEntry> AuxId2Pos2TranslationTable = new List<ReplacementTableEntry>
		{
			new ReplacementTableEntry("L", "LL"),
			new ReplacementTableEntry("R", "RL"),
			new ReplacementTableEntry("_", "${null}")
		};
		/// <summary>
		/// Position 2 of AuxID2 feeds 866; "A" gives "Panoramadach", which is also the text for the
		/// ID2 code "PD".
		/// </summary>
		private static readonly List<ReplacementTableEntry> AuxId2Pos3TranslationTable = new List<ReplacementTableEntry>
		{
			new ReplacementTableEntry("A", "Panoramadach"),
			new ReplacementTableEntry("D", "SD"),
			new ReplacementTableEntry("_", "${null}")
		};
		/// <summary>
		/// "C" is only reachable through the 861 entry, and "F" and "Q" only through the 863 entry,
		/// because each entry's intersection list admits just those letters.
		/// </summary>
		private static readonly List<ReplacementTableEntry> AuxId2Pos4TranslationTable = new List<ReplacementTableEntry>
		{
			new ReplacementTableEntry("C", "CNG"),
			new ReplacementTableEntry("F", "Front"),
			new ReplacementTableEntry("Q", "quattro"),
			new ReplacementTableEntry("_", "${null}")
		};
	}
}

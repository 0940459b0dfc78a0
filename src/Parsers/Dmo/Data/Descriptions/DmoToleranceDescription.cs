/*
 * Holds a fixed table of tolerance kinds for the Dmo parser. Each kind is a static instance that
 * pairs a positional token pattern with the attribute names those positions fill, kept separately
 * for nominal definition lines and for actual result lines. GetSyntaxDescription and
 * GetMappingDescription return the pair for one mode, so index i of the syntax lines up with index
 * i of the mapping. Each instance also carries a name extension, optional source attribute names
 * for the target and actual values, and fixed attributes to add. AllToleranceDescriptions gathers
 * all 26 instances in one read-only list.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions
{
	/// <summary>
	/// In every instance here, each syntax array has the same length as the mapping array of the
	/// same mode. Any new description must keep that rule, or positions would map to the wrong
	/// attribute.
	/// </summary>
	public class DmoToleranceDescription : IDmoDefinitionDescription
	{
		/// <summary>
		/// Tolerance kind of this description; each static instance uses a different enum value.
		/// Unlike the other settings it is a public, writable field.
		/// </summary>
		public EnumDmoTolerances _Type;
		/// <summary>
		/// Suffix exposed through Extension. It is not unique across kinds: CorTolXDescr and
		/// DistbXDescr both use "X", PerpDescr and PosDescr both use "P", and ProfPDescr and
		/// ProfSDescr both use "N". WidthIJKDescr leaves it null and uses IndexedExtensions
		/// instead.
		/// </summary>
		private string _Extension;
		/// <summary>
		/// Attribute name used for the target value. Only the CORTOL X/Y/Z, DIAM and WIDTH
		/// SHORT/LONG descriptions set it; it is null on all others.
		/// </summary>
		private string _TargetFrom;
		/// <summary>
		/// Counterpart of _TargetFrom for the actual value. Every description that sets one also
		/// sets the other, using the same name plus "Actual", e.g. "Diameter" and "DiameterActual".
		/// </summary>
		private string _ActualFrom;
		/// <summary>
		/// Per-index replacements for Extension, TargetFrom and ActualFrom. They are set only on
		/// WidthIJKDescr and stay null on every other instance, so invoking them elsewhere would
		/// throw.
		/// </summary>
		public Func<int, string> IndexedExtensions;
		/// <summary>
		/// For WidthIJKDescr, index 1 gives "Length", index 2 gives "Length2", and any other index
		/// gives null.
		/// </summary>
		public Func<int, string> IndexedTargetFrom;
		public Func<int, string> IndexedActualFrom;

		#region Tolerance Descriptions
		/// <summary>
		/// On definition lines the allowances come from positions 2 and 3; on actual lines
		/// Deviation comes from position 2. Direction is fixed to "X". The Y and Z descriptions
		/// below differ only in axis keyword, extension, source names and direction.
		/// </summary>
		public static readonly DmoToleranceDescription CorTolXDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.CortolX,
			_DefinitionSyntax = new string[]
			 {
				"CORTOL", "XAXIS", null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", null, "LowerAllowance", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"CORTOL", "XAXIS", null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", null, "Deviation", null
			 },
			_Extension = "X",
			_TargetFrom = "XPosition",
			_ActualFrom = "XPositionActual",
			_StandardAttributes =
			{
				{ "Direction", new BasicPositionalString("X", null) }
			},
		}
		;

		/// <summary>
		/// Same layout as CorTolXDescr, with "YAXIS" and the Y names.
		/// </summary>
		public static readonly DmoToleranceDescription CorTolYDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.CortolY,
			_DefinitionSyntax = new string[]
			 {
				"CORTOL", "YAXIS", null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", null, "LowerAllowance", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"CORTOL", "YAXIS", null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", null, "Deviation", null
			 },
			_Extension = "Y",
			_TargetFrom = "YPosition",
			_ActualFrom = "YPositionActual",
			_StandardAttributes =
			{
				{ "Direction", new BasicPositionalString("Y", null) }
			},
		}
		;

		/// <summary>
		/// Same layout as CorTolXDescr, with "ZAXIS" and the Z names.
		/// </summary>
		public static readonly DmoToleranceDescription CorTolZDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.CortolZ,
			_DefinitionSyntax = new string[]
			 {
				"CORTOL", "ZAXIS", null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", null, "LowerAllowance", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"CORTOL", "ZAXIS", null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", null, "Deviation", null
			 },
			_Extension = "Z",
			_TargetFrom = "ZPosition",
			_ActualFrom = "ZPositionActual",
			_StandardAttributes =
			{
				{ "Direction", new BasicPositionalString("Z", null) }
			},
		}
		;

		/// <summary>
		/// Keeps the CORTOL position layout but sets no standard attributes and no source names, so
		/// TargetFrom and ActualFrom are null.
		/// </summary>
		public static readonly DmoToleranceDescription CorTolAngleDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.CortolAngle,
			_DefinitionSyntax = new string[]
			 {
				"CORTOL", "ANGLE", null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", null, "LowerAllowance", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"CORTOL", "ANGLE", null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", null, "Deviation", null
			 },
			_Extension = "ANG",
		}
		;

		/// <summary>
		/// The definition line supplies only the upper allowance. TargetValue and LowerAllowance
		/// come from the fixed attributes as "0", together with LowerLimitType "2". The actual
		/// pattern is one position longer than the definition pattern.
		/// </summary>
		public static readonly DmoToleranceDescription FlatDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Flat,
			_DefinitionSyntax = new string[]
			 {
				"FLAT", null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"FLAT", null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null
			 },
			_Extension = "FL",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) },
				{ "LowerAllowance", new BasicPositionalString("0", null) },
				{ "LowerLimitType", new BasicPositionalString("2", null) }
			},
		}
		;

		/// <summary>
		/// Actual lines have five positions against three on definition lines. Only position 1 is
		/// mapped, to Deviation.
		/// </summary>
		public static readonly DmoToleranceDescription PerpDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Perp,
			_DefinitionSyntax = new string[]
			 {
				"PERP", null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "UpperAllowance", null
			 },
			_ActualSyntax = new string[]
			 {
				"PERP", null, null, null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null, null, null
			 },
			_Extension = "P",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) },
				{ "LowerAllowance", new BasicPositionalString("0", null) },
				{ "LowerLimitType", new BasicPositionalString("2", null) }
			},
		}
		;

		/// <summary>
		/// Both allowances come from the definition line, and only TargetValue is fixed. It shares
		/// extension "N" with ProfSDescr.
		/// </summary>
		public static readonly DmoToleranceDescription ProfPDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.ProfP,
			_DefinitionSyntax = new string[]
			 {
				"PROFP", null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "LowerAllowance", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"PROFP", null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null
			 },
			_Extension = "N",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) }
			},
		}
		;

		/// <summary>
		/// Unlike ProfPDescr, actual position 1 goes to PROFSDeviationComparison and Deviation
		/// moves to position 2.
		/// </summary>
		public static readonly DmoToleranceDescription ProfSDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.ProfS,
			_DefinitionSyntax = new string[]
			 {
				"PROFS", null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "LowerAllowance", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"PROFS", null, null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "PROFSDeviationComparison", "Deviation", null
			 },
			_Extension = "N",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) }
			},
		}
		;

		/// <summary>
		/// Position 1 is unmapped on both line kinds, so the allowance and the deviation are read
		/// from position 2.
		/// </summary>
		public static readonly DmoToleranceDescription PosDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Pos,
			_DefinitionSyntax = new string[]
			 {
				"POS", null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", null, "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"POS", null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", null, "Deviation"
			 },
			_Extension = "P",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) },
				{ "LowerAllowance", new BasicPositionalString("0", null) },
				{ "LowerLimitType", new BasicPositionalString("2", null) }
			},
		}
		;

		/// <summary>
		/// The actual pattern has one more position than the definition pattern, inserted right
		/// after DISTB. As a result NOMINL moves from index 1 to 2, XAXIS from 5 to 6, Actual is
		/// read from index 3, and the last index, 7, goes to EvlelixDeviation.
		/// </summary>
		public static readonly DmoToleranceDescription DistbXDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.DistbX,
			_DefinitionSyntax = new string[]
			 {
				"DISTB", "NOMINL", null, null, null, "XAXIS", null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", null, "TargetValue", "LowerAllowance", "UpperAllowance", null, null
			 },
			_ActualSyntax = new string[]
			 {
				"DISTB", null, "NOMINL", null, null, null, "XAXIS", null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", null, null, "Actual", null, null, null, "EvlelixDeviation"
			 },
			_Extension = "X",
			_StandardAttributes =
			{
				{ "Direction", new BasicPositionalString("X", null) }
			},
		}
		;

		public static readonly DmoToleranceDescription DistbYDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.DistbY,
			_DefinitionSyntax = new string[]
			 {
				"DISTB", "NOMINL", null, null, null, "YAXIS", null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", null, "TargetValue", "LowerAllowance", "UpperAllowance", null, null
			 },
			_ActualSyntax = new string[]
			 {
				"DISTB", null, "NOMINL", null, null, null, "YAXIS", null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", null, null, "Actual", null, null, null, "EvlelixDeviation"
			 },
			_Extension = "Y",
			_StandardAttributes =
			{
				{ "Direction", new BasicPositionalString("Y", null) }
			},
		}
		;

		public static readonly DmoToleranceDescription DistbZDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.DistbZ,
			_DefinitionSyntax = new string[]
			 {
				"DISTB", "NOMINL", null, null, null, "ZAXIS", null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", null, "TargetValue", "LowerAllowance", "UpperAllowance", null, null
			 },
			_ActualSyntax = new string[]
			 {
				"DISTB", null, "NOMINL", null, null, null, "ZAXIS", null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", null, null, "Actual", null, null, null, "EvlelixDeviation"
			 },
			_Extension = "Z",
			_StandardAttributes =
			{
				{ "Direction", new BasicPositionalString("Z", null) }
			},
		}
		;

		/// <summary>
		/// Uses the same DISTB layout with "PT2PT" in place of the axis keyword, and sets no
		/// Direction attribute.
		/// </summary>
		public static readonly DmoToleranceDescription DistbPt2PtDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.DistbPt2Pt,
			_DefinitionSyntax = new string[]
			 {
				"DISTB", "NOMINL", null, null, null, "PT2PT", null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", null, "TargetValue", "LowerAllowance", "UpperAllowance", null, null
			 },
			_ActualSyntax = new string[]
			 {
				"DISTB", null, "NOMINL", null, null, null, "PT2PT", null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", null, null, "Actual", null, null, null, "EvlelixDeviation"
			 },
			_Extension = "E",
		}
		;

		/// <summary>
		/// Allowances come from positions 1 and 2. The two trailing positions are present in both
		/// patterns but left unmapped.
		/// </summary>
		public static readonly DmoToleranceDescription DiamDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Diam,
			_DefinitionSyntax = new string[]
			 {
				"DIAM", null, null, null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "LowerAllowance", "UpperAllowance", null, null
			 },
			_ActualSyntax = new string[]
			 {
				"DIAM", null, null, null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null, null, null
			 },
			_Extension = "D",
			_TargetFrom = "Diameter",
			_ActualFrom = "DiameterActual",
		}
		;

		/// <summary>
		/// TargetValue appears both in the definition mapping at position 1 and as a fixed "0"
		/// standard attribute. The actual pattern is one position shorter than the definition
		/// pattern.
		/// </summary>
		public static readonly DmoToleranceDescription AnglelbDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Anglelb,
			_DefinitionSyntax = new string[]
			 {
				"ANGLB", null, null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "TargetValue", "LowerAllowance", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"ANGLB", null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null
			 },
			_Extension = "A",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) }
			},
		}
		;

		/// <summary>
		/// Holds "SHORT" at index 3 of both patterns and names Length2 as its source.
		/// WidthLongDescr is the "LONG" counterpart and uses Length.
		/// </summary>
		public static readonly DmoToleranceDescription WidthShortDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.WidthShort,
			_DefinitionSyntax = new string[]
			 {
				"WIDTH", null, null, "SHORT"
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "LowerAllowance", "UpperAllowance", null
			 },
			_ActualSyntax = new string[]
			 {
				"WIDTH", null, null, "SHORT"
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null, null
			 },
			_Extension = "B",
			_TargetFrom = "Length2",
			_ActualFrom = "Length2Actual",
		}
		;

		public static readonly DmoToleranceDescription WidthLongDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.WidthLong,
			_DefinitionSyntax = new string[]
			 {
				"WIDTH", null, null, "LONG"
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "LowerAllowance", "UpperAllowance", null
			 },
			_ActualSyntax = new string[]
			 {
				"WIDTH", null, null, "LONG"
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null, null
			 },
			_Extension = "L",
			_TargetFrom = "Length",
			_ActualFrom = "LengthActual",
		}
		;

		/// <summary>
		/// A six-position WIDTH pattern with no keyword after WIDTH. It has no fixed extension or
		/// source names and relies on the indexed delegates. For example, index 1 gives "L1",
		/// "Length" and "LengthActual", while index 3 gives "L3" and null for both sources.
		/// </summary>
		public static readonly DmoToleranceDescription WidthIJKDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.WidthIJK,
			_DefinitionSyntax = new string[]
			 {
				"WIDTH", null, null, null, null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "LowerAllowance", "UpperAllowance", null, null, null
			 },
			_ActualSyntax = new string[]
			 {
				"WIDTH", null, null, null, null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null, null, null, null
			 },
			IndexedExtensions = i => $"L{i}",
			IndexedTargetFrom = i => i == 1 ? "Length" : (i == 2 ? "Length2" : null),
			IndexedActualFrom = i => i == 1 ? "LengthActual" : (i == 2 ? "Length2Actual" : null),
		}
		;

		/// <summary>
		/// The definition supplies only the upper allowance; the target and lower limit are fixed.
		/// The actual pattern has one extra unmapped position.
		/// </summary>
		public static readonly DmoToleranceDescription CylindricityDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Cylindricity,
			_DefinitionSyntax = new string[]
			 {
				"CYLCTY", null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"CYLCTY", null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null
			 },
			_Extension = "CYL",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) },
				{ "LowerAllowance", new BasicPositionalString("0", null) },
				{ "LowerLimitType", new BasicPositionalString("2", null) }
			},
		}
		;

		/// <summary>
		/// The actual line has six positions, one more than the definition line. Only position 1
		/// carries a value on either kind.
		/// </summary>
		public static readonly DmoToleranceDescription CircularRunoutDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.CircularRunout,
			_DefinitionSyntax = new string[]
			 {
				"CRNOUT", null, null, null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "UpperAllowance", null, null, null
			 },
			_ActualSyntax = new string[]
			 {
				"CRNOUT", null, null, null, null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null, null, null, null
			 },
			_Extension = "TO",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) },
				{ "LowerAllowance", new BasicPositionalString("0", null) },
				{ "LowerLimitType", new BasicPositionalString("2", null) }
			},
		}
		;

		/// <summary>
		/// Uses extension "UNK". The actual pattern has six positions, while the definition pattern
		/// has two.
		/// </summary>
		public static readonly DmoToleranceDescription ParlelDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Parlel,
			_DefinitionSyntax = new string[]
			 {
				"PARLEL", null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"PARLEL", null, null, null, null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null, null, null, null
			 },
			_Extension = "UNK",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) },
				{ "LowerAllowance", new BasicPositionalString("0", null) },
				{ "LowerLimitType", new BasicPositionalString("2", null) }
			},
		}
		;

		/// <summary>
		/// Here the actual pattern is shorter than the definition pattern: two positions against
		/// three.
		/// </summary>
		public static readonly DmoToleranceDescription ConcenDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Concen,
			_DefinitionSyntax = new string[]
			 {
				"CONCEN", null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "UpperAllowance", null
			 },
			_ActualSyntax = new string[]
			 {
				"CONCEN", null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation"
			 },
			_Extension = "CON",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) },
				{ "LowerAllowance", new BasicPositionalString("0", null) },
				{ "LowerLimitType", new BasicPositionalString("2", null) }
			},
		}
		;

		/// <summary>
		/// Two positions on both line kinds, each mapped to TolID and one value, with the target
		/// and lower limit fixed.
		/// </summary>
		public static readonly DmoToleranceDescription CirltyDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Cirlty,
			_DefinitionSyntax = new string[]
			 {
				"CIRLTY", null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"CIRLTY", null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation"
			 },
			_Extension = "CIR",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) },
				{ "LowerAllowance", new BasicPositionalString("0", null) },
				{ "LowerLimitType", new BasicPositionalString("2", null) }
			},
		}
		;

		/// <summary>
		/// Same two-position shape as CirltyDescr, with its own keyword and extension.
		/// </summary>
		public static readonly DmoToleranceDescription SymDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Sym,
			_DefinitionSyntax = new string[]
			 {
				"SYM", null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"SYM", null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation"
			 },
			_Extension = "SYM",
			_StandardAttributes =
			{
				{ "TargetValue", new BasicPositionalString("0", null) },
				{ "LowerAllowance", new BasicPositionalString("0", null) },
				{ "LowerLimitType", new BasicPositionalString("2", null) }
			},
		}
		;

		/// <summary>
		/// The definition supplies TargetValue and UpperAllowance, so only the lower limit is
		/// fixed. Actual lines fill two deviation attributes, Deviation and SYRIRODeviation.
		/// </summary>
		public static readonly DmoToleranceDescription AnglrDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Anglr,
			_DefinitionSyntax = new string[]
			 {
				"ANGLR", null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "TargetValue", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"ANGLR", null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", "SYRIRODeviation"
			 },
			_Extension = "ANGLR",
			_StandardAttributes =
			{
				{ "LowerAllowance", new BasicPositionalString("0", null) },
				{ "LowerLimitType", new BasicPositionalString("2", null) }
			},
		}
		;

		/// <summary>
		/// Sets no standard attributes; both allowances and the deviation come from the lines
		/// themselves.
		/// </summary>
		public static readonly DmoToleranceDescription RadDescr = new DmoToleranceDescription
		{
			_Type = EnumDmoTolerances.Rad,
			_DefinitionSyntax = new string[]
			 {
				"RAD", null, null
			 },
			_DefinitionMapping = new string[]
			 {
				"TolID", "LowerAllowance", "UpperAllowance"
			 },
			_ActualSyntax = new string[]
			 {
				"RAD", null, null
			 },
			_ActualMapping = new string[]
			 {
				"TolID", "Deviation", null
			 },
			_Extension = "RAD",
		}
		;


		/// <summary>
		/// Static fields initialize in textual order, so this list must stay after every
		/// description it names; placed earlier, it would hold nulls. A new description must also
		/// be added here to appear in the list.
		/// </summary>
		public static readonly ReadOnlyList<DmoToleranceDescription> AllToleranceDescriptions = new ReadOnlyList<DmoToleranceDescription>(new DmoToleranceDescription[]
		{
			CorTolXDescr,
			CorTolYDescr,
			CorTolZDescr,
			CorTolAngleDescr,
			FlatDescr,
			PerpDescr,
			ProfPDescr,
			ProfSDescr,
			PosDescr,
			DistbXDescr,
			DistbYDescr,
			DistbZDescr,
			DistbPt2PtDescr,
			DiamDescr,
			AnglelbDescr,
			WidthShortDescr,
			WidthLongDescr,
			WidthIJKDescr,
			CylindricityDescr,
			CircularRunoutDescr,
			ParlelDescr,
			ConcenDescr,
			CirltyDescr,
			SymDescr,
			AnglrDescr,
			RadDescr,
		});
		#endregion

		/// <summary>
		/// Defaults to an empty array, so an instance without a pattern returns empty rather than
		/// null. Every static instance overrides all four arrays.
		/// </summary>
		private string[] _DefinitionSyntax = new string[] { };
		private string[] _DefinitionMapping = new string[] { };
		private string[] _ActualSyntax = new string[] { };
		private string[] _ActualMapping = new string[] { };
		/// <summary>
		/// Readonly, so the initializers above add entries to this dictionary through
		/// collection-initializer syntax rather than replacing it. A duplicate key within one
		/// initializer would throw during type initialization.
		/// </summary>
		private readonly Dictionary<string, IPositionalString> _StandardAttributes = new Dictionary<string, IPositionalString>();

		/// <summary>
		/// Private, so the static fields above are the only instances that can exist.
		/// </summary>
		private DmoToleranceDescription()
		{ }

		/// <summary>
		/// Returns the stored array itself, so any change a caller makes to it alters the shared
		/// description.
		/// </summary>
		public string[] GetSyntaxDescription(EnumDmoDefinitionMode mode)
		{
			// Any mode other than Nominal gets the result-line syntax, so a newly added mode
			// would silently read result lines.
			return mode == EnumDmoDefinitionMode.Nominal ? _DefinitionSyntax : _ActualSyntax;
		}

		public string[] GetMappingDescription(EnumDmoDefinitionMode mode)
		{
			// Uses the same mode test as GetSyntaxDescription. For any mode, the two returned
			// arrays therefore have equal length, and index i of one describes index i of the
			// other.
			return mode == EnumDmoDefinitionMode.Nominal ? _DefinitionMapping : _ActualMapping;
		}

		/// <summary>
		/// Null for WidthIJKDescr, which sets only IndexedExtensions.
		/// </summary>
		public string Extension => _Extension;

		/// <summary>
		/// Null unless the description sets a source name; the same holds for ActualFrom.
		/// </summary>
		public string TargetFrom => _TargetFrom;
		public string ActualFrom => _ActualFrom;

		/// <summary>
		/// Exposes the instance's own dictionary, shared by every user of this static description.
		/// It is empty for descriptions without fixed attributes, such as DiamDescr or RadDescr.
		/// </summary>
		public Dictionary<string, IPositionalString> StandardAttributes => _StandardAttributes;
	}
	
}

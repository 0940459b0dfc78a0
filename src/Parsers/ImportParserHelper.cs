using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers
{
	/// <summary>
	/// The general helper class for ImportParser.
	/// </summary>
	public static class ImportParserHelper
	{
		
		#region AttributeKey resolving
		/// <summary>
		/// Used when mapping called with explicit delegates for system or attribute key resolving
		/// -> exact implementation behaviour/syntax specific to file syntax
		/// </summary>
		public delegate bool BoolOperation(decimal x, decimal y);

		public delegate decimal DecimalOperation1(decimal x);

		public delegate decimal DecimalOperation2(decimal x, decimal y);

		#endregion

		#region Usefull parser helper methods

		/// <summary>
		/// Prefixes the name with "$", e.g. "Date" becomes "$Date".
		/// </summary>
		public static String SysExp(String name)
		{
			return "$" + name;
		}

		/// <summary>
		/// Does nothing if the fileString is not encapsuled by single quotes. 
		/// Otherwise the enclosing quotes are removed and escaped quotes ('') are unescaped (set to '). 
		/// </summary>
		/// <param name="fileString">quoted or unquoted file string</param>
		/// <returns>a normal c# (or .net in general) string</returns>
		public static String UnquoteString(String fileString)
		{
			var result = fileString;

			// Only strings that both start and end with a quote are changed; for example 'it''s'
			// becomes it's, while it''s is returned unchanged.
			if (fileString.StartsWith("'") && fileString.EndsWith("'"))
			{
				result = fileString.Substring(1, fileString.Length - 2);
				result = result.Replace("''", "'");
			}

			return result; ;
		}

		#endregion
		
		#region  operations


		/// <summary>
		/// Executes <paramref name="op" />  on the first values of the attribute mapping of <paramref name="op1Src"/>.<paramref name="op1Id" />  and <paramref name="op2Src"/>.<paramref name="op2Id" />  if those values are not null. Returns null otherwise.
		/// In the resulting PositionalString the lexical file position informations are merged.
		/// </summary>
		/// <param name="op1Src"></param>
		/// <param name="op1Id"></param>
		/// <param name="op2Src"></param>
		/// <param name="op2Id"></param>
		/// <param name="op"></param>
		/// <returns>The resulting positional string, or null if the mapping was not successfull</returns>
		public static IPositionalString PositionalStringMappingDecimalOperation(AttributeTemplates op1Src, string op1Id, AttributeTemplates op2Src, string op2Id, DecimalOperation2 op)
		{
			IList<IPositionalString> s1;
			IList<IPositionalString> s2;
			// Evaluation short-circuits, so the second source is not queried if the first lookup
			// fails. Only the first value of each mapping is used; any further values are ignored.
			if (op1Src.GetValue(op1Id, out s1) && op2Src.GetValue(op2Id, out s2)
				&& s1.Count > 0 && s2.Count > 0)
			{
				return PositionalStringDecimalOperation(s1[0], s2[0], op);
			}
			return null;
		}

		/// <summary>
		/// Executes <paramref name="op" /> on the values of <paramref name="op1" />  and <paramref name="op2" />.
		/// In the resulting PositionalString the lexical file position informations are merged.
		/// </summary>
		/// <returns>The resulting positional string</returns>
		public static IPositionalString PositionalStringDecimalOperation(IPositionalString op1, IPositionalString op2, DecimalOperation2 op)
		{
			// Positions of op1 are listed before those of op2, so highlighting covers both
			// operands. If either value fails to parse, the result holds a null value rather than
			// the method returning null.
			return new BasicPositionalString(
			  DecimalStringOperation(op1.GetValue(), op2.GetValue(), op),
			  new List<FilePositionInfo>(
				op1.GetAbsoluteFilePositions().Concat(op2.GetAbsoluteFilePositions())));
		}

		public static string DecimalStringOperation(string op1, string op2, DecimalOperation2 op)
		{
			decimal value1, value2;
			// Both operands are parsed with the invariant culture and NumberStyles.Float, so
			// "1.5e2" is read as 150 and "1,5" fails. The result returns null if either operand is
			// unparsable. An OverflowException thrown by op is not caught.
			if (decimal.TryParse(op1, NumberStyles.Float, CultureInfo.InvariantCulture, out value1) && decimal.TryParse(op2, NumberStyles.Float, CultureInfo.InvariantCulture, out value2))
			{
				return op(value1, value2).ToString(CultureInfo.InvariantCulture);
			}
			return null;
		}

		public static string DecimalStringOperation(string op1, DecimalOperation1 op)
		{
			decimal value1;
			// Returns null for unparsable input, e.g. "abc"; the result is formatted with the
			// invariant culture, so a value of 2.5 becomes "2.5".
			if (!decimal.TryParse(op1, NumberStyles.Float, CultureInfo.InvariantCulture, out value1))
				return null;

			return op(value1).ToString(CultureInfo.InvariantCulture);
		}

		public static bool? DecimalBoolOperation(string op1, string op2, BoolOperation op)
		{
			decimal value1, value2;
			// Returns null, not false, when either operand fails to parse, so callers can tell "no
			// comparison possible" apart from "comparison is false".
			if (decimal.TryParse(op1, NumberStyles.Float, CultureInfo.InvariantCulture, out value1) && decimal.TryParse(op2, NumberStyles.Float, CultureInfo.InvariantCulture, out value2))
			{
				return op(value1, value2);
			}
			return null;
		}

		#endregion operations
	}
}

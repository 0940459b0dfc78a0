using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// The value side of a <see cref="MappingEntry"/>: a system expression, the culture used to
	/// read numbers and dates from it, and a translation table applied to its result.
	/// </summary>
	public class MappingValue
	{
		public MappingValue() : this(null)
		{
		}

		/// <summary>
		/// The translation table is copied, so entries built from a shared default table don't
		/// share later edits.
		/// </summary>
		public MappingValue(string expr, MappingCultureItem cultureIdent = null, List<ReplacementTableEntry> replacementTable = null)
		{
			Expr = expr;
			CultureIdent = cultureIdent;
			TranslationTable = replacementTable == null ? new List<ReplacementTableEntry>() : new List<ReplacementTableEntry>(replacementTable);
		}

		public string Expr { get; set; }

		/// <summary>The culture for conversions; null (or an item without culture) means the import's default.</summary>
		public MappingCultureItem CultureIdent { get; set; }

		public List<ReplacementTableEntry> TranslationTable { get; set; }
	}
}

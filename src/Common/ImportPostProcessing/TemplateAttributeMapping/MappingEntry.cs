using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// One attribute mapping rule of the import options: for every tree item that carries the role
	/// <see cref="TargetTag"/>, the expression in <see cref="Value"/> is evaluated and written to the
	/// attribute <see cref="AttributeKey"/>. Stored in the import options JSON under these property
	/// names (see the migration steps).
	/// </summary>
	public class MappingEntry
	{
		public MappingEntry()
		{
			Value = new MappingValue();
			Active = true;
			MappingType = "Default";
			NewEntryStrategy = "Create";
			AttributeConcatenationSeparator = string.Empty;
		}

		public MappingEntry(string targetTag, ushort attributeKey, MappingValue value, bool active = true, string mappingType = "Default", ushort columnKey = 0,
			string newEntryStrategy = "Create", bool isAttributeConcatenationApplied = false, string attributeConcatenationSeparator = "")
		{
			TargetTag = targetTag;
			AttributeKey = attributeKey;
			Value = value ?? new MappingValue();
			Active = active;
			MappingType = mappingType;
			ColumnKey = columnKey;
			NewEntryStrategy = newEntryStrategy;
			IsAttributeConcatenationApplied = isAttributeConcatenationApplied;
			AttributeConcatenationSeparator = attributeConcatenationSeparator;
		}

		/// <summary>
		/// Copies the entry and its value, so changes to the copy (e.g. deactivation) leave the
		/// original untouched.
		/// </summary>
		public MappingEntry(MappingEntry other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			TargetTag = other.TargetTag;
			AttributeKey = other.AttributeKey;
			Value = other.Value == null ? new MappingValue() : new MappingValue(other.Value.Expr, other.Value.CultureIdent, other.Value.TranslationTable);
			Active = other.Active;
			MappingType = other.MappingType;
			ColumnKey = other.ColumnKey;
			NewEntryStrategy = other.NewEntryStrategy;
			IsAttributeConcatenationApplied = other.IsAttributeConcatenationApplied;
			AttributeConcatenationSeparator = other.AttributeConcatenationSeparator;
		}

		/// <summary>The entity role of the items the rule applies to, e.g. "Measurement".</summary>
		public string TargetTag { get; set; }

		/// <summary>The key of the target attribute.</summary>
		public ushort AttributeKey { get; set; }

		/// <summary>The value expression with its culture and translation table.</summary>
		public MappingValue Value { get; set; }

		public bool Active { get; set; }

		/// <summary>How a catalog attribute is filled: "Default", "Simple", "Index" or "Column".</summary>
		public string MappingType { get; set; }

		/// <summary>The catalog column written with mapping type "Column".</summary>
		public ushort ColumnKey { get; set; }

		public string NewEntryStrategy { get; set; }

		/// <summary>Whether values of several measurements are chained into one attribute value.</summary>
		public bool IsAttributeConcatenationApplied { get; set; }

		public string AttributeConcatenationSeparator { get; set; }
	}
}

/*
 * Pairs one attribute key with a list of value tokens; Accept forwards it to the visitor's
 * overload for this type.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class MultiCharacteristicDataField : IWeldetroField
	{
		public MultiCharacteristicDataField(GeneralToken<ushort> attributeKey, List<GeneralToken<string>> attributeValues)
		{
			AttributeKey = attributeKey;
			AttributeValues = attributeValues;
		}

		public GeneralToken<ushort> AttributeKey { get; private set; }

		public List<GeneralToken<string>> AttributeValues { get; private set; }

		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Shows the count, not the values: four entries give "{key}: 4 values".
		/// </summary>
		public override string ToString()
		{
			return $"{AttributeKey}: {AttributeValues.Count} values";
		}
	}
}

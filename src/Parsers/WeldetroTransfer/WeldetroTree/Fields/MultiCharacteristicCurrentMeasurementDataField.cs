/*
 * Pairs one attribute key with a list of value tokens and passes itself to a visitor through
 * Accept.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class MultiCharacteristicCurrentMeasurementDataField : IWeldetroField
	{
		public GeneralToken<ushort> AttributeKey { get; private set; }
		/// <summary>
		/// Keeps the list the caller passed in, not a copy, so later changes to that list show
		/// here.
		/// </summary>
		public List<GeneralToken<string>> AttributeValues { get; private set; }

		public MultiCharacteristicCurrentMeasurementDataField(GeneralToken<ushort> attributeKey, List<GeneralToken<string>> attributeValues)
		{
			AttributeKey = attributeKey;
			AttributeValues = attributeValues;
		}

		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}

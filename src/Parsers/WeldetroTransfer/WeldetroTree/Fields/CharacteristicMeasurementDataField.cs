/*
 * Holds one attribute value for a characteristic within a measurement, as attribute key,
 * characteristic index, measurement index and value tokens, and hands itself to visitors through
 * Accept.
 */
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	/// <summary>
	/// Shows the measurement index first, then the characteristic index, key and value.
	/// </summary>
	[DebuggerDisplay("M-{MeasurementIndex} CH-{CharacteristicIndex} {AttributeKey}: {AttributeValue}")]
	public class CharacteristicMeasurementDataField : IWeldetroField
	{
		/// <summary>
		/// The measurement index is the third parameter but is assigned last; the order of the
		/// arguments matters to callers.
		/// </summary>
		public CharacteristicMeasurementDataField(GeneralToken<ushort> attributeKey, GeneralToken<int> characteristicIndex, GeneralToken<int> measurementIndex, GeneralToken<string> attributeValue)
		{
			AttributeKey = attributeKey;
			CharacteristicIndex = characteristicIndex;
			AttributeValue = attributeValue;
			MeasurementIndex = measurementIndex;
		}

		public GeneralToken<ushort> AttributeKey { get; private set; }
		public GeneralToken<int> CharacteristicIndex { get; private set; }
		public GeneralToken<int> MeasurementIndex { get; private set; }
		public GeneralToken<string> AttributeValue { get; private set; }

		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}

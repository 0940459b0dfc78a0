/*
 * Holds one attribute of a characteristic as three tokens (attribute key, characteristic index and
 * value) and passes them to a visitor through Accept.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class CharacteristicCurrentMeasurementDataField : IWeldetroField
	{
		public CharacteristicCurrentMeasurementDataField(GeneralToken<ushort> attributeKey, GeneralToken<int> characteristicIndex, GeneralToken<string> attributeValue)
		{
			AttributeKey = attributeKey;
			CharacteristicIndex = characteristicIndex;
			AttributeValue = attributeValue;
		}

		public GeneralToken<ushort> AttributeKey { get; private set; }
		public GeneralToken<int> CharacteristicIndex { get; private set; }
		public GeneralToken<string> AttributeValue { get; private set; }
		/// <summary>
		/// Calls the Visit overload chosen by this class's static type, so visitors handle this
		/// field kind separately.
		/// </summary>
		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}

/*
 * Holds one characteristic attribute as key, characteristic index and value tokens; Accept
 * forwards it to the matching visitor overload.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class CharacteristicDataField : IWeldetroField
	{
		public CharacteristicDataField(GeneralToken<ushort> attributeKey, GeneralToken<int> characteristicIndex, GeneralToken<string> attributeValue)
		{
			AttributeKey = attributeKey;
			CharacteristicIndex = characteristicIndex;
			AttributeValue = attributeValue;
		}

		public GeneralToken<ushort> AttributeKey { get; private set; }

		public GeneralToken<int> CharacteristicIndex { get; private set; }

		public GeneralToken<string> AttributeValue { get; private set; }

		/// <summary>
		/// Formats as "Char-{index} {key}: {value}", using each token's own string form.
		/// </summary>
		public override string ToString()
		{
			return $"Char-{CharacteristicIndex} {AttributeKey}: {AttributeValue}";
		}

		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}

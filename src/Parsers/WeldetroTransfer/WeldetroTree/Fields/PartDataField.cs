/*
 * Holds one part attribute as key, part index and value tokens; Accept forwards it to the
 * visitor's overload for this type.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class PartDataField : IWeldetroField
	{
		public PartDataField(GeneralToken<ushort> attributeKey, GeneralToken<int> partIndex, GeneralToken<string> attributeValue)
		{
			AttributeKey = attributeKey;
			PartIndex = partIndex;
			AttributeValue = attributeValue;
		}

		public GeneralToken<ushort> AttributeKey { get; private set; }

		public GeneralToken<int> PartIndex { get; private set; }

		public GeneralToken<string> AttributeValue { get; private set; }

		/// <summary>
		/// Formats as "Part-{index} {key}: {value}", using each token's own string form.
		/// </summary>
		public override string ToString()
		{
			return $"Part-{PartIndex} {AttributeKey}: {AttributeValue}";
		}

		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}

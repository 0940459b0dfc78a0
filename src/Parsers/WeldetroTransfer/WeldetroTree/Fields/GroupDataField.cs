/*
 * Holds one group attribute as key, group index and value tokens, forwarded to the visitor's
 * matching overload through Accept.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class GroupDataField : IWeldetroField
	{
		/// <summary>
		/// The partIndex argument is stored as GroupIndex.
		/// </summary>
		public GroupDataField(GeneralToken<ushort> attributeKey, GeneralToken<int> partIndex, GeneralToken<string> attributeValue)
		{
			AttributeKey = attributeKey;
			GroupIndex = partIndex;
			AttributeValue = attributeValue;
		}

		public GeneralToken<ushort> AttributeKey { get; private set; }

		public GeneralToken<int> GroupIndex { get; private set; }

		public GeneralToken<string> AttributeValue { get; private set; }

		/// <summary>
		/// Debug text built from each token's own string form.
		/// </summary>
		public override string ToString()
		{
			return $"Group-{GroupIndex} {AttributeKey}: {AttributeValue}";
		}

		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}

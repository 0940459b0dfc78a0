/*
 * Holds the token for a characteristics count and hands itself to a visitor through Accept.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class CharCountField : IWeldetroField
	{
		public CharCountField(GeneralToken<int> characteristicsCount)
		{
			CharacteristicsCount = characteristicsCount;
		}

		public GeneralToken<int> CharacteristicsCount { get; private set; }

		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}

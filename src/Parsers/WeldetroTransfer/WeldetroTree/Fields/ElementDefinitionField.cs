/*
 * Stores an element index together with a source index and the source's WeldetroElementType;
 * Accept passes the field to the visitor.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class ElementDefinitionField : IWeldetroField
	{
		public ElementDefinitionField(GeneralToken<int> elementIndex, GeneralToken<int> sourceIndex, WeldetroElementType sourceType)
		{
			ElementIndex = elementIndex;
			SourceIndex = sourceIndex;
			SourceType = sourceType;
		}

		public GeneralToken<int> ElementIndex { get; private set; }

		public GeneralToken<int> SourceIndex { get; private set; }
		/// <summary>
		/// A plain enum value, not a token like the two indexes.
		/// </summary>
		public WeldetroElementType SourceType { get; private set; }

		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}

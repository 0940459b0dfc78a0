/*
 * Stores a container index, a source index and the WeldetroElementIndexType of that source index,
 * and hands itself to a visitor through Accept.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class StructureDefinitionField : IWeldetroField
	{
		public StructureDefinitionField(GeneralToken<int> containerIndex, GeneralToken<int> sourceIndex, WeldetroElementIndexType sourceIndexType)
		{
			ContainerIndex = containerIndex;
			SourceIndex = sourceIndex;
			SourceIndexType = sourceIndexType;
		}

		public GeneralToken<int> ContainerIndex { get; private set; }

		public GeneralToken<int> SourceIndex { get; private set; }
		/// <summary>
		/// A plain enum value kept next to the source index token.
		/// </summary>
		public WeldetroElementIndexType SourceIndexType { get; private set; }

		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}

/*
 * Carries no data; only lets a visitor react to a catalogue definition.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public class CatalogueDefinitionField : IWeldetroField
	{
		public void Accept(IWeldetroFieldVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}

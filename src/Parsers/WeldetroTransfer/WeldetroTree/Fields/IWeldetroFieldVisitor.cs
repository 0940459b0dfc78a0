/*
 * Visitor over Weldetro tree fields with fourteen Visit overloads, one per field class. Part,
 * characteristic, group, definition and measurement fields each get their own overload. ErrorField
 * and IgnoredField are included as well, so every implementer must handle those two.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields
{
	public interface IWeldetroFieldVisitor
	{
		void Visit(CharCountField field);
		void Visit(PartDataField field);
		void Visit(CharacteristicDataField field);
		void Visit(MultiCharacteristicDataField field);
		void Visit(CatalogueDefinitionField field);
		void Visit(ElementDefinitionField field);
		void Visit(StructureDefinitionField field);
		void Visit(GroupDataField field);
		void Visit(MultiCharacteristicCurrentMeasurementDataField field);
		void Visit(CharacteristicCurrentMeasurementDataField field);
		void Visit(CharacteristicMeasurementDataField field);
		void Visit(MultiMeasurementDataField field);
		void Visit(ErrorField field);
		void Visit(IgnoredField field);
	}
}

/*
 * Eight Visit overloads, one per field class; a new field class needs its own overload here, which
 * every visitor must then implement.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields
{
	public interface IHolosFieldVisitor
	{
		void Visit(HeaderField field);
		void Visit(MacroRunField field);
		void Visit(MeasurementCoordinateField field);
		void Visit(MeasurementPointField field);
		void Visit(PartLabelField field);
		void Visit(SeparatorField field);
		void Visit(ErrorField field);
		void Visit(SectionNameField field);
	}
}

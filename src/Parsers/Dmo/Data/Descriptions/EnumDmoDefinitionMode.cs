/*
 * Selects nominal or actual definitions; it is passed to the IDmoDefinitionDescription methods.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions
{
	public enum EnumDmoDefinitionMode
	{
		Nominal,
		Actual
	}
}

/*
 * Gives the syntax and mapping description lines of a definition, for the nominal or the actual
 * mode.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions
{
	public interface IDmoDefinitionDescription
	{
		string[] GetSyntaxDescription(EnumDmoDefinitionMode mode);
		string[] GetMappingDescription(EnumDmoDefinitionMode mode);
	}
}

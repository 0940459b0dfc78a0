/*
 * Value type of a data mask field: string or integer.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.DataMask
{
	public enum HolosFieldType
	{
		String,
		Int
	}
}

/*
 * Whether Holos arguments carry nominal or actual data; NominalData is zero.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos
{
	public enum HolosArgumentMode
	{
		NominalData,
		ActualData
	}
}

/*
 * Two load sources, Parser and ControlFiles; Parser is zero and the unset value.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	public enum LoadState
	{
		Parser,
		ControlFiles
	}
}

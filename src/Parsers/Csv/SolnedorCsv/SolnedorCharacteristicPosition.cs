/*
 * Internal left or right position; None is zero and thus the unset value.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	enum SolnedorCharacteristicPosition
	{
		None,
		Left,
		Right
	}
}

/*
 * Internal outer or inner orientation; None is zero and thus the unset value.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	enum SolnedorCharacteristicOrientation
	{
		None,
		Outer,
		Inner
	}
}

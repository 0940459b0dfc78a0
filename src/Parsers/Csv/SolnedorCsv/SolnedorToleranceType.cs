/*
 * Values run from 0 to 4 and then jump: CoordTolX is 10, so CoordTolY is 11, and so on up to
 * LinearSizeCirRadius at 14.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	enum SolnedorToleranceType
	{
		None,
		PositionSurfaceProfile,
		PositionLinear,
		PositionTolerance,
		LinearSize,
		CoordTolX = 10,
		CoordTolY,
		CoordTolZ,
		LinearSizeSltLength,
		LinearSizeCirRadius
	}
}

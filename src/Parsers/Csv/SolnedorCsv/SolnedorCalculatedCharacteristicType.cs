/*
 * Kinds of calculated characteristics; Unknown is zero, so an unset field reads as Unknown.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	public enum SolnedorCalculatedCharacteristicType
	{
		Unknown,
		DistancePointPoint,
		DistancePointLine,
		DistancePointPlane,
		Symmetry,
		SymmetryMirrorY,
		Reference,
		Position,
		ProfileTolerance,
		Worst,
		CircleCurve,
		Edge
	}
}

/*
 * Holos tolerance kinds, numbered 0 (CorX) to 18 (Diameter) in declaration order.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Definitions
{
	public enum EnumHolosTolerances
	{
		CorX,
		CorY,
		CorZ,
		CorD,
		DistX,
		DistY,
		DistZ,
		Dist,
		Radius,
		Length,
		Width,
		Angle,
		NormU,
		NormV,
		NormW,
		DirU,
		DirV,
		DirW,
		Diameter,
	}
}

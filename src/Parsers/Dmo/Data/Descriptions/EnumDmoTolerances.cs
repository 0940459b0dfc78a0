/*
 * Tolerance kinds numbered 0 (CortolX) to 25 (Rad) in declaration order, so inserting a member
 * shifts every later value.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions
{
	public enum EnumDmoTolerances
	{
		CortolX,
		CortolY,
		CortolZ,
		CortolAngle,
		Flat,
		Perp,
		ProfP,
		ProfS,
		Pos,
		DistbX,
		DistbY,
		DistbZ,
		DistbPt2Pt,
		Diam,
		Anglelb,
		WidthShort,
		WidthLong,
		WidthIJK,
		Cylindricity,
		CircularRunout,
		Parlel,
		Concen,
		Cirlty,
		Sym,
		Anglr,
		Rad,
	}
}

// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint): attribute keys the Solnedor parsers write.
namespace Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint {
	public static class AttributeIds {
		// These four are the keys the Solnedor parsers also write by number (2100/2101/2004, 2112/2113).
		public const ushort NOMINAL = 2100;
		public const ushort ACTUAL = 2101;
		public const ushort MEASUREMENT_POINT_ID = 2004;
		public const ushort ToleranceLowerMinus = 2112;
		public const ushort ToleranceUpperPlus = 2113;
		// Not pinned by the code: free keys beside the parsers' own.
		public const ushort ShapeType = 13015;
		public const ushort AlignmentType = 13016;
	}

	/// <summary>Operations of the Solnedor format's operation lines.</summary>
	public enum CharacteristicOperationType {
		Ang, Circle, Cornerpoint, Cutpoint, Dist, Distance = Dist, Ln, Mov, Pln, Proj, Sym,
		Center2CenterDistance, ConcentricityDeviation, Object2CenterDistance, Object2CenterGap,
		PositionDistance, PositionObject2CenterDistance, PositionOnly,
		VwgRef, VwgDistPtPln, VwgDistPt2pt, VwgDistPt3pts, VwgPosSquare, VwgProfile, VwgWorst, VwgCirCurve
	}
}

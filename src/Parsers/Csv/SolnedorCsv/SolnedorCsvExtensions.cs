/*
 * Extension helpers for PiWeb inspection plan items. One places an item under a parent path; the
 * others read numeric attributes from a characteristic using fixed ushort keys. Tolerances come
 * back as single nullable doubles. Location and direction each need three keys and become a
 * Point3D or Vector3D. All text is parsed with the invariant culture, so stored values must use a
 * dot decimal separator, as in "0.05".
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	static class SolnedorCsvExtensions
	{
		private const ushort LowerToleranceKey = 2110;
		private const ushort UpperToleranceKey = 2111;
		private const ushort LocationXKey = 2543;
		private const ushort LocationYKey = 2544;
		private const ushort LocationZKey = 2545;
		private const ushort DirectionXKey = 2540;
		private const ushort DirectionYKey = 2541;
		private const ushort DirectionZKey = 2542;

		public static void SetName(this InspectionPlanBase item, PathInformation parentPath, string name)
		{
			// Only SimplePart items get a part element; every other InspectionPlanBase item gets a
			// characteristic element.
			var type = item is SimplePart ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic;
			// Replaces the item's Path outright with the parent path extended by this single
			// element.
			item.Path = PathInformation.Combine(parentPath, new PathElement(type, name));
		}

		public static double? GetLowerTolerance(this InspectionPlanCharacteristic ch)
		{
			var lowerTolValue = ch[LowerToleranceKey];
			// Null or empty attribute text means no tolerance and yields null. Non-numeric text
			// makes double.Parse throw rather than return null.
			if (!string.IsNullOrEmpty(lowerTolValue))
				return double.Parse(lowerTolValue, System.Globalization.CultureInfo.InvariantCulture);
			return null;
		}

		public static double? GetUpperTolerance(this InspectionPlanCharacteristic ch)
		{
			var upperTolValue = ch[UpperToleranceKey];
			if (!string.IsNullOrEmpty(upperTolValue))
				return double.Parse(upperTolValue, System.Globalization.CultureInfo.InvariantCulture);
			return null;
		}

		public static System.Windows.Media.Media3D.Point3D? GetLocation(this InspectionPlanCharacteristic ch)
		{
			var xValue = ch[LocationXKey];
			var yValue = ch[LocationYKey];
			var zValue = ch[LocationZKey];
			// If any one coordinate is missing, the whole result is null. For example, x and y set
			// but z empty gives null, not a point with z = 0.
			if (string.IsNullOrEmpty(xValue) || string.IsNullOrEmpty(yValue) || string.IsNullOrEmpty(zValue))
				return null;
			return new System.Windows.Media.Media3D.Point3D(double.Parse(xValue, System.Globalization.CultureInfo.InvariantCulture),
															double.Parse(yValue, System.Globalization.CultureInfo.InvariantCulture),
															double.Parse(zValue, System.Globalization.CultureInfo.InvariantCulture));
		}

		public static System.Windows.Media.Media3D.Vector3D? GetDirection(this InspectionPlanCharacteristic ch)
		{
			var xValue = ch[DirectionXKey];
			var yValue = ch[DirectionYKey];
			var zValue = ch[DirectionZKey];
			// Same all-or-nothing rule as GetLocation, applied to the three direction keys.
			if (string.IsNullOrEmpty(xValue) || string.IsNullOrEmpty(yValue) || string.IsNullOrEmpty(zValue))
				return null;
			return new System.Windows.Media.Media3D.Vector3D(double.Parse(xValue, System.Globalization.CultureInfo.InvariantCulture),
															double.Parse(yValue, System.Globalization.CultureInfo.InvariantCulture),
															double.Parse(zValue, System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}

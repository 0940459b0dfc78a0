// Stand-in for the maker's calculation library (top-level namespace DataService.Calculation): nominals of the calculated
// characteristics of Solnedor operation lines (distances between points, lines and planes).
namespace DataService.Calculation {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Distances in space. <c>axis</c> selects the result: "X", "Y" or "Z" the component of the distance vector along that axis,
	/// "E" its length (for the plane: the signed distance along the plane's normal). Null for a missing coordinate, an unknown
	/// axis or a degenerate line or plane.
	/// </summary>
	public static class OprFunctions {
		/// <summary>Distance from point A to point B; each point is the middle of its two coordinate triples (a point given
		/// twice is that point).</summary>
		public static double? Calc_Pt_Dist(string axis, IEnumerable<double?> pointA1, IEnumerable<double?> pointA2, IEnumerable<double?> pointB1, IEnumerable<double?> pointB2) {
			var a = Middle(pointA1, pointA2);
			var b = Middle(pointB1, pointB2);
			if (a == null || b == null) return null;
			var d = Sub(b, a);
			return Result(axis, d, Length(d));
		}

		/// <summary>Distance from point <paramref name="point"/> to the line through <paramref name="lineStart"/> and <paramref name="lineEnd"/>.</summary>
		public static double? Calc_Pt_Dist_Pt_2Pt(string axis, double[] point, double[] lineStart, double[] lineEnd) {
			var direction = Sub(lineEnd, lineStart);
			var length2 = Dot(direction, direction);
			if (length2 == 0) return null;
			var ap = Sub(point, lineStart);
			var t = Dot(ap, direction) / length2;
			var d = Sub(ap, Scale(direction, t));
			return Result(axis, d, Length(d));
		}

		/// <summary>Distance from point <paramref name="point"/> to the plane through <paramref name="a"/>, <paramref name="b"/> and <paramref name="c"/>.</summary>
		public static double? Calc_Pt_Dist_Pt_3Pt(string axis, double[] point, double[] a, double[] b, double[] c) {
			var normal = Cross(Sub(b, a), Sub(c, a));
			var length = Length(normal);
			if (length == 0) return null;
			normal = Scale(normal, 1 / length);
			var distance = Dot(Sub(point, a), normal);
			return Result(axis, Scale(normal, distance), distance);
		}

		static double? Result(string axis, double[] vector, double length) {
			switch (axis?.ToUpperInvariant()) {
				case "X": return vector[0];
				case "Y": return vector[1];
				case "Z": return vector[2];
				case "E": return length;
				default: return null;
			}
		}

		static double[] Middle(IEnumerable<double?> first, IEnumerable<double?> second) {
			var p = first?.ToArray();
			var q = second?.ToArray();
			if (p == null || q == null || p.Length < 3 || q.Length < 3 || p.Take(3).Concat(q.Take(3)).Any(v => !v.HasValue)) return null;
			return Enumerable.Range(0, 3).Select(i => (p[i].Value + q[i].Value) / 2).ToArray();
		}

		static double[] Sub(double[] p, double[] q) => new[] { p[0] - q[0], p[1] - q[1], p[2] - q[2] };
		static double[] Scale(double[] p, double f) => new[] { p[0] * f, p[1] * f, p[2] * f };
		static double Dot(double[] p, double[] q) => p[0] * q[0] + p[1] * q[1] + p[2] * q[2];
		static double[] Cross(double[] p, double[] q) => new[] { p[1] * q[2] - p[2] * q[1], p[2] * q[0] - p[0] * q[2], p[0] * q[1] - p[1] * q[0] };
		static double Length(double[] p) => Math.Sqrt(Dot(p, p));
	}
}

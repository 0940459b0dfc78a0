// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Util): comparisons of floating-point numbers within a tolerance.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.Util {
	public static class DoubleCompareExtensions {
		private const double DefaultTolerance = 1e-12;

		public static bool IsEqualTo(this double value, double other, double tolerance = DefaultTolerance) {
			return value.Equals(other) || Math.Abs(value - other) <= tolerance;
		}

		public static bool IsEqualTo(this decimal value, decimal other, decimal tolerance) {
			return Math.Abs(value - other) <= tolerance;
		}

		public static bool IsGreaterThan(this double value, double other, double tolerance = DefaultTolerance) {
			return value - other > tolerance;
		}

		public static bool IsGreaterThanOrEqualTo(this double value, double other, double tolerance = DefaultTolerance) {
			return value - other >= -tolerance;
		}
	}
}

// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint): a point made of its coordinate characteristics.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint {
	/// <summary>One coordinate of a point: its desired (nominal) value, when the characteristic has one.</summary>
	public class MeasurementPointCoordinate {
		public MeasurementPointCoordinate(double? desired) {
			Desired = desired;
		}

		public double? Desired { get; }
	}

	/// <summary>The coordinate characteristics below a point, found by their measurement point id or the last letters of their name.</summary>
	public class MeasurementPoint {
		private readonly List<InspectionPlanCharacteristic> _Characteristics;

		public MeasurementPoint(IEnumerable<InspectionPlanCharacteristic> characteristics) {
			_Characteristics = characteristics?.ToList() ?? new List<InspectionPlanCharacteristic>();
		}

		public MeasurementPointCoordinate this[string name] {
			get {
				var characteristic = _Characteristics.FirstOrDefault(c => string.Equals(c[AttributeIds.MEASUREMENT_POINT_ID], name, StringComparison.OrdinalIgnoreCase))
					?? _Characteristics.FirstOrDefault(c => c.Path != null && c.Path.Name.EndsWith(name, StringComparison.OrdinalIgnoreCase));
				if (characteristic == null)
					return new MeasurementPointCoordinate(null);
				return new MeasurementPointCoordinate(double.TryParse(characteristic[AttributeIds.NOMINAL], NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : (double?)null);
			}
		}

		/// <summary>Desired values of X, Y and Z, in that order.</summary>
		public double?[] GetXYZDesiredValues() {
			return new[] { this["X"].Desired, this["Y"].Desired, this["Z"].Desired };
		}
	}
}

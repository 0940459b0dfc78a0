// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb): reads a table of measurements (one row each) into characteristics and measurements.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public static class DataTableImport {
		/// <summary>
		/// Columns named "K&lt;key&gt;" of a measurement attribute of the configuration are measurement attributes; every other
		/// column is a characteristic below the root part, its cells the measured values. Each row is one measurement of the root part.
		/// Paths are relative to the root.
		/// </summary>
		public static void ImportMeasurements(IDataReader reader, Configuration configuration, out List<InspectionPlanBase> inspectionPlan, List<DataMeasurement> measurements) {
			inspectionPlan = new List<InspectionPlanBase>();
			var root = new InspectionPlanPart { Path = PathInformation.Root, Uuid = Guid.NewGuid() };
			inspectionPlan.Add(root);

			var attributeColumns = new Dictionary<int, ushort>();
			var characteristicColumns = new Dictionary<int, InspectionPlanCharacteristic>();
			for (var i = 0; i < reader.FieldCount; i++) {
				var name = reader.GetName(i) ?? "";
				if (name.StartsWith("K") && ushort.TryParse(name.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var key)
					&& configuration.MeasurementAttributes.Any(a => a.Key == key)) {
					attributeColumns[i] = key;
				} else if (name.Length > 0) {
					var characteristic = new InspectionPlanCharacteristic { Path = PathInformation.Combine(PathInformation.Root, PathElement.Char(name)), Uuid = Guid.NewGuid() };
					characteristicColumns[i] = characteristic;
					inspectionPlan.Add(characteristic);
				}
			}

			while (reader.Read()) {
				var measurement = new DataMeasurement { Uuid = Guid.NewGuid(), PartUuid = root.Uuid };
				measurement.Attributes = attributeColumns
					.Where(c => !reader.IsDBNull(c.Key))
					.Select(c => new Attribute(c.Value, Convert.ToString(reader.GetValue(c.Key), CultureInfo.InvariantCulture)))
					.ToArray();
				var values = new List<DataCharacteristic>();
				foreach (var column in characteristicColumns) {
					if (reader.IsDBNull(column.Key))
						continue;
					var text = Convert.ToString(reader.GetValue(column.Key), CultureInfo.InvariantCulture);
					if (string.IsNullOrWhiteSpace(text))
						continue;
					object value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number
						: double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number) ? number : (object)text;
					values.Add(new DataCharacteristic {
						Uuid = column.Value.Uuid,
						Path = column.Value.Path,
						Value = new DataValue { Attributes = new[] { new Attribute(AttributeIndex.Value, value) } }
					});
				}
				measurement.Characteristics = values.ToArray();
				measurements.Add(measurement);
			}
		}
	}
}

/*
 * Checks a data image for repeated UUIDs and groups measurements by the path of the
 * characteristics they contain. TestIntegrity tests the inspection plan and the measurements
 * separately, so the same UUID may appear once in each. GetPathMeasurementMap turns a flat
 * measurement list into a lookup from path to the measurements that touch it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	public static class DataImageHelper
	{
		/// <summary>
		/// Returns false at the first UUID seen twice in the inspection plan or in the
		/// measurements. A null collection is skipped and counts as valid.
		/// </summary>
		public static bool TestIntegrity(DataImage data)
		{
			var uniqueInspectionPlanUuids = new HashSet<Guid>();
			var uniqueMeasurementUuids = new HashSet<Guid>();

			if (data.InspectionPlan != null)
			{
				foreach (var node in data.InspectionPlan)
				{
					if (uniqueInspectionPlanUuids.Contains(node.Uuid))
					{
						return false;
					}
					uniqueInspectionPlanUuids.Add(node.Uuid);
				}
			}

			if (data.Measurements != null)
			{
				foreach (var node in data.Measurements)
				{
					if (uniqueMeasurementUuids.Contains(node.Uuid))
					{
						return false;
					}
					uniqueMeasurementUuids.Add(node.Uuid);
				}
			}
			return true;
		}

		public static Dictionary<PathInformation, List<DataMeasurement>> GetPathMeasurementMap(
			IEnumerable<DataMeasurement> measurements)
		{
			var pathMeasurements = new Dictionary<PathInformation, List<DataMeasurement>>();

			foreach (var currentMeasurement in measurements)
			{
				// The set is reset for each measurement, so a measurement is listed once per
				// distinct characteristic UUID it holds. The Where filter runs lazily and sees
				// UUIDs added later in the loop, so a repeated UUID inside one measurement is
				// skipped.
				var uniqueCharacteristics = new HashSet<Guid>();

				foreach (var currentCharacteristic in currentMeasurement.Characteristics.Where(ch =>
					!uniqueCharacteristics.Contains(ch.Uuid)))
				{
					// A path's list is created the first time the path is seen. For example,
					// measurements A and B that both hold a characteristic at path P give P → [A,
					// B].
					if (!pathMeasurements.TryGetValue(currentCharacteristic.Path, out var currentMeasurementList))
					{
						pathMeasurements[currentCharacteristic.Path] = currentMeasurementList = new List<DataMeasurement>();
					}
					currentMeasurementList.Add(currentMeasurement);
					uniqueCharacteristics.Add(currentCharacteristic.Uuid);
				}
			}
			return pathMeasurements;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.GuidHandling
{
    /// <summary>
    /// Contains methods that can be used to substitute GUIDs in types used for import data.
    /// </summary>
    public static class GuidSubstitution
    {
        #region Public methods

        /// <summary>
        /// Refreshes the measurement guids of the <paramref name="refreshData"/>.
        /// </summary>
        /// <param name="refreshData"> The data whose measurement guids are to be refreshed.</param>
        /// <param name="measurementMappings">
        /// A dictionary for storing the mappings of measurement guids that are changed during the operation.
        /// This can be used to undo the operation.
        /// </param>
        public static void RefreshMeasurementGuids(DataImage refreshData, Dictionary<Guid, Guid> measurementMappings)
        {
            // Measurement guids only; inspection plan entities, and the raw data targeting parts
            // or characteristics, keep their guids here.
            RefreshMeasurementGuids(refreshData.Measurements, refreshData.RawDataList, measurementMappings);
        }

        /// <summary>
        /// Refreshes the measurement guids of the <paramref name="measurements"/>.
        /// </summary>
        /// <param name="measurements">The measurements whose guids are to be refreshed.</param>
        /// <param name="rawDataList">The raw data values that are related to the <paramref name="measurements"/> whose guids are to be refreshed.</param>
        /// <param name="measurementMappings">
        /// A dictionary for storing the mappings of measurement guids that are changed during the operation.
        /// This can be used to undo the operation.
        /// </param>
        public static void RefreshMeasurementGuids(List<DataMeasurement> measurements, List<RawData> rawDataList, Dictionary<Guid, Guid> measurementMappings)
        {
            // A null measurement list leaves the mapping and the raw data untouched, even when raw
            // data is given.
            if (measurements == null)
            {
                return;
            }

            // A null mapping is replaced by a local dictionary, so the caller gets no record of
            // the changes and cannot undo them.
            if (measurementMappings == null)
            {
                measurementMappings = new Dictionary<Guid, Guid>(measurements.Count);
            }

            foreach (var measurement in measurements)
            {
                var oldUuid = measurement.Uuid;
                Guid newUuid;
                // A guid already in the mapping is reused instead of regenerated, so duplicate
                // measurement guids, or a second call with the same dictionary, map to one
                // consistent new guid.
                if (!measurementMappings.TryGetValue(oldUuid, out newUuid))
                {
                    measurement.Uuid = Guid.NewGuid();
                    measurementMappings.Add(oldUuid, measurement.Uuid);
                }
                else
                {
                    measurement.Uuid = newUuid;
                }
            }

            if (rawDataList != null)
            {
                // Raw data is remapped after every measurement has its new guid, so the mapping
                // must be complete before this call.
                ApplyMeasurementGuidMapping(measurementMappings, rawDataList);
            }
        }

        /// <summary>
        /// Refreshes the guids of the inspection plan entities of the <paramref name="refreshData"/>.
        /// </summary>
        /// <param name="refreshData">The data whose inspection plan guids are to be refreshed.</param>
        /// <param name="entityMappings">
        /// A dictionary for storing the mappings of entity guids that are changed during the operation.
        /// This can be used to undo the operation.
        /// </param>
        public static void RefreshInspectionPlanGuids(DataImage refreshData, Dictionary<Guid, Guid> entityMappings = null)
        {
            RefreshInspectionPlanGuids(refreshData.InspectionPlan, refreshData.Measurements, refreshData.RawDataList, refreshData.Highlightings, entityMappings);
        }

        public static void RefreshInspectionPlanGuids(DataService.Rest.InspectionPlanCollection inspectionPlan, List<DataMeasurement> measurements, List<RawData> rawDataList, Dictionary<Guid, EntityHighlightInformation> highlights, Dictionary<Guid, Guid> entityMappings = null)
        {
            if (inspectionPlan == null)
            {
                return;
            }

            if (entityMappings == null)
            {
                // When entityMappings is null, this local dictionary is discarded at the end and
                // the changes cannot be undone by the caller.
                entityMappings = new Dictionary<Guid, Guid>(inspectionPlan.Count);
            }


            foreach (var inspectionPlanBase in inspectionPlan)
            {
                var oldUuid = inspectionPlanBase.Uuid;
                Guid newUuid;
                // Reusing an existing entry keeps parts and characteristics that share a guid
                // pointing at the same new guid.
                if (!entityMappings.TryGetValue(oldUuid, out newUuid))
                {
                    inspectionPlanBase.Uuid = Guid.NewGuid();
                    entityMappings.Add(oldUuid, inspectionPlanBase.Uuid);
                }
                else
                {
                    inspectionPlanBase.Uuid = newUuid;
                }
            }

            // Measurements, raw data and highlights are rewritten only after all plan entities are
            // renamed, because each lookup needs the full old-to-new mapping.
            if (measurements != null)
            {
                ApplyInspectionPlanGuidMapping(entityMappings, measurements);
            }

            if (rawDataList != null)
            {
                // The cast selects the raw data overload instead of the list overload that takes
                // measurements.
                ApplyInspectionPlanGuidMapping(entityMappings, (IEnumerable<RawData>)rawDataList);
            }

            if (highlights != null)
            {
                ApplyInspectionPlanGuidMapping(entityMappings, highlights);
            }
        }

        /// <summary>
        /// Substitutes the target and part uuids of the <paramref name="measurements"/> if they are specified in the <paramref name="guidMapping"/> dictionary.
        /// </summary>
        /// <param name="guidMapping">The guid mapping that defines which guids are to be replaced by which.</param>
        /// <param name="measurements">The measurements that contain the guids that are to be substituted.</param>
        public static bool ApplyInspectionPlanGuidMapping(Dictionary<Guid, Guid> guidMapping, List<DataMeasurement> measurements)
        {
            var changes = false;

            // The body runs concurrently; guidMapping is only read here, and each iteration writes
            // to its own measurement. The shared flag is only ever set to true, so concurrent
            // writes still give the right result.
            Parallel.ForEach(measurements, meas =>
            {
                Guid newGuid;

                if (guidMapping.TryGetValue(meas.PartUuid, out newGuid))
                {
                    meas.PartUuid = newGuid;
                    changes = true;
                }

                foreach (var dataCharacteristic in meas.Characteristics)
                {
                    // Characteristic guids whose key is absent from the mapping stay as they are.
                    if (guidMapping.TryGetValue(dataCharacteristic.Uuid, out newGuid))
                    {
                        dataCharacteristic.Uuid = newGuid;
                        changes = true;
                    }
                }
            });

            return changes;
        }

        /// <summary>
        /// Substitutes the target and part uuids of the <paramref name="entityHighlightMappings"/> if they are specified in the <paramref name="guidMapping"/> dictionary.
        /// </summary>
        /// <param name="guidMapping">The guid mapping that defines which guids are to be replaced by which.</param>
        /// <param name="entityHighlightMappings">The highlight mappings that contain the guids that are to be substituted.</param>
        private static void ApplyInspectionPlanGuidMapping(Dictionary<Guid, Guid> guidMapping, Dictionary<Guid, EntityHighlightInformation> entityHighlightMappings)
        {
            // A new dictionary is built first because keys cannot be renamed while the dictionary
            // is being enumerated. If two old keys map to the same new guid, the entry added later
            // wins.
            var newDict = new Dictionary<Guid, EntityHighlightInformation>();
            foreach (var highlight in entityHighlightMappings)
            {
                Guid newGuid;
                if (guidMapping.TryGetValue(highlight.Key, out newGuid))
                {
                    newDict[newGuid] = highlight.Value;
                }
                else
                {
                    newDict[highlight.Key] = highlight.Value;
                }
            }

            // The caller's dictionary instance is refilled rather than replaced, so other holders
            // of the reference see the new keys.
            entityHighlightMappings.Clear();

            foreach (var highlight in newDict)
            {
                entityHighlightMappings[highlight.Key] = highlight.Value;
            }
        }

        /// <summary>
        /// Substitutes the uuids of the <paramref name="rawDataList"/> if they are specified in the <paramref name="guidMapping"/> dictionary.
        /// </summary>
        /// <param name="guidMapping">The guid mapping that defines which guids are to be replaced by which.</param>
        /// <param name="rawDataList">The instances whose uuids are to be substituted.</param>
        public static void ApplyInspectionPlanGuidMapping(Dictionary<Guid, Guid> guidMapping, IEnumerable<RawData> rawDataList)
        {
            Parallel.ForEach(rawDataList, data =>
            {
                switch (data.Target.Entity)
                {
                    case RawDataEntity.Part:
                    case RawDataEntity.Characteristic:
                        Guid newGuid;
                        // Part and characteristic targets hold a plain guid string; new Guid
                        // throws if it is not a valid guid.
                        if (guidMapping.TryGetValue(new Guid(data.Target.Uuid), out newGuid))
                        {
                            data.Target.Uuid = newGuid.ToString();
                        }
                        break;
                    case RawDataEntity.Value:
                        // Value targets combine a measurement and a characteristic guid; only the
                        // characteristic half is remapped here, and the measurement half is
                        // handled by ApplyMeasurementGuidMapping.
                        var splitUuids = StringUuidTools.SplitStringUuidPair(data.Target.Uuid);
                        var measurementUuid = splitUuids.MeasurementUuid;
                        var characteristicUuid = splitUuids.CharacteristicUuid;

                        if (guidMapping.TryGetValue(characteristicUuid, out newGuid))
                        {
                            data.Target.Uuid = StringUuidTools.CreateStringUuidPair(measurementUuid, newGuid);
                        }
                        break;
                }
            });
        }
        /// <summary>
        /// Substitutes the uuids of the <paramref name="rawDataList"/> if they are specified in the <paramref name="guidMapping"/> dictionary.
        /// </summary>
        /// <param name="guidMapping">The guid mapping that defines which guids are to be replaced by which.</param>
        /// <param name="rawDataList">The instances whose uuids are to be substituted.</param>

        public static void ApplyMeasurementGuidMapping(Dictionary<Guid, Guid> guidMapping, List<RawData> rawDataList)
        {
            // Raw data targeting parts or characteristics is skipped; for value targets only the
            // measurement half of the pair is replaced, and the characteristic guid is kept.
            Parallel.ForEach(rawDataList, data =>
            {
                switch (data.Target.Entity)
                {
                    case RawDataEntity.Measurement:
                        Guid newGuid;
                        if (guidMapping.TryGetValue(new Guid(data.Target.Uuid), out newGuid))
                        {
                            data.Target.Uuid = newGuid.ToString();
                        }
                        break;
                    case RawDataEntity.Value:
                        var splitUuids = StringUuidTools.SplitStringUuidPair(data.Target.Uuid);
                        var measurementUuid = splitUuids.MeasurementUuid;
                        var characteristicUuid = splitUuids.CharacteristicUuid;

                        if (guidMapping.TryGetValue(measurementUuid, out newGuid))
                        {
                            data.Target.Uuid = StringUuidTools.CreateStringUuidPair(newGuid, characteristicUuid);
                        }
                        break;
                }
            });
        }
        #endregion
    }
}

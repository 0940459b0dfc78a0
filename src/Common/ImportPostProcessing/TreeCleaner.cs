using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
    /// <summary>
    /// This class provides methods which filters the import internal representation (ImportData.TreeDataImage) for not counting empty data.
    /// </summary>
    public static class TreeCleaner
    {
        /// <summary>
        /// Searches the tree for measurement values without attributes and removes them.
        /// </summary>
        /// <param name="part">The part containing the measurement values.</param>
        /// <param name="removeZeroValues">If set to true deletes values which have only a zero value as attribute and no arrayvalues.</param>
        public static void RemoveEmptyMeasurementValues(InspectionPlanTreeItem part, bool removeZeroValues = false)
        {
            List<MeasurementTreeItem> emptyMeasurements = new List<MeasurementTreeItem>();
            // Sub-parts are cleaned first. Each part removes only its own empty measurements.
            foreach (InspectionPlanTreeItem child in part.GetChildren().Where(child => child.Type == InspectionPlanItemType.Part))
            {
                RemoveEmptyMeasurementValues(child, removeZeroValues);
            }
            
            foreach (MeasurementTreeItem measurement in part.GetMeasurements())
            {
                //remove empty values
                foreach (InspectionPlanTreeItem emptyMV in measurement.MeasurementValues.Where(value => value.Value.Attributes.IsEmpty() || removeZeroValues && HasZeroValue(value.Value)).Select(value => value.Key).ToList())
                {
                    measurement.MeasurementValues.Remove(emptyMV);
                }

                //Keep a list of measurements that do not contain values anymore to remove them later
                if (measurement.MeasurementValues.Count == 0 && measurement.Attributes.Count == 0)
                {
                    emptyMeasurements.Add(measurement);
                }
            }

            //Remove empty measurements that were found earlier
            foreach (MeasurementTreeItem emptyMeasurement in emptyMeasurements)
            {
                part.RemoveMeasurement(emptyMeasurement);
            }            
        }

        private static bool HasZeroValue(this MeasurementValueTreeItem value)
        {
            // Only a value whose sole attribute is key 1 qualifies. Any further attribute keeps
            // it.
            if (value.Attributes.ContainsKey(1) && value.Attributes.Count == 1)
            {
                var floatValue = value.Attributes[1];
                // A key-1 value stored as anything other than a double never counts as zero.
                if (floatValue is double)
                {
                    // A value within 1e-12 of zero counts as zero. A value that also carries raw
                    // data is still kept.
                    if (((double) floatValue).IsEqualTo(0d, 1e-12))
                    {
                        return (value.RawData?.Count ?? 0) == 0;
                    }
                }
            }

            return false;
        }
    }
}

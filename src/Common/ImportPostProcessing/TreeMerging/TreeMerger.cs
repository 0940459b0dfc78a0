namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TreeMerging
{
    using System;
    using System.Collections.Generic;

    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

    /// <summary>
    /// This class provides functions to merge portions of ImportData.TreeDataImage.
    /// </summary>
    public static class TreeMerger
    {
        /// <summary>
        /// Takes two TreeDataImages and merges them in place.
        /// The StorageLocations are not merged.
        /// </summary>
        /// <param name="baseImage"> The base image. </param>
        /// <param name="overlayTreeDataImage"> The tree containing the actual overlay. </param>
        public static void MergeImages(TreeDataImage baseImage, TreeDataImage overlayTreeDataImage)
        {
            // A null overlay is a no-op, but a null base is a caller error.
            if (baseImage == null)
            {
                throw new ArgumentNullException("baseImage");
            }

            if (overlayTreeDataImage == null)
            {
                return;
            }

            MergeParts(baseImage.InspectionPlanTreeRoot, overlayTreeDataImage.InspectionPlanTreeRoot);
        }

        /// <summary>
        /// Merge two InspectionPlanTreeItems which are parts.
        /// </summary>
        /// <param name="baseTree"> The base tree which will be destructively overlayed with overlayTree. </param>
        /// <param name="overlayTree"> The tree containing the actual overlay. </param>
        public static void MergeParts(InspectionPlanTreeItem baseTree, InspectionPlanTreeItem overlayTree)
        {
            if (baseTree == null)
            {
                throw new ArgumentNullException("baseTree");
            }

            if (overlayTree == null)
            {
                throw new ArgumentNullException("overlayTree");
            }

            if (baseTree.Entity != Entity.Part)
            {
                throw new ArgumentException("Argument baseTree must be a part.");
            }

            if (overlayTree.Entity != Entity.Part)
            {
                throw new ArgumentException("Argument overlayTree must be a part.");
            }

            OverlayAttributes(baseTree, overlayTree);
            MergeRawData(baseTree, overlayTree);
            MergeFilePositionInfos(baseTree, overlayTree);

            var conflictingParts = new List<Tuple<InspectionPlanTreeItem, InspectionPlanTreeItem>>();
            var conflictingCharacteristics = new List<Tuple<InspectionPlanTreeItem, InspectionPlanTreeItem>>();
            var featuresToDelete = new List<InspectionPlanTreeItem>();
            // The children are copied to a list first, because AddChild moves overlay children
            // into the base while they are being iterated.
            foreach (var overlayChildPart in new List<InspectionPlanTreeItem>(overlayTree.GetChildren()))
            {
                InspectionPlanTreeItem baseChildPart;
                if (!baseTree.TryGetChild(overlayChildPart.Name, out baseChildPart))
                {
                    // The overlay contains a new part => Copy it
                    baseTree.AddChild(overlayChildPart);
                    continue;
                }

                // When an entity clash occurs, the overlay child replaces the base child of the
                // same name, assuming AddChild overwrites by name.
                if (baseChildPart.Entity != overlayChildPart.Entity)
                {
                    if (baseChildPart.Entity == Entity.Characteristic)
                    {
                        // The merged overlay contains a new characteristic where the base already contains a feature with the same name,
                        // so the feature is outdated and must be removed from all measurements.
                        featuresToDelete.Add(baseChildPart);
                    }

                    // The overlay contains a new feature or an outdated characteristic
                    // => Copy it.
                    baseTree.AddChild(overlayChildPart);
                    continue;
                }

                // Child parts are only collected here and merged after the measurements have
                // moved, as explained below.
                if (baseChildPart.Entity == Entity.Part)
                {
                    // Overlay contains part with same name and same type
                    // => Merge the parts, afterwards they are merged recursively
                    conflictingParts.Add(new Tuple<InspectionPlanTreeItem, InspectionPlanTreeItem>(baseChildPart, overlayChildPart));
                }
                else // characteristic
                {
                    // Overlay contains a characteristic with the same name and same type
                    // => Merge the children, afterwards the measurements are assigned to the base characteristic
                    conflictingCharacteristics.Add(new Tuple<InspectionPlanTreeItem, InspectionPlanTreeItem>(baseChildPart, overlayChildPart));
                    // Characteristics are merged immediately, so the base tree holds the final
                    // features before any overlay measurement is remapped.
                    MergeCharacteristics(baseChildPart, overlayChildPart, conflictingCharacteristics);
                }
            }

            // The merged overlay contains a new characteristic where the base already contains a feature with the same name,
            // so the feature is outdated and must be removed from all measurements.
            foreach (var measurement in baseTree.GetMeasurements())
            {
                foreach (var featureToDelete in featuresToDelete)
                {
                    measurement.MeasurementValues.Remove(featureToDelete);
                }
            }

            // Overlay measurements
            foreach (var overlayMeasurement in new List<MeasurementTreeItem>(overlayTree.GetMeasurements()))
            {
                // Each overlay measurement value is re-keyed from the overlay characteristic
                // object to the merged base object, because values are keyed by tree item
                // instance.
                foreach (var mergedChar in conflictingCharacteristics)
                {
                    // Change features in the overlay measurements which are merged
                    MeasurementValueTreeItem measurementValue;
                    if (overlayMeasurement.MeasurementValues.TryGetValue(mergedChar.Item2, out measurementValue))
                    {
                        // Merged features are on the same position in the overlay and base tree
                        overlayMeasurement.MeasurementValues.Remove(mergedChar.Item2);
                        overlayMeasurement.MeasurementValues.Add(mergedChar.Item1, measurementValue);
                    }
                }
              
                // Overlay measurements are appended, never matched against the base measurements,
                // so both sets are kept.
                baseTree.AddMeasurement(overlayMeasurement);
            }
            
            // Merge conflicting parts in a post step because:
            // 1. Measurements and features have to be on the right position in the base tree so the measurements and features have to be merged first
            // 2. Unmatched parts and features must be copied prior to measurements because copied measurements must get features from the same position in the tree     
            foreach (var conflictingPart in conflictingParts)
            {
                MergeParts(conflictingPart.Item1, conflictingPart.Item2);
            }
        }

        /// <summary>
        /// Nested features are merged recursively by name. Every matched pair is appended to the
        /// shared list, so measurement remapping covers every depth.
        /// </summary>
        private static void MergeCharacteristics(InspectionPlanTreeItem baseCharacteristic, InspectionPlanTreeItem overlayCharacteristic, List<Tuple<InspectionPlanTreeItem, InspectionPlanTreeItem>> mergedCharacteristics)
        {
            OverlayAttributes(baseCharacteristic, overlayCharacteristic);
            MergeRawData(baseCharacteristic, overlayCharacteristic);
            MergeFilePositionInfos(baseCharacteristic, overlayCharacteristic);

            foreach (var overlayChildFeature in new List<InspectionPlanTreeItem>(overlayCharacteristic.GetChildren()))
            {
                InspectionPlanTreeItem baseChildFeature;
                if (!baseCharacteristic.TryGetChild(overlayChildFeature.Name, out baseChildFeature))
                {
                    // The overlay contains a new feature => Copy it
                    baseCharacteristic.AddChild(overlayChildFeature);
                    continue;
                }

                mergedCharacteristics.Add(new Tuple<InspectionPlanTreeItem, InspectionPlanTreeItem>(baseChildFeature, overlayChildFeature));
                MergeCharacteristics(baseChildFeature, overlayChildFeature, mergedCharacteristics);
            }
        }

        private static void OverlayAttributes(ITreeItem baseTree, ITreeItem overlayTree)
        {
            foreach (var overlayAttribute in overlayTree.Attributes)
            {
                // Overlay values win on key conflicts, and base attributes missing from the
                // overlay are kept.
                baseTree.Attributes[overlayAttribute.Key] = overlayAttribute.Value;
            }
        }

        private static void MergeRawData(ITreeItem baseTree, ITreeItem overlayTree)
        {
            foreach (var overlayRawDataItem in overlayTree.RawData)
            {
                // Raw data is appended without any duplicate check.
                baseTree.RawData.Add(overlayRawDataItem);
            }
        }

        private static void MergeFilePositionInfos(ITreeItem baseTree, ITreeItem overlayTree)
        {
            baseTree.FilePositionInfos.AddRange(overlayTree.FilePositionInfos);
        }
    }
}

/*
 * Rebuilds the part hierarchy above an imported inspection plan root according to a
 * CreateParentPartPolicy. ApplyPathRules builds a chain of new parts under a fresh "Root", first
 * from the import target path and then from path rule expressions or a copy of the import root's
 * name. It then puts the original root in place of the deepest new part, so its contents end up at
 * the bottom of the chain. CreatePartForRule evaluates one rule against the original tree, and
 * MoveChildCharacteristicsToSubpart pushes root characteristics down when no parent level was
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules
{
    public class PathRuleHandler
    {
        private readonly CreateParentPartPolicy _Policy;
        private readonly IEnumerable<PathRule> _TemplatedPathRules;
        private readonly bool _MoveRootCharacteristics;
        private readonly IFormatProvider _FormatProvider;
        private readonly ImportLog _ImportLog;
        private readonly IEnumerable<PathElement> _ImportTargetPath;

        public PathRuleHandler(IEnumerable<PathElement> importTargetPath, CreateParentPartPolicy pathRulePolicy, IEnumerable<PathRule> templatedPathRules, bool moveRootCharacteristics, IFormatProvider formatProvider, ImportLog importLog)
        {
            _Policy = pathRulePolicy;
            _TemplatedPathRules = templatedPathRules;
            _MoveRootCharacteristics = moveRootCharacteristics;
            _FormatProvider = formatProvider;
            _ImportLog = importLog;
            _ImportTargetPath = importTargetPath;
        }

        public InspectionPlanTreeItem ApplyPathRules(InspectionPlanTreeItem part)
        {
            // currentPart tracks the deepest new part and parentPart its parent; they stay newRoot
            // and null if no level is added.
            var originalRoot = part;
            var newRoot = new InspectionPlanTreeItem(InspectionPlanItemType.Part, "Root");
            var currentPart = newRoot;
            InspectionPlanTreeItem parentPart = null;

            // build path by import target path
            if (_Policy != CreateParentPartPolicy.BuildHierarchyOnRoot)
            {
                // Only non-empty Part elements of the target path add levels, and
                // BuildHierarchyOnRoot skips the target path entirely.
                foreach (var pathElement in _ImportTargetPath)
                {
                    if (!pathElement.IsEmpty && pathElement.Type == InspectionPlanEntity.Part)
                    {
                        var pathPart = new InspectionPlanTreeItem(InspectionPlanItemType.Part, pathElement.Value);
                        currentPart.AddChild(pathPart);

                        parentPart = currentPart;
                        currentPart = pathPart;
                    }
                }
            }

            switch (_Policy)
            {
                case CreateParentPartPolicy.BuildHierarchyOnImportRoot:
                case CreateParentPartPolicy.BuildHierarchyOnRoot:

                    // A rule that yields no name adds no level; the next rule attaches to the same
                    // current part.
                    foreach (var rule in _TemplatedPathRules)
                    {
                        var ruleTreeItem = this.CreatePartForRule(rule, originalRoot);
                        if (ruleTreeItem != null)
                        {
                            currentPart.AddChild(ruleTreeItem);
                            parentPart = currentPart;
                            currentPart = ruleTreeItem;
                        }
                    }

                    break;
                case CreateParentPartPolicy.AlwaysCreateParentPart:
                    {
                        // The copy only carries the name and file positions; it is swapped for the
                        // original root below, which then takes over these values.
                        var parentForOrginalItem = new InspectionPlanTreeItem(InspectionPlanItemType.Part, originalRoot.Name);
                        parentForOrginalItem.FilePositionInfos.AddRange(originalRoot.FilePositionInfos);
                        currentPart.AddChild(parentForOrginalItem);
                        parentPart = currentPart;
                        currentPart = parentForOrginalItem;
                    }

                    break;
            }

            // Only when no level was created does the original root become the result itself; its
            // characteristics are then moved into a subpart before the rename below, so the
            // subpart takes the root's original name.
            if (_MoveRootCharacteristics && ReferenceEquals(currentPart, newRoot))
            {
                MoveChildCharacteristicsToSubpart(originalRoot);
            }

            // The original root takes over the deepest part's name and file positions. Example:
            // target path parts A and B with one rule giving X build Root/A/B/X, and the original
            // root, renamed X, replaces X under B.
            originalRoot.Name = currentPart.Name;
            originalRoot.FilePositionInfos.Clear();
            originalRoot.FilePositionInfos.AddRange(currentPart.FilePositionInfos);

            if (parentPart != null)
            {
                parentPart.RemoveChild(currentPart.Name);
                parentPart.AddChild(originalRoot);
            }
            else
            {
                // With no level added, the result is the original root itself, now named Root.
                newRoot = originalRoot;
            }

            // The returned top part always has an empty Uuid.
            newRoot.Uuid = Guid.Empty;

            return newRoot;
        }

        /// <summary>
        /// Move all characteristics from the import root to a new subpart.
        /// </summary>
        /// <param name="originalRoot">The root whose characteristics are moved.</param>
        private static void MoveChildCharacteristicsToSubpart(InspectionPlanTreeItem originalRoot)
        {
            // The children are copied to a list first because they are removed from the root while
            // iterating. Without characteristics nothing moves, including measurements and raw
            // data.
            var existingCharacteristicMeasurements = new List<InspectionPlanTreeItem>(originalRoot.GetChildren().Where(item => item.Entity == Entity.Characteristic));

            if (existingCharacteristicMeasurements.Count == 0)
            {
                return;
            }

            // Example: a root named P that already has a child P gets a subpart named _P; a blank
            // root name starts from Root.
            string subpartName = string.IsNullOrWhiteSpace(originalRoot.Name) ? "Root" : originalRoot.Name;

            InspectionPlanTreeItem foundPart;
            while (originalRoot.TryGetChild(subpartName, out foundPart))
            {
                subpartName = "_" + subpartName;
            }

            var subpart = new InspectionPlanTreeItem(InspectionPlanItemType.Part, subpartName);

            originalRoot.AddChild(subpart);

            foreach (var existingHierarchyItem in existingCharacteristicMeasurements)
            {
                originalRoot.RemoveChild(existingHierarchyItem.Name);
                subpart.AddChild(existingHierarchyItem);
            }

            // Measurements and raw data follow the characteristics into the subpart; the
            // measurement list is copied before removal for the same reason.
            foreach (var measurementTreeItem in new List<MeasurementTreeItem>(originalRoot.GetMeasurements()))
            {
                originalRoot.RemoveMeasurement(measurementTreeItem);
                subpart.AddMeasurement(measurementTreeItem);
            }

            if (originalRoot.RawData.Count > 0)
            {
                foreach (var rawDataTreeItem in originalRoot.RawData)
                {
                    subpart.RawData.Add(rawDataTreeItem);
                }

                originalRoot.RawData.Clear();
            }
        }

        /// <summary>
        /// Create a subpart for a rule.
        /// </summary>
        /// <param name="rule">The rule with which the subpart should be created.</param>
        /// <param name="searchTree">The source tree used for expression evaluation.</param>
        /// <returns>The new created subpart tree item.</returns>
        private InspectionPlanTreeItem CreatePartForRule(PathRule rule, InspectionPlanTreeItem searchTree)
        {
            // DiscoveredLocations filled in this container during evaluation supply the new part's
            // file position.
            var userData = new MappingUserDataContainer { TargetTreeItem = searchTree };

            try
            {
                object item = SystemExpressionEngine.ThreadInstance.ParseAndEval(TemplateAttributeMapper.SysVars, userData, rule.Value, new FormatInformations(_FormatProvider));

                // A null result falls back to the literal DefaultValue text; with no default the
                // rule adds no level.
                if (item == null)
                {
                    // whitespace should also eval to null, but it shell not be used as a default
                    // no exception should be thrown, because whitespace is a valid result
                    if (rule.DefaultValue.IsNullOrEmpty())
                    {
                        return null;
                    }

                    item = rule.DefaultValue;
                }

                string itemName = item.ToString();

                // some string manipulating functions return empty strings
                // these empty strings should be handled as null values for easier handling of default values by the user
                if (string.IsNullOrWhiteSpace(itemName))
                {
                    // A blank result, unlike a null one, has DefaultValue evaluated as an
                    // expression rather than used literally.
                    item = SystemExpressionEngine.ThreadInstance.ParseAndEval(TemplateAttributeMapper.SysVars, userData, rule.DefaultValue, new FormatInformations(_FormatProvider));
                }

                if (item == null)
                {
                    return null;
                }

                // A null or blank outcome after the fallback also means no level.
                if (string.IsNullOrWhiteSpace(item.ToString()))
                {
                    return null;
                }

                itemName = item.ToString();

                if (rule.ValueMappings.Count > 0)
                {
                    // Only the first matching mapping applies; a name matching two entries takes
                    // the first entry's Result.
                    foreach (var mapping in rule.ValueMappings.Where(m => m.IsMatch(itemName)))
                    {
                        itemName = mapping.Result;
                        break;
                    }
                }

                IEnumerable<FilePositionInfo> position = null;
                if (userData.DiscoveredLocations.Count > 0)
                {
                    // Only the first discovered location is used for the part's file positions;
                    // without any, the part is created with null positions.
                    position = userData.DiscoveredLocations.First().Value.PositionalString.GetAbsoluteFilePositions();
                }

                var subpart = new InspectionPlanTreeItem(InspectionPlanItemType.Part, itemName, position);

                return subpart;
            }
            catch (LanguageException ex)
            {
                // Evaluation errors are logged as Error and the rule is skipped, so the remaining
                // rules still apply.
                _ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Could not apply path rule '" + rule + "' because an error accoured during evaluation: " + ex);
            }

            return null;
        }
    }
}

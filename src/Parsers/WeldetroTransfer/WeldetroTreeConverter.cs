/*
 * Converts a parsed Weldetro image into a tree of InspectionPlanTreeItem objects with measurements
 * attached to parts. ConvertToImportInspectionPlan first regroups each measurement by its owning
 * part or group. It then marks colliding sibling names, so the earlier node's subtree is left out
 * of measurement values. Finally it converts the tree recursively through ConvertTreeItem.
 * FindNodeName stores generated names on the nodes, so only the first pass, which receives the
 * log, reports missing names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Common;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer
{
    public static class WeldetroTreeConverter
    {
        /// <summary>
        /// Without a log argument a fresh log is created, so warnings are still recorded but the
        /// caller never sees them.
        /// </summary>
        public static InspectionPlanTreeItem ConvertToImportInspectionPlan(WeldetroImage weldetroImage, WeldetroFragment weldetroFragment, ImportLog log = null)
        {
            log = log ?? new ImportLog(ImportLogType.StandardFormattedLog, String.Empty, null);
            WeldetroTreeNode root = weldetroImage.GetRootNode();
            IEnumerable<WeldetroMeasurement> measurements = weldetroImage.GetMeasurements();
            // Caches, for each non-part node looked up, its nearest part or group ancestor.
            var virtualCharParts = new Dictionary<WeldetroTreeNode, WeldetroTreeNode>();
            var measurementMap = new MultiDictionary<WeldetroTreeNode, WeldetroMeasurement>();
            SplitMeasurements(measurements, measurementMap, virtualCharParts);
            var overridenNodes = new HashSet<WeldetroTreeNode>();
            FindOverridenNodes(root, overridenNodes, weldetroFragment, log);
            var nodeMap = new Dictionary<WeldetroTreeNode, InspectionPlanTreeItem>();
            return ConvertTreeItem(root, nodeMap, overridenNodes, measurementMap, weldetroFragment);
        }

        /// <summary>
        /// The item enters nodeMap before its children are converted, and this node's measurements
        /// are converted after all children. That way every value finds an item for its
        /// characteristic. Characteristics get "CharacteristicGroup" with child items and
        /// "CharacteristicLeaf" otherwise. Eliminated nodes are still converted here; the set only
        /// filters measurement values.
        /// </summary>
        private static InspectionPlanTreeItem ConvertTreeItem(WeldetroTreeNode currentNode, Dictionary<WeldetroTreeNode, InspectionPlanTreeItem> nodeMap, HashSet<WeldetroTreeNode> eliminatedItems, MultiDictionary<WeldetroTreeNode, WeldetroMeasurement> measurementMap, WeldetroFragment weldetroFragment)
        {
            var positionalNodeName = FindNodeName(currentNode, weldetroFragment);
            var resultInspItem = new InspectionPlanTreeItem(GetInspectionPlanType(currentNode.GetNodeType()), positionalNodeName);
            nodeMap.Add(currentNode, resultInspItem);
            if (currentNode.GetNodeType() == WeldetroElementType.Group)
            {
                resultInspItem.AddEntityRole("Group");
            }
            ConvertAttributes(resultInspItem, currentNode);
            foreach (var child in currentNode.GetChildren())
            {
                resultInspItem.AddChild(ConvertTreeItem(child, nodeMap, eliminatedItems, measurementMap, weldetroFragment));
            }
            if (resultInspItem.Type == InspectionPlanItemType.Characteristic)
            {
                resultInspItem.AddEntityRole(resultInspItem.ChildCount > 0 ? "CharacteristicGroup" : "CharacteristicLeaf");
            }
            if (measurementMap.TryGetValue(currentNode, out var measurements))
            {
                // Measurements are converted in parallel and collected with ToArray, then attached
                // one by one on the calling thread; during the parallel step nodeMap and
                // eliminatedItems are only read.
                measurements.AsParallel().Select(m =>
                {
                    return ConvertMeasurement(nodeMap, eliminatedItems, m);
                }).ToArray().ForEach(m =>
                {
                    m.AttachToPart(resultInspItem);
                });
            }
            return resultInspItem;
        }

        /// <summary>
        /// Skips a value when its attribute 2 parses as 255 or 256, when its node has no item, or
        /// when its node was eliminated as a duplicate. A missing or non-numeric attribute 2 keeps
        /// the value.
        /// </summary>
        private static MeasurementTreeItem ConvertMeasurement(IDictionary<WeldetroTreeNode, InspectionPlanTreeItem> nodeMap, HashSet<WeldetroTreeNode> eliminatedItems, WeldetroMeasurement measurement)
        {
            var result = new MeasurementTreeItem();
            foreach (var measurementValue in measurement.GetMeasurementValues())
            {
                var measurementValueTypeAttr = measurementValue.Value.GetAttribute(2);
                if (measurementValueTypeAttr != null && UInt16.TryParse(measurementValueTypeAttr.Value, out var measurementValueType))
                {
                    if (measurementValueType == 255 || measurementValueType == 256)
                    {
                        continue;
                    }
                }
                InspectionPlanTreeItem item;
                if (nodeMap.TryGetValue(measurementValue.Key, out item) && !eliminatedItems.Contains(measurementValue.Key))
                {
                    var measurementValueTreeItem = new MeasurementValueTreeItem();
                    result.MeasurementValues.Add(item, measurementValueTreeItem);
                    ConvertAttributes(measurementValueTreeItem, measurementValue.Value);
                }
            }
            return result;
        }

        private static void ConvertAttributes(ITreeItem targetItem, IWeldetroAttributeItem weldetroItem)
        {
            foreach (var attribute in weldetroItem.GetAttributes())
            {
                // Field keys are cached as "K" plus the attribute number, e.g. attribute 1001
                // becomes "K1001". The cache is shared by the parallel conversion of all measurements.
                var fieldKey = _KValueFieldCache.GetOrAdd(attribute.Key, key => String.Format("K{0}", key));
                targetItem.AttributeTemplates.Initialize(fieldKey, attribute.Value);
            }
        }

        /// <summary>
        /// Each resulting measurement holds only one part's values and keeps the original index and
        /// line of origin. Example: a measurement with C1 under P1 and C2 under P2 becomes one
        /// measurement stored under P1 with C1 and one under P2 with C2. Values whose node has no
        /// part or group ancestor are dropped.
        /// </summary>
        private static void SplitMeasurements(IEnumerable<WeldetroMeasurement> weldetroMeasurements, IMultiDictionary<WeldetroTreeNode, WeldetroMeasurement> measurementMap, Dictionary<WeldetroTreeNode, WeldetroTreeNode> charPartMap)
        {
            foreach (var measurement in weldetroMeasurements)
            {
                var partMap = new MultiDictionary<WeldetroTreeNode, WeldetroTreeNode>();
                foreach (var value in measurement.GetMeasurementValues())
                {
                    var owningPart = FindOwningPart(value.Key, charPartMap);
                    if (owningPart != null)
                    {
                        partMap.Add(owningPart, value.Key);
                    }
                }

                foreach (var partMapping in partMap.KeyValues)
                {
                    var newMeasurement = new WeldetroMeasurement(measurement.GetIndex(), measurement.GetLineOfOrigin());
                    foreach (var item in partMapping.Value)
                    {
                        newMeasurement.SetValue(item, measurement.GetValue(item));
                    }
                    measurementMap.Add(partMapping.Key, newMeasurement);
                }
            }
        }

        /// <summary>
        /// Recurses into each child first, so duplicates are resolved bottom-up, then compares
        /// child names case-insensitively. On a repeat, the sibling seen earlier is eliminated
        /// along with its subtree, and the later child takes over the name. With siblings A, B and
        /// C sharing one name, A and B are eliminated and C remains.
        /// </summary>
        private static void FindOverridenNodes(WeldetroTreeNode weldetroItem, HashSet<WeldetroTreeNode> eliminatedItems, WeldetroFragment weldetroFragment, ImportLog log)
        {
            var childNodes = new Dictionary<string, WeldetroTreeNode>(weldetroItem.GetChildCount(), StringComparer.OrdinalIgnoreCase);
            foreach (var child in weldetroItem.GetChildren())
            {
                FindOverridenNodes(child, eliminatedItems, weldetroFragment, log);

                var nodeName = FindNodeName(child, weldetroFragment, log);
                if (childNodes.TryGetValue(nodeName.Value, out var sibling))
                {
                    AddAllItems(sibling, eliminatedItems);
                    log.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<WeldetroTransferTreeImportParser>("ElementReplacedWarning",
                        child.GetNodeType(), child.GetIndex(), sibling.GetNodeType(), sibling.GetIndex(), nodeName.Value), nodeName.Line + 1);
                }
                childNodes[nodeName.Value] = child;
            }
        }

        /// <summary>
        /// Returns the node itself if it is a part or group, otherwise the nearest such ancestor,
        /// or null past the root. Every non-part node visited is cached with its answer, null
        /// included, so later lookups stop at the first cached node.
        /// </summary>
        private static WeldetroTreeNode FindOwningPart(WeldetroTreeNode node, Dictionary<WeldetroTreeNode, WeldetroTreeNode> charPartMap)
        {
            if (node == null)
            {
                return null;
            }

            if (node.GetNodeType() == WeldetroElementType.Part || node.GetNodeType() == WeldetroElementType.Group)
            {
                return node;
            }

            if (!charPartMap.TryGetValue(node, out var owningPart))
            {
                owningPart = FindOwningPart(node.GetParent(), charPartMap);
                charPartMap.Add(node, owningPart);
            }
            return owningPart;
        }
        /// <summary>
        /// In this class the set is filled only here, so a node already present already had its
        /// whole subtree added, and the descent can stop.
        /// </summary>
        private static void AddAllItems(WeldetroTreeNode node, ISet<WeldetroTreeNode> items)
        {
            if (!items.Add(node))
            {
                return;
            }
            foreach(var child in node.GetChildren())
            {
                AddAllItems(child, items);
            }
        }

        /// <summary>
        /// Reads the name attribute that GetNamingKey selects for the node's type. If it is absent
        /// or empty, a name is generated from the type text followed by the index and logged when a
        /// log is given. That name is stored on the node, so later calls return it without logging
        /// again.
        /// </summary>
        private static GeneralToken<string> FindNodeName(WeldetroTreeNode node, WeldetroFragment weldetroFragment, ImportLog log = null)
        {
            var nodeType = node.GetNodeType();
            var nameKey = WeldetroTreeBuilder.GetNamingKey(nodeType, weldetroFragment);
            var nameField = node.GetAttribute(nameKey);

            if (nameField == null || String.IsNullOrEmpty(nameField.Value))
            {
                var generatedName = String.Format("{0}{1}", nodeType, node.GetIndex());
                nameField = ValueOnlyGeneralTokenProvider.Instance.Create(generatedName);
                
                if (log != null)
                {
                    log.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<WeldetroTransferTreeImportParser>("ElementNotNamedWarning", node.GetNodeType(), node.GetIndex(), nameKey, generatedName), node.LineOfOrigin() + 1);
                }
                node.SetAttribute(nameKey, nameField);
            }
            return nameField;
        }

        /// <summary>
        /// Groups also become Part items; ConvertTreeItem tells them apart by the "Group" role.
        /// </summary>
        private static InspectionPlanItemType GetInspectionPlanType(WeldetroElementType nodeType)
        {
            switch (nodeType)
            {
                case WeldetroElementType.Part:
                    return InspectionPlanItemType.Part;
                case WeldetroElementType.Characteristic:
                    return InspectionPlanItemType.Characteristic;
                case WeldetroElementType.Group:
                    return InspectionPlanItemType.Part;
                default:
                    throw new InvalidOperationException(string.Format("The node type '{0}' is unknown", nodeType));
            }
        }

        /// <summary>
        /// Static, so it is shared by every conversion for the process lifetime; with UInt16 keys
        /// it holds at most 65,536 entries.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<UInt16, string> _KValueFieldCache = new System.Collections.Concurrent.ConcurrentDictionary<UInt16, string>();
    }
}

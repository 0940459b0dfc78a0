/*
 * Rearranges the characteristics of an import tree so each one sits under its part at the same
 * place as the database characteristic of the same name. First, parts that directly hold
 * characteristics are indexed by their path below the root. The data service is then queried for
 * each indexed part, and the database names are split into unique ones and colliding ones. For
 * every imported characteristic whose unique database name has a different relative path, a move
 * job is collected; the jobs run only after the whole part has been walked, creating missing
 * parent items on the way. Ambiguous names and moves that cannot be done are logged as warnings.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
    public static class FitImportStructureHandler
    {
        /// <summary>
        /// Works only when the root is a part; any other root returns at once with the tree
        /// unchanged. The tree is changed in place.
        /// </summary>
        public static void ApplyStructure(
            InspectionPlanTreeItem root,
            DataService.Rest.IInternalDataServiceRestClient dataService,
            ImportLog importLog = null)
        {
            // Without a log from the caller, warnings go to a fresh ImportOnly log that nothing
            // outside this method reads.
            if (importLog == null)
            {
                importLog = new ImportLog(ImportLogType.ImportOnly);
            }

            if (root.Entity != Entity.Part)
            {
                return;
            }

            // Parts whose database query returns no characteristics get no CharMap and so are
            // never visited below.
            var charMaps = LoadDatabaseCharMap(GetPartIndex(root), dataService);

            foreach (var charMap in charMaps)
            {
                ApplyStructureToPart(charMap.Key, charMap.Value, importLog);
            }
        }

        /// <summary>
        /// Keys are paths relative to the given root, which itself maps to PathInformation.Root.
        /// For example, root → A → B with characteristics only under B gives a single entry, A/B.
        /// </summary>
        private static Dictionary<PathInformation, InspectionPlanTreeItem> GetPartIndex(InspectionPlanTreeItem root)
        {
            Dictionary<PathInformation, InspectionPlanTreeItem> result = new Dictionary<PathInformation, InspectionPlanTreeItem>();

            AddParts(PathInformation.Root, root, result);

            return result;
        }

        /// <summary>
        /// Recurses through part items only: a non-part item ends the branch. A part is indexed
        /// only if at least one direct child is a characteristic, while its other children are
        /// walked deeper either way. Dictionary.Add throws if two parts yield the same path.
        /// </summary>
        private static void AddParts(
            PathInformation path,
            InspectionPlanTreeItem item,
            IDictionary<PathInformation, InspectionPlanTreeItem> partIndex)
        {
            if (item.Type != InspectionPlanItemType.Part)
            {
                return;
            }

            bool isPart = false;
            foreach (InspectionPlanTreeItem child in item.GetChildren())
            {
                if (child.Entity == Entity.Characteristic)
                {
                    isPart = true;
                    continue;
                }

                AddParts(
                    PathInformation.Combine(path, new PathElement(InspectionPlanEntity.Part, child.Name)),
                    child,
                    partIndex);
            }

            if (isPart)
            {
                partIndex.Add(path, item);
            }
        }

        /// <summary>
        /// Queries the service once per indexed part, blocking on each task's Result, and groups
        /// the returned characteristics into CharMaps keyed by the import tree item. Paths are
        /// stored relative to the part so they compare directly with the paths built while walking
        /// the import tree.
        /// </summary>
        private static Dictionary<InspectionPlanTreeItem, CharMap> LoadDatabaseCharMap(
            Dictionary<PathInformation, InspectionPlanTreeItem> partIndex,
            DataService.Rest.IInternalDataServiceRestClient dataService)
        {
            Dictionary<InspectionPlanTreeItem, CharMap> result =
                new Dictionary<InspectionPlanTreeItem, CharMap>();

            foreach (PathInformation parentPath in partIndex.Keys)
            {
                var characteristics = dataService
                    .GetCharacteristics(parentPath, null, new AttributeSelector(AllAttributeSelection.True))
                    .Result;

                foreach (InspectionPlanCharacteristic characteristic in characteristics)
                {
                    string charName = characteristic.Path.Name;
                    var relativeCharPath = characteristic.Path.RelativeTo(parentPath);

                    var part = partIndex[parentPath];

                    CharMap charMap;
                    if (!result.TryGetValue(part, out charMap))
                    {
                        charMap = new CharMap(part);
                        result.Add(part, charMap);
                    }

                    PathInformation existing;

                    // A second sighting of a name moves it from NamePathMap into Collisions with
                    // both paths, and later sightings only append. For example, database paths
                    // X/A, Y/A and Z/A leave A out of NamePathMap and put three paths under A in
                    // Collisions.
                    if (charMap.NamePathMap.TryGetValue(charName, out existing))
                    {
                        charMap.NamePathMap.Remove(charName);
                        charMap.Collisions.Add(charName, existing);
                        charMap.Collisions.Add(charName, relativeCharPath);
                    }
                    else if (charMap.Collisions.ContainsKey(charName))
                    {
                        charMap.Collisions.Add(charName, relativeCharPath);
                    }
                    else
                    {
                        charMap.NamePathMap.Add(charName, relativeCharPath);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// NamePathMap maps each name seen exactly once under Part to its relative path, and
        /// Collisions lists every relative path of names seen more than once. No name is in both.
        /// </summary>
        public class CharMap
        {
            public readonly InspectionPlanTreeItem Part;

            public readonly Dictionary<string, PathInformation> NamePathMap = new Dictionary<string, PathInformation>();

            public readonly MultiDictionary<string, PathInformation> Collisions =
                new MultiDictionary<string, PathInformation>();

            public CharMap(InspectionPlanTreeItem part)
            {
                Part = part;
            }
        }

        /// <summary>
        /// Jobs are collected over the whole part first, so the tree is not changed while it is
        /// being walked. Running them by ascending target depth places shallower ones first: if A
        /// goes to P and B goes to P/A, A is already under P when B's path P/A is walked.
        /// </summary>
        private static void ApplyStructureToPart(
            InspectionPlanTreeItem part,
            CharMap charMap,
            ImportLog importLog)
        {
            List<MoveJob> moveJobs = new List<MoveJob>();

            foreach (InspectionPlanTreeItem child in part.GetChildren())
            {
                AddMoveJobs(PathInformation.Root, child, charMap, moveJobs, importLog);
            }

            foreach (var job in moveJobs.OrderBy(job => job.NewParent.Count))
            {
                ApplyMoveJob(part, job, importLog);
            }
        }

        /// <summary>
        /// Resolves or builds the target parent below the part, then attaches the characteristic
        /// unless that parent already has a child of the same name. Both failure cases log a
        /// warning with absolute paths and do not call AddChild.
        /// </summary>
        private static void ApplyMoveJob(InspectionPlanTreeItem part, MoveJob moveJob, ImportLog importLog)
        {
            var oldChar = moveJob.Characteristic;

            InspectionPlanTreeItem newParent;
            string error;

            if (FindOrCreateItemByPath(part, moveJob.NewParent, out newParent, out error))
            {
                InspectionPlanTreeItem obstacle;

                if (newParent.TryGetChild(oldChar.Name, out obstacle))
                {
                    PathInformation oldPath = ToPath(moveJob.Characteristic);

                    PathInformation newPath = PathInformation.Combine(
                        PathInformation.Combine(ToPath(part), moveJob.NewParent),
                        new PathElement(InspectionPlanEntity.Characteristic, oldPath.Name));

                    string errorMessage = $"Cannot map characteristic '{oldPath}' to existing database characteristic '{newPath}' " +
                                         $"because another characteristic or part of this path is already in the import data set.";

                    importLog.AppendStandardFormatedLogItem(LogState.Warning, errorMessage);
                    return;
                }

                newParent.AddChild(oldChar);
            }
            else
            {
                PathInformation oldPath = ToPath(moveJob.Characteristic);

                PathInformation newPath = PathInformation.Combine(
                    PathInformation.Combine(ToPath(part), moveJob.NewParent),
                    new PathElement(InspectionPlanEntity.Characteristic, oldPath.Name));

                string errorMessage = $"Cannot map characteristic '{oldPath}' to existing database characteristic '{newPath}' " +
                                     $"because the characteristic path could not be created: {System.Environment.NewLine}{error}";

                importLog.AppendStandardFormatedLogItem(LogState.Warning, errorMessage);
            }
        }

        /// <summary>
        /// Walks the path one element at a time from item. It descends into an existing child with
        /// a matching name and type, or creates the child if it is missing. It fails if the name
        /// exists with another type, or if a part would have to be created under a characteristic.
        /// Items created for earlier elements stay in the tree when a later element fails, and an
        /// empty path returns item itself.
        /// </summary>
        private static bool FindOrCreateItemByPath(InspectionPlanTreeItem item, PathInformation path, out InspectionPlanTreeItem result, out string error)
        {
            while (true)
            {
                if (path.IsRoot)
                {
                    result = item;
                    error = null;
                    return true;
                }

                PathElement nextElem = path[0];

                InspectionPlanTreeItem nextItem;

                if (item.TryGetChild(nextElem.Value, out nextItem))
                {
                    if (nextItem.Type == ToInspectionPlanItemType(nextElem.Type))
                    {
                        item = nextItem;
                        path = path.SubPath(1);
                        continue;
                    }

                    result = null;
                    error = $"Cannot create path element '{nextElem}' of type {nextElem.Type} because an existing entity of this name is of different type.";
                    return false;
                }

                InspectionPlanItemType type = ToInspectionPlanItemType(nextElem.Type);

                if (type == InspectionPlanItemType.Part && item.Type == InspectionPlanItemType.Characteristic)
                {
                    result = null;
                    error = $"Cannot create path element '{nextElem}' of type {nextElem.Type} because the parent entity is a characteristic.";
                    return false;
                }

                nextItem = new InspectionPlanTreeItem(type, nextElem.Value);

                item.AddChild(nextItem);

                item = nextItem;
                path = path.SubPath(1);
            }
        }

        /// <summary>
        /// Follows only chains of characteristics: a part child ends the walk at once, so
        /// characteristics inside sub-parts are not examined here. itemPath is relative to the
        /// part, e.g. characteristic C under characteristic B at part level gives B/C.
        /// </summary>
        private static void AddMoveJobs(
            PathInformation parentPath, 
            InspectionPlanTreeItem item,
            CharMap charMap,
            List<MoveJob> moveJobs,
            ImportLog importLog)
        {
            if (item.Entity != Entity.Characteristic)
            {
                return;
            }

            PathInformation itemPath = PathInformation.Combine(parentPath, new PathElement(InspectionPlanEntity.Characteristic, item.Name));

            PathInformation newPath;

            // A move is queued only when the unique database path differs. NewParent is that path
            // without its last element, e.g. X/C gives X.
            if (charMap.NamePathMap.TryGetValue(item.Name, out newPath))
            {
                if (!itemPath.Equals(newPath))
                {
                    moveJobs.Add(new MoveJob {Characteristic = item, NewParent = newPath.ParentPath});
                }
            }
            else
            {
                IList<PathInformation> candidates;
                // Names found in neither map are left in place with no message. Colliding names
                // are reported with every database candidate as an absolute path.
                if (charMap.Collisions.TryGetValue(item.Name, out candidates))
                {
                    string candidateString =
                        string.Join(", " + System.Environment.NewLine, candidates.Select(
                            charPath => PathInformation.Combine(ToPath(charMap.Part), charPath)));
                    
                    string message =
                        $"Cannot map characteristic '{ToPath(item)}' to existing database characteristic because the name is not unique." +
                        $" Candidates are: {System.Environment.NewLine}{candidateString}";

                    importLog.AppendStandardFormatedLogItem(LogState.Warning, message);
                }
            }

            // Children are walked from the item's current path even when the item itself is queued
            // to move.
            foreach (InspectionPlanTreeItem child in item.GetChildren())
            {
                AddMoveJobs(itemPath, child, charMap, moveJobs, importLog);
            }
        }

        /// <summary>
        /// NewParent is relative to the part and excludes the characteristic itself.
        /// </summary>
        private class MoveJob
        {
            public PathInformation NewParent;

            public InspectionPlanTreeItem Characteristic;
        }

        /// <summary>
        /// Climbs Parent links up to an item without a parent and includes that item's name as the
        /// first element. The result is used only in log messages.
        /// </summary>
        private static PathInformation ToPath(InspectionPlanTreeItem item)
        {
            if (item == null)
            {
                return PathInformation.Root;
            }

            return PathInformation.Combine(ToPath(item.Parent), new PathElement(ToInspectionPlanItemType(item.Type), item.Name));
        }

        /// <summary>
        /// Every value other than Characteristic maps to Part, here and in the reverse overload
        /// below.
        /// </summary>
        private static InspectionPlanItemType ToInspectionPlanItemType(InspectionPlanEntity type)
        {
            return type == InspectionPlanEntity.Characteristic ? InspectionPlanItemType.Characteristic : InspectionPlanItemType.Part;
        }

        private static InspectionPlanEntity ToInspectionPlanItemType(InspectionPlanItemType type)
        {
            return type == InspectionPlanItemType.Characteristic ? InspectionPlanEntity.Characteristic : InspectionPlanEntity.Part;
        }
    }
}

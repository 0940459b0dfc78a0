/*
 * Reads one MDM XML export and turns it into an inspection plan tree. Each distinctly named
 * Zbelement becomes a part under a root part named after the file, and each of its alignments
 * becomes a child part. The elements of every Mplan become characteristics under the matching
 * alignment. Parsing gathers all elements recursively into shared fields, builds parts, then
 * characteristics, and can prune alignments that stay empty. Template attribute mapping, mandatory
 * field checks and path rules then run in that order. Elements without a left/right suffix are
 * split into L and R items, and the R item has selected attribute values negated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm
{
    /// <summary>
    /// Tree parser for MDM exports; its working collections are fields rebuilt on each DoParse, so
    /// the private helpers are only meaningful during a parse.
    /// </summary>
    public class MdmImportParser : TreeImportParserBase
    {
        /// <summary>
        /// Every Zbelement found while walking the export, nested ones included; the walk flattens
        /// the nesting, so all become direct children of the root part.
        /// </summary>
        private HashSet<ZbelementType> _Zbelements;

        /// <summary>
        /// Maps an element name to its part item; CreateCharacteristics uses it to find where an
        /// element's alignments live.
        /// </summary>
        private Dictionary<string, InspectionPlanTreeItem> _ZbelementItems;

        /// <summary>
        /// Every Mplan found under any collected Zbelement; each one supplies a matrix and the
        /// elements to turn into characteristics.
        /// </summary>
        private HashSet<MplanType> _Mplans;

        /// <summary>
        /// Alignment parts that have not yet received a characteristic; entries are removed when
        /// one is added and the rest are pruned when enabled.
        /// </summary>
        private HashSet<InspectionPlanTreeItem> _EmptyAlignmentItems;

        private MdmParserOptions MdmParserOptions { get; }

        /// <summary>
        /// A null options argument falls back to default MdmParserOptions, so the fragments read
        /// later do not need a null check here.
        /// </summary>
        public MdmImportParser(IInputSource inputSource, Configuration referenceConfiguration, CatalogCollection referenceCatalogs, MdmParserOptions options = null)
            : base(inputSource, referenceConfiguration, referenceCatalogs)
        {
            MdmParserOptions = options ?? new MdmParserOptions();
        }

        protected override TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, INotifier notifier = null)
        {
            // Reset per call so collections from an earlier parse never leak into this one.
            _Zbelements = new HashSet<ZbelementType>();
            _ZbelementItems = new Dictionary<string, InspectionPlanTreeItem>();
            _Mplans = new HashSet<MplanType>();
            _EmptyAlignmentItems = new HashSet<InspectionPlanTreeItem>();

            // Only a single file is supported; zero or several sources fail before any stream is
            // opened.
            if (sources.Count != 1)
            {
                throw new ArgumentException("there must be exactly one source", nameof(sources));
            }

            importLog = importLog ?? new ImportLog(ImportLogType.LogAll);
            e = e ?? new CancelEventArgs();

            var inputSource = sources.First();
            var result = new TreeDataImage();
            using (var stream = inputSource.GetInputAsStream())
            {
                var serializer = XmlSerializerRepository.GetXmlSerializer(typeof(MdmExportType));

                // If the stream does not deserialize to MdmExportType, the returned image has no
                // inspection plan root.
                if (serializer.Deserialize(stream) is MdmExportType mdmExportType)
                {
                    // The root part is named after the file without extension, e.g. "body.xml"
                    // gives "body".
                    var tree = new InspectionPlanTreeItem(InspectionPlanItemType.Part,
                                                          Path.GetFileNameWithoutExtension(inputSource.GetSourceFullName()), null);

                    // The cast throws InvalidCastException if the export's top item is not a
                    // Zbelement.
                    var firstZbelement = (ZbelementType)mdmExportType.Item.Item;
                    CreateTree(firstZbelement, tree, importLog);

                    AttributeTemplateHelper.AddFileProperties(tree, inputSource);
                    AttributeTemplateHelper.AddGlobalVariables(tree, context.GetGlobalVariables());
                    result.InspectionPlanTreeRoot = tree;

                    // Mapping runs on the finished tree, so it sees the file properties and global
                    // variables added just above.
                    var templateAttributeMapper = new TemplateAttributeMapper(result, MdmParserOptions.MappingFragment.Mappings,
                                                                              ReferenceConfiguration, ReferenceCatalogs,
                                                                              MdmParserOptions.MappingFragment.Automap,
                                                                              CultureInfo.InvariantCulture, importLog);

                    templateAttributeMapper.Run(e);

                    var mandatoryFieldsHandler = new MandatoryFieldsHandler(MdmParserOptions.MandatoryFieldFragment.MandatoryFields,
                                                                            result.InspectionPlanTreeRoot, CultureInfo.InvariantCulture, importLog);
                    // Mandatory fields are checked after mapping, so fields filled in by the
                    // mapper count as present.
                    mandatoryFieldsHandler.CheckMandatoryFields();

                    var pathRuleHandler = new PathRuleHandler(context.GetTargetPath(),
                                                              PathRuleFragmentHelper.GetParentPartPolicy(MdmParserOptions.PathRuleFragment),
                                                              MdmParserOptions.PathRuleFragment.Rules,
                                                              MdmParserOptions.PathRuleFragment.MoveRootCharacteristics,
                                                              CultureInfo.InvariantCulture, importLog);
                    // ApplyPathRules returns the root to use, so the result is reassigned rather
                    // than assuming an in-place change.
                    result.InspectionPlanTreeRoot = pathRuleHandler.ApplyPathRules(result.InspectionPlanTreeRoot);
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the top Zbelement and its Mplans, then everything below it, before any item is
        /// built. Parts must exist before characteristics, because characteristics are attached to
        /// alignment parts looked up by name.
        /// </summary>
        private void CreateTree(ZbelementType firstZbelement, InspectionPlanTreeItem parentItem, ImportLog importLog)
        {
            _Zbelements.Add(firstZbelement);
            foreach (var mplan in firstZbelement.Items.OfType<MplanType>())
            {
                _Mplans.Add(mplan);
            }

            GetAllZbelementsAndMplans(firstZbelement);

            CreateParts(parentItem);
            CreateCharacteristics(importLog);

            if (MdmParserOptions.MdmFragment.DeleteEmptyPartItems)
            {
                DeleteEmptyParts();
            }
        }

        /// <summary>
        /// Depth-first recursion that adds each nested Zbelement and its direct Mplans to the
        /// shared sets; the recursion depth follows the XML nesting.
        /// </summary>
        private void GetAllZbelementsAndMplans(ZbelementType parentElement)
        {
            foreach (var zbelement in parentElement.Items.OfType<ZbelementType>())
            {
                _Zbelements.Add(zbelement);
                foreach (var mplan in zbelement.Items.OfType<MplanType>())
                {
                    _Mplans.Add(mplan);
                }

                GetAllZbelementsAndMplans(zbelement);
            }
        }

        /// <summary>
        /// Builds one part per Zbelement name under the given parent. If two Zbelements share a
        /// name, the second reuses the first part, and only the first is recorded in
        /// _ZbelementItems. Each alignment name becomes a child part at most once and is marked
        /// empty.
        /// </summary>
        private void CreateParts(InspectionPlanTreeItem parentItem)
        {
            foreach (var zbelement in _Zbelements)
            {
                var item = new InspectionPlanTreeItem(InspectionPlanItemType.Part, zbelement.elementname, null);
                if (!parentItem.TryGetChild(item.Name, out var elementItem))
                {
                    parentItem.AddChild(item);
                    _ZbelementItems.Add(zbelement.elementname, item);
                }
                else
                {
                    item = elementItem;
                }

                foreach (var alignment in zbelement.Alignments)
                {
                    var alignmentItem = new InspectionPlanTreeItem(InspectionPlanItemType.Part, alignment, null);

                    if (!item.TryGetChild(alignmentItem.Name, out _))
                    {
                        item.AddChild(alignmentItem);
                        _EmptyAlignmentItems.Add(alignmentItem);
                    }
                }
            }
        }

        private void CreateCharacteristics(ImportLog importLog)
        {
            foreach (var mplan in _Mplans)
            {
                // Single() throws unless the Mplan holds exactly one item; that item's matrix is
                // passed to every characteristic built from this Mplan.
                var matrix3D = mplan.Items.Single().Matrix;
                // Mplans without elements produce no characteristics.
                if (mplan.Items3 != null)
                {
                    var elements = mplan.Items3
                                        .Select(MdmElement.CreateFrom)
                                        .FilterNull();
                    foreach (var mdmElement in elements)
                    {
                        // The base name is captured once because mdmElement.Name is overwritten
                        // with suffixed names below; later alignments therefore still start from
                        // the original name.
                        var name = mdmElement.Name;

                        foreach (var alignment in mdmElement.MdmElementAlignments)
                        {
                            // The alignment key is an element name; unknown names only log a
                            // warning and the element is skipped for that key.
                            if (_ZbelementItems.TryGetValue(alignment.Key, out var itemWithAlignments))
                            {
                                foreach (var alignmentName in alignment.Value)
                                {
                                    if (itemWithAlignments.TryGetChild(alignmentName, out var parentAlignmentItem))
                                    {
                                        // A name already ending in l or r (any case) is taken as
                                        // one side and added once. Any other name is added twice,
                                        // e.g. "Gap" gives "GapL" and "GapR", each built by its
                                        // own ToItem call.
                                        if (!name.EndsWith("l", StringComparison.OrdinalIgnoreCase) && !name.EndsWith("r", StringComparison.OrdinalIgnoreCase))
                                        {
                                            mdmElement.Name = name + "L";
                                            var characteristicItemLeft = mdmElement.ToItem(matrix3D, MdmParserOptions.MdmFragment.DecimalPlacesForCalculatedValues);
                                            AdjustLeftItem(characteristicItemLeft);

                                            mdmElement.Name = name + "R";
                                            var characteristicItemRight = mdmElement.ToItem(matrix3D, MdmParserOptions.MdmFragment.DecimalPlacesForCalculatedValues);
                                            AdjustRightItem(characteristicItemRight);

                                            parentAlignmentItem.AddChild(characteristicItemLeft);
                                            parentAlignmentItem.AddChild(characteristicItemRight);
                                        }
                                        else
                                        {
                                            var characteristicItem = mdmElement.ToItem(matrix3D, MdmParserOptions.MdmFragment.DecimalPlacesForCalculatedValues);
                                            parentAlignmentItem.AddChild(characteristicItem);
                                        }

                                        // The alignment now holds at least one characteristic, so
                                        // DeleteEmptyParts must not remove it.
                                        _EmptyAlignmentItems.Remove(parentAlignmentItem);
                                    }
                                    else
                                    {
                                        importLog.AppendStandardFormatedLogItem(LogState.Warning, $"A Zbelement definition for the alignment {alignmentName} was missed in the XML file.");
                                    }
                                }
                            }
                            else
                            {
                                importLog.AppendStandardFormatedLogItem(LogState.Warning, $"A Zbelement definition for the element {alignment.Key} was missed in the XML file.");
                            }
                        }
                    }
                }
            }
        }

        private void AdjustLeftItem(InspectionPlanTreeItem item)
        {
            //Defines rotation axis for calipers
            SetAttribute(item, 2582, "1");
        }

        /// <summary>
        /// Prepares the right-hand copy. Attributes 2544 and 2541 are negated on the item and its
        /// direct children. The first child whose attribute 2004 reads "Y" also gets 2100 and 2101
        /// negated. When its 2110 and 2111 are both present and non-null, they are swapped with
        /// negation, e.g. 2110 = 3 and 2111 = 5 become 2110 = -5 and 2111 = -3.
        /// </summary>
        private void AdjustRightItem(InspectionPlanTreeItem item)
        {
            var itemsToInvert = new List<InspectionPlanTreeItem>() { item };
            itemsToInvert.AddRange(item.GetChildren());
            InvertAttributeValue(itemsToInvert, 2544);
            InvertAttributeValue(itemsToInvert, 2541);

            InspectionPlanTreeItem caliberItem = null;
            foreach (var childItem in item.GetChildren())
            {
                if (childItem.Attributes[2004].ToString() == "Y")
                {
                    caliberItem = childItem;
                    break;
                }
            }

            //Special handling for calibers. Calibers are created in the mdm export always from
            //left to right. So for right we need to exchange the measurement points
            if (caliberItem != null)
            {
                var itemsToInvertWithInvert = new List<InspectionPlanTreeItem>() { caliberItem };
                InvertAttributeValue(itemsToInvertWithInvert, 2100);
                InvertAttributeValue(itemsToInvertWithInvert, 2101);
                if (caliberItem.Attributes.ContainsKey(2110) &&
                    caliberItem.Attributes.ContainsKey(2111))
                {
                    // Both values are read before either is written, because the two calls below
                    // overwrite these same keys.
                    var pointInfoXValue = caliberItem.Attributes[2110];
                    var pointInfoYValue = caliberItem.Attributes[2111];

                    if (pointInfoXValue != null && pointInfoYValue != null)
                    {
                        InvertAttributeValue(itemsToInvertWithInvert, 2111, pointInfoXValue);
                        InvertAttributeValue(itemsToInvertWithInvert, 2110, pointInfoYValue);
                    }
                }
            }

            //Defines rotation axis for calipers
            SetAttribute(item, 2582, "1");
        }

        /// <summary>
        /// Writes the value on the item and then its direct children, and only where the key
        /// already exists; a missing key on the item leaves it and its children untouched.
        /// </summary>
        private void SetAttribute(InspectionPlanTreeItem item, ushort key, object value)
        {
            if (!item.Attributes.ContainsKey(key))
            {
                return;
            }

            item.Attributes[key] = value;
            foreach (var childItem in item.GetChildren())
            {
                if (!childItem.Attributes.ContainsKey(key))
                {
                    return;
                }

                childItem.Attributes[key] = value;
            }
        }

        /// <summary>
        /// Negates the attribute on each item. If value is given it is negated instead of the
        /// stored value, which lets callers move one key's value into another. Doubles and ints
        /// stay typed. Any other value is parsed as an invariant-culture double and stored as a
        /// round-trip "G17" string, e.g. "1.5" becomes "-1.5"; non-numeric text makes double.Parse
        /// throw.
        /// </summary>
        private void InvertAttributeValue(List<InspectionPlanTreeItem> items, ushort key, object value = null)
        {
            foreach (var invertItem in items)
            {
                if (!invertItem.Attributes.ContainsKey(key))
                {
                    return;
                }

                var currentValue = value;
                if (currentValue == null)
                {
                    currentValue = invertItem.Attributes[key];
                }

                if (currentValue == null)
                {
                    return;
                }

                if (currentValue is double)
                {
                    invertItem.Attributes[key] = -(double)currentValue;
                }
                else if (currentValue is int)
                {
                    invertItem.Attributes[key] = -(int)currentValue;
                }
                else
                {
                    var doubleValue = double.Parse(currentValue.ToString(), CultureInfo.InvariantCulture);
                    invertItem.Attributes[key] = (-doubleValue).ToString("G17", CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Removes every alignment part that never received a characteristic. If that leaves its
        /// Zbelement part with no children, the Zbelement part is removed from the root as well.
        /// </summary>
        private void DeleteEmptyParts()
        {
            foreach (InspectionPlanTreeItem emptyAlignment in _EmptyAlignmentItems)
            {
                var alignmentParent = emptyAlignment.Parent;
                if (alignmentParent.TryGetChild(emptyAlignment.Name, out var alignment))
                {
                    alignmentParent.RemoveChild(emptyAlignment.Name);
                }

                if (alignmentParent.ChildCount <= 0)
                {
                    alignmentParent.Parent.RemoveChild(alignmentParent.Name);
                }
            }
        }
    }
}

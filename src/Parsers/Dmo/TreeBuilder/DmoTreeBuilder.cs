/*
 * Builds an inspection plan tree from parsed DMO output commands, under one root part that lives
 * as long as the builder. Callers set the options, may set headers and the root name, pass each
 * output to AddDmoOutput, then call SupplementDependantAttributes and, if wanted,
 * RemoveUnmeasuredCharacteristics, and read the result through GetRootPart. Each output goes under
 * optional coordinate-system, region and category groups and is split into measuring points by
 * GetFeatureMap. Each point then gets either feature characteristics carrying tolerance attributes
 * or measurement values attached to the nearest part's first measurement. The supplement pass then
 * derives target values, limits, actuals and deviations from what the tree holds, and checks
 * deviations when that is enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.TreeBuilder
{
	public class DmoTreeBuilder
	{
		/// <summary>
		/// The single root of the tree; SetRootName renames it later and every group, measuring
		/// point and dimension is created somewhere beneath it.
		/// </summary>
		private readonly InspectionPlanTreeItem _RootPart = new InspectionPlanTreeItem(InspectionPlanItemType.Part, new BasicPositionalString("Root"));

		/// <summary>
		/// Backing field for DefaultPartName, which is never left blank; SetRootName uses it when
		/// the given name is blank.
		/// </summary>
		private string _DefaultPartName = "Part";

		/// <summary>
		/// Never null once the constructor has run, because the ImportLog setter swaps null for the
		/// internal in-memory log.
		/// </summary>
		private ImportLog _ImportLog;

		public bool UseOutfilNames { get; set; }

		public bool ImportCalculatedAttributes { get; set; }

		public bool FunctionalDimensionNameFromTolerance { get; set; }

		public bool SeparateTolerances { get; set; }

		/// <summary>
		/// Looked up with one upper-case character taken from the end of a tolerance name; a
		/// character without an entry is used unchanged as the extension.
		/// </summary>
		public Dictionary<string, string> FunctionalDimensionNameFromToleranceMapping { get; private set; }

		public bool FunctionalDimensionExtensionFromTolerance { get; set; }

		public string MeasuringPointRenameRule { get; set; }

		public bool AproximateFunctionalDimensionAttributes { get; set; }

		/// <summary>
		/// Tolerances and tolerance actuals of these types are skipped entirely, so no
		/// characteristic or value is created for them.
		/// </summary>
		public HashSet<EnumDmoTolerances> IgnoredToleranceTypes { get; private set; }

		/// <summary>
		/// A per-type extension that takes precedence over the tolerance description's own
		/// extension and over the per-type counting.
		/// </summary>
		public Dictionary<EnumDmoTolerances, string> CustomExtensions { get; private set; }

		public bool HierarchicalDimensionNames { get; set; }

		public bool CoordinateSystemsAreParts { get; set; }

		public bool IdaMeasurementRegionsAreCharacteristics { get; set; }

		public EnumDmoDialect Dialect { get; set; }

		public bool UseDeviationConsistencyCheck { get; set; }

		public bool UseToleranceForConsistencyCheck { get; set; }

		/// <summary>
		/// Only read when UseToleranceForConsistencyCheck is set; otherwise a tiny fixed tolerance
		/// is used for the comparison.
		/// </summary>
		public decimal MaximumToleranceForConsistencyCheck { get; set; }

		public ImportMessageType MessageTypeForConsistencyCheck { get; set; }

		public string DefaultPartName
		{
			get => _DefaultPartName;
			// Blank or whitespace input falls back to "Part", so SetRootName always has a usable
			// name.
			set => _DefaultPartName = string.IsNullOrWhiteSpace(value) ? "Part" : value;
		}

		public ImportLog ImportLog
		{
			get => _ImportLog;
			// Assigning null restores the internal in-memory log instead of leaving the builder
			// without a log.
			set => _ImportLog = value ?? _InternalDefaultLog;
		}

		/// <summary>
		/// Field initializers run before the constructor body, so this log already exists when the
		/// constructor assigns it through the ImportLog setter.
		/// </summary>
		private readonly ImportLog _InternalDefaultLog = new ImportLog(ImportLogType.InMemory, string.Empty);

		public DmoTreeBuilder()
		{
			FunctionalDimensionNameFromToleranceMapping = new Dictionary<string, string>();
			IgnoredToleranceTypes = new HashSet<EnumDmoTolerances>();
			CustomExtensions = new Dictionary<EnumDmoTolerances, string>();
			ImportLog = _InternalDefaultLog;
			UseOutfilNames = true;
			// Seeds the root with a "Zero" attribute of "0" before any headers are added.
			_RootPart.AttributeTemplates.Initialize("Zero", new BasicPositionalString("0"));
		}

		public InspectionPlanTreeItem GetRootPart()
		{
			return _RootPart;
		}

		public void ClearHeader(string name)
		{
			// Headers are attribute templates on the root part; ClearHeader and AddHeader work
			// only on the root, not on groups or characteristics.
			_RootPart.AttributeTemplates.Remove(name);
		}

		public void AddHeader(string name, IPositionalString value)
		{
			_RootPart.AttributeTemplates.Add(name, value);
		}

		public void SetRootName(IPositionalString name)
		{
			// A blank name falls back to DefaultPartName and drops all file positions, since a
			// default name has no place in the file; otherwise the name's positions replace the
			// old ones and PartName is set to the given positional string.
			if (string.IsNullOrWhiteSpace(name.GetValue()))
			{
				_RootPart.Name = DefaultPartName;
				_RootPart.FilePositionInfos.Clear();
				_RootPart.AttributeTemplates.Replace("PartName", new BasicPositionalString(DefaultPartName));
			}
			else
			{
				_RootPart.Name = name.GetValue();
				_RootPart.FilePositionInfos.Clear();
				_RootPart.FilePositionInfos.AddRange(name.GetAbsoluteFilePositions());
				_RootPart.AttributeTemplates.Replace("PartName", name);
			}
		}

		public void SupplementDependantAttributes()
		{
			SupplementInspectionPlanPart(_RootPart);
		}

		public void RemoveUnmeasuredCharacteristics()
		{
			RemoveUnmeasuredCharacteristics(_RootPart);
		}

		/// <summary>
		/// Entry point for one output command; it can be called many times, and repeated names
		/// reuse existing tree nodes rather than duplicating them.
		/// </summary>
		public void AddDmoOutput(DmoOutput dmoOutput)
		{
			// Outputs that reference more than one feature (functional dimensions) are dropped
			// unless ImportCalculatedAttributes is set.
			if (dmoOutput.AnyFeatureIdents.Count > 1 && !ImportCalculatedAttributes)
			{
				return;
			}
			var parentPart = GetDmoOutputMpParentEntity(_RootPart, dmoOutput);
			var featureMap = GetFeatureMap(dmoOutput);
			foreach (var measuringPointPair in featureMap.Values)
			{
				var measuringPoint = CreateMeasuringPoint(parentPart, measuringPointPair.MPName, dmoOutput);
				// With no tolerance actual idents the output only defines tolerances, so
				// dimensions are built; otherwise the idents are read as measured values for those
				// dimensions.
				bool isTolOutputCommand = dmoOutput.ToleranceActualIdents.Count == 0;
				// A fresh tracker per measuring point, so per-type extension counting restarts at
				// 1 for each point and repeated tolerance names within the point map to the same
				// characteristic.
				var extensionTracker = new ExtensionUsageTracker();
				foreach (var tolerance in measuringPointPair.ToleranceIdents)
				{
					if (isTolOutputCommand)
					{
						CreateMeasuringDimension(measuringPoint, dmoOutput, tolerance, extensionTracker);
					}
					else
					{
						CreateMeasuringDimensionValue(measuringPoint, dmoOutput, tolerance, extensionTracker);
					}
				}
			}
		}

		/// <summary>
		/// Walks down from the root, creating or reusing group nodes, and returns the node that
		/// will hold the measuring points. Example: with both options on, coordinate system CS1,
		/// region R and category C give Root/CS1/R/C.
		/// </summary>
		private InspectionPlanTreeItem GetDmoOutputMpParentEntity(InspectionPlanTreeItem rootPart, DmoOutput dmoOutput)
		{
			InspectionPlanTreeItem parentPart = rootPart;
			var coordinateSystem = dmoOutput.CoordinateSystem;
			bool hasCoordinateSystem = coordinateSystem != null && !string.IsNullOrWhiteSpace(coordinateSystem.GetValue());
			// The coordinate system becomes a Part with the Group role only when the option is on
			// and the value is not blank; otherwise outputs stay directly under the root.
			if (CoordinateSystemsAreParts && hasCoordinateSystem)
			{
				if (!parentPart.TryGetChild(coordinateSystem.GetValue(), out var coordinateSystemPart))
				{
					coordinateSystemPart = new InspectionPlanTreeItem(InspectionPlanItemType.Part, coordinateSystem);
					coordinateSystemPart.AddEntityRole("Group");
					coordinateSystemPart.AttributeTemplates.Initialize("CoordinateSystem", coordinateSystem);

					parentPart.AddChild(coordinateSystemPart);
				}
				else
				{
					// For a reused group node only file positions it does not already have are
					// appended, so repeated outputs do not duplicate positions.
					var positions = coordinateSystem.GetAbsoluteFilePositions();
					if (positions.Count > 0)
					{
						foreach (var position in positions)
						{
							if (!coordinateSystemPart.FilePositionInfos.Contains(position))
							{
								coordinateSystemPart.FilePositionInfos.Add(position);
							}
						}
					}
				}
				parentPart = coordinateSystemPart;
			}

			var measurementRegion = dmoOutput.MeasurementRegion;
			var measurementCategory = dmoOutput.MeasurementCategory;
			bool hasMeasurementRegion = measurementRegion != null && !string.IsNullOrWhiteSpace(measurementRegion.GetValue());
			bool hasMeasurementCategory = measurementCategory != null && !string.IsNullOrWhiteSpace(measurementCategory.GetValue());
			// Region and category are created only as a pair; if either is blank, neither level is
			// added and points go under the part chosen above.
			if (IdaMeasurementRegionsAreCharacteristics && hasMeasurementRegion && hasMeasurementCategory)
			{
				if (!parentPart.TryGetChild(dmoOutput.MeasurementRegion.GetValue(), out var measurementRegionPart))
				{
					measurementRegionPart = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, measurementRegion);
					measurementRegionPart.AddEntityRole("Group");
					measurementRegionPart.AttributeTemplates.Initialize("MeasurementRegion", measurementRegion);

					parentPart.AddChild(measurementRegionPart);
				}
				else
				{
					var positions = measurementRegion.GetAbsoluteFilePositions();
					if (positions.Count > 0)
					{
						foreach (var position in positions)
						{
							if (!measurementRegionPart.FilePositionInfos.Contains(position))
							{
								measurementRegionPart.FilePositionInfos.Add(position);
							}
						}
					}
				}
				parentPart = measurementRegionPart;

				// The category is looked up under the region node, so the same category name under
				// two regions yields two separate nodes.
				if (!parentPart.TryGetChild(dmoOutput.MeasurementCategory.GetValue(), out var measurementCategoryPart))
				{
					measurementCategoryPart = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, measurementCategory);
					measurementCategoryPart.AddEntityRole("Group");
					measurementCategoryPart.AttributeTemplates.Initialize("MeasurementCategory", measurementCategory);

					parentPart.AddChild(measurementCategoryPart);
				}
				else
				{
					var positions = measurementCategory.GetAbsoluteFilePositions();
					if (positions.Count > 0)
					{
						foreach (var position in positions)
						{
							if (!measurementCategoryPart.FilePositionInfos.Contains(position))
							{
								measurementCategoryPart.FilePositionInfos.Add(position);
							}
						}
					}
				}
				parentPart = measurementCategoryPart;
			}
			return parentPart;
		}

		private InspectionPlanTreeItem CreateMeasuringPoint(InspectionPlanTreeItem parent, IPositionalString mpName, DmoOutput dmoOutput)
		{
			// The rename rule is applied before the lookup, so two names that truncate to the same
			// value share one measuring point.
			mpName = new CharacteristicRenameHandler(MeasuringPointRenameRule).ApplyTruncationRule(mpName);
			if (!parent.TryGetChild(mpName.GetValue(), out var measuringPoint))
			{
				measuringPoint = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, mpName);
				measuringPoint.AddEntityRole("Feature");
				measuringPoint.AttributeTemplates.Initialize("SourceCharacteristics", GetDimensionalDescription(dmoOutput.AnyFeatureIdents));
				parent.AddChild(measuringPoint);
			}
			else
			{
				measuringPoint.FilePositionInfos.AddRange(mpName.GetAbsoluteFilePositions());
			}

			// Output-level attributes are written first; the feature description and feature
			// attributes below use Replace too, so they win for any key they also carry.
			foreach (var mapping in dmoOutput.AttributeMappings)
			{
				measuringPoint.AttributeTemplates.Replace(mapping.Key, mapping.Value);
			}

			// Functional dimensions reference several features, so no single feature definition
			// can supply the point's attributes.
			bool isFunctionalDimension = dmoOutput.AnyFeatureIdents.Count > 1;
			if (dmoOutput.FeatureActualIdents.Count == 0)
			{
				// <TOL> command, so create feature characteristic attributes

				if (!isFunctionalDimension)
				{
					// Only the first feature ident is used; with a single feature this is the only
					// one.
					var featureIdent = dmoOutput.FeatureIdents.First();
					if (dmoOutput.LocalFeatures.TryGetValue(featureIdent.GetValue(), out var dmoFeature))
					{
						// Use Basic Description
						foreach (var basicMapping in dmoFeature.FeatureDescription.StandardAttributes)
						{
							measuringPoint.AttributeTemplates.Replace(basicMapping.Key, basicMapping.Value);
						}
						// Use Feature Attributes
						foreach (var featureMapping in dmoFeature.Data.AttributeMappings)
						{
							measuringPoint.AttributeTemplates.Replace(featureMapping.Key, featureMapping.Value);
						}
					}
					else
					{
						// A missing definition is only logged with its first line number; the
						// point is kept without feature attributes.
						var position = featureIdent.GetAbsoluteFilePositions().FirstOrDefault();
						_ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Dmo feature F({featureIdent}) is declared in output command but never defined", position?.LineNumber);
					}
				}
				else if (AproximateFunctionalDimensionAttributes)
				{
					// Approximate feature attributes
					foreach (var mapping in GetDimensionalAttributeMappings(dmoOutput))
					{
						// Approximated attributes are averages of the numeric values across the
						// referenced features; see GetDimensionalAttributeMappings.
						measuringPoint.AttributeTemplates.Replace(mapping.Key, mapping.Value);
					}
				}
			}
			else
			{
				// <FA> command, use feature attributes of featureIdents

				if (!isFunctionalDimension)
				{
					// Same precedence as the feature branch: description attributes, then feature
					// actual attributes, both by Replace.
					var featureActualIdent = dmoOutput.FeatureActualIdents.First();
					if (dmoOutput.LocalFeatureActuals.TryGetValue(featureActualIdent.GetValue(), out var dmoFeatureActual))
					{
						// Use Basic Description
						foreach (var basicMapping in dmoFeatureActual.FeatureDescription.StandardAttributes)
						{
							measuringPoint.AttributeTemplates.Replace(basicMapping.Key, basicMapping.Value);
						}
						// Use Feature Attributes
						foreach (var featureMapping in dmoFeatureActual.Data.AttributeMappings)
						{
							measuringPoint.AttributeTemplates.Replace(featureMapping.Key, featureMapping.Value);
						}
					}
					else
					{
						var position = featureActualIdent.GetAbsoluteFilePositions().FirstOrDefault();
						_ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Dmo feature actual FA({featureActualIdent}) is declared in output command but never defined", position?.LineNumber);
					}
				}
			}
			return measuringPoint;
		}

		private void CreateMeasuringDimension(InspectionPlanTreeItem parent, DmoOutput dmoOutput, IPositionalString toleranceIdent, ExtensionUsageTracker extensionTracker)
		{
			bool isFunctionalDimension = dmoOutput.AnyFeatureIdents.Count > 1;

			// An undefined tolerance is logged and skipped, so no characteristic is created for
			// it.
			if (!dmoOutput.LocalTolerances.TryGetValue(toleranceIdent.GetValue(), out var dmoTolerance))
			{
				var position = toleranceIdent.GetAbsoluteFilePositions().FirstOrDefault();
				_ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Dmo tolerance T({toleranceIdent}) is declared in output command but never defined", position?.LineNumber);
				return;
			}
			// Checked after the lookup, so an ignored type is dropped without creating a node or
			// consuming an extension count.
			if (IgnoredToleranceTypes.Contains(dmoTolerance.ToleranceDescription._Type))
			{
				return;
			}
			// The identifier is built from the parent measuring point's name plus an extension;
			// the tracker returns the same identifier if this tolerance name was seen before on
			// this point.
			var featCharId = GetFeatureCharacteristicIdentifier(dmoTolerance.Name.GetValue(), dmoTolerance.ToleranceDescription, parent.Name, isFunctionalDimension, extensionTracker);
			var featCharName = featCharId.GetFullName();
			if (!parent.TryGetChild(featCharName, out var measuringDimension))
			{
				measuringDimension = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, featCharName, toleranceIdent.GetAbsoluteFilePositions());
				measuringDimension.AddEntityRole("FeatureCharacteristic");
				parent.AddChild(measuringDimension);
			}
			else
			{
				measuringDimension.FilePositionInfos.AddRange(toleranceIdent.GetAbsoluteFilePositions());
			}
			// The tolerance name's positions are added on top of the ident's positions, for both
			// new and reused characteristics.
			measuringDimension.FilePositionInfos.AddRange(dmoTolerance.Name.GetAbsoluteFilePositions());

			// Remove #TargetValueSource on top level if target value is overwritten in local tol context
			if (dmoTolerance.Data.AttributeMappings.ContainsKey("TargetValue") || dmoTolerance.ToleranceDescription.StandardAttributes.ContainsKey("TargetValue"))
			{
				measuringDimension.AttributeTemplates.Remove("#TargetValueSource");
			}

			// feature characteristic attributes via basic description
			foreach (var basicMapping in dmoTolerance.ToleranceDescription.StandardAttributes)
			{
				measuringDimension.AttributeTemplates.Replace(basicMapping.Key, basicMapping.Value);
			}

			// feature characteristic attributes via attributes
			foreach (var featureMapping in dmoTolerance.Data.AttributeMappings)
			{
				measuringDimension.AttributeTemplates.Replace(featureMapping.Key, featureMapping.Value);
			}

			// Extension is written after the tolerance attributes, so it overrides any Extension
			// they carried.
			measuringDimension.AttributeTemplates.Replace("Extension", new BasicPositionalString(featCharId.Extension));

			string defaultTargetValueSourceAttribute = dmoTolerance.ToleranceDescription.TargetFrom;
			// A TypeIndex other than -1 means the extension came from per-type counting, so the
			// indexed source attribute for that occurrence is used; for example the second
			// tolerance of a type on a point uses IndexedTargetFrom(2).
			if (featCharId.TypeIndex != -1)
			{
				defaultTargetValueSourceAttribute = dmoTolerance.ToleranceDescription.IndexedTargetFrom(featCharId.TypeIndex);
			}
			var targetFromAttribute = new BasicPositionalString(defaultTargetValueSourceAttribute);
			// These pseudo-attributes name which parent attribute supplies TargetValue and
			// FeatureActual; SupplementInspectionPlanCharacteristic resolves them from the
			// measuring point and then removes them.
			measuringDimension.AttributeTemplates.Add("#TargetValueSource", targetFromAttribute);

			string defaultActualValueSourceAttribute = dmoTolerance.ToleranceDescription.ActualFrom;
			if (featCharId.TypeIndex != -1)
			{
				defaultActualValueSourceAttribute = dmoTolerance.ToleranceDescription.IndexedActualFrom(featCharId.TypeIndex);
			}
			var actualFromAttribute = new BasicPositionalString(defaultActualValueSourceAttribute);
			measuringDimension.AttributeTemplates.Add("#FeatureActualSource", actualFromAttribute);
		}

		private void CreateMeasuringDimensionValue(InspectionPlanTreeItem parent, DmoOutput dmoOutput, IPositionalString actualIdent, ExtensionUsageTracker extensionTracker)
		{
			bool isFunctionalDimension = dmoOutput.AnyFeatureIdents.Count > 1;

			if (!dmoOutput.LocalMeasurementValues.TryGetValue(actualIdent.GetValue(), out var dmoMeasurementValue))
			{
				var position = actualIdent.GetAbsoluteFilePositions().FirstOrDefault();
				_ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Dmo tolerance actual TA({actualIdent}) is declared in output command but never defined", position?.LineNumber);
				return;
			}
			if (IgnoredToleranceTypes.Contains(dmoMeasurementValue.MeasurementDescription._Type))
			{
				return;
			}
			var featCharId = GetFeatureCharacteristicIdentifier(dmoMeasurementValue.Name.GetValue(), dmoMeasurementValue.MeasurementDescription, parent.Name, isFunctionalDimension, extensionTracker);
			var featCharName = featCharId.GetFullName();

			if (!parent.TryGetChild(featCharName, out var measuringDimension))
			{
				measuringDimension = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, featCharName, actualIdent.GetAbsoluteFilePositions());
				measuringDimension.AddEntityRole("FeatureCharacteristic");
				parent.AddChild(measuringDimension);
			}
			else
			{
				measuringDimension.FilePositionInfos.AddRange(actualIdent.GetAbsoluteFilePositions());
			}
			measuringDimension.FilePositionInfos.AddRange(dmoMeasurementValue.Name.GetAbsoluteFilePositions());
			measuringDimension.AttributeTemplates.Replace("Extension", new BasicPositionalString(featCharId.Extension));

			// Climbs past every characteristic level (dimension, measuring point, region and
			// category groups) to the nearest part, whose measurements hold the values.
			var characteristic = parent;
			while (characteristic.Type == InspectionPlanItemType.Characteristic)
			{
				characteristic = characteristic.Parent;
			}
			// All values under one part go into that part's first measurement; one is created on
			// first use.
			var measurement = characteristic.GetMeasurements().FirstOrDefault();
			if (measurement == null)
			{
				measurement = new MeasurementTreeItem();
				characteristic.AddMeasurement(measurement);
			}

			// Value attributes come from the tolerance actual by Replace; feature actual
			// attributes looked up by the identifier's base name are then added with Add.
			var measurementValue = new MeasurementValueTreeItem();
			foreach (var measValueAttrMapping in dmoMeasurementValue.Data.AttributeMappings)
			{
				measurementValue.AttributeTemplates.Replace(measValueAttrMapping.Key, measValueAttrMapping.Value);
			}
			if (dmoOutput.LocalFeatureActuals.TryGetValue(featCharId.BaseName, out var dmoFeatActual))
			{
				foreach (var featActAddMapping in dmoFeatActual.Data.AttributeMappings)
				{
					measurementValue.AttributeTemplates.Add(featActAddMapping.Key, featActAddMapping.Value);
				}
			}
			if (dmoMeasurementValue.Data.AttributeMappings.TryGetValue("Deviation", out var deviationAttribute))
			{
				// Check PROFS deviation
				if (dmoMeasurementValue.Data.AttributeMappings.TryGetValue("PROFSDeviationComparison", out var deviationCompareModeAttribute))
				{
					// When the comparison mode is AVGDEV the file deviation is kept as is;
					// otherwise the mode value takes over or must match the deviation.
					if (!deviationCompareModeAttribute.GetValue().Equals("AVGDEV", StringComparison.OrdinalIgnoreCase))
					{
						if (deviationAttribute.GetValue().Equals("INTOL", StringComparison.OrdinalIgnoreCase) ||
						    deviationAttribute.GetValue().Equals("OUTOL", StringComparison.OrdinalIgnoreCase) ||
						    deviationAttribute.GetValue().Equals("AVGDEV", StringComparison.OrdinalIgnoreCase))
						{
							// replace state with PROFS deviation
							dmoMeasurementValue.Data.AttributeMappings["Deviation"] = deviationCompareModeAttribute;
							// The replacement is also written back into the tolerance actual's own
							// mappings, so later reads of that object see the compared value.
							measurementValue.AttributeTemplates.Replace("Deviation", deviationCompareModeAttribute);
						}
						else if (!deviationCompareModeAttribute.GetValue().Equals(deviationAttribute.GetValue()))
						{
							// A mismatch is logged and the method returns before the value is
							// stored, so the dimension exists but has no value for this output.
							int? linenumber = deviationCompareModeAttribute.GetAbsoluteFilePositions().FirstOrDefault()?.LineNumber;
							_ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Expected 'AVGDEV', a single measurement value or two equal measurement values but found '{deviationCompareModeAttribute}' and '{deviationAttribute}'", linenumber);
							// RemoveUnmeasuredCharacteristics can later drop such a dimension if
							// no other value references it.
							return;
						}
					}
				}

				// Check SYRIRO deviation
				if (dmoMeasurementValue.Data.AttributeMappings.TryGetValue("SYRIRODeviation", out var syriroDeviationAttribute))
				{
					// The SYRIRO deviation only wins when it parses as an invariant-culture
					// number; otherwise the value copied from the mappings stays.
					if (double.TryParse(syriroDeviationAttribute.GetValue(), NumberStyles.Float, CultureInfo.InvariantCulture, out double dummy))
					{
						// replace deviation with SYRIRO deviation
						measurementValue.AttributeTemplates.Replace("Deviation", syriroDeviationAttribute);
					}
				}
			}
			else
			{
				if (dmoMeasurementValue.Data.AttributeMappings.TryGetValue("EvlelixDeviation", out var evlelixDeviationAttribute))
				{
					// Without a regular deviation, a numeric Evlelix deviation is used instead;
					// Add is enough because no "Deviation" came from the mappings.
					if (double.TryParse(evlelixDeviationAttribute.GetValue(), NumberStyles.Float, CultureInfo.InvariantCulture, out double dummy))
					{
						measurementValue.AttributeTemplates.Add("Deviation", evlelixDeviationAttribute);
					}
				}
			}
			// Keyed by the dimension, so a later value for the same dimension in the same
			// measurement overwrites the earlier one.
			measurement.MeasurementValues[measuringDimension] = measurementValue;
		}

		/// <summary>
		/// Collects every attribute key found on any referenced feature and yields one averaged
		/// value per key; undefined features are logged and left out of the average.
		/// </summary>
		private IEnumerable<KeyValuePair<string, IPositionalString>> GetDimensionalAttributeMappings(DmoOutput dmoOut)
		{
			var availableKeys = new HashSet<string>();
			var featureList = new List<DmoFeature>();

			foreach (var dmoFeatureIdent in dmoOut.FeatureIdents)
			{
				if (dmoOut.LocalFeatures.TryGetValue(dmoFeatureIdent.GetValue(), out var dmoFeature))
				{
					featureList.Add(dmoFeature);
					foreach (var dmoAttribute in dmoFeature.Data.AttributeMappings)
					{
						availableKeys.Add(dmoAttribute.Key);
					}
				}
				else
				{
					var position = dmoFeatureIdent.GetAbsoluteFilePositions().FirstOrDefault();
					_ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Dmo feature F({dmoFeatureIdent}) is declared in output command but never defined", position?.LineNumber);
				}
			}
			// Keys whose merge returns null, because some value is not numeric, are left out
			// rather than set.
			foreach (var availableKey in availableKeys)
			{
				var attributeMapping = MergeFeatureAttributeMappings(availableKey, featureList);
				if (attributeMapping != null)
				{
					yield return new KeyValuePair<string, IPositionalString>(availableKey, attributeMapping);
				}
			}
		}

		/// <summary>
		/// Joins feature idents with "; " after escaping backslashes and then semicolons, so a
		/// semicolon inside an ident stays distinct from the separator. Example: idents A;1 and B
		/// give "A\;1; B".
		/// </summary>
		private IPositionalString GetDimensionalDescription(IEnumerable<IPositionalString> featureIdents)
		{
			var sb = new StringBuilder(60);
			var positions = new List<FilePositionInfo>();
			foreach (var featureIdent in featureIdents)
			{
				// It is not obvious what to do when there is a semicolon or slash in the feature ident.
				string identStr = featureIdent.GetValue();
				// Backslashes are escaped first; doing it after the semicolon step would double
				// the escape added there.
				identStr = identStr.Replace(@"\", @"\\");
				identStr = identStr.Replace(";", @"\;");
				sb.Append(identStr);
				sb.Append("; ");

				positions.AddRange(featureIdent.GetAbsoluteFilePositions());
			}
			// Drops the separator appended after the last ident.
			sb.Remove(sb.Length - 2, 2);
			return new BasicPositionalString(sb.ToString(), positions);
		}

		/// <summary>
		/// Averages one attribute across features using invariant-culture decimals. Example: values
		/// 1.0 and 2.0 give 1.5; features without the key do not count. Positions of all values
		/// found are kept.
		/// </summary>
		private static IPositionalString MergeFeatureAttributeMappings(string attributeIdent, List<DmoFeature> featureList)
		{
			decimal result = 0m;
			int count = 0;
			var positions = new List<FilePositionInfo>();
			foreach (var dmoFeature in featureList)
			{
				if (dmoFeature.Data.AttributeMappings.TryGetValue(attributeIdent, out var attributeValue))
				{
					positions.AddRange(attributeValue.GetAbsoluteFilePositions());
					if (decimal.TryParse(attributeValue.GetValue(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal res))
					{
						result += res;
						count++;
					}
					else
					{
						// One non-numeric value makes the whole attribute unmergeable, even if
						// other features had numbers.
						return null;
					}
				}
			}
			// No feature carried the key, so there is nothing to average and null is returned
			// instead of dividing by zero.
			if (count != 0)
			{
				return new BasicPositionalString((result / count).ToString(CultureInfo.InvariantCulture), positions);
			}
			return null;
		}

		/// <summary>
		/// One measuring point to create: its name and the tolerance or tolerance actual idents to
		/// place under it.
		/// </summary>
		public class MpTolMapEntry
		{
			public IPositionalString MPName;
			public List<IPositionalString> ToleranceIdents = new List<IPositionalString>();
		}

		/// <summary>
		/// Picks an extension for a tolerance name and caches the result in the tracker under the
		/// trimmed name. Order: last character of the name for functional dimensions when enabled,
		/// else a custom extension for the type, else the description's fixed extension, else a
		/// numbered one per type.
		/// </summary>
		private FeatureCharacteristicIdentifier GetFeatureCharacteristicIdentifier(string name, DmoToleranceDescription toleranceDescr,
			string parentName, bool isFunctionalDimension, ExtensionUsageTracker extensionTracker)
		{
			name = name.Trim();
			// A name seen before on this point returns the cached identifier, so its extension is
			// not counted twice.
			if (extensionTracker.LabelExtensionMap.TryGetValue(name, out var id))
			{
				return id;
			}
			bool useFunctionalDimensionExtensionFromTolerance = FunctionalDimensionExtensionFromTolerance;
			bool useHierarchicalDimensionNames = HierarchicalDimensionNames;
			string extension;
			int typeCount = -1;
			// An empty name skips this branch and falls through to the type-based choice.
			if (isFunctionalDimension && useFunctionalDimensionExtensionFromTolerance && name.Length > 0)
			{
				var c = char.ToUpperInvariant(name[name.Length - 1]);
				extension = MapFDExtension(c.ToString(CultureInfo.InvariantCulture));
			}
			else if (!CustomExtensions.TryGetValue(toleranceDescr._Type, out extension))
			{
				// Use count of type to differentiate extensions
				extension = toleranceDescr.Extension;
				// Only a description without a fixed extension uses counting: the first tolerance
				// of a type gets 1 and stores 2, the next gets 2, and so on; typeCount stays -1 on
				// every other path.
				if (extension == null)
				{
					if (!extensionTracker.ToleranceTypeCounter.TryGetValue(toleranceDescr._Type, out typeCount))
					{
						typeCount = 1;
					}
					extensionTracker.ToleranceTypeCounter[toleranceDescr._Type] = typeCount + 1;
					extension = toleranceDescr.IndexedExtensions(typeCount);
				}
			}
			// The identifier keeps typeCount as its TypeIndex, which later selects indexed target
			// and actual sources.
			id = new FeatureCharacteristicIdentifier(parentName, extension, typeCount, useHierarchicalDimensionNames);
			extensionTracker.LabelExtensionMap.Add(name, id);
			return id;
		}

		/// <summary>
		/// Unmapped characters are returned as the extension unchanged.
		/// </summary>
		private string MapFDExtension(string extension)
		{
			if (!FunctionalDimensionNameFromToleranceMapping.TryGetValue(extension, out var mappedExtension))
			{
				return extension;
			}
			return mappedExtension;
		}

		/// <summary>
		/// Decides the measuring point names for one output, taking the first rule that applies: an
		/// OUTFIL name, a single feature ident, names derived from tolerance idents for functional
		/// dimensions, the first feature for the ZentaTo dialect, else all feature idents joined
		/// with underscores.
		/// </summary>
		private Dictionary<string, MpTolMapEntry> GetFeatureMap(DmoOutput dmoOutput)
		{
			var mpMap = new Dictionary<string, MpTolMapEntry>();

			var featureIdents = dmoOutput.AnyFeatureIdents;
			var tolIdents = dmoOutput.AnyToleranceIdents;

			// use OUT file names
			if (UseOutfilNames)
			{
				// The preceding OUTFIL wins over the nominal one; a blank value falls through to
				// the feature-based rules.
				var candidateOutfil = dmoOutput.PreceedingOutfil ?? dmoOutput.NominalPrecceedingOutfil;
				if (candidateOutfil is IPositionalString outfil &&
				    !string.IsNullOrWhiteSpace(outfil.GetValue()))
				{
					var mpEntry = new MpTolMapEntry{MPName = outfil };
					mpEntry.ToleranceIdents.AddRange(tolIdents);
					mpMap.Add(mpEntry.MPName.GetValue(), mpEntry);
					return mpMap;
				}
			}

			// single feature ident
			if (featureIdents.Count == 1)
			{
				// The only feature ident becomes the point name and receives all tolerances.
				var name = featureIdents.Single();
				var mpEntry = new MpTolMapEntry { MPName = name };
				mpEntry.ToleranceIdents.AddRange(tolIdents);
				mpMap.Add(mpEntry.MPName.GetValue(), mpEntry);
				return mpMap;
			}

			// multiple feature idents, single measuring point
			// Calculate the measuring point (first artifacts' description), create a new representant section and import the current artifacts into it.
			// This only applies for special functional dimensions which have a group of features linked by a functional dimension.
			if (FunctionalDimensionNameFromTolerance && featureIdents.Count > 1 && tolIdents.Count > 0)
			{
				// Each tolerance goes to the point named by its own derived name, so tolerances
				// with different derived names become separate points.
				if (SeparateTolerances)
				{
					foreach (var toleranceIdent in tolIdents)
					{
						var mpName = TolIdentToMpName(toleranceIdent);
						if (!mpMap.TryGetValue(mpName.GetValue(), out var mpEntry))
						{
							mpEntry = new MpTolMapEntry { MPName = mpName };
							mpMap.Add(mpName.GetValue(), mpEntry);
						}
						mpEntry.ToleranceIdents.Add(toleranceIdent);
					}
					return mpMap;
				}
				else
				{
					// When the derived names do not all agree, no point is made here and the
					// ZentaTo or joined-name rule applies instead.
					var commonName = GetCommonName(tolIdents);
					if (commonName != null)
					{
						var mpEntry = new MpTolMapEntry { MPName = commonName };
						mpEntry.ToleranceIdents.AddRange(tolIdents);
						mpMap.Add(mpEntry.MPName.GetValue(), mpEntry);
						return mpMap;
					}
				}
			}

			// De-facto standard for LW dimensional measurements
			if (Dialect == EnumDmoDialect.ZentaTo && featureIdents.Count > 1)
			{
				// All tolerances go under a point named after the first feature ident.
				var mpEntry = new MpTolMapEntry { MPName = featureIdents.First() };
				mpEntry.ToleranceIdents.AddRange(tolIdents);
				mpMap.Add(mpEntry.MPName.GetValue(), mpEntry);
				return mpMap;
			}

			// default: multiple feature idents / single measuring point: Concat names and continue with normal extension logic 
			var basicMpName = new BasicPositionalString(string.Join("_", featureIdents),
				featureIdents.SelectMany(f => f.GetAbsoluteFilePositions())
				);
			// Example: feature idents A and B give one point named A_B holding all tolerances,
			// with the positions of both idents.
			var mpEntry2 = new MpTolMapEntry { MPName = basicMpName };
			mpEntry2.ToleranceIdents.AddRange(tolIdents);
			mpMap.Add(mpEntry2.MPName.GetValue(), mpEntry2);
			return mpMap;
		}

		/// <summary>
		/// Returns the derived point name shared by all tolerance idents, carrying every ident's
		/// positions, or null when the names differ (ordinal comparison) or there are no idents.
		/// </summary>
		private IPositionalString GetCommonName(IEnumerable<IPositionalString> tolerances)
		{
			bool allOfCommonName = true;
			string commonName = null;
			foreach (var toleranceIdent in tolerances)
			{
				var currentName = TolIdentToMpName(toleranceIdent);
				if (commonName == null)
				{
					commonName = currentName.GetValue();
				}
				else
				{
					if (!commonName.Equals(currentName.GetValue(), StringComparison.Ordinal))
					{
						allOfCommonName = false;
						break;
					}
				}
			}

			if (allOfCommonName && commonName != null)
			{
				var commonIdent = new BasicPositionalString(commonName);
				foreach (var toleranceIdent in tolerances)
				{
					commonIdent.AddPositions(toleranceIdent.GetAbsoluteFilePositions());
				}
				return commonIdent;
			}
			return null;
		}

		/// <summary>
		/// Turns a tolerance ident into a measuring point name by cutting a suffix; the SYRIRO
		/// rules are tried in order and the first match returns, and only if none matches does the
		/// trailing-character rule below apply.
		/// </summary>
		private IPositionalString TolIdentToMpName(IPositionalString tolIdent)
		{
			string tolValue = tolIdent.GetValue();
			int len = tolValue.Length;

			if (Dialect == EnumDmoDialect.SYRIRO)
			{
				// Truncate from SYRIRO up to five suffix parts `*_di_a+`
				if (len > 5 && tolValue[len - 5] == '_' && tolValue[len - 4] == 'd' && tolValue[len - 3] == 'i' &&
				    tolValue[len - 2] == '_' && Char.IsLetter(tolValue[len - 1]))
				{
					// Example: P12_di_x has '_', 'd', 'i', '_' and a letter at the end, so the
					// last five characters go and P12 remains.
					return new BasicPositionalString(tolValue.Substring(0, len - 5), tolIdent);
				}

				// Truncate from SYRIRO a trailing X, Y, Z or D
				if (len > 5 && tolValue[len - 6] == '_')
				{
					if (tolValue[len - 1] == 'X' || tolValue[len - 1] == 'Y' || tolValue[len - 1] == 'Z' || tolValue[len - 1] == 'D')
					{
						// Example: P_0001X has '_' six places from the end and ends in X, so
						// P_0001 remains.
						return new BasicPositionalString(tolValue.Substring(0, len - 1), tolIdent);
					}
				}

				// Truncate the last char from longer SYRIRO idents
				if (len > 10 && tolValue[9] != '_')
				{
					// For idents longer than ten characters whose tenth character is not '_', only
					// the last character is dropped.
					return new BasicPositionalString(tolValue.Substring(0, len - 1), tolIdent);
				}
			}

			// when computing common name of features a trailing '.' is removed:
			// FETTLE dmo files uses this to name different measurements 
			// like this FD_A.1 FD_A.2 FD_A.3 etc
			if (FunctionalDimensionExtensionFromTolerance && len > 0)
			{
				// The last character is dropped whatever it is: FD_A.1 and FD_A.2 both become
				// FD_A., so they share a point name.
				var originalName = new BasicPositionalString(tolValue.Substring(0, len - 1), tolIdent);
				return originalName;
			}
			return tolIdent;
		}

		/// <summary>
		/// Handles child characteristics before this part's measurements, so TargetValue and
		/// FeatureActual are resolved before values are supplemented and checked.
		/// </summary>
		private void SupplementInspectionPlanPart(InspectionPlanTreeItem part)
		{
			foreach (var child in part.GetChildren())
			{
				if (child.Type == InspectionPlanItemType.Part)
				{
					SupplementInspectionPlanPart(child);
				}
				else
				{
					SupplementInspectionPlanCharacteristic(child);
				}
			}
			foreach (var measurement in part.GetMeasurements())
			{
				SupplementInspectionPlanMeasurement(measurement);
			}
		}

		/// <summary>
		/// Runs top-down: a characteristic reads its parent's attributes after that parent was
		/// handled, so a dimension sees the measuring point's final attributes.
		/// </summary>
		private static void SupplementInspectionPlanCharacteristic(InspectionPlanTreeItem characteristic)
		{
			if (characteristic.HasEntityRole("Feature"))
			{
				// Measuring points get BaseName set to their own name, with the point's positions.
				characteristic.AttributeTemplates.Replace("BaseName", new BasicPositionalString(characteristic.Name, characteristic.FilePositionInfos));
			}
			// A TargetValue already on the parent takes precedence; otherwise the attribute named
			// by the first #TargetValueSource entry is copied from the parent, and the
			// pseudo-attribute is removed either way.
			if (!characteristic.Parent.AttributeTemplates.Contains("TargetValue") &&
				characteristic.AttributeTemplates.GetValue("#TargetValueSource", out var targetSource))
			{
				string targetAttribute = targetSource.First().GetValue();
				if (characteristic.Parent.AttributeTemplates.GetValue(targetAttribute, out var targetValue))
				{
					characteristic.AttributeTemplates.AddRange("TargetValue", targetValue);
				}
				characteristic.AttributeTemplates.Remove("#TargetValueSource");
			}
			if (!characteristic.Parent.AttributeTemplates.Contains("FeatureActual") &&
				characteristic.AttributeTemplates.GetValue("#FeatureActualSource", out var actualSource))
			{
				string actualAttribute = actualSource.First().GetValue();
				if (characteristic.Parent.AttributeTemplates.GetValue(actualAttribute, out var actualValue))
				{
					characteristic.AttributeTemplates.AddRange("FeatureActual", actualValue);
				}
				characteristic.AttributeTemplates.Remove("#FeatureActualSource");
			}
			// Limits are only added when absent and computable. Example: TargetValue 10 and
			// UpperAllowance 0.1 give UpperLimitValue 10.1.
			if (!characteristic.AttributeTemplates.Contains("UpperLimitValue"))
			{
				var upperLimitValue = ImportParserHelper.PositionalStringMappingDecimalOperation(characteristic.AttributeTemplates, "TargetValue",
					characteristic.AttributeTemplates, "UpperAllowance", (x, y) => x + y);
				if (upperLimitValue != null)
				{
					characteristic.AttributeTemplates.Add("UpperLimitValue", upperLimitValue);
				}
			}
			// The lower allowance is added, not subtracted, so it is expected to be signed:
			// TargetValue 10 and LowerAllowance -0.1 give 9.9.
			if (!characteristic.AttributeTemplates.Contains("LowerLimitValue"))
			{
				var lowerLimitValue = ImportParserHelper.PositionalStringMappingDecimalOperation(characteristic.AttributeTemplates, "TargetValue",
					characteristic.AttributeTemplates, "LowerAllowance", (x, y) => x + y);
				if (lowerLimitValue != null)
				{
					characteristic.AttributeTemplates.Add("LowerLimitValue", lowerLimitValue);
				}
			}
			// Children of groups and measuring points are handled the same way, down to the
			// dimensions.
			foreach (var child in characteristic.GetChildren())
			{
				SupplementInspectionPlanCharacteristic(child);
			}
		}

		private void SupplementInspectionPlanMeasurement(MeasurementTreeItem measurement)
		{
			foreach (var measurementValuePair in measurement.MeasurementValues)
			{
				SupplementInspectionPlanValue(measurementValuePair);
			}
		}

		/// <summary>
		/// Each pair is a dimension and its value in one measurement.
		/// </summary>
		private void SupplementInspectionPlanValue(KeyValuePair<InspectionPlanTreeItem, MeasurementValueTreeItem> measurementValuePair)
		{
			var characteristic = measurementValuePair.Key;
			var measurementValue = measurementValuePair.Value;
			// The check runs before Actual or Deviation is derived, so it compares only the
			// deviation as stored on the value.
			DoDeviationConsitencyCheck(characteristic, measurementValue);
			// Fills in whichever of Actual and Deviation is missing. Example: TargetValue 10 and
			// Deviation 0.02 give Actual 10.02; if both or neither are present nothing changes.
			if (!measurementValue.AttributeTemplates.Contains("Actual") && measurementValue.AttributeTemplates.Contains("Deviation"))
			{
				var actual = ImportParserHelper.PositionalStringMappingDecimalOperation(characteristic.AttributeTemplates, "TargetValue",
					measurementValue.AttributeTemplates, "Deviation", (x, y) => x + y);
				if (actual != null)
				{
					measurementValue.AttributeTemplates.Add("Actual", actual);
				}
			}
			else if (measurementValue.AttributeTemplates.Contains("Actual") && !measurementValue.AttributeTemplates.Contains("Deviation"))
			{
				// Deviation is Actual minus TargetValue: Actual 10.02 and TargetValue 10 give
				// 0.02.
				var deviation = ImportParserHelper.PositionalStringMappingDecimalOperation(characteristic.AttributeTemplates, "TargetValue",
					measurementValue.AttributeTemplates, "Actual", (x, y) => y - x);
				if (deviation != null)
				{
					measurementValue.AttributeTemplates.Add("Deviation", deviation);
				}
			}
		}

		/// <summary>
		/// Compares FeatureActual minus TargetValue on the dimension with the value's Deviation.
		/// Example: 10.03 - 10.00 = 0.03 matches a deviation of 0.03.
		/// </summary>
		private void DoDeviationConsitencyCheck(InspectionPlanTreeItem characteristic, MeasurementValueTreeItem measurementValue)
		{
			if (!UseDeviationConsistencyCheck
			    || !CanDevivationConsistencyCheck(characteristic, measurementValue))
			{
				return;
			}

			characteristic.AttributeTemplates.GetValue("FeatureActual", out IList<IPositionalString> featureActualList);
			characteristic.AttributeTemplates.GetValue("TargetValue", out IList<IPositionalString> targetValueList);
			measurementValue.AttributeTemplates.GetValue("Deviation", out IList<IPositionalString> deviationValueList);

			var featureActual = featureActualList.First();
			var targetValue = targetValueList.First();
			var deviationValue = deviationValueList.First();

			// Only the first entry of each attribute list takes part.
			var calculatedDeviation = ImportParserHelper.PositionalStringDecimalOperation(featureActual, targetValue, (x, y) => x - y);
			var isDeviationConsistent = IsDeviationConsistent(calculatedDeviation, deviationValue);

			// No result means one side could not be read as a decimal; this is logged as an error
			// and the comparison is skipped.
			if (!isDeviationConsistent.HasValue)
			{
				int? linenumber = characteristic.FilePositionInfos.FirstOrDefault()?.LineNumber;
				_ImportLog.AppendStandardFormatedLogItem(LogState.Error, $"Deviation consistency check: It seems the calculated deviation {calculatedDeviation.GetValue()} or the deviation from file {deviationValue} is not a valid decimal", linenumber);
				return;
			}

			// The severity of a mismatch comes from the configured message type rather than being
			// fixed.
			if (!isDeviationConsistent.Value)
			{
				int? linenumber = characteristic.FilePositionInfos.FirstOrDefault()?.LineNumber;
				_ImportLog.AppendStandardFormatedLogItem(MessageTypeForConsistencyCheck.ToLogState(), $"Deviation consistency check: The calculated deviation 'FA({featureActual})-F({targetValue})={calculatedDeviation.GetValue()}' is not equal with to the deviation {deviationValue} from file", linenumber);
			}
		}

		/// <summary>
		/// All three attributes must exist; otherwise the check is skipped silently.
		/// </summary>
		private bool CanDevivationConsistencyCheck( InspectionPlanTreeItem characteristic, MeasurementValueTreeItem measurementValue)
		{
			return characteristic.AttributeTemplates.Contains("TargetValue")
			       && characteristic.AttributeTemplates.Contains("FeatureActual")
				   && measurementValue.AttributeTemplates.Contains("Deviation");
		}

		/// <summary>
		/// The allowed difference is either the configured maximum or a tiny fixed amount, so
		/// without the option only practically equal values count as consistent.
		/// </summary>
		private bool? IsDeviationConsistent(IPositionalString calculatedDeviation, IPositionalString deviationValue)
		{
			if (UseToleranceForConsistencyCheck)
			{
				return ImportParserHelper.DecimalBoolOperation(calculatedDeviation.GetValue(), deviationValue.GetValue(),
					(x, y) => x.IsEqualTo(y, MaximumToleranceForConsistencyCheck));
			}

			return ImportParserHelper.DecimalBoolOperation(calculatedDeviation.GetValue(), deviationValue.GetValue(),
				(x, y) => x.IsEqualTo(y, 0.000000000001m));
		}

		/// <summary>
		/// Returns whether the part still has children after pruning; sub-parts recurse here, and
		/// characteristics are checked against this part's measurements, where
		/// CreateMeasuringDimensionValue stores their values.
		/// </summary>
		private static bool RemoveUnmeasuredCharacteristics(InspectionPlanTreeItem part)
		{
			if (part.Type != InspectionPlanItemType.Part)
			{
				throw new ArgumentException("Part expected.");
			}
			// Removals are collected and applied after the loop so the child collection is not
			// changed while it is enumerated.
			var charsToRemove = new List<InspectionPlanTreeItem>();
			foreach (var child in part.GetChildren())
			{
				bool childMeasured = child.Type == InspectionPlanItemType.Part
					? RemoveUnmeasuredCharacteristics(child)
					: RemoveUnmeasuredCharacteristics(child, part.GetMeasurements());

				if (!childMeasured)
				{
					charsToRemove.Add(child);
				}
			}
			foreach (var toRemove in charsToRemove)
			{
				// Children are removed by name.
				part.RemoveChild(toRemove.Name);
			}
			return part.ChildCount != 0;
		}

		/// <summary>
		/// A feature characteristic counts as measured when any given measurement holds a value for
		/// it; any other characteristic counts only if some child survives pruning.
		/// </summary>
		private static bool RemoveUnmeasuredCharacteristics(InspectionPlanTreeItem characteristic, IEnumerable<MeasurementTreeItem> measurements)
		{
			if (characteristic.Type != InspectionPlanItemType.Characteristic)
			{
				throw new ArgumentException("Characteristic expected.");
			}

			if (characteristic.HasEntityRole("FeatureCharacteristic"))
			{
				foreach (var measurement in measurements)
				{
					if (measurement.MeasurementValues.ContainsKey(characteristic))
					{
						return true;
					}
				}
				return false;
			}

			var charsToRemove = new List<InspectionPlanTreeItem>();
			foreach (var child in characteristic.GetChildren())
			{
				bool isMeasured = RemoveUnmeasuredCharacteristics(child, measurements);
				if (!isMeasured)
				{
					charsToRemove.Add(child);
				}
			}
			foreach (var toRemove in charsToRemove)
			{
				characteristic.RemoveChild(toRemove.Name);
			}
			// A group or measuring point left without children is reported unmeasured, so its
			// parent removes it too.
			return characteristic.ChildCount != 0;
		}
	}
}

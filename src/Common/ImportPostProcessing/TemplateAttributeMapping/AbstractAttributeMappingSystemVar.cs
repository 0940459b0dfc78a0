/*
 * Resolves a template attribute value for a system variable by searching the import data tree
 * around the item in the calling context. ComputeValue asks the subclass for a key, a match
 * strategy and an index, and Eval then tries the context's inspection plan item, measurement and
 * measurement value in that order, each with its own walk over the item, its ancestors, related
 * measurements or values, and descendants. Every walk checks nodes through TestTreeNode, which
 * matches the key against a node's attribute templates and picks one entry by a signed, one-based
 * index. The location found is stored in the context's template location map under the key, and
 * its positional string value is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	public abstract class AbstractAttributeMappingSystemVar : CheckedSystemVar
	{
		protected AbstractAttributeMappingSystemVar(string name, SystemVarCategory category = null, string title = null) : base(name, category, title)
		{
		}

		/// <summary>
		/// A null index from the subclass means no mapping applies, so the result is null and no
		/// tree search or location recording happens.
		/// </summary>
		protected override object ComputeValue(CallingContext context, object[] parameters)
		{
			var mappingIndex = GetMappingIndex(parameters);
			if (mappingIndex == null)
			{
				return null;
			}

			return Eval(context, GetMappingKey(parameters), GetMatchStrategy(), mappingIndex.Value);
		}

		protected abstract string GetMappingKey(object[] parameters);

		protected abstract MatchStrategies GetMatchStrategy();

		protected abstract int? GetMappingIndex(object[] parameters);

		private static string Eval(CallingContext cc, string param, MatchStrategies strat, int index)
		{
			TemplateLocation location = null;

			// Has to be evaluated, since the part in this item is only the result of it's parent's evaluation
			InspectionPlanTreeItem inspectionPlan = MappingCallingContextHelper.ExtractInspectionPlan(cc);
			if (inspectionPlan != null)
			{
				location = WalkInspectionPlanTree(inspectionPlan, param, strat, index);
			}

			// Each later source is tried only when the earlier ones gave no location, so a match
			// found from the inspection plan item beats one found from the measurement.
			if (location == null)
			{
				MeasurementTreeItem m = MappingCallingContextHelper.ExtractMeasurement(cc);
				if (m != null)
				{
					location = WalkMeasurementTree(m, param, strat, index);
				}
			}

			if (location == null)
			{
				MeasurementValueBase mv = MappingCallingContextHelper.ExtractMeasurementValue(cc);
				if (mv != null)
				{
					location = WalkMeasurementValueTree(mv, param, strat, index);
				}
			}

			if (location == null)
			{
				return null;
			}

			// Storing overwrites any earlier location under the same key, so the map keeps the
			// latest resolution per key; the value is returned whether or not the context has a
			// map.
			var locations = MappingCallingContextHelper.ExtractTemplateLocations(cc);
			if (locations != null)
			{
				locations[param] = location;
			}

			return location.PositionalString.GetValue();
		}

		/// <summary>
		/// Search order: the item, then its ancestors nearest first, then related measurements or
		/// measurement values, and finally all descendants.
		/// </summary>
		private static TemplateLocation WalkInspectionPlanTree(InspectionPlanTreeItem inspectionPlan, string searchString, MatchStrategies strat, int index)
		{
			var ipLoc = TestTreeNode(inspectionPlan, searchString, strat, index) ??
			            WalkUpInspectionPlanTree(inspectionPlan, searchString, strat, index);

			// No valid target -> check children
			if (ipLoc == null)
			{
				switch (inspectionPlan.Type)
				{
					case InspectionPlanItemType.Part:
						// There is no break, so when several measurements of the part match, the
						// last one enumerated wins.
						foreach (MeasurementTreeItem measurement in inspectionPlan.GetMeasurements())
						{
							TemplateLocation valLoc = TestTreeNode(measurement, searchString, strat, index);
							if (valLoc != null)
							{
								ipLoc = valLoc;
							}
						}
						break;

					default:
						// Finds the nearest Part ancestor; after the break
						// closestInspectionPlanTreeItem is that same Part, which is why its
						// measurements are used below.
						InspectionPlanTreeItem measParent = null, closestInspectionPlanTreeItem = inspectionPlan;
						while ((closestInspectionPlanTreeItem = closestInspectionPlanTreeItem.Parent) != null)
						{
							if (closestInspectionPlanTreeItem.Type == InspectionPlanItemType.Part)
							{
								measParent = closestInspectionPlanTreeItem;
								break;
							}
						}

						if (measParent != null)
						{
							foreach (MeasurementTreeItem measurement in closestInspectionPlanTreeItem.GetMeasurements())
							{
								TemplateLocation valLoc = TestTreeNode(measurement, searchString, strat, index);
								if (valLoc != null)
								{
									ipLoc = valLoc;
								}
							}

							// Measurement values are looked up by the original item, not by the
							// Part, and this loop runs after the one above, so a matching value
							// overrides a matching measurement.
							foreach (MeasurementTreeItem measurement in closestInspectionPlanTreeItem.GetMeasurements())
							{
								MeasurementValueTreeItem mvti;
								if (measurement.MeasurementValues.TryGetValue(inspectionPlan, out mvti))
								{
									TemplateLocation valLoc = TestTreeNode(mvti, searchString, strat, index);
									if (valLoc != null)
									{
										ipLoc = valLoc;
									}
								}
							}
						}
						break;
				}
			}

			return ipLoc ?? WalkDownInspectionPlanTree(inspectionPlan, searchString, strat, index);
		}

		/// <summary>
		/// Order: the measurement, its measured part, that part's ancestors, the measurement's
		/// values, then the part's descendants; the first non-null result wins.
		/// </summary>
		private static TemplateLocation WalkMeasurementTree(MeasurementTreeItem measurement, string searchString, MatchStrategies strat, int index)
		{
			return TestTreeNode(measurement, searchString, strat, index) ??
			       TestTreeNode(measurement.MeasuredPart, searchString, strat, index) ??
			       WalkUpInspectionPlanTree(measurement.MeasuredPart, searchString, strat, index) ??
			       WalkDownMeasurementTree(measurement, searchString, strat, index) ??
			       WalkDownInspectionPlanTree(measurement.MeasuredPart, searchString, strat, index);
		}

		/// <summary>
		/// ReverseRef is walked upward only; descendants and sibling values are not searched from
		/// here.
		/// </summary>
		private static TemplateLocation WalkMeasurementValueTree(MeasurementValueBase measurementValueBase, string searchString, MatchStrategies strat, int index)
		{
			return TestTreeNode(measurementValueBase, searchString, strat, index) ??
			       TestTreeNode(measurementValueBase.ReverseRef, searchString, strat, index) ??
			       WalkUpInspectionPlanTree(measurementValueBase.ReverseRef, searchString, strat, index);
		}

		/// <summary>
		/// Searches depth first, testing each child before its subtree. Every later match
		/// overwrites the stored one, so the last match in that order wins, and a descendant beats
		/// its own ancestor.
		/// </summary>
		private static TemplateLocation WalkDownInspectionPlanTree(InspectionPlanTreeItem inspectionPlan, string searchString, MatchStrategies strat, int index)
		{
			if (inspectionPlan == null)
			{
				return null;
			}

			TemplateLocation templateLocation = null;
			foreach (InspectionPlanTreeItem child in inspectionPlan.GetChildren())
			{
				TemplateLocation loc = TestTreeNode(child, searchString, strat, index);
				if (loc != null)
				{
					templateLocation = loc;
				}

				loc = WalkDownInspectionPlanTree(child, searchString, strat, index);
				if (loc != null)
				{
					templateLocation = loc;
				}
			}

			return templateLocation;
		}

		/// <summary>
		/// The starting item itself is not tested; the loop stops at the nearest ancestor that
		/// matches.
		/// </summary>
		private static TemplateLocation WalkUpInspectionPlanTree(InspectionPlanTreeItem inspectionPlan, string searchString, MatchStrategies strat, int index)
		{
			if (inspectionPlan == null)
			{
				return null;
			}

			var parent = inspectionPlan;
			while ((parent = parent.Parent) != null)
			{
				TemplateLocation mappedValue = TestTreeNode(parent, searchString, strat, index);
				if (mappedValue != null)
				{
					return mappedValue;
				}
			}

			return null;
		}

		private static TemplateLocation WalkDownMeasurementTree(MeasurementTreeItem measurement, string searchString, MatchStrategies strat, int index)
		{
			if (measurement == null)
			{
				return null;
			}

			TemplateLocation templateLocation = null;
			// The last matching value in dictionary enumeration order wins.
			foreach (MeasurementValueTreeItem child in measurement.MeasurementValues.Values)
			{
				TemplateLocation loc = TestTreeNode(child, searchString, strat, index);
				if (loc != null)
				{
					templateLocation = loc;
				}
			}

			return templateLocation;
		}

		private static TemplateLocation TestTreeNode(ITreeItem testItem, string searchString, MatchStrategies strat, int index)
		{
			if (searchString == null)
			{
				return null;
			}

			if (strat == MatchStrategies.Wildcard)
			{
				TemplateLocation templateLocation = null;
				// Keys without '*' or '?' skip the regex and use the exact lookup below, even
				// under the wildcard strategy.
				bool containsWildcard = searchString.IndexOf('*') != -1 || searchString.IndexOf('?') != -1;
				if (containsWildcard)
				{
					Regex regex = RegExTools.WildcardToRegex(searchString, true);
					// Entries are grouped by key, keeping the order of first occurrence, and the
					// groups are then reversed. Each matching group overwrites the result, so the
					// key that occurs first among the matching keys decides it.
					foreach (var item in ((IEnumerable<KeyValuePair<string, IPositionalString>>)testItem.AttributeTemplates).GroupBy(k => k.Key, v => v.Value).Reverse())
					{
						if (regex.IsMatch(item.Key))
						{
							IPositionalString indexedString = FindIndexedString(item.ToArray(), index);
							templateLocation = indexedString != null ? new TemplateLocation(testItem, indexedString) : null;
						}
					}

					return templateLocation;
				}
			}

			// Exact lookup returns every entry stored under the key, and the index picks one of
			// them.
			if (testItem.AttributeTemplates.GetValue(searchString, out IList<IPositionalString> value))
			{
				IPositionalString indexedString = FindIndexedString(value, index);
				return indexedString == null ? null : new TemplateLocation(testItem, indexedString);
			}

			return null;
		}

		/// <summary>
		/// Indexes count from 1, and negative ones count from the end. With three entries, 1 gives
		/// [0], 3 gives [2], -1 gives [2] and -3 gives [0]; 0, 4 and -4 give null.
		/// </summary>
		private static IPositionalString FindIndexedString(IList<IPositionalString> stringList, int index)
		{
			if (index > 0 && index <= stringList.Count)
			{
				return stringList[index - 1];
			}

			if (index < 0 && index >= -stringList.Count)
			{
				return stringList[stringList.Count + index];
			}

			return null;
		}
	}
}

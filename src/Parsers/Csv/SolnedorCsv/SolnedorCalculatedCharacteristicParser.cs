/*
 * Turns calculated-characteristic rows of a CSV import into formulas in the import result's
 * inspection plan. The short Parse overload reads the operation code and operand columns and
 * passes them to the long overload. That overload may first rename paths, then hands the operands
 * to one builder per operation. Each builder writes a formula string into suitable children of the
 * target characteristic, and some also write a rounded nominal from the operands' desired values.
 * When mirroring applies, the long overload calls itself once more for the mirrored characteristic
 * with mirroring switched off, so recursion stops after one level. Edge instead writes alignment
 * attributes onto the operand characteristics and handles its mirrored side itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using DataService.Calculation;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	internal class SolnedorCalculatedCharacteristicParser
	{
		/// <summary>
		/// Keys are compared exactly, but the short Parse overload upper-cases column 2 before the
		/// lookup, so new keys must be upper case. A code missing here becomes Unknown and the row
		/// is ignored.
		/// </summary>
		private static readonly Dictionary<string, SolnedorCalculatedCharacteristicType> CalculatedCharacteristicTypes = new Dictionary<string, SolnedorCalculatedCharacteristicType>
				{
						{ "DIST", SolnedorCalculatedCharacteristicType.DistancePointPoint },
						{ "VWG_DIST_PT_2PT", SolnedorCalculatedCharacteristicType.DistancePointLine },
						{ "VWG_DIST_PT_3PT", SolnedorCalculatedCharacteristicType.DistancePointPlane },
						{ "SYM1_Y", SolnedorCalculatedCharacteristicType.SymmetryMirrorY },
						{ "SYM", SolnedorCalculatedCharacteristicType.Symmetry },
						{ "VWG_REF", SolnedorCalculatedCharacteristicType.Reference },
						{ "VWG_POS_SQUARE", SolnedorCalculatedCharacteristicType.Position },
						{ "VWG_PROFILE", SolnedorCalculatedCharacteristicType.ProfileTolerance },
						{ "VWG_WORST", SolnedorCalculatedCharacteristicType.Worst },
						{ "VWG_CIR_CURVE", SolnedorCalculatedCharacteristicType.CircleCurve },
						{ "VWG_EDGE", SolnedorCalculatedCharacteristicType.Edge }
				};

		/// <summary>
		/// Used as the filter when the caller passes no types. The recursive mirror call never
		/// passes types, so the mirrored side is always filtered by this full list.
		/// </summary>
		internal static IReadOnlyCollection<SolnedorCalculatedCharacteristicType> All = new List<SolnedorCalculatedCharacteristicType>
		{
				SolnedorCalculatedCharacteristicType.DistancePointPoint,
				SolnedorCalculatedCharacteristicType.DistancePointLine,
				SolnedorCalculatedCharacteristicType.DistancePointPlane,
				SolnedorCalculatedCharacteristicType.SymmetryMirrorY,
				SolnedorCalculatedCharacteristicType.Symmetry,
				SolnedorCalculatedCharacteristicType.Reference,
				SolnedorCalculatedCharacteristicType.Position,
				SolnedorCalculatedCharacteristicType.ProfileTolerance,
				SolnedorCalculatedCharacteristicType.Worst,
				SolnedorCalculatedCharacteristicType.CircleCurve,
				SolnedorCalculatedCharacteristicType.Edge
		};

		/// <summary>
		/// Attribute keys for the characteristic indexer and InsertNullAttribute; formulas,
		/// nominals, limits and alignment data are all stored under these numbers.
		/// </summary>
		private static class CharacteristicAttribute
		{
			public const ushort CalculatedCharacteristicFormula = 2021;
			public const ushort Nominal = 2100;
			public const ushort LowerSpecificationLimit = 2110;
			public const ushort LowerBoundaryType = 2120;
			public const ushort AlignmentBoundaryMethod = 2343;
			public const ushort BetweenMinAccuracy = 2543;
			public const ushort BetweenMaxAccuracy = 2544;
			public const ushort DonotRenormalize = 2545;
			public const ushort AlignmentPreBestfit = 12360;
			public const ushort EdgeDefinition = 13014;
		}

		/// <summary>
		/// operationLine holds operand names. For Position, ProfileTolerance and Worst its first
		/// entry is a position token rather than a point. line is the raw row, and only Edge reads
		/// it. Path adjustment happens before dispatch, so builders see the adjusted names.
		/// </summary>
		public static void Parse(string[] line, SolnedorCalculatedCharacteristicType operation, string[] operationLine, bool applyMirroring, InspectionPlanCharacteristic characteristic, SolnedorCsvImportResult result, SolnedorCsvParser dialect, IEnumerable<SolnedorCalculatedCharacteristicType>? types = null)
		{
			types ??= All;
			var characteristicPath = characteristic.Path;
			// Each operand name becomes a one-element characteristic path; the builders later use
			// only its Name or look it up in the plan.
			var formulaPoints = new List<PathInformation>(operationLine.Select(p => new PathInformation(PathElement.Char(p))));
			// Renaming happens only when the dialect corrects characteristics without direction,
			// the call is top-level, and the characteristic needs mirroring but is not on the left
			// side. The target path and every operand path are then adjusted with "L".
			if (dialect.CorrectCharacteristicsWithoutDirection && applyMirroring)
			{
				if (dialect.NeedMirror(characteristic) && !dialect.IsLeftCharacteristic(characteristic))
				{
					characteristicPath = dialect.AdjustPath(characteristicPath, "L");
					formulaPoints = new List<PathInformation>(formulaPoints.Select(p => dialect.AdjustPath(p, "L")));
				}
			}
			// Unknown codes and operations outside types skip everything below, including the
			// mirror step.
			if (operation != SolnedorCalculatedCharacteristicType.Unknown && types.Contains(operation))
			{
				// Set only by the Position, ProfileTolerance and Worst branches, so the mirror
				// call can put the token back in front of the mirrored operands.
				string? position = null;
				if (operation == SolnedorCalculatedCharacteristicType.DistancePointPoint)
				{
					DistancePointPoint(result, characteristicPath, formulaPoints);
				}
				else if (operation == SolnedorCalculatedCharacteristicType.DistancePointLine)
				{
					DistancePointLine(result, characteristicPath, formulaPoints);
				}
				else if (operation == SolnedorCalculatedCharacteristicType.DistancePointPlane)
				{
					DistancePointPlane(result, characteristicPath, formulaPoints);
				}
				else if (operation == SolnedorCalculatedCharacteristicType.Symmetry)
				{
					Symmetry(result, characteristicPath, formulaPoints);
				}
				else if (operation == SolnedorCalculatedCharacteristicType.SymmetryMirrorY)
				{
					SymmetryMirrorY(result, characteristicPath, formulaPoints);
				}
				else if (operation == SolnedorCalculatedCharacteristicType.Reference)
				{
					Reference(result, characteristicPath, formulaPoints);
				}
				else if (operation == SolnedorCalculatedCharacteristicType.Position && operationLine.Length == 2)
				{
					// Example: operationLine ["XY", "P1"] gives position "XY" and formulaPoints
					// [P1]. The token is taken raw from operationLine, while the remaining points
					// keep any "L" adjustment.
					position = operationLine.First();
					formulaPoints = new List<PathInformation>(formulaPoints.SkipFirst());
					Position(result, characteristicPath, formulaPoints, position);
				}
				else if (operation == SolnedorCalculatedCharacteristicType.ProfileTolerance && operationLine.Length > 1)
				{
					position = operationLine.First();
					formulaPoints = new List<PathInformation>(formulaPoints.SkipFirst());
					ProfileTolerance(result, characteristicPath, formulaPoints);
				}
				else if (operation == SolnedorCalculatedCharacteristicType.Worst && operationLine.Length > 1)
				{
					position = operationLine.First();
					formulaPoints = new List<PathInformation>(formulaPoints.SkipFirst());
					Worst(result, characteristicPath, formulaPoints);
				}
				else if (operation == SolnedorCalculatedCharacteristicType.CircleCurve)
				{
					CircleCurve(result, characteristicPath);
				}
				else if (operation == SolnedorCalculatedCharacteristicType.Edge)
				{
					// Edge reads the raw row instead of operationLine and covers both sides
					// itself, which is why the mirror recursion below excludes it.
					Edge(result, characteristic, line, dialect);
				}

				// Only the top-level call can mirror, because both recursive calls pass false
				// here.
				if (!applyMirroring || !dialect.NeedMirror(characteristic))
				{
					return;
				}

				// The mirrored target is found by mirroring the possibly "L"-adjusted name. If
				// nothing is found, no mirror is built.
				var mirroredCharacteristic = (InspectionPlanCharacteristic)result.InspectionPlan[new PathInformation(PathElement.Char(dialect.MirrorName(characteristicPath.Name)))];
				if (mirroredCharacteristic is null)
				{
					return;
				}

				// An operand keeps its name when it is an existing characteristic that needs no
				// mirroring, for example a shared point. Otherwise its name is mirrored. Example:
				// operands A (needs no mirror) and B give [A, MirrorName(B)].
				var mirroredPointsNames = new List<string>(formulaPoints.Select(p => result.InspectionPlan[p] is InspectionPlanCharacteristic c && !dialect.NeedMirror(c) ? p.Name : dialect.MirrorName(p.Name)));
				if (operation != SolnedorCalculatedCharacteristicType.Edge)
				{
					if (string.IsNullOrEmpty(position))
					{
						// The recursive call passes no types, so it filters by All, and it passes
						// applyMirroring false so it cannot recurse again.
						Parse(line, operation, mirroredPointsNames.ToArray(), false, mirroredCharacteristic, result, dialect);
					}
					else
					{
						// The token is put back in front so the recursive call rebuilds the same
						// split. For Position the recursive call sees Length 2 again.
						Parse(line, operation, new[] { position, }.Concat(mirroredPointsNames).ToArray(), false, mirroredCharacteristic, result, dialect);
					}
				}
			}
		}

		/// <summary>
		/// Column 2 holds the operation code, column 3 is read only by Edge, and columns from 4
		/// onward are the operands. Example: a row whose column 2 is "dist" and columns 4–5 are P1,
		/// P2 is parsed as DistancePointPoint with operands [P1, P2]. A row with fewer than 4
		/// columns gives no operands.
		/// </summary>
		public static void Parse(string[] line, bool applyMirroring, InspectionPlanCharacteristic characteristic, SolnedorCsvImportResult result, SolnedorCsvParser dialect, IEnumerable<SolnedorCalculatedCharacteristicType>? types = null)
		{
			var operationValue = line[2].ToUpper();
			if (!CalculatedCharacteristicTypes.TryGetValue(operationValue, out var operation))
			{
				operation = SolnedorCalculatedCharacteristicType.Unknown;
			}
			Parse(line: line,
			      operation: operation,
			      operationLine: line.Skip(4).ToArray(),
			      applyMirroring: applyMirroring,
			      characteristic: characteristic,
			      result: result,
			      dialect: dialect,
			      types: types);
		}

		/// <summary>
		/// Needs exactly two operands; otherwise nothing is written. Each operand is resolved as a
		/// characteristic, and its direct children form a measurement point. The formula goes to
		/// every child whose name ends in X, Y, Z or E (case-insensitive). A nominal is added only
		/// when both points were found and the calculation returns a value.
		/// </summary>
		public static void DistancePointPoint(SolnedorCsvImportResult result, PathInformation characteristicPath, List<PathInformation> formulaPoints)
		{
			if (formulaPoints.Count != 2)
			{
				return;
			}

			MeasurementPoint? point1 = null, point2 = null;
			if (result.InspectionPlan[new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, formulaPoints[0].Name))] is { } characteristic1)
			{
				point1 = new MeasurementPoint(result.InspectionPlan.GetDirectChildren(characteristic1.Path));
			}

			if (result.InspectionPlan[new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, formulaPoints[1].Name))] is { } characteristic2)
			{
				point2 = new MeasurementPoint(result.InspectionPlan.GetDirectChildren(characteristic2.Path));
			}

			foreach (var child in result.InspectionPlan.GetDirectChildren(characteristicPath))
			{
				// The last character of the child's name, upper-cased, selects the axis. Example:
				// child "D1.x" gives "X".
				var childCharacteristicPath = child.Path.Name.Substring(child.Path.Name.Length - 1).ToUpper();
				if (childCharacteristicPath != "X" && childCharacteristicPath != "Y" && childCharacteristicPath != "Z" && childCharacteristicPath != "E")
				{
					continue;
				}

				// Example: operands P1 and P2 with axis X give PT_DIST({../P1};{../P2};"X").
				child[CharacteristicAttribute.CalculatedCharacteristicFormula] = "PT_DIST({../" + formulaPoints[0].Name + "};{../" + formulaPoints[1].Name + "};\"" + childCharacteristicPath + "\")";
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMinAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMaxAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.DonotRenormalize);

				if (point1 is { } && point2 is { })
				{
					var point1Values = point1.GetXYZDesiredValues();
					var point2Values = point2.GetXYZDesiredValues();
					var dist = OprFunctions.Calc_Pt_Dist(childCharacteristicPath, point1Values, point1Values, point2Values, point2Values);
					if (dist.HasValue)
					{
						// Rounded to three decimals and written with invariant culture, so
						// 12.34567 is stored as "12.346" whatever the local culture.
						child[CharacteristicAttribute.Nominal] = Math.Round(dist.Value, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as DistancePointPoint but with exactly three operands. The formula lists
		/// them in order before the axis.
		/// </summary>
		public static void DistancePointLine(SolnedorCsvImportResult result, PathInformation characteristicPath, List<PathInformation> formulaPoints)
		{
			if (formulaPoints.Count != 3)
			{
				return;
			}

			MeasurementPoint? point1 = null, point2 = null, point3 = null;
			if (result.InspectionPlan[new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, formulaPoints[0].Name))] is { } characteristic1)
			{
				point1 = new MeasurementPoint(result.InspectionPlan.GetDirectChildren(characteristic1.Path));
			}

			if (result.InspectionPlan[new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, formulaPoints[1].Name))] is { } characteristic2)
			{
				point2 = new MeasurementPoint(result.InspectionPlan.GetDirectChildren(characteristic2.Path));
			}

			if (result.InspectionPlan[new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, formulaPoints[2].Name))] is { } characteristic3)
			{
				point3 = new MeasurementPoint(result.InspectionPlan.GetDirectChildren(characteristic3.Path));
			}

			foreach (var child in result.InspectionPlan.GetDirectChildren(characteristicPath))
			{
				var childCharacteristicPath = child.Path.Name.Substring(child.Path.Name.Length - 1).ToUpper();
				if (childCharacteristicPath != "X" && childCharacteristicPath != "Y" && childCharacteristicPath != "Z" && childCharacteristicPath != "E")
				{
					continue;
				}

				child[CharacteristicAttribute.CalculatedCharacteristicFormula] = "PT_DIST_PT_2PT({../" + formulaPoints[0].Name + "};{../" + formulaPoints[1].Name + "};{../" + formulaPoints[2].Name + "};\"" + childCharacteristicPath + "\")";
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMinAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMaxAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.DonotRenormalize);

				if (point1 is { } && point2 is { } && point3 is { })
				{
					var point1Values = point1.GetXYZDesiredValues();
					var point2Values = point2.GetXYZDesiredValues();
					var point3Values = point3.GetXYZDesiredValues();
					// A nominal is computed only when every desired coordinate of all three points
					// has a value. GetValueOrDefault therefore never substitutes zero for a
					// missing coordinate.
					if (point1Values.All(v => v.HasValue))
					{
						if (point2Values.All(v => v.HasValue))
						{
							if (point3Values.All(v => v.HasValue))
							{
								var dist = OprFunctions.Calc_Pt_Dist_Pt_2Pt(childCharacteristicPath, point1Values.Select(v => v.GetValueOrDefault()).ToArray(), point2Values.Select(v => v.GetValueOrDefault()).ToArray(), point3Values.Select(v => v.GetValueOrDefault()).ToArray());
								if (dist.HasValue)
								{
									child[CharacteristicAttribute.Nominal] = Math.Round(dist.Value, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same pattern with exactly four operands, and a nominal only when all four points are
		/// found with complete desired coordinates.
		/// </summary>
		public static void DistancePointPlane(SolnedorCsvImportResult result, PathInformation characteristicPath, List<PathInformation> formulaPoints)
		{
			if (formulaPoints.Count != 4)
			{
				return;
			}

			MeasurementPoint? point1 = null, point2 = null, point3 = null, point4 = null;
			if (result.InspectionPlan[new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, formulaPoints[0].Name))] is { } characteristic1)
			{
				point1 = new MeasurementPoint(result.InspectionPlan.GetDirectChildren(characteristic1.Path));
			}

			if (result.InspectionPlan[new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, formulaPoints[1].Name))] is { } characteristic2)
			{
				point2 = new MeasurementPoint(result.InspectionPlan.GetDirectChildren(characteristic2.Path));
			}

			if (result.InspectionPlan[new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, formulaPoints[2].Name))] is { } characteristic3)
			{
				point3 = new MeasurementPoint(result.InspectionPlan.GetDirectChildren(characteristic3.Path));
			}

			if (result.InspectionPlan[new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, formulaPoints[3].Name))] is { } characteristic4)
			{
				point4 = new MeasurementPoint(result.InspectionPlan.GetDirectChildren(characteristic4.Path));
			}

			foreach (var child in result.InspectionPlan.GetDirectChildren(characteristicPath))
			{
				var childCharacteristicPath = child.Path.Name.Substring(child.Path.Name.Length - 1).ToUpper();
				if (childCharacteristicPath != "X" && childCharacteristicPath != "Y" && childCharacteristicPath != "Z" && childCharacteristicPath != "E")
				{
					continue;
				}

				child[CharacteristicAttribute.CalculatedCharacteristicFormula] = "PT_DIST_PT_3PT({../" + formulaPoints[0].Name + "};{../" + formulaPoints[1].Name + "};{../" + formulaPoints[2].Name + "};{../" + formulaPoints[3].Name + "};\"" + childCharacteristicPath + "\")";
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMinAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMaxAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.DonotRenormalize);

				if (point1 is { } && point2 is { } && point3 is { } && point4 is { })
				{
					var point1Values = point1.GetXYZDesiredValues();
					var point2Values = point2.GetXYZDesiredValues();
					var point3Values = point3.GetXYZDesiredValues();
					var point4Values = point4.GetXYZDesiredValues();
					if (point1Values.All(v => v.HasValue))
					{
						if (point2Values.All(v => v.HasValue))
						{
							if (point3Values.All(v => v.HasValue) && point4Values.All(v => v.HasValue))
							{
								var dist = OprFunctions.Calc_Pt_Dist_Pt_3Pt(childCharacteristicPath, point1Values.Select(v => v.GetValueOrDefault()).ToArray(), point2Values.Select(v => v.GetValueOrDefault()).ToArray(), point3Values.Select(v => v.GetValueOrDefault()).ToArray(), point4Values.Select(v => v.GetValueOrDefault()).ToArray());
								if (dist.HasValue)
								{
									child[CharacteristicAttribute.Nominal] = Math.Round(dist.Value, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Needs exactly two operands. Only X, Y and Z children get a formula; E is not accepted
		/// here, no nominal is computed, and other children are left untouched.
		/// </summary>
		public static void Symmetry(SolnedorCsvImportResult result, PathInformation characteristicPath, List<PathInformation> formulaPoints)
		{
			if (formulaPoints.Count != 2)
			{
				return;
			}

			foreach (var child in result.InspectionPlan.GetDirectChildren(characteristicPath))
			{
				var childCharacteristicPath = child.Path.Name.Substring(child.Path.Name.Length - 1).ToUpper();
				if (childCharacteristicPath == "X" || childCharacteristicPath == "Y" || childCharacteristicPath == "Z")
				{
					child[CharacteristicAttribute.CalculatedCharacteristicFormula] = "PT_SYM({../" + formulaPoints[0].Name + "};{../" + formulaPoints[1].Name + "};\"" + childCharacteristicPath + "\")";
					child.InsertNullAttribute(CharacteristicAttribute.BetweenMinAccuracy);
					child.InsertNullAttribute(CharacteristicAttribute.BetweenMaxAccuracy);
					child.InsertNullAttribute(CharacteristicAttribute.DonotRenormalize);
				}
			}
		}

		/// <summary>
		/// Takes a single base name and builds both symmetry operands from it by appending "L" and
		/// "R". Example: operand "H1" and child axis Y give PT_SYM({../H1L};{../H1R};"Y").
		/// </summary>
		public static void SymmetryMirrorY(SolnedorCsvImportResult result, PathInformation characteristicPath, List<PathInformation> formulaPoints)
		{
			if (formulaPoints.Count != 1)
			{
				return;
			}

			foreach (var child in result.InspectionPlan.GetDirectChildren(characteristicPath))
			{
				var childCharacteristicPath = child.Path.Name.Substring(child.Path.Name.Length - 1).ToUpper();
				if (childCharacteristicPath == "X" || childCharacteristicPath == "Y" || childCharacteristicPath == "Z")
				{
					child[CharacteristicAttribute.CalculatedCharacteristicFormula] = "PT_SYM({../" + formulaPoints[0].Name + "L};{../" + formulaPoints[0].Name + "R};\"" + childCharacteristicPath + "\")";
					child.InsertNullAttribute(CharacteristicAttribute.BetweenMinAccuracy);
					child.InsertNullAttribute(CharacteristicAttribute.BetweenMaxAccuracy);
					child.InsertNullAttribute(CharacteristicAttribute.DonotRenormalize);
				}
			}
		}

		/// <summary>
		/// Needs exactly two operands. Unlike the other builders, it writes the formula into every
		/// child whatever its last letter is, and uses that letter as the axis.
		/// </summary>
		public static void Reference(SolnedorCsvImportResult result, PathInformation characteristicPath, List<PathInformation> formulaPoints)
		{
			if (formulaPoints.Count != 2)
			{
				return;
			}

			foreach (var child in result.InspectionPlan.GetDirectChildren(characteristicPath))
			{
				var childCharacteristicPath = child.Path.Name.Substring(child.Path.Name.Length - 1).ToUpper();
				if (string.IsNullOrEmpty(childCharacteristicPath))
				{
					continue;
				}

				child[CharacteristicAttribute.CalculatedCharacteristicFormula] = "PT_REF({../" + formulaPoints[0].Name + "};{../" + formulaPoints[1].Name + "};\"" + childCharacteristicPath + "\")";
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMinAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMaxAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.DonotRenormalize);
			}
		}

		/// <summary>
		/// Needs exactly one point after the token has been removed. X, Y, Z and N children get a
		/// formula with their own axis. Every other child gets a formula with the position token in
		/// place of the axis, and all children receive the null attributes.
		/// </summary>
		public static void Position(SolnedorCsvImportResult result, PathInformation characteristicPath, List<PathInformation> formulaPoints, string position)
		{
			if (formulaPoints.Count != 1)
			{
				return;
			}

			MeasurementPoint? referencePoint = null;
			if (result.InspectionPlan[formulaPoints[0]] is { } refPointCharacteristic)
			{
				referencePoint = new MeasurementPoint(result.InspectionPlan.GetDirectChildren(refPointCharacteristic.Path));
			}

			foreach (var child in result.InspectionPlan.GetDirectChildren(characteristicPath))
			{
				var childCharacteristicPath = child.Path.Name.Substring(child.Path.Name.Length - 1).ToUpper();
				if (childCharacteristicPath == "X" || childCharacteristicPath == "Y" || childCharacteristicPath == "Z" || childCharacteristicPath == "N")
				{
					child[CharacteristicAttribute.CalculatedCharacteristicFormula] = "PT_POS_SQUARE({../" + formulaPoints[0].Name + "};\"" + childCharacteristicPath + "\")";
					// N gets no nominal. The X, Y and Z nominals are copied unrounded from the
					// reference point's desired value on the same axis.
					if (childCharacteristicPath != "N" && referencePoint is { })
					{
						var referenceMeasurementPoint = referencePoint[childCharacteristicPath];
						if (referenceMeasurementPoint.Desired.HasValue)
						{
							child[CharacteristicAttribute.Nominal] = referenceMeasurementPoint.Desired.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
						}
					}
				}
				else
				{
					// Example: position "XY", point P1 and a child ending in T give
					// PT_POS_SQUARE({../P1};"XY").
					child[CharacteristicAttribute.CalculatedCharacteristicFormula] = "PT_POS_SQUARE({../" + formulaPoints[0].Name + "};\"" + position + "\")";
				}

				child.InsertNullAttribute(CharacteristicAttribute.BetweenMinAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMaxAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.DonotRenormalize);
			}
		}

		/// <summary>
		/// Accepts any non-zero number of points. X, Y, Z, N and P children get a formula listing
		/// every point in order followed by the axis. The null attributes are inserted on every
		/// child, including those without a formula.
		/// </summary>
		public static void ProfileTolerance(SolnedorCsvImportResult result, PathInformation characteristicPath, List<PathInformation> formulaPoints)
		{
			if (formulaPoints.Count == 0)
			{
				return;
			}

			foreach (var child in result.InspectionPlan.GetDirectChildren(characteristicPath))
			{
				var childCharacteristicPath = child.Path.Name.Substring(child.Path.Name.Length - 1).ToUpper();
				if (childCharacteristicPath == "X" || childCharacteristicPath == "Y" || childCharacteristicPath == "Z" || childCharacteristicPath == "N" || childCharacteristicPath == "P")
				{
					var builder = new System.Text.StringBuilder();
					builder.Append("PT_PROFILE(");
					foreach (var formulaPoint in formulaPoints)
					{
						// Doubled braces are literal braces in AppendFormat, so each point becomes
						// {../Name}; with a trailing semicolon. Example: points A and B with axis
						// N give PT_PROFILE({../A};{../B};"N").
						builder.AppendFormat("{{../{0}}};", formulaPoint.Name);
					}

					builder.AppendFormat("\"{0}\")", childCharacteristicPath);
					child[CharacteristicAttribute.CalculatedCharacteristicFormula] = builder.ToString();
					// Only children that got a formula receive the lower limit "0" and lower
					// boundary type "2".
					child[CharacteristicAttribute.LowerSpecificationLimit] = "0";
					child[CharacteristicAttribute.LowerBoundaryType] = "2";
				}

				child.InsertNullAttribute(CharacteristicAttribute.BetweenMinAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMaxAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.DonotRenormalize);
			}
		}

		/// <summary>
		/// Builds formulas the same way as ProfileTolerance, with PT_WORST in place of PT_PROFILE
		/// and no limits written.
		/// </summary>
		public static void Worst(SolnedorCsvImportResult result, PathInformation characteristicPath, List<PathInformation> formulaPoints)
		{
			if (formulaPoints.Count == 0)
			{
				return;
			}

			foreach (var child in result.InspectionPlan.GetDirectChildren(characteristicPath))
			{
				var childCharacteristicPath = child.Path.Name.Substring(child.Path.Name.Length - 1).ToUpper();
				if (childCharacteristicPath == "X" || childCharacteristicPath == "Y" || childCharacteristicPath == "Z" || childCharacteristicPath == "N" || childCharacteristicPath == "P")
				{
					var builder = new System.Text.StringBuilder();
					builder.Append("PT_WORST(");
					foreach (var formulaPoint in formulaPoints)
					{
						builder.AppendFormat("{{../{0}}};", formulaPoint.Name);
					}

					builder.AppendFormat("\"{0}\")", childCharacteristicPath);
					child[CharacteristicAttribute.CalculatedCharacteristicFormula] = builder.ToString();
				}

				child.InsertNullAttribute(CharacteristicAttribute.BetweenMinAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMaxAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.DonotRenormalize);
			}
		}

		/// <summary>
		/// Uses this characteristic's own D child, not operands. Only R gets a formula, set to half
		/// of D. R and D both get the null attributes, and other children are skipped.
		/// </summary>
		public static void CircleCurve(SolnedorCsvImportResult result, PathInformation characteristicPath)
		{
			var d = new MeasurementPoint(result.InspectionPlan.GetDirectChildren(characteristicPath))["D"];
			foreach (var child in result.InspectionPlan.GetDirectChildren(characteristicPath))
			{
				var childCharacteristicPath = child.Path.Name.Substring(child.Path.Name.Length - 1).ToUpper();
				if (childCharacteristicPath != "R" && childCharacteristicPath != "D")
				{
					continue;
				}

				if (childCharacteristicPath == "R")
				{
					// The formula refers to D by the characteristic's own name rather than a
					// relative {../} path, for example "{C1.D}* 0.5".
					child[CharacteristicAttribute.CalculatedCharacteristicFormula] = "{" + characteristicPath.Name + ".D}* 0.5";
					if (d is { })
					{
						if (d.Desired.HasValue)
						{
							// Example: desired D 12.5 gives the R nominal "6.25". The value is
							// rounded to three decimals with invariant culture.
							child[CharacteristicAttribute.Nominal] = Math.Round(d.Desired.Value * 0.5, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
						}
					}
				}

				child.InsertNullAttribute(CharacteristicAttribute.BetweenMinAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.BetweenMaxAccuracy);
				child.InsertNullAttribute(CharacteristicAttribute.DonotRenormalize);
			}
		}

		/// <summary>
		/// Column 3 holds the number of (type, entity) pairs, which start at column 4. int.Parse
		/// throws when column 3 is not an integer. Each source entity and its mirror are pointed at
		/// column 1's entity and its mirror, matched by index. Example: column 1 "E1", count 1,
		/// columns 4–5 "VWG_ABC" and "P1": P1 gets pre-bestfit "E1" and boundary method "ABC", and
		/// MirrorName(P1) gets MirrorName(E1).
		/// </summary>
		public static void Edge(SolnedorCsvImportResult result, InspectionPlanCharacteristic characteristic, string[] line, SolnedorCsvParser dialect)
		{
			var count = int.Parse(line[3]);
			string? mirroredCharacteristicPath = null;
			if (characteristic is { })
			{
				// The edge characteristic's own edge definition is passed on to the sources below
				// only when it is not blank.
				mirroredCharacteristicPath = characteristic[CharacteristicAttribute.EdgeDefinition];
			}

			var entityNames = new[] { line[1], dialect.MirrorName(line[1]), };
			for (var i = 0; i < count; i++)
			{
				var typeFrom = ((line[4 + 2 * i])?.TrimStart("VWG_", StringComparison.OrdinalIgnoreCase));
				var entityNamesFrom = new[] { line[5 + 2 * i], dialect.MirrorName(line[5 + 2 * i]) };
				for (var j = 0; j < entityNamesFrom.Length; j++)
				{
					var entityNameFrom = entityNamesFrom[j];
					var entityNameTo = entityNames[j];
					// A source that is missing from the plan is skipped, so one side can be
					// written while its mirror is absent.
					if (result.InspectionPlan[new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, entityNameFrom))] is not { } charFrom)
					{
						continue;
					}

					charFrom[CharacteristicAttribute.AlignmentPreBestfit] = entityNameTo;
					charFrom[CharacteristicAttribute.AlignmentBoundaryMethod] = typeFrom;
					if (!string.IsNullOrWhiteSpace(mirroredCharacteristicPath))
					{
						charFrom[CharacteristicAttribute.EdgeDefinition] = mirroredCharacteristicPath;
					}

					// The same alignment values are repeated on every direct child of the source
					// characteristic.
					foreach (var child in result.InspectionPlan.GetDirectChildren(charFrom.Path))
					{
						child[CharacteristicAttribute.AlignmentPreBestfit] = entityNameTo;
						child[CharacteristicAttribute.AlignmentBoundaryMethod] = typeFrom;
						if (!string.IsNullOrWhiteSpace(mirroredCharacteristicPath))
						{
							child[CharacteristicAttribute.EdgeDefinition] = mirroredCharacteristicPath;
						}
					}
				}
			}
		}
	}
}

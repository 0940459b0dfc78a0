/*
 * Walks the fields produced by FieldLexer as a visitor and assembles an inspection plan tree. The
 * tree has a root part, optional subparts per label, measurement points as Feature
 * characteristics, and their coordinates as FeatureCharacteristic children. The builder keeps a
 * cursor made of the current part and the current measurement point; part labels and separators
 * move it, measurement points set it, and coordinates attach below it. A skip flag and the current
 * section name suppress coordinates until the next separator. Each coordinate also gets a
 * measurement value in a single measurement per current part, and header and macro fields become
 * attribute templates on the root.
 */
using System.Collections.Generic;

using log4net;

using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields;
using Zenlelio.WELVIREL.PiWeb.Common.Logging;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using System.Linq;
using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;



namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix
{




	public class TreeBuilder : IHolosFieldVisitor
	{
		private readonly FieldLexer                         _FieldLexer;
		private readonly bool                               _CreatePartsPerLabel;
		private readonly bool                               _UseSpecialExtensionRule;
		private readonly bool                               _ApplySectionNameWhiteList;
		private readonly ISet<string>                       _SectionNameWhiteList;
		private readonly bool                               _IgnoreMeasurementPointsWithoutCharacteristics;
		private readonly Dictionary<string, string>         _DirectionMapping;
		private readonly ImportLog                          _ImportLog;

		/// <summary>
		/// _CurrentMeasurementPoint equals _CurrentPart when no measurement point is open, which is
		/// how coordinates outside a point are detected.
		/// </summary>
		private InspectionPlanTreeItem                      _RootPart;
		private InspectionPlanTreeItem                      _CurrentPart;
		private InspectionPlanTreeItem                      _CurrentMeasurementPoint;

		/// <summary>
		/// Set when a point or coordinate has no name; measurement points and coordinates are then
		/// ignored until a separator clears it.
		/// </summary>
		private bool _SkipToNextSeparator;
		/// <summary>
		/// Null means no section is active, which disables the whitelist check.
		/// </summary>
		private string                                      _SectionName;

		private static readonly ILog                        _Log = LogManager.GetLogger("HolosTreeBuilder");



		public TreeBuilder(FieldLexer fieldLexer, bool createPartsPerLabel, bool useSpecialExtensionRule, bool applySectionNameWhiteList, ISet<string> sectionNameWhiteList, bool ignoreMeasurementPointsWithoutCharacteristics, Dictionary<string, string> directionMapping, ImportLog importLog = null)
		{
			if (fieldLexer == null) throw new ArgumentNullException(nameof(fieldLexer));
			if (directionMapping == null) throw new ArgumentNullException(nameof(directionMapping));
			if (importLog == null)
			{
				importLog = new ImportLog(ImportLogType.Parse);
			}

			_FieldLexer = fieldLexer;
			_CreatePartsPerLabel = createPartsPerLabel;
			_UseSpecialExtensionRule = useSpecialExtensionRule;
			_ApplySectionNameWhiteList = applySectionNameWhiteList;
			_SectionNameWhiteList = sectionNameWhiteList;
			_IgnoreMeasurementPointsWithoutCharacteristics = ignoreMeasurementPointsWithoutCharacteristics;
			_ImportLog = importLog;
			_DirectionMapping = directionMapping;
		}



		/// <summary>
		/// Runs only once: a second call returns the cached root without reading more fields,
		/// though the skip flag is reset first.
		/// </summary>
		public InspectionPlanTreeItem BuildTree()
		{
			_SkipToNextSeparator = false;

			if (_RootPart != null) return _RootPart;

			_RootPart = new InspectionPlanTreeItem(InspectionPlanItemType.Part, "");
			_CurrentPart = _RootPart;
			// Both cursors start at the root, so coordinates before any point or label attach to
			// the root directly.
			_CurrentMeasurementPoint = _CurrentPart;

			IHolosField field;
			// The lexer returns null at the end of input; each field dispatches to its matching
			// Visit overload.
			while ((field = _FieldLexer.GetNextField()) != null)
			{
				field.Accept(this);

			}

			if (_IgnoreMeasurementPointsWithoutCharacteristics)
			{
				// The children are copied because RemoveChild changes the collection. Only direct
				// root children are checked, so points under label subparts are kept.
				var children = new List<InspectionPlanTreeItem>(_RootPart.GetChildren());
				foreach (var child in children)
				{
					if (child.HasEntityRole("Feature") && child.ChildCount == 0)
					{
						_RootPart.RemoveChild(child.Name);
					}
				}
			}

			return _RootPart;

		}



		/// <summary>
		/// An existing header is logged as redefined even when the new value is empty. Only a
		/// non-empty value replaces it, so the old value survives an empty redefinition.
		/// </summary>
		private void SetHeader(string name, GeneralToken<string> value)
		{
			if (_RootPart.AttributeTemplates.Contains(name))
			{
				_ImportLog.AppendStandardFormatedLogItem(LogState.Info, $"Previously defined header field '{name}' is redefined", value.Line + 1);
			}
			if (!string.IsNullOrEmpty(value.Value)) _RootPart.AttributeTemplates.Replace(name, value);
		}



		public void Visit(HeaderField field)
		{

			SetHeader(field.Name.Value, field.Value);
			
		}



		/// <summary>
		/// The macro identifier is stored under the field's own name; date and time go under the
		/// fixed MakroDatum and MakroZeit keys that the parser's suggested mappings refer to.
		/// </summary>
		public void Visit(MacroRunField field)
		{
			SetHeader(field.Name.Value, field.MacroIdent);
			SetHeader("MakroDatum", field.Date);
			SetHeader("MakroZeit", field.Time);
		}



		public void Visit(MeasurementCoordinateField field)
		{

			if (_SkipToNextSeparator) return;

			// Coordinates in a section outside the whitelist are dropped without a log entry; with
			// no section name, or with the whitelist off, all coordinates pass.
			if (_SectionName != null && _ApplySectionNameWhiteList && !_SectionNameWhiteList.Contains(_SectionName)) return;

			// An unnamed coordinate also sets the skip flag, dropping the rest of the block up to
			// the next separator.
			if (string.IsNullOrEmpty(field.Extension.Value))
			{
				_ImportLog.AppendStandardFormatedLogItem(LogState.Info, $"Skipped measurement coordinate because it is unnamed", field.Extension.Line + 1);
				_SkipToNextSeparator = true;
				return;
			}

			// apply direction mapping
			if (!_DirectionMapping.TryGetValue(field.Extension.Value, out var directionValue)) directionValue = field.Extension.Value;

			// Beware, here a modification of the .D dimension starts!
			if (directionValue.Equals("D", StringComparison.OrdinalIgnoreCase))
			{
				// This applies only to a mapped direction of D, and only when the special rule is
				// on. In that case, a nominal within 1e-12 of zero, or one that does not parse as
				// an invariant number, turns D into N. For example, nominal 0.000 gives a name
				// ending in .N, while 5.2 keeps .D. Without the rule only a trace is written.
				var equalsZero = false;
				var isNumber = double.TryParse(field.Nominal.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var nomVal);
				if (isNumber)
				{
					equalsZero = nomVal.IsEqualTo(0D, 1e-12);
					if (equalsZero && _UseSpecialExtensionRule) directionValue = "N";
				}
				else

				{
					// Nominal has an empty or invalid value
					if (_UseSpecialExtensionRule) directionValue = "N";
				}

				_Log.TraceFormat("Found .D characteristic {0}: String({1}), ToDouble({2}), DoubleValue({3}), ComparesToZero({4}), UseRule({5})", _CurrentMeasurementPoint.Name, field.Nominal.Value,
					isNumber, nomVal.ToString(CultureInfo.InvariantCulture), equalsZero, _UseSpecialExtensionRule);

			}

			// generate the full characteristic name
			GeneralToken<string> charName;
			// Without an open point, the characteristic is named by the direction alone and lives
			// on the current part. Otherwise the name is the point name plus the direction: point
			// P1 with mapped direction X gives P1.X.
			if (_CurrentMeasurementPoint == _CurrentPart)
			{
				charName = field.Extension.CreateWithNewValueFrom(directionValue);
				_ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Measurement coordinate '{field.Extension.Value}' does not belong to any measurement point", field.Extension.Line + 1);
			}
			else
			{
				charName = field.Extension.CreateWithNewValueFrom($"{_CurrentMeasurementPoint.Name}.{directionValue}");
			}

			// try to find an already existing characteristic
			if (_CurrentMeasurementPoint.TryGetChild(charName.Value, out var charItem))
			{
				// A duplicate is only logged; a new item is still built and added below.
				_ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Measurement coordinate '{_CurrentMeasurementPoint.Name}/{charName.Value}' is redefined", field.Extension.Line + 1);
			}

			charItem = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, charName);

			var nominal = field.Nominal;
			var upperTol = field.UpperTolerance;
			var lowerTol = field.LowerTolerance;
			charItem.AddEntityRole("FeatureCharacteristic");

			// IsValue filters out placeholders: empty, whitespace or dash-only strings such as ---
			// are not stored.
			if (IsValue(nominal.GetValue())) charItem.AttributeTemplates.Replace(HolosEvlelixParser.CharNominalValue, nominal);

			if (IsValue(upperTol.GetValue())) charItem.AttributeTemplates.Replace(HolosEvlelixParser.CharUpperAllowance, upperTol);

			if (IsValue(lowerTol.GetValue())) charItem.AttributeTemplates.Replace(HolosEvlelixParser.CharLowerAllowance, lowerTol);

			// Limits add the signed allowances to the nominal, so nominal 10 with lower -0.1 and
			// upper 0.2 gives 9.9 and 10.2. Each limit is stored only when the helper yields a
			// non-empty string.
			IPositionalString lowerLimit = ImportParserHelper.PositionalStringDecimalOperation(nominal, lowerTol, (x, y) => x + y);
			IPositionalString upperLimit = ImportParserHelper.PositionalStringDecimalOperation(nominal, upperTol, (x, y) => x + y);

			if (!string.IsNullOrEmpty(lowerLimit.GetValue())) charItem.AttributeTemplates.Replace(HolosEvlelixParser.CharLowerLimitValue, lowerLimit);

			if (!string.IsNullOrEmpty(upperLimit.GetValue())) charItem.AttributeTemplates.Replace(HolosEvlelixParser.CharUpperLimitValue, upperLimit);
			// Positions use the raw extension, before direction mapping, and are stored on the
			// measurement point, not on the characteristic; a later x coordinate on the same point
			// overwrites an earlier one.
			if (IsValue(field.Nominal.Value))
			{
				// set x y and z positions
				var value = field.Extension.Value;
				if (value.Equals("x", StringComparison.OrdinalIgnoreCase))
					_CurrentMeasurementPoint.AttributeTemplates.Replace(HolosEvlelixParser.CharXPosition, field.Nominal);
				else if (value.Equals("y", StringComparison.OrdinalIgnoreCase))
					_CurrentMeasurementPoint.AttributeTemplates.Replace(HolosEvlelixParser.CharYPosition, field.Nominal);
				else if (value.Equals("z", StringComparison.OrdinalIgnoreCase))
					_CurrentMeasurementPoint.AttributeTemplates.Replace(HolosEvlelixParser.CharZPosition, field.Nominal);
			}

			_CurrentMeasurementPoint.AddChild(charItem);

			// Deviation and actual follow the same placeholder rule as the tolerances.
			var measValue = new MeasurementValueTreeItem();
			if (IsValue(field.Deviation.Value)) measValue.AttributeTemplates.Replace(HolosEvlelixParser.ValDeviation, field.Deviation);
			if (IsValue(field.Actual.Value)) measValue.AttributeTemplates.Replace(HolosEvlelixParser.ValActual, field.Actual);

			// get an existing measurement for the current part or create an new one
			var measurement = _CurrentPart.GetMeasurements().FirstOrDefault();
			if (measurement == null)
			{
				measurement = new MeasurementTreeItem();
				_CurrentPart.AddMeasurement(measurement);
			}

			// add the current measurement value to the measurement
			measurement.MeasurementValues[charItem] = measValue;
		}



		/// <summary>
		/// Returns true when the trimmed string has any character other than a dash: -0.5 and 12
		/// qualify, but - and --- do not.
		/// </summary>
		private static bool IsValue(string value)
		{
			if (string.IsNullOrEmpty(value)) return false;

			string cleanVal = value.Trim();
			for (var i = 0; i < cleanVal.Length; i++)
			{
				var c = cleanVal[i];
				if (c != '-') return true;
			}

			return false;
		}


		public void Visit(MeasurementPointField field)
		{

			if (_SkipToNextSeparator) return;

			// An unnamed point sets the skip flag, so the coordinates that follow it are dropped
			// until the next separator.
			if (string.IsNullOrEmpty(field.Name.Value))
			{
				_ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"Measurement point cannot have empty name", field.Name.Line + 1);
				_SkipToNextSeparator = true;
				return;
			}

			var name = field.Name;
			// A repeated point name reuses the existing item and appends the new file positions to
			// it and to its BaseName, so coordinates from both occurrences end up under one point.
			if (!_CurrentPart.TryGetChild(field.Name.Value, out var measurementPointItem))
			{
				measurementPointItem = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, name);
				measurementPointItem.AddEntityRole("Feature");
				measurementPointItem.AttributeTemplates.Replace(HolosEvlelixParser.CharBaseName, name);
				_CurrentPart.AddChild(measurementPointItem);
			}
			else
			{
				measurementPointItem.FilePositionInfos.AddRange(name.GetAbsoluteFilePositions());
				measurementPointItem.AttributeTemplates.AppendFilePositions(HolosEvlelixParser.CharBaseName, name.GetAbsoluteFilePositions());
			}
			// Following coordinates attach here until a separator or a part label resets the
			// cursor.
			_CurrentMeasurementPoint = measurementPointItem;
		}



		public void Visit(PartLabelField field)
		{

			// Empty labels change nothing. Each non-empty label overwrites LabelName on the root.
			// With parts per label, the label selects or creates a part directly below the root,
			// and both cursors move to it.
			if (!string.IsNullOrEmpty(field.PartName.Value))
			{
				var labelName = field.PartName;
				_RootPart.AttributeTemplates.Replace(HolosEvlelixParser.PartLabelName, labelName);
				if (_CreatePartsPerLabel)
				{
					if (!_RootPart.TryGetChild(labelName.GetValue(), out var newPart))
					{
						newPart = new InspectionPlanTreeItem(InspectionPlanItemType.Part, labelName);
						_RootPart.AddChild(newPart);
					}
					else
					{
						newPart.FilePositionInfos.AddRange(labelName.GetAbsoluteFilePositions());
					}
					_CurrentPart = newPart;
					_CurrentMeasurementPoint = newPart;
				}
			}
		}



		public void Visit(SeparatorField field)
		{
			// Ends a block: the current point is closed, and both the skip flag and the section
			// name are cleared.
			_CurrentMeasurementPoint = _CurrentPart;
			_SkipToNextSeparator = false;
			_SectionName = null;
		}



		public void Visit(ErrorField field)
		{
			// Line and row are passed shifted by one.
			_ImportLog.AppendStandardFormatedLogItem(LogState.Warning, string.Format(field.Message), field.Line + 1, field.Row + 1);
		}



		public void Visit(SectionNameField field)
		{
			// The section name stays in force for the coordinates that follow until a separator
			// clears it.
			_SectionName = field.Value.Value;
		}
	}
}

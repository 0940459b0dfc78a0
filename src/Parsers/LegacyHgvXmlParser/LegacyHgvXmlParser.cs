/*
 * Turns one legacy HGV XML input into an inspection plan tree with measurements. DoParse requires
 * exactly one source, reads it into parsed measurements with LegacyHgvXmlReader and builds a root
 * part named after the file. LegacyHgvXmlSynthesis then adds one measurement per parsed entry,
 * copying its header attributes (with MEASDATE and MEASTIME normalized) and building
 * characteristic nodes, sub-characteristic nodes and one value per sub-characteristic.
 * Characteristic nodes are looked up by name under the one root part, so all measurements share
 * them and later measurements overwrite their attribute templates. FinishParsing then runs
 * template mapping, empty-value cleanup, the mandatory-field check and path rules, in that order,
 * all driven by LegacyHgvXmlParserOptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.LegacyHgvXmlParser.Reader;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.LegacyHgvXmlParser
{
	#region LegacyHgvXmlParser

	public class LegacyHgvXmlParser : TreeImportParserBase
	{
		#region constructors

		/// <summary>
		/// Single-source constructor; a null options argument falls back to default options, and
		/// the custom extension mapping is captured here, so assigning a new
		/// LegacyHgvXmlParserOptions later does not change which mapping GetExtensionName uses.
		/// </summary>
		public LegacyHgvXmlParser( IInputSource inputSource, Configuration referenceConfiguration, CatalogCollection referenceCatalogs,
			LegacyHgvXmlParserOptions options = null )
			: base( inputSource, referenceConfiguration, referenceCatalogs )
		{
			LegacyHgvXmlParserOptions = options ?? new LegacyHgvXmlParserOptions();
			_CustomExtensionMapping = LegacyHgvXmlParserOptions.LegacyHgvXmlFragment.CustomExtensionMapping;
		}

		/// <summary>
		/// Accepts a list of sources only for the base class; DoParse still throws unless exactly
		/// one source is passed.
		/// </summary>
		public LegacyHgvXmlParser( IReadOnlyList<IInputSource> inputSources, Configuration referenceConfiguration, CatalogCollection referenceCatalogs,
			LegacyHgvXmlParserOptions options = null )
			: base( inputSources, referenceConfiguration, referenceCatalogs )
		{
			LegacyHgvXmlParserOptions = options ?? new LegacyHgvXmlParserOptions();
			_CustomExtensionMapping = LegacyHgvXmlParserOptions.LegacyHgvXmlFragment.CustomExtensionMapping;

		}

		#endregion constructors

		#region fields, properties and constants

		#region Constants

		/// <summary>
		/// The two entity roles this parser assigns: "Feature" to top-level characteristics in
		/// CreateAndAddCharacteristic and "FeatureCharacteristic" to their children in
		/// CreateSubCharacteristic.
		/// </summary>
		public static string[] SupportedEntityRoles { get; } =
		{
			"Feature",
			"FeatureCharacteristic"
		};

		/// <summary>
		/// Measurement attribute names offered as mapping suggestions; Date, RawDate, DateFormat,
		/// Time, RawTime and TimeFormat are the ones HeaderVariablesSynthesis writes itself from
		/// MEASDATE and MEASTIME.
		/// </summary>
		public static string[] SupportedMeasurementAttributes { get; } =
		{
			Model,
			BuildLevel,
			ProductionNum,
			Date,
			RawDate,
			DateFormat,
			Time,
			RawTime,
			TimeFormat
		};

		/// <summary>
		/// Characteristic attribute names offered as mapping suggestions; DEV, NOM and ACT are also
		/// the three values CheckConsistencyOfSubCharacteristic compares.
		/// </summary>
		public static string[] SupportedCharacteristicAttributes { get; } =
		{
			DeviationValue,
			NominalValue,
			ActualValue,
			UpperLimitValue,
			LowerLimitValue,
			LowerControlValue,
			UpperControlValue,
			ChildName,
			XPositionAttribute,
			YPositionAttribute,
			ZPositionAttribute
		};

		public static string[] SupportedCommonCharacteristicAndMeasurementAttributes { get; } =
		{
			SensorName,
			MeasStrategy,
			MeasStatus
		};

		public const string Model = "MODEL";

		public const string BuildLevel = "BLDLEV";

		public const string ProductionNum = "PRODNUM1";

		public const string Date = "Date";

		public const string Time = "Time";

		public const string RawDate = "RawDate";

		public const string RawTime = "RawTime";

		public const string DateFormat = "DateFormat";

		public const string TimeFormat = "TimeFormat";

		public const string DeviationValue = "DEV";

		public const string NominalValue = "NOM";

		public const string ActualValue = "ACT";

		public const string UpperLimitValue = "US";

		public const string LowerLimitValue = "LS";

		public const string UpperControlValue = "UR";

		public const string LowerControlValue = "LR";

		public const string ChildName = "ChildName";

		public const string XPositionAttribute = "XPosition";

		public const string YPositionAttribute = "YPosition";

		public const string ZPositionAttribute = "ZPosition";

		public const string SensorName = "SENSORNAME";

		public const string MeasStrategy = "MEASSTRATEGY";

		public const string MeasStatus = "MEASSTATUS";

		/// <summary>
		/// Output pattern for converted dates: four-digit year, month and day joined by hyphens,
		/// independent of the source format.
		/// </summary>
		private const string MeasDateDestinationFormat = "yyyy-MM-dd";

		private const string MeasTimeDestinationFormat = "HH:mm:ss";

		/// <summary>
		/// Expression text that refers to the normalized Date and Time attributes, not to RawDate
		/// or RawTime.
		/// </summary>
		public const string MeasurementDate =
			"${ Combine( DateTime(Date), DateTime(Time) ) }";

		/// <summary>
		/// SysExp forms of DEV, NOM and ACT, precomputed so GetCultureOfAttributeMapping can find
		/// the user's mapping entry for each and read its culture.
		/// </summary>
		private static readonly string DeviationValueSysExpr = ImportParserHelper.SysExp( DeviationValue );
		private static readonly string NominalValueSysExpr = ImportParserHelper.SysExp( NominalValue );
		private static readonly string ActualValueSysExpr = ImportParserHelper.SysExp( ActualValue );

		#endregion Constants

		/// <summary>
		/// Maps raw sub-characteristic names to replacement names; looked up in GetExtensionName
		/// before any parent prefix is added.
		/// </summary>
		private readonly InsertionOrderedDictionary<string, string> _CustomExtensionMapping;

		/// <summary>
		/// Builds a new set on every read from the SysExp form of every supported attribute; the
		/// set drops any duplicates across the three lists.
		/// </summary>
		public static HashSet<string> SuggestedMappingValues
		{
			get
			{
				HashSet<string> suggestedMappingNames = new HashSet<string>();
				foreach( string attribute in SupportedMeasurementAttributes )
				{
					suggestedMappingNames.Add( ImportParserHelper.SysExp( attribute ) );
				}
				foreach( string attribute in SupportedCharacteristicAttributes )
				{
					suggestedMappingNames.Add( ImportParserHelper.SysExp( attribute ) );
				}
				foreach( string attribute in SupportedCommonCharacteristicAndMeasurementAttributes )
				{
					suggestedMappingNames.Add( ImportParserHelper.SysExp( attribute ) );
				}
				return suggestedMappingNames;
			}
		}

		public LegacyHgvXmlParserOptions LegacyHgvXmlParserOptions { get; set; }

		/// <summary>
		/// These option shortcuts read the current options object on each access, unlike the
		/// extension mapping captured in the constructor.
		/// </summary>
		private bool ErrorOnConvertOfMeasurementDate =>
			LegacyHgvXmlParserOptions.LegacyHgvXmlFragment.ErrorOnConvertOfMeasurementDate;

		private bool ErrorOnConvertOfMeasurementTime =>
			LegacyHgvXmlParserOptions.LegacyHgvXmlFragment.ErrorOnConvertOfMeasurementTime;

		private bool IgnoreCharacteristicsWithoutFeatureCharacteristics =>
			LegacyHgvXmlParserOptions.LegacyHgvXmlFragment.IgnoreCharacteristicsWithoutFeatureCharacteristics;

		#endregion fields, properties and constants

		#region methods

		/// <summary>
		/// The steps run in a fixed order: mapping fills templates, cleanup removes empty
		/// measurement values (keeping zeros), the mandatory check reports missing fields, and path
		/// rules run last because they may return a different root, which is written back into the
		/// result.
		/// </summary>
		private void FinishParsing( IImportContext context, TreeDataImage result, InspectionPlanTreeItem rootPart, ImportLog importLog )
		{
			//Mapping
			TemplateAttributeMapper mapper = new TemplateAttributeMapper( result,
				LegacyHgvXmlParserOptions.MappingFragment.Mappings, ReferenceConfiguration,
				ReferenceCatalogs, LegacyHgvXmlParserOptions.MappingFragment.Automap, CultureInfo.InvariantCulture, importLog );
			mapper.Run();

			//Clean Measurements
			TreeCleaner.RemoveEmptyMeasurementValues( rootPart, removeZeroValues: false );
			//Check mandatory fields
			MandatoryFieldsHandler mandatoryFieldsHandler = new MandatoryFieldsHandler( LegacyHgvXmlParserOptions.MandatoryFieldFragment.MandatoryFields,
				result.InspectionPlanTreeRoot, CultureInfo.InvariantCulture, importLog );
			mandatoryFieldsHandler.CheckMandatoryFields();
			//Path Rules
			PathRuleHandler pathRuleHandler = new PathRuleHandler( context.GetTargetPath(), PathRuleFragmentHelper.GetParentPartPolicy( LegacyHgvXmlParserOptions.PathRuleFragment ),
				LegacyHgvXmlParserOptions.PathRuleFragment.Rules, LegacyHgvXmlParserOptions.PathRuleFragment.MoveRootCharacteristics, CultureInfo.InvariantCulture, importLog );
			result.InspectionPlanTreeRoot = pathRuleHandler.ApplyPathRules( result.InspectionPlanTreeRoot );
		}

		/// <summary>
		/// Every parsed measurement becomes its own measurement on the same root part; header
		/// attributes are written before DataSynthesis builds the characteristic nodes and values.
		/// </summary>
		private void LegacyHgvXmlSynthesis( List<LegacyHgvXmlMeasurement> parsedMeasurements, InspectionPlanTreeItem rootPart, ImportLog importLog )
		{
			foreach( LegacyHgvXmlMeasurement parsedMeasurement in parsedMeasurements )
			{
				MeasurementTreeItem measurementTreeItem = new MeasurementTreeItem();
				rootPart.AddMeasurement( measurementTreeItem );
				HeaderVariablesSynthesis( parsedMeasurement, measurementTreeItem, importLog );
				DataSynthesis( parsedMeasurement.Characteristics, rootPart, measurementTreeItem, importLog );
			}
		}

		/// <summary>
		/// Copies header attributes onto the measurement, skipping null-free but blank values;
		/// MEASDATE and MEASTIME each produce four entries: converted value, raw value, source
		/// format and the original key.
		/// </summary>
		private void HeaderVariablesSynthesis( LegacyHgvXmlMeasurement parsedMeasurement,
			MeasurementTreeItem measurementTreeItem, ImportLog log )
		{
			foreach( KeyValuePair<string, GeneralToken<string>> keyValue in parsedMeasurement.Attributes )
			{
				GeneralToken<string> value = keyValue.Value;
				if( string.IsNullOrWhiteSpace( value.Value ) )
				{
					continue;
				}

				string attributeName = keyValue.Key;
				switch( attributeName )
				{
					case "MEASDATE":
						{
							GeneralToken<string> convertedValue = TryFormatMeasDate( value, parsedMeasurement.MeasurementDateFormat, log );
							// Even if parsing the format fails with an error, we keep the value to the field,
							// so we enforce compatibility
							measurementTreeItem.AttributeTemplates.Replace( Date, convertedValue );
							// The raw text and its format are stored alongside the converted
							// value, so the original input is still available when conversion
							// fails and the converted entry is null.
							measurementTreeItem.AttributeTemplates.Replace( RawDate, value );
							measurementTreeItem.AttributeTemplates.Replace( DateFormat, parsedMeasurement.MeasurementDateFormat );
							measurementTreeItem.AttributeTemplates.Replace( attributeName, value );
							break;
						}
					case "MEASTIME":
						{
							GeneralToken<string> convertedValue = TryFormatMeasTime( value, parsedMeasurement.MeasurementTimeFormat, log );
							// Even if parsing the format fails with an error, we keep the value to the field,
							// so we enforce compatibility
							measurementTreeItem.AttributeTemplates.Replace( Time, convertedValue );
							measurementTreeItem.AttributeTemplates.Replace( RawTime, value );
							measurementTreeItem.AttributeTemplates.Replace( TimeFormat, parsedMeasurement.MeasurementTimeFormat );
							measurementTreeItem.AttributeTemplates.Replace( attributeName, value );
							break;
						}
					default:
						{
							measurementTreeItem.AttributeTemplates.Replace( attributeName, value );
							break;
						}
				}
			}

			// Characteristic attributes are also copied onto the measurement; because Replace
			// overwrites, a key present in several characteristics ends with the last one's value
			// and can overwrite a header attribute of the same name.
			foreach( LegacyHgvXmlCharacteristic characteristic in parsedMeasurement.Characteristics )
			{
				foreach( KeyValuePair<string, GeneralToken<string>> keyValue in characteristic.Attributes )
				{
					measurementTreeItem.AttributeTemplates.Replace( keyValue.Key, keyValue.Value );
				}
			}
		}

		/// <summary>
		/// Builds or reuses one node per top-level characteristic and one child node per child
		/// characteristic, adding a value for each child to the given measurement.
		/// </summary>
		private void DataSynthesis( List<LegacyHgvXmlCharacteristic> characteristics, InspectionPlanTreeItem rootPart,
			MeasurementTreeItem measurement, ImportLog log )
		{
			foreach( LegacyHgvXmlCharacteristic mainCharacteristic in characteristics )
			{
				string characteristicName = mainCharacteristic.Name;

				// With this option a characteristic without children produces no node at all, so
				// it gets no value either.
				if( IgnoreCharacteristicsWithoutFeatureCharacteristics && !mainCharacteristic.ChildCharacteristics.Any() )
				{
					continue;
				}

				// Reuses an existing node of the same name, so the same characteristic across
				// measurements maps to one node; its templates are overwritten by each measurement
				// in turn.
				InspectionPlanTreeItem characteristicNode = CreateAndAddCharacteristic( rootPart, characteristicName );
				CreateAttributeTemplates( characteristicNode, mainCharacteristic.Attributes );
				foreach( LegacyHgvXmlCharacteristic childCharacteristic in mainCharacteristic.ChildCharacteristics )
				{
					InspectionPlanTreeItem subCharacteristicNode = CreateSubCharacteristic( childCharacteristic, characteristicName, characteristicNode );
					// The check reads the child's templates just filled from this measurement's
					// data, so it validates the current measurement's DEV, NOM and ACT.
					if( LegacyHgvXmlParserOptions.LegacyHgvXmlFragment.CheckConsistencyOfSubCharacteristic )
					{
						CheckConsistencyOfSubCharacteristic( subCharacteristicNode.Name, subCharacteristicNode.AttributeTemplates, log );
					}

					characteristicNode.AddChild( subCharacteristicNode );
					CreateAndAddEmptyMeasurementValue( subCharacteristicNode, measurement, childCharacteristic.Attributes );
				}
			}
		}

		/// <summary>
		/// Returns the existing child of that name if there is one; only a newly created node gets
		/// the "Feature" role and is attached to the root.
		/// </summary>
		private static InspectionPlanTreeItem CreateAndAddCharacteristic( InspectionPlanTreeItem rootPart, string name )
		{
			if( rootPart.TryGetChild( name, out InspectionPlanTreeItem characteristicNode ) )
			{
				return characteristicNode;
			}

			characteristicNode = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, name, null );
			characteristicNode.AddEntityRole( "Feature" );
			rootPart.AddChild( characteristicNode );
			return characteristicNode;
		}

		/// <summary>
		/// The name is mapped first and then prefixed: child "A" with no mapping under parent
		/// "Hole1" becomes "Hole1.A" when PrependParentCharacteristicNameOnChildren is set, so
		/// mapping keys must be raw child names.
		/// </summary>
		private InspectionPlanTreeItem CreateSubCharacteristic( LegacyHgvXmlCharacteristic characteristic, string parentName,
			InspectionPlanTreeItem characteristicNode )
		{
			var name = characteristic.Name;
			name = GetExtensionName( name );
			if( LegacyHgvXmlParserOptions.LegacyHgvXmlFragment.PrependParentCharacteristicNameOnChildren )
			{
				name = $"{parentName}.{name}";
			}

			// Lookup uses the final name, so two raw names mapped to the same replacement share
			// one node.
			if( !characteristicNode.TryGetChild( name, out InspectionPlanTreeItem subCharacteristicNode ) )
			{
				subCharacteristicNode = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, name, null ) { Name = name };
				subCharacteristicNode.AddEntityRole( "FeatureCharacteristic" );
			}

			CreateAttributeTemplates( subCharacteristicNode, characteristic.Attributes );
			return subCharacteristicNode;
		}

		/// <summary>
		/// Names without an entry in the custom mapping pass through unchanged.
		/// </summary>
		private string GetExtensionName( string extension )
		{
			if( _CustomExtensionMapping.TryGetValue( extension, out var convertedExtension ) )
			{
				return convertedExtension;
			}

			return extension;
		}

		/// <summary>
		/// Replace overwrites existing keys, so repeated calls leave the values of the last call.
		/// </summary>
		private void CreateAttributeTemplates( InspectionPlanTreeItem node,
			Dictionary<string, GeneralToken<string>> attributes )
		{
			foreach( KeyValuePair<string, GeneralToken<string>> attribute in attributes )
			{
				node.AttributeTemplates.Replace( attribute.Key, attribute.Value );
			}
		}

		private void CreateAndAddEmptyMeasurementValue( InspectionPlanTreeItem node, MeasurementTreeItem measurement, Dictionary<string, GeneralToken<string>> attributes )
		{
			// A measurement gets at most one value per node, so a repeated sub-characteristic name
			// keeps its first value instead of throwing on a duplicate key.
			if( measurement.MeasurementValues.ContainsKey( node ) )
			{
				return;
			}

			// The value holds this measurement's attributes (ACT, DEV, ...): the shared
			// characteristic node holds those of the last measurement only.
			MeasurementValueTreeItem measurementValueTreeItem = new MeasurementValueTreeItem();
			foreach( KeyValuePair<string, GeneralToken<string>> attribute in attributes )
			{
				measurementValueTreeItem.AttributeTemplates.Replace( attribute.Key, attribute.Value );
			}
			measurement.MeasurementValues.Add( node, measurementValueTreeItem );
		}

		#region Date and Time

		/// <summary>
		/// Converts a time by turning the source format into a .NET pattern: "hh:MM:SS" becomes
		/// "HH:mm:SS", then "HH:mm:ss", and escaping gives "HH\:mm\:ss"; a match is rewritten as
		/// hours, minutes and seconds separated by colons.
		/// </summary>
		private GeneralToken<string> TryFormatMeasTime( GeneralToken<string> toConvert,
			GeneralToken<string> formatString, ImportLog log )
		{
			Dictionary<char, char> conversionDictionary = new Dictionary<char, char>()
			{
				{ 'h', 'H' },
				{ 'M', 'm' },
				{ 'S', 's' }
			};

			string normalizedFormat = ReplaceForEachWith( formatString.Value, conversionDictionary );
			normalizedFormat = AddEscaping( normalizedFormat, new List<char>() { 'H', 'm', 's' } );
			if( DateTime.TryParseExact( toConvert.Value, normalizedFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date ) )
			{
				string value = date.ToString( MeasTimeDestinationFormat );
				return new ValueOnlyGeneralToken<string>( value );
			}
			// On failure the method returns null whether or not the option is set; the option only
			// controls whether an error is logged.
			if( ErrorOnConvertOfMeasurementTime )
			{
				log.AppendStandardFormatedLogItem( LogState.Error, "Cannot convert measurement time: " + toConvert.Value );
			}
			return null;
		}

		/// <summary>
		/// Same scheme as TryFormatMeasTime for dates: "YYYY/MM/DD" becomes "yyyy/MM/dd" and then
		/// "yyyy\/MM\/dd", and a match is rewritten with MeasDateDestinationFormat.
		/// </summary>
		private GeneralToken<string> TryFormatMeasDate( GeneralToken<string> toConvert,
			GeneralToken<string> formatString, ImportLog log )
		{
			Dictionary<char, char> conversionDictionary = new Dictionary<char, char>()
			{
				{ 'Y', 'y' },
				{ 'm', 'M' },
				{ 'D', 'd' },
			};

			string normalizedFormat = ReplaceForEachWith( formatString.Value, conversionDictionary );
			normalizedFormat = AddEscaping( normalizedFormat, new List<char>() { 'y', 'M', 'd' } );
			if( DateTime.TryParseExact( toConvert.Value, normalizedFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date ) )
			{
				string value = date.ToString( MeasDateDestinationFormat );
				return new ValueOnlyGeneralToken<string>( value );
			}
			if( ErrorOnConvertOfMeasurementDate )
			{
				log.AppendStandardFormatedLogItem( LogState.Error, "Cannot convert measurement date: " + toConvert.Value );
			}

			return null;
		}

		#endregion Date and Time

		/// <summary>
		/// Warns when DEV differs from ACT minus NOM; for ACT 10.5 and NOM 10.0, DEV 0.5 passes and
		/// DEV 0.4 is logged, with the comparison made by IsEqualTo with tolerance 1e-12.
		/// </summary>
		private void CheckConsistencyOfSubCharacteristic( string characteristicName, AttributeTemplates attributeTemplates, ImportLog log )
		{
			// A sub-characteristic lacking any of the three values is skipped silently; only
			// values that exist but do not parse produce a warning.
			if( !TryGetValueFromAttributeTemplates( DeviationValue, attributeTemplates, out IPositionalString deviationToken ) )
			{
				return;
			}

			if( !TryGetValueFromAttributeTemplates( NominalValue, attributeTemplates, out IPositionalString nominalToken ) )
			{
				return;
			}

			if( !TryGetValueFromAttributeTemplates( ActualValue, attributeTemplates, out IPositionalString actualToken ) )
			{
				return;
			}

			// Each value is parsed with the culture of its own mapping entry, so DEV, NOM and ACT
			// may use different decimal separators.
			IFormatProvider deviationCulture = GetCultureOfAttributeMapping( DeviationValueSysExpr );
			IFormatProvider nominalCulture = GetCultureOfAttributeMapping( NominalValueSysExpr );
			IFormatProvider actualCulture = GetCultureOfAttributeMapping( ActualValueSysExpr );

			if( !double.TryParse( deviationToken.GetValue(), NumberStyles.Float, deviationCulture, out double deviationValue ) )
			{
				log.AppendStandardFormatedLogItem( LogState.Warning,
					"Cannot convert (" + deviationToken.GetValue() + ") for mapping 'DEV' and culture '" + deviationCulture + "'." );
				return;
			}

			if( !double.TryParse( nominalToken.GetValue(), NumberStyles.Float, nominalCulture, out double nominalValue ) )
			{
				log.AppendStandardFormatedLogItem( LogState.Warning,
					"Cannot convert (" + nominalToken.GetValue() + ") for mapping 'NOM' and culture '" + nominalCulture + "'." );
				return;
			}

			if( !double.TryParse( actualToken.GetValue(), NumberStyles.Float, actualCulture, out double actualValue ) )
			{
				log.AppendStandardFormatedLogItem( LogState.Warning,
					"Cannot convert (" + actualToken.GetValue() + ") for mapping 'ACT' and culture '" + actualCulture + "'." );
				return;
			}

			if( !deviationValue.IsEqualTo( actualValue - nominalValue, 1e-12 ) )
			{
				log.AppendStandardFormatedLogItem( LogState.Warning,
					"Constistency error on sub characteristic '" + characteristicName + "': actual (" + actualValue +
					") - nomial (" + nominalValue + ") != deviation (" + deviationValue + ")!" );
			}
		}

		/// <summary>
		/// Returns only the first token of the template; further tokens are ignored.
		/// </summary>
		private bool TryGetValueFromAttributeTemplates( string templateName, AttributeTemplates templates, out IPositionalString value )
		{
			value = null;
			if( !templates.GetValue( templateName, out IList<IPositionalString> tokens ) )
			{
				return false;
			}

			value = tokens.FirstOrDefault();
			// Empty values are not stored at all so it is not expected to have templates without any values
			return ( value != null );
		}

		/// <summary>
		/// Uses the first mapping entry whose expression equals the given SysExp form; without such
		/// an entry or without a culture on it, the invariant culture is used.
		/// </summary>
		private IFormatProvider GetCultureOfAttributeMapping( string mappingName )
		{
			MappingEntry entry =
				LegacyHgvXmlParserOptions.MappingFragment.Mappings.FirstOrDefault( mappingEntry =>
					!mappingEntry.Value.Expr.IsNullOrEmpty() && mappingEntry.Value.Expr.Equals( mappingName ) );

			IFormatProvider cultureInfo = CultureInfo.InvariantCulture;
			if( entry != null && entry.Value.CultureIdent != null && entry.Value.CultureIdent.CultureInfo != null )
			{
				cultureInfo = entry.Value.CultureIdent.CultureInfo;
			}

			return cultureInfo;
		}

		/// <summary>
		/// Replaces characters pair by pair; the pairs used in this class never feed into each
		/// other, so their order does not change the result.
		/// </summary>
		private string ReplaceForEachWith( string toReplace, Dictionary<char, char> dict )
		{
			var replacedStr = toReplace;
			foreach( var keyValue in dict )
			{
				replacedStr = replacedStr.Replace( keyValue.Key, keyValue.Value );
			}
			return replacedStr;
		}

		/// <summary>
		/// Prefixes every character not in toIgnore with a backslash, letters included, so only the
		/// listed pattern letters keep their format meaning and everything else is matched
		/// literally.
		/// </summary>
		private static string AddEscaping( string toManipulate, IReadOnlyCollection<char> toIgnore )
		{
			StringBuilder builder = new StringBuilder();
			foreach( var c in toManipulate )
			{
				if( !toIgnore.Contains( c ) )
				{
					// Add escaping because the .NET format adds special meaning to single characters
					builder.Append( "\\" );
				}

				builder.Append( c );
			}
			return builder.ToString();
		}

		#region parsing

		/// <summary>
		/// Builds the whole result for one source: read, create the root part, synthesize
		/// measurements, add file properties and global variables, then post-process in
		/// FinishParsing.
		/// </summary>
		protected override TreeDataImage DoParse( IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false,
			INotifier notifier = null )
		{
			// A null log is replaced so the rest of the method can always log.
			importLog = importLog ?? new ImportLog( ImportLogType.Legacy );
			if( sources.Count != 1 )
			{
				throw new ArgumentException( "There must be exactly one source!", nameof( sources ) );
			}

			TreeDataImage importData = new TreeDataImage();
			IInputSource source = sources.First();
			var legacyReader = new LegacyHgvXmlReader();
			// The reader may return null; the root part is still created and post-processing still
			// runs, giving a tree without measurements.
			List<LegacyHgvXmlMeasurement> parsedMeasurements = legacyReader.ReadXmlDocument( source, importLog );

			// The root part is named after the source file without its extension.
			InspectionPlanTreeItem rootPart = new InspectionPlanTreeItem( InspectionPlanItemType.Part, Path.GetFileNameWithoutExtension( source.GetSourceFullName() ), null );

			if( parsedMeasurements != null )
			{
				// An empty list only adds a warning; synthesis still runs and simply adds nothing.
				if( parsedMeasurements.Count == 0 )
				{
					importLog.AppendStandardFormatedLogItem( LogState.Warning, "The xml file contains no characteristic attributes or measured values." );
				}
				LegacyHgvXmlSynthesis( parsedMeasurements, rootPart, importLog );
			}

			// Post Processing Step
			AttributeTemplateHelper.AddFileProperties( rootPart, source );
			AttributeTemplateHelper.AddGlobalVariables( rootPart, context.GetGlobalVariables() );

			importData.InspectionPlanTreeRoot = rootPart;

			FinishParsing( context, importData, rootPart, importLog );
			return importData;
		}

		#endregion parsing

		#endregion methods
	}

	#endregion LegacyHgvXmlParser
}

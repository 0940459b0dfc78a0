/*
 * Builds an inspection plan tree and one measurement from parsed Holos statements, which are
 * passed one at a time to ProcessStatement and dispatched to the Visit overloads. Header
 * statements set attributes on the root part. Measuring process statements remember names that are
 * stamped onto later measurement points. Data statements become characteristics under the root,
 * read as nominals or actuals according to ArgumentMode. Each data statement's id selects
 * definition blocks, which slice its arguments onto the point or onto tolerance
 * sub-characteristics. Process statements and ArgumentMode therefore affect only the data
 * statements that follow them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Definitions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Statements;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos
{
	public class TreeBuilder : IHolosAsciiStatementVisitor
	{
		#region Properties

		/// <summary>
		/// Statement ids of measuring process statements: Visit routes 300 to the process and 301
		/// to the sub-process.
		/// </summary>
		private const int MeasuringProcess = 300;
		private const string MeasuringProcessVarName = "MeasuringProcess";
		private const int MeasuringSubProcess = 301;
		private const string MeasuringSubProcessVarName = "MeasuringSubProcess";

		private readonly HolosAsciiFragment m_ImportConfiguration;
		private readonly ImportLog m_ImportLog;
		/// <summary>
		/// Maps each configured tolerance type to the statement ids for which it is skipped. A null
		/// set means it is skipped for every statement id.
		/// </summary>
		private readonly Dictionary<EnumHolosTolerances, HashSet<UInt16>> m_IgnoredTolerancesDictionary;
		/// <summary>
		/// Set by measuring process statements and never cleared, so each value applies to every
		/// later data statement until another process statement replaces it.
		/// </summary>
		private GeneralToken<string> m_CurrentMeasuringProcess;
		private GeneralToken<string> m_CurrentMeasuringSubProcess;

		public InspectionPlanTreeItem RootPart { get; private set; }

		/// <summary>
		/// Created lazily by the first actual block and shared by all later actual data, so every
		/// actual statement feeds the same measurement under RootPart.
		/// </summary>
		private MeasurementTreeItem Measurement { get; set; }

		/// <summary>
		/// NominalData routes data statements to nominal processing, and any other value routes
		/// them to actual processing.
		/// </summary>
		public HolosArgumentMode ArgumentMode { get; set; }

		#endregion
		#region Constructors

		public TreeBuilder( HolosAsciiFragment importConfiguration, ImportLog importLog = null )
		{
			// Without a caller-supplied log, warnings go to a log created here and held privately.
			if( importLog == null )
				importLog = new ImportLog( ImportLogType.Import, string.Empty, null );

			m_ImportConfiguration = importConfiguration;
			m_ImportLog = importLog;

			m_IgnoredTolerancesDictionary = new Dictionary<EnumHolosTolerances, HashSet<UInt16>>();

			foreach( var ignoredCharacteristic in importConfiguration.IgnoreCharacteristicsMapping )
			{
				// Keys that do not parse as a tolerance type are skipped silently. Two keys that
				// parse to the same type make Add throw.
				if( Enum.TryParse( ignoredCharacteristic.Key, out EnumHolosTolerances result ) == false )
					continue;

				// A null value list is kept as null, which IsIgnoredToleranceType reads as ignore
				// for all statements.
				HashSet<UInt16> statements = ignoredCharacteristic.Value != null ? new HashSet<UInt16>( ignoredCharacteristic.Value ) : null;

				m_IgnoredTolerancesDictionary.Add( result, statements );
			}

			RootPart = new InspectionPlanTreeItem( InspectionPlanItemType.Part, new BasicPositionalString( "Root" ) );
		}

		#endregion
		#region Methods

		/// <summary>
		/// Turns one data statement into nominal attributes. It finds or creates the measurement
		/// point under the root and stamps the current process names on it. It then splits the
		/// arguments across the definition blocks and finally derives missing limits from target
		/// and allowances. Unknown ids, empty names and wrong argument counts are logged as
		/// warnings, and the statement is dropped.
		/// </summary>
		private void ProcessNominalData( HolosAsciiDataStatement holosAsciiStatement )
		{
			if( HolosDefinitions.TryGetNominalDefinition(holosAsciiStatement.GetStatementId().Value, out List<HolosDefinitionBlock> holosDefinitionBlocks ) == false )
			{
				m_ImportLog.AppendStandardFormatedLogItem( LogState.Warning, $"Unsupported statement id {holosAsciiStatement.GetStatementId().Value}", holosAsciiStatement.GetStatementId().Line + 1 );
				return;
			}

			var measurementPointName = holosAsciiStatement.MeasurementPoint;

			if( string.IsNullOrEmpty( measurementPointName.GetValue() ) )
			{
				m_ImportLog.AppendStandardFormatedLogItem( LogState.Warning, $"Measurement points must have non empty name", holosAsciiStatement.MeasurementPoint.Line + 1 );
				return;
			}

			// A repeated point name merges into the existing characteristic and only adds this
			// statement's file positions.
			if( RootPart.TryGetChild( holosAsciiStatement.MeasurementPoint.Value, out InspectionPlanTreeItem measurementPoint ) )
			{
				measurementPoint.FilePositionInfos.AddRange( measurementPointName.GetAbsoluteFilePositions() );
			}
			else
			{
				measurementPoint = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, measurementPointName );
				measurementPoint.AttributeTemplates.Initialize( "BaseName", measurementPointName );
				measurementPoint.AddEntityRole( "Feature" );
				RootPart.AddChild( measurementPoint );
			}

			if( m_CurrentMeasuringProcess != null )
				measurementPoint.AttributeTemplates.Replace( MeasuringProcessVarName, m_CurrentMeasuringProcess );

			if( m_CurrentMeasuringSubProcess != null )
				measurementPoint.AttributeTemplates.Replace( MeasuringSubProcessVarName, m_CurrentMeasuringSubProcess );

			// A statement may carry nominals only, or nominals plus tolerances. Example: blocks of
			// 3 elements with 2 tolerances and 1 element with 0 tolerances accept 4 or 6
			// arguments, and with 6 the tolerance arguments are read too.
			var nominalCountContainingTol = holosDefinitionBlocks.Sum( def => def.NumberOfElements + def.NumberOfTolerances );
			var nominalCountNonTolContaining = holosDefinitionBlocks.Sum( def => def.NumberOfElements );
			bool createMatchingSubchars = nominalCountContainingTol == holosAsciiStatement.StatementArguments.Count;

			if( holosAsciiStatement.StatementArguments.Count != nominalCountContainingTol && holosAsciiStatement.StatementArguments.Count != nominalCountNonTolContaining )
			{
				m_ImportLog.AppendStandardFormatedLogItem( LogState.Warning, $"Unexpected argument count for measurement point '{measurementPointName.GetValue()}': expected {nominalCountNonTolContaining} or {nominalCountContainingTol} but found {holosAsciiStatement.StatementArguments.Count}", holosAsciiStatement.MeasurementPoint.Line + 1 );
				return;
			}

			// Walks the arguments in block order. With 6 arguments in the example above, block one
			// takes indices 0 to 2 as elements and 3 to 4 as tolerances, and block two takes index
			// 5.
			int argsIndexer = 0;

			foreach( var holosDefinitionBlock in holosDefinitionBlocks )
			{
				// args length can vary per statement based on how the header (holosDefinitionBlocks) is defined.

				// try to get all args based on header information:
				var argumentsForCurrent = new List<GeneralToken<string>>();
				// Block values are part of the args: nom values
				for( int k = 0; k < holosDefinitionBlock.NumberOfElements; k++ )
				{
					argumentsForCurrent.Add( holosAsciiStatement.StatementArguments[ argsIndexer ] );
					argsIndexer++;
				}

				// Without tolerance arguments each per-block list is shorter. Definitions whose
				// ElementIndex lies beyond it find no value and are skipped in
				// ProcessNominalBlock.
				if( createMatchingSubchars )
				{
					// Subchar values are part of the args: tolerance values
					for( int k = 0; k < holosDefinitionBlock.NumberOfTolerances; k++ )
					{
						argumentsForCurrent.Add( holosAsciiStatement.StatementArguments[ argsIndexer ] );
						argsIndexer++;
					}
				}

				ProcessNominalBlock( measurementPoint, holosDefinitionBlock, argumentsForCurrent, holosAsciiStatement.GetStatementId().Value );
			}

			// Sub-characteristics with a target and an allowance but no explicit limit get limit =
			// target + allowance. For example, target 10.0 with lower allowance -0.1 gives 9.9.
			// Only the first value of each attribute is used, and the point itself is not checked.
			foreach( var child in measurementPoint.GetChildren() )
			{
				if( child.AttributeTemplates.Contains( "LowerLimitValue" ) == false && child.AttributeTemplates.GetValue( "LowerAllowance", out IList<IPositionalString> lowerAllowance ) && child.AttributeTemplates.GetValue( "TargetValue", out IList<IPositionalString> target ) )
				{
					IPositionalString lowerLimit = ImportParserHelper.PositionalStringDecimalOperation( target.First(), lowerAllowance.First(), ( decimal x, decimal y ) => x + y );
					child.AttributeTemplates.Initialize( "LowerLimitValue", lowerLimit );
				}
				
				if( child.AttributeTemplates.Contains( "UpperLimitValue" ) == false && child.AttributeTemplates.GetValue( "UpperAllowance", out IList<IPositionalString> upperAllowance ) && child.AttributeTemplates.GetValue( "TargetValue", out target ) )
				{
					IPositionalString upperLimit = ImportParserHelper.PositionalStringDecimalOperation( target.First(), upperAllowance.First(), ( decimal x, decimal y ) => x + y );
					child.AttributeTemplates.Initialize( "UpperLimitValue", upperLimit );
				}

			}

		}

		/// <summary>
		/// True when the tolerance type is configured as ignored, either for all statements (null
		/// set) or for this statement id.
		/// </summary>
		private bool IsIgnoredToleranceType( EnumHolosTolerances toleranceType, UInt16 statementId )
		{
			if( m_IgnoredTolerancesDictionary.TryGetValue( toleranceType, out HashSet<UInt16> hashSetMatchStatements ) )
			{
				if( hashSetMatchStatements == null || hashSetMatchStatements.Contains( statementId ) )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Writes one block's definitions as attributes. A definition with a target tolerance
		/// writes to its sub-characteristic, which is created on first use or otherwise gets the
		/// point's file positions added. A definition without one writes to the measurement point.
		/// Ignored tolerances are skipped entirely.
		/// </summary>
		private void ProcessNominalBlock( InspectionPlanTreeItem measurementPoint, HolosDefinitionBlock holosDefinitionBlock, IList<GeneralToken<string>> blockValues, UInt16 statementId )
		{

			foreach( var block in holosDefinitionBlock.Definitions )
			{
				InspectionPlanTreeItem part = measurementPoint;

				if( block.TargetTolerance != null )
				{
					if( IsIgnoredToleranceType( block.TargetTolerance.Value, statementId ) )
						continue;

					string subCharName = GetSubCharName( measurementPoint.Name, block.TargetTolerance.Value, statementId );

					if( measurementPoint.TryGetChild( subCharName, out part ) == false )
					{
						part = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, new BasicPositionalString( subCharName, measurementPoint.FilePositionInfos ) );
						part.AddEntityRole( "FeatureCharacteristic" );
						part.AttributeTemplates.Initialize( "Extension", new BasicPositionalString( GetSubCharExtension( block.TargetTolerance.Value, statementId ) ) );
						measurementPoint.AddChild( part );
					}
					else
					{
						part.FilePositionInfos.AddRange( measurementPoint.FilePositionInfos );
					}
				}

				// A definition's fixed Content takes precedence over an argument. An ElementIndex
				// outside the block's values leaves nothing to write.
				GeneralToken<string> tokenContent = null;
				if( block.Content != null )
				{
					tokenContent = new ValueOnlyGeneralToken<string>( block.Content );
				}
				else if( block.ElementIndex < blockValues.Count )
				{
					tokenContent = blockValues[ (int)block.ElementIndex ];
				}

				if( tokenContent != null )
				{
					// The operator may transform the token or return null, and null leaves the
					// attribute unchanged. Replace overwrites any value written by an earlier
					// statement.
					if( block.TokenOperator != null )
						tokenContent = block.TokenOperator.Call( tokenContent );

					if( tokenContent != null )
					{
						part.AttributeTemplates.Replace( block.VariableName, tokenContent );
					}
				}
			}
		}

		/// <summary>
		/// Actual-value counterpart of ProcessNominalData. The argument count must equal the sum of
		/// elements exactly, and values go into the shared Measurement keyed by characteristic.
		/// Missing actual or deviation values are then derived from the nominal target.
		/// </summary>
		private void ProcessActualData( HolosAsciiDataStatement holosAsciiStatement )
		{
			if( HolosDefinitions.TryGetActualDefinition( holosAsciiStatement.GetStatementId().Value, out List<HolosDefinitionBlock> holosDefinitionBlocks ) == false )
			{
				m_ImportLog.AppendStandardFormatedLogItem( LogState.Warning, $"Unsupported statement id {holosAsciiStatement.GetStatementId().Value}", holosAsciiStatement.GetStatementId().Line + 1 );
				return;
			}

			var measurementPointName = holosAsciiStatement.MeasurementPoint;

			if( string.IsNullOrEmpty( measurementPointName.GetValue() ) )
			{
				m_ImportLog.AppendStandardFormatedLogItem( LogState.Warning, $"Measurement points must have non empty name", holosAsciiStatement.MeasurementPoint.Line + 1 );
				return;
			}

			// Points with no earlier nominal statement are created here too, so actual-only data
			// still gets a characteristic.
			if( RootPart.TryGetChild( holosAsciiStatement.MeasurementPoint.Value, out InspectionPlanTreeItem measurementPoint ) == false )
			{
				measurementPoint = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, measurementPointName.GetValue() );
				measurementPoint.AttributeTemplates.Initialize( "BaseName", measurementPointName );
				measurementPoint.AddEntityRole( "Feature" );
				RootPart.AddChild( measurementPoint );
			}

			if( m_CurrentMeasuringProcess != null )
				measurementPoint.AttributeTemplates.Replace( MeasuringProcessVarName, m_CurrentMeasuringProcess );

			if( m_CurrentMeasuringSubProcess != null )
				measurementPoint.AttributeTemplates.Replace( MeasuringSubProcessVarName, m_CurrentMeasuringSubProcess );

			var actualCount = holosDefinitionBlocks.Sum( def => def.NumberOfElements );

			if( holosAsciiStatement.StatementArguments.Count != actualCount )
			{
				m_ImportLog.AppendStandardFormatedLogItem( LogState.Warning, $"Unexpected argument count for measurement point '{measurementPointName.GetValue()}': expected {actualCount} but found {holosAsciiStatement.StatementArguments.Count}", holosAsciiStatement.MeasurementPoint.Line + 1 );
				return;
			}

			int i = 0;
			foreach( var holosDefinitionBlock in holosDefinitionBlocks )
			{
				var arguments = new List<GeneralToken<string>>();
				for( int k = 0; k < holosDefinitionBlock.NumberOfElements; k++ )
				{
					arguments.Add( holosAsciiStatement.StatementArguments[ i ] );
					i++;
				}

				ProcessActualBlock( measurementPoint, holosDefinitionBlock, arguments, holosAsciiStatement.GetStatementId().Value );
			}

			// For sub-characteristics that have a value: actual = target + deviation when only the
			// deviation is given (10.0 + 0.2 = 10.2), and deviation = actual - target when only
			// the actual is given. The target comes from nominal data, so without it nothing is
			// derived.
			foreach( var child in measurementPoint.GetChildren() )
			{
				if( Measurement != null && Measurement.MeasurementValues.TryGetValue( child, out MeasurementValueTreeItem value ) )
				{
					if( value.AttributeTemplates.Contains( "Actual" ) == false && value.AttributeTemplates.GetValue( "Deviation", out IList<IPositionalString> deviation ) && child.AttributeTemplates.GetValue( "TargetValue", out IList<IPositionalString> target ) )
					{
						IPositionalString calculatedActual = ImportParserHelper.PositionalStringDecimalOperation( target.First(), deviation.First(), (decimal x, decimal y) => x + y );
						value.AttributeTemplates.Initialize( "Actual", calculatedActual );
					}

					if( value.AttributeTemplates.Contains( "Deviation" ) == false && value.AttributeTemplates.GetValue( "Actual", out IList<IPositionalString> actual ) && child.AttributeTemplates.GetValue( "TargetValue", out target ) )
					{
						IPositionalString calculatedDeviation = ImportParserHelper.PositionalStringDecimalOperation( actual.First(), target.First(), (decimal x, decimal y) => x - y );
						value.AttributeTemplates.Initialize( "Deviation", calculatedDeviation );
					}
				}
			}

		}

		private void ProcessActualBlock( InspectionPlanTreeItem measurementPoint, HolosDefinitionBlock holosDefinitionBlock, IList<GeneralToken<string>> blockValues, UInt16 statementId )
		{
			// Declared outside the loop, so a definition without a target tolerance writes to the
			// sub-characteristic chosen by the previous definition, or to the point if none came
			// before. An ignored tolerance leaves the previous choice in place.
			InspectionPlanTreeItem currentCharacteristic = measurementPoint;
			foreach( var block in holosDefinitionBlock.Definitions )
			{
				if( block.TargetTolerance != null )
				{
					if( IsIgnoredToleranceType( block.TargetTolerance.Value, statementId ) )
						continue;

					string subCharName = GetSubCharName( measurementPoint.Name, block.TargetTolerance.Value, statementId );

					if( measurementPoint.TryGetChild( subCharName, out currentCharacteristic ) == false )
					{
						currentCharacteristic = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, subCharName );
						currentCharacteristic.AddEntityRole( "FeatureCharacteristic" );
						currentCharacteristic.AttributeTemplates.Initialize( "Extension", new BasicPositionalString( GetSubCharExtension( block.TargetTolerance.Value, statementId ) ) );
						measurementPoint.AddChild( currentCharacteristic );
					}
				}

				// The first actual block processed creates the measurement and attaches it to the
				// root.
				if( Measurement == null )
				{
					Measurement = new MeasurementTreeItem();
					RootPart.AddMeasurement( Measurement );
				}

				// Each characteristic has at most one value item per measurement, and later
				// statements overwrite attributes on that same item.
				if( Measurement.MeasurementValues.TryGetValue( currentCharacteristic, out MeasurementValueTreeItem item ) == false )
				{
					item = new MeasurementValueTreeItem();
					Measurement.MeasurementValues.Add( currentCharacteristic, item );
				}

				GeneralToken<string> tokenContent = null;
				if( block.Content != null )
				{
					tokenContent = new ValueOnlyGeneralToken<string>( block.Content );
				}
				else if( block.ElementIndex < blockValues.Count )
				{
					tokenContent = blockValues[ (int)block.ElementIndex ];
				}

				if( tokenContent != null )
				{
					if( block.TokenOperator != null )
						tokenContent = block.TokenOperator.Call( tokenContent );

					if( tokenContent != null )
					{
						item.AttributeTemplates.Replace( block.VariableName, tokenContent );
					}
				}
			}
		}

		/// <summary>
		/// Builds the name as the point name, a dot and the extension. Nominal and actual
		/// processing both use it to find existing sub-characteristics, so the same point and
		/// tolerance always map to one child.
		/// </summary>
		private string GetSubCharName( string name, EnumHolosTolerances targetTolerance, UInt16 statementId )
		{
			if( name == null )
				throw new ArgumentNullException( nameof( name ) );

			return string.Format( "{0}.{1}", name, GetSubCharExtension( targetTolerance, statementId ) );
		}

		private string GetSubCharExtension( EnumHolosTolerances targetTolerance, UInt16 statementId )
		{
			// A custom extension configured for this statement id and tolerance takes precedence
			// over the tolerance's default extension.
			if( HolosAsciiFragmentHelper.TryGetCustomExtensionMapping( m_ImportConfiguration, statementId, targetTolerance, out string extension ) == false )
			{
				extension = HolosDefinitions.GetToleranceExtension( targetTolerance );
			}

			return extension;
		}

		#endregion

		/// <summary>
		/// Entry point for each statement; Accept calls back into the matching Visit overload.
		/// </summary>
		public void ProcessStatement( IHolosAsciiStatement statement )
		{
			statement.Accept( this );
		}

		#region Visits

		public void Visit( HolosAsciiDataStatement holosAsciiStatement )
		{
			switch( ArgumentMode )
			{
				case HolosArgumentMode.NominalData:
					ProcessNominalData( holosAsciiStatement );
					break;
				default:
					ProcessActualData( holosAsciiStatement );
					break;
			}
		}

		/// <summary>
		/// Fixed aliases for known header ids. Unmapped ids of 500 and above get VAR names in Visit
		/// instead.
		/// </summary>
		readonly Dictionary<UInt16, string> m_HeaderIdDict = new Dictionary<UInt16, string>()
		{
			{401, "WNAME"},
			{402, "PARTNR"},
			{403, "ORDERNR"},
			{404, "COSTUMER"},
			{405, "USER"},
			{406, "REMARK"},
			{407, "DATE"},
			{408, "DRAWNO"},
			{409, "SERIAL"},
		};

		/// <summary>
		/// Stores each header under three keys: Header.&lt;id&gt; for the content,
		/// HeaderName.&lt;id&gt; for the name, and the name itself with whitespace runs turned into
		/// underscores, e.g. "Part No" becomes "Part_No". A later header with the same key
		/// overwrites the earlier one.
		/// </summary>
		public void Visit( HolosAsciiHeaderStatement holosAsciiStatement )
		{
			RootPart.AttributeTemplates.Replace( "Header." + holosAsciiStatement.GetStatementId().Value, holosAsciiStatement.VariableContent );
			RootPart.AttributeTemplates.Replace( "HeaderName." + holosAsciiStatement.GetStatementId().Value, holosAsciiStatement.VariableName );

			RootPart.AttributeTemplates.Replace( System.Text.RegularExpressions.Regex.Replace( holosAsciiStatement.VariableName.Value, @"\s+", "_" ), holosAsciiStatement.VariableContent );

			if( m_HeaderIdDict.TryGetValue( holosAsciiStatement.GetStatementId().Value, out string attName ) == false )
			{
				// Unmapped ids of 500 or more become VAR plus the offset, so 512 gives VAR12.
				// Unmapped ids below 500 get no alias.
				ushort statementId = holosAsciiStatement.GetStatementId().Value;
				if( statementId >= 500 )
				{
					statementId -= 500;
					attName = "VAR" + statementId.ToString( CultureInfo.InvariantCulture );
				}
			}

			if( attName != null )
			{
				RootPart.AttributeTemplates.Replace( attName, holosAsciiStatement.VariableContent );
			}
		}

		/// <summary>
		/// Remembers the name for the data statements that follow; other ids change nothing.
		/// </summary>
		public void Visit( HolosAsciiMeasuringProcessStatement holosAsciiStatement )
		{
			switch( holosAsciiStatement.GetStatementId().Value )
			{
				case MeasuringProcess:
					m_CurrentMeasuringProcess = holosAsciiStatement.Name;
					break;
				case MeasuringSubProcess:
					m_CurrentMeasuringSubProcess = holosAsciiStatement.Name;
					break;
			}
		}

		/// <summary>
		/// Comments add nothing to the tree.
		/// </summary>
		public void Visit( HolosAsciiCommentStatement holosAsciiStatement )
		{
		}

		#endregion
	}
}

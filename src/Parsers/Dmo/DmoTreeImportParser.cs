/*
 * Turns one or more DMO input sources into a single inspection plan tree image. The constructor
 * reads the options once into regex lists and lookup tables. DoParse then creates a fresh
 * DmoEngine and DmoTreeBuilder for each source, joins them through engine events, feeds lexed
 * statements into the engine and finishes the builder. PrepareDataImage runs attribute mapping,
 * the mandatory field check, an optional PID lookup and the path rules on each tree, and
 * MergeImages folds the results into the first image. _ImportLog is assigned in DoParse and read
 * by the later steps, so they depend on DoParse having run first.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TreeMerging;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
	using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
	using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
	using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
	using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions;
	using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Engine;
	using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer;
	using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.TreeBuilder;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
	using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
	using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
	using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
	using Zenlelio.WELVIREL.PiWeb.Common.Strings;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;

	public sealed class DmoTreeImportParser : TreeImportParserBase
	{
		/// <summary>
		/// Attribute and value identifiers. Only the ones listed in
		/// SupportedTemplateAttributeIdentifiers feed SuggestedMappingValues; ValDeviationEvlelix,
		/// ValDeviationSYRIRO, CharZero and the Meta constants are not in that list.
		/// </summary>
		public const string ValDeviation					= "Deviation";
		public const string ValDeviationEvlelix                      = "EvlelixDeviation";
		public const string ValDeviationSYRIRO                      = "SYRIRODeviation";
		public const string ValActual						= "Actual";
		public const string PartPartName					= "PartName";
		public const string CharBaseName					= "BaseName";
		public const string CharCalculationRule				= "CalculationRule";
		public const string CharTargetValue					= "TargetValue";
		public const string CharActualValue					= "FeatureActual";
		public const string CharZero						= "Zero";
		public const string CharLowerAllowance				= "LowerAllowance";
		public const string CharUpperAllowance				= "UpperAllowance";
		public const string CharLowerLimitType				= "LowerLimitType";
		public const string CharUpperLimitType				= "UpperLimitType";
		public const string CharLowerLimitValue				= "LowerLimitValue";
		public const string CharUpperLimitValue				= "UpperLimitValue";
		public const string CharFeatureType					= "CharFeatureType";
		public const string CharXDirection					= "XDirection";
		public const string CharYDirection					= "YDirection";
		public const string CharZDirection					= "ZDirection";
		public const string CharXPosition					= "XPosition";
		public const string CharYPosition					= "YPosition";
		public const string CharZPosition					= "ZPosition";
		public const string CharXDirectionActual			= "XDirectionActual";
		public const string CharYDirectionActual			= "YDirectionActual";
		public const string CharZDirectionActual			= "ZDirectionActual";
		public const string CharXPositionActual				= "XPositionActual";
		public const string CharYPositionActual				= "YPositionActual";
		public const string CharZPositionActual				= "ZPositionActual";
		public const string CharDiameter					= "Diameter";
		public const string CharDiameterActual				= "DiameterActual";
		public const string CharLength						= "Length";
		public const string CharLengthActual				= "LengthActual";
		public const string CharLength2						= "Length2";
		public const string CharLength2Actual				= "Length2Actual";
		public const string CharRemark						= "Remark";
		public const string CharDirection					= "Direction";
		public const string CharExtension					= "Extension";
		public const string CharSourceCharacteristics       = "SourceCharacteristics";
		public const string CharText1                       = "Text1";
		public const string CharText2                       = "Text2";
		public const string CharText3                       = "Text3";
		public const string CharAngle                       = "Angle";
		public const string CharAngleActual                 = "AngleActual";
		public const string CharMeasurementRegion           = "MeasurementRegion";
		public const string CharMeasurementCategory         = "MeasurementCategory";
		public const string PartCoordinateSystem			= "CoordinateSystem";
		public const string MeasDate						= "DATE";
		public const string MeasTime						= "TIME";
		public const string MetaProfsDeviationComparison	= "PROFSDeviationComparison";
		public const string TolID                           = "TolID";
		public const    string MetaTargetValueSource         = "#TargetValueSource";
		public const    string MetaFeatureActualSource       = "#FeatureActualSource";

		public static readonly string[] SupportedEntityRoles = { "Group", "Feature", "FeatureCharacteristic" };

		public static readonly string[] SupportedTemplateAttributeIdentifiers = new string[] {
				ValDeviation,
				ValActual,
				PartPartName,
				PartCoordinateSystem,
				CharBaseName,
				CharFeatureType,
				CharCalculationRule,
				CharTargetValue,
				CharActualValue,
				CharLowerAllowance,
				CharUpperAllowance,
				CharLowerLimitType,
				CharUpperLimitType,
				CharLowerLimitValue,
				CharUpperLimitValue,
				CharXDirection,
				CharYDirection,
				CharZDirection,
				CharXPosition,
				CharYPosition,
				CharZPosition,
				CharXDirectionActual,
				CharYDirectionActual,
				CharZDirectionActual,
				CharXPositionActual,
				CharYPositionActual,
				CharZPositionActual,
				CharAngle,
				CharAngleActual,
				CharDiameter,
				CharDiameterActual,
				CharLength,
				CharLengthActual,
				CharLength2,
				CharLength2Actual,
				CharRemark,
				CharDirection,
				CharExtension,
				CharSourceCharacteristics,
				CharText1,
				CharText2,
				CharText3,
				CharMeasurementRegion,
				CharMeasurementCategory,
				MeasDate,
				MeasTime,
                TolID
		};

		/// <summary>
		/// Each read builds a new set, so a caller can change the result without affecting later
		/// reads. The HashSet drops any identifier that appears both as a template attribute and as
		/// a file property.
		/// </summary>
		public static HashSet<string> SuggestedMappingValues
		{
			get
			{
				var suggestedStrings = new HashSet<string>();

				foreach ( var item in SupportedTemplateAttributeIdentifiers )
				{
					suggestedStrings.Add( ImportParserHelper.SysExp( item ) );
				}

				foreach ( var item in Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.AttributeTemplateHelper.FileProperties )
				{
					suggestedStrings.Add( ImportParserHelper.SysExp( item ) );
				}

				// Doubled braces in an interpolated string with no holes are escapes, so this adds
				// the literal text ${ Combine( DATE, TIME ) }.
				suggestedStrings.Add( $"${{ Combine( DATE, TIME ) }}" );

				// These Match expressions are added as fixed literal text, in the same escaped
				// form as the Combine entry.
				suggestedStrings.Add( $"${{ Match(\"OP(*)\") }}" );
				suggestedStrings.Add( $"${{ Match(\"PS(TEILID)\") }}" );
				suggestedStrings.Add( $"${{ Match(\"PN(*)\") }}" );
				suggestedStrings.Add( $"${{ Match(\"DI(CR)\" ) }}" );
				suggestedStrings.Add( $"${{ Match(\"PN(MODUL)\") }}" );

				return suggestedStrings;
			}
		}

		/// <summary>
		/// One wildcard regex for each allowed coordinate system pattern. Every new engine copies
		/// this list.
		/// </summary>
		readonly List<Regex> _AllowedList = new List<Regex>();
		/// <summary>
		/// Each entry holds a filter regex that decides whether a coordinate system name matches, a
		/// capture regex built from the same key, and the replacement text used to rewrite the
		/// name.
		/// </summary>
		readonly List<Tuple<Regex, Regex, string>> _RenameList = new List<Tuple<Regex, Regex, string>>();
		/// <summary>
		/// Keyed by tolerance type. Mapping keys that do not parse as EnumDmoTolerances never reach
		/// this table.
		/// </summary>
		readonly Dictionary<EnumDmoTolerances, string> _CustomExtensions = new Dictionary<EnumDmoTolerances, string>();
		readonly Dictionary<string, string> _ExtFromTolExtensions = new Dictionary<string, string>();
		readonly HashSet<EnumDmoTolerances> _IgnoreToleranceTypes = new HashSet<EnumDmoTolerances>();
		readonly DatabaseConnection _DatabaseConnection;
		readonly IQualityDatabaseFactory _QualityDatabaseFactory;
		/// <summary>
		/// Set on each DoParse call; ProcessStatements and PrepareDataImage read it.
		/// </summary>
		ImportLog _ImportLog;


		public DmoTreeImportParser( IReadOnlyList<IInputSource> inputSources,
									Configuration referenceConfiguration,
									CatalogCollection referenceCatalogs,
									DatabaseConnection databaseConnection,
									IQualityDatabaseFactory qualityDatabaseFactory,
									DmoParserOptions options = null )
			: base( inputSources, referenceConfiguration, referenceCatalogs )
		{
			// An empty source list fails here, before any options are read.
			if ( inputSources.Count < 1 )
			{
				throw new InvalidOperationException( "The dmo parser requires at least one input source." );
			}

			_DatabaseConnection = databaseConnection;
			// The factory is required, but databaseConnection is not checked here. It is only used
			// when PID search is enabled.
			_QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException( nameof( qualityDatabaseFactory ) );

			DmoParserOptions = options ?? new DmoParserOptions();
			if ( DmoParserOptions.DmoFragment.CoordinateSystemsAllowedSet != null )
			{
				foreach ( var item in DmoParserOptions.DmoFragment.CoordinateSystemsAllowedSet )
				{
					_AllowedList.Add( RegExTools.WildcardToRegex( item, true ) );
				}
			}

			if ( DmoParserOptions.DmoFragment.CoordinateSystemsMapping != null )
			{
				foreach ( KeyValuePair<string, string> mapping in DmoParserOptions.DmoFragment.CoordinateSystemsMapping )
				{
					var rxPattern = RegExTools.ExtendedWildcardToRegexPattern( mapping.Key, true );
					var rxReplacement = RegExTools.WildcardToReplacementPattern( mapping.Value );

					// A mapping whose key and value differ in wildcard count is dropped without a
					// log entry.
					if ( RegExTools.WildcardCountValid( rxPattern, rxReplacement ) )
					{
						var rxFilter = RegExTools.WildcardToRegex( mapping.Key, true );
						_RenameList.Add( Tuple.Create( rxFilter, new Regex( rxPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant ), rxReplacement ) );
					}
				}
			}

			if ( DmoParserOptions.DmoFragment.IgnoreToleranceTypes != null )
			{
				foreach ( string toleranceLabel in DmoParserOptions.DmoFragment.IgnoreToleranceTypes )
				{
					// Enum.TryParse without ignoreCase is case-sensitive and also accepts numeric
					// strings. Labels that fail to parse are skipped silently.
					if ( Enum.TryParse( toleranceLabel, out EnumDmoTolerances toleranceType ) )
					{
						_IgnoreToleranceTypes.Add( toleranceType );
					}
				}
			}

			if ( DmoParserOptions.DmoFragment.FDExtFromTolMapping != null )
			{
				foreach ( KeyValuePair<string, string> mapping in DmoParserOptions.DmoFragment.FDExtFromTolMapping )
				{
					_ExtFromTolExtensions.Add( mapping.Key, mapping.Value );
				}
			}

			if ( DmoParserOptions.DmoFragment.CustomExtensionMapping != null )
			{
				foreach ( KeyValuePair<string, string> mapping in DmoParserOptions.DmoFragment.CustomExtensionMapping )
				{
					if ( Enum.TryParse( mapping.Key, out EnumDmoTolerances ct ) )
					{
						// Dictionary.Add throws if two keys parse to the same tolerance type, for
						// example a name and its numeric value.
						_CustomExtensions.Add( ct, mapping.Value );
					}
				}
			}
		}

		DmoParserOptions DmoParserOptions { get; }


		/// <summary>
		/// Each source gets its own builder, engine and token provider, so no parse state carries
		/// over between files. Only the per-source images are combined at the end.
		/// </summary>
		protected override TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, INotifier notifier = null )
		{
			_ImportLog = importLog ?? throw new ArgumentNullException( nameof( importLog ) );
			// A missing CancelEventArgs is replaced so that later code can read e.Cancel without a
			// null check.
			e = e ?? new CancelEventArgs();

			var treeDataImages = new List<TreeDataImage>();
			bool firstIteration = true;
			foreach ( var src in sources )
			{
				// Only return highlight information for the first input source since we're showing them in a text editor
				var tokenProvider = firstIteration ? CreateTokenProvider( generateHighlightInformation ) : CreateTokenProvider( false );
				var builder = SetupTreeBuilder();
				builder.ImportLog = importLog;
				// Used when the input names no part. This is null if the source name gives no
				// usable file name.
				builder.DefaultPartName = GetValidPartName( src.GetSourceFullName() );
				var engine = SetupDmoEngine();
				engine.ImportLog = importLog;

				// These handlers must be attached before ProcessStatements runs. Otherwise the
				// engine raises its output, header and file name events with nobody listening, and
				// the builder stays empty.
				engine.OutputScopeFinished += ( _, args ) => builder.AddDmoOutput( args.DmoOutput );
				engine.HeaderCleared += ( _, args ) => builder.ClearHeader( args.Name );
				engine.HeaderDeclared += ( _, args ) => builder.AddHeader( args.Name, args.Value );
				engine.FileNameDeclared += ( _, args ) => builder.SetRootName( args.FileName );

				ProcessStatements( src, engine, tokenProvider, e );
				// Dependent attributes are filled in before unmeasured characteristics are
				// removed, so the removal sees the completed data.
				builder.SupplementDependantAttributes();
				if ( !DmoParserOptions.ExtendedFragment.CreateMissingCharacteristics )
				{
					builder.RemoveUnmeasuredCharacteristics();
				}

				tokenProvider.ClearInternStringCache();
				firstIteration = false;
				// A cancel that stopped ProcessStatements early still produces an image here. That
				// image holds whatever was built before the cancel and still passes through
				// mapping and path rules.
				treeDataImages.Add( PrepareDataImage( builder, src, context.GetGlobalVariables(), context.GetTargetPath(), e ) );
			}

			return MergeImages( treeDataImages );
		}

		/// <summary>
		/// Merges into the first image in place. For example, with three images, images[1] and then
		/// images[2] are merged into images[0], and images[0] is returned. An empty list gives a
		/// new empty image.
		/// </summary>
		TreeDataImage MergeImages( List<TreeDataImage> images )
		{
			if ( images.Count == 0 )
			{
				// no files to process, return empty tree.
				return new TreeDataImage();
			}

			var resultImage = images[ 0 ];
			for ( int i = 1; i < images.Count; ++i )
			{
				TreeMerger.MergeImages( resultImage, images[ i ] );
			}

			return resultImage;
		}

		DmoTreeBuilder SetupTreeBuilder()
		{
			// Copies the option values onto a new builder. The builder reads them during the
			// parse, so they must be set before any statement is executed.
			var builder = new DmoTreeBuilder
			{
				UseOutfilNames = DmoParserOptions.DmoFragment.OutfilOutputNaming,
				HierarchicalDimensionNames = DmoParserOptions.ExtendedFragment.PrependParentCharacteristicNameOnChildren
			};

			builder.ImportCalculatedAttributes = DmoParserOptions.DmoFragment.ImportCalculated;
			builder.FunctionalDimensionNameFromTolerance = DmoParserOptions.DmoFragment.FDNameFromTol;
			builder.SeparateTolerances = DmoParserOptions.DmoFragment.SeparateTolerances;
			builder.FunctionalDimensionExtensionFromTolerance = DmoParserOptions.DmoFragment.FDExtFromTol;
			builder.AproximateFunctionalDimensionAttributes = DmoParserOptions.DmoFragment.ApproxFunctions;
			builder.CoordinateSystemsAreParts = DmoParserOptions.DmoFragment.CoordinateSystemsAsParts;
			builder.IdaMeasurementRegionsAreCharacteristics = DmoParserOptions.DmoFragment.EvaluateIdaMeasurementRegions;
			builder.Dialect = DmoParserOptions.DmoFragment.GetDmoDialect();
			builder.UseDeviationConsistencyCheck = DmoParserOptions.DmoFragment.UseDeviationConsistencyCheck;
			builder.UseToleranceForConsistencyCheck = DmoParserOptions.DmoFragment.UseToleranceForConsistencyCheck;
			builder.MaximumToleranceForConsistencyCheck = DmoParserOptions.DmoFragment.MaximumToleranceForConsistencyCheck;
			builder.MessageTypeForConsistencyCheck = DmoParserOptions.DmoFragment.MessageTypeForConsistencyCheck;
			builder.IgnoredToleranceTypes.UnionWith( _IgnoreToleranceTypes );

			// A null rule means measuring point names are left unchanged.
			builder.MeasuringPointRenameRule = DmoParserOptions.TruncationFragment.ApplyMpNameRule ? DmoParserOptions.TruncationFragment.MpNameRule : null;

			// The indexer assignment overwrites any entry the builder already has for the same
			// key, instead of throwing as Add would.
			_ExtFromTolExtensions.ToList().ForEach( x => builder.FunctionalDimensionNameFromToleranceMapping[ x.Key ] = x.Value );
			_CustomExtensions.ToList().ForEach( x => builder.CustomExtensions[ x.Key ] = x.Value );

			return builder;
		}

		DmoEngine SetupDmoEngine()
		{
			var engine = new DmoEngine
			{
				UseOutputScopes = DmoParserOptions.DmoFragment.UseOutputScoping,
				OutputScopeInheritance = DmoParserOptions.DmoFragment.UseScopeInheritance,
			};

			// The engine receives the regexes compiled once in the constructor, not the raw
			// wildcard strings.
			engine.AllowedCoordinateSystems.AddRange( _AllowedList );
			engine.IgnoreOutputLabels = DmoParserOptions.DmoFragment.IgnoreOutputLabels;
			engine.IgnoreOutputLabelsSet.UnionWith( DmoParserOptions.DmoFragment.IgnoreOutputLabelSet );
			engine.CoordinateSystemAliases.AddRange( _RenameList );

			engine.SetDefaultCoordinateSystemName( DmoParserOptions.DmoFragment.DefaultCoordinateSystemName );
			// The two IDA settings are set as a pair. When measurement regions are evaluated as
			// characteristics, the engine does not exclude them from outfil.
			engine.ExcludeIdaMeasurementRegionsFromOutfil = !DmoParserOptions.DmoFragment.EvaluateIdaMeasurementRegions;
			engine.DebugMode = DmoParserOptions.TracingEnabled;

			return engine;
		}

		/// <summary>
		/// The encoding comes from the options; the helper receives _ImportLog, so it must already
		/// be set. The lexer pulls whole statements from a line-wrapping reader until it returns
		/// null. Cancellation is checked before each statement is executed, so a statement already
		/// running always completes.
		/// </summary>
		void ProcessStatements( IInputSource source, DmoEngine dmoEngine, GeneralTokenProvider provider, CancelEventArgs e )
		{
			var encoding = DmoParserOptions.EncodingFragment.GetEncodingOrDefault( _ImportLog );

			using ( var stream = source.GetInputAsStream() )
			{
				using ( var streamReader = new StreamReader( stream, encoding ) )
				{
					// Disposing this reader, then the StreamReader, then the stream closes the
					// input in reverse order of opening.
					using ( var reader = new DmoLineWrappingTextStreamReader( streamReader, provider ) )
					{
						var dmoFragment = DmoParserOptions.DmoFragment;
						var lexer = new DmoStatementLexer(
							reader,
							dmoFragment.GetDmoDialect(),
							dmoFragment.GetUserHeaderSyntax(),
							dmoFragment.BravarexNonHeaderVariablesBeginnings,
							_ImportLog );
						var statement = lexer.GetNextStatement();
						// A null statement marks the end of input. An empty file therefore
						// executes nothing but still reaches InputFinished.
						while ( statement != null )
						{
							if ( e.Cancel )
							{
								break;
							}

							dmoEngine.ExecStatement( statement );

							statement = lexer.GetNextStatement();
						}
					}
				}
			}

			// Runs after the streams are closed and also after a cancel break. It is skipped only
			// if an exception leaves the method.
			dmoEngine.InputFinished();
		}

		/// <summary>
		/// For "C:\data\part1.dmo" this returns "part1". A name ending in a separator gives "", and
		/// a null name gives null from GetFileNameWithoutExtension; both return null. Any exception
		/// thrown by Path, such as one for invalid path characters, also gives null instead of
		/// failing the parse.
		/// </summary>
		static string GetValidPartName(string fileName)
		{
			try
			{
				var validPartName = Path.GetFileNameWithoutExtension( fileName );
				if ( string.IsNullOrEmpty( validPartName ) )
				{
					// the path was empty or only contained whitespaces
					return null;
				}

				return validPartName;
			}
			catch ( Exception )
			{
				return null;
			}
		}

		TreeDataImage PrepareDataImage(DmoTreeBuilder dmoTreeBuilder, IInputSource source, IReadOnlyDictionary<string, string> globalVariables, PathInformation importTargetPath, CancelEventArgs e)
		{
			var root = dmoTreeBuilder.GetRootPart();
			// File properties and global variables are added to the root before mapping runs, so
			// mapping expressions can refer to them.
			AttributeTemplateHelper.AddFileProperties( root, source );
			AttributeTemplateHelper.AddGlobalVariables( root, globalVariables );
			var image = new TreeDataImage { InspectionPlanTreeRoot = root };
			// Replaces the FilePath template attribute with the source's full name. No position is
			// attached to this value.
			image.InspectionPlanTreeRoot.AttributeTemplates.Replace( "FilePath", new BasicPositionalString( source.GetSourceFullName(), null ) );

			// Mapping uses the invariant culture, so number and date text is read the same way on
			// every machine.
			new TemplateAttributeMapper( image, DmoParserOptions.MappingFragment.Mappings, ReferenceConfiguration, ReferenceCatalogs, DmoParserOptions.MappingFragment.Automap, CultureInfo.InvariantCulture, _ImportLog ).Run( e );
			// The mandatory check runs after mapping, so values that mapping has filled in count
			// as present.
			new MandatoryFieldsHandler( DmoParserOptions.MandatoryFieldFragment.MandatoryFields, image.InspectionPlanTreeRoot, CultureInfo.InvariantCulture, _ImportLog ).CheckMandatoryFields();

			var pidPath = default( PathInformation );
			if ( DmoParserOptions.PidFragment.EnablePidSearch)
			{
				// A database connection is opened for each image and disposed as soon as the path
				// lookup returns. It is never opened when PID search is off.
				using ( var db = _QualityDatabaseFactory.CreateQualityDatabase( _DatabaseConnection, EmptyLoginRequestHandler.Instance ) )
				{
					pidPath = PidHandler.FindPath( image.InspectionPlanTreeRoot, db.DataServiceRest, DmoParserOptions.PidFragment, _ImportLog );
				}
			}

			// If PID search is off or finds no path, the import target path from the context is
			// used instead.
			var path = pidPath ?? importTargetPath;
			// The path rules return a root that replaces the current one, so the image must be
			// given that returned root.
			image.InspectionPlanTreeRoot = new PathRuleHandler(
					path,
					DmoParserOptions.PathRuleFragment.GetParentPartPolicy(),
					DmoParserOptions.PathRuleFragment.Rules,
					DmoParserOptions.PathRuleFragment.MoveRootCharacteristics,
					CultureInfo.InvariantCulture,
					_ImportLog
				).ApplyPathRules( image.InspectionPlanTreeRoot );

			return image;
		}
	}
}

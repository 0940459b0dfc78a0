/*
 * Imports one or more Solnedor CSV texts into an inspection plan. Each text goes through three
 * passes: it is split into trimmed fields per line, scanned once to collect tolerances, text
 * blocks, identifications, measuring strategies and header variables into the dialect parser, then
 * scanned again to parse feature lines into characteristics. The characteristics are not added to
 * the plan straight away; each feature line queues deferred actions under an integer priority.
 * ImportCsv runs these only after every text has been read, in ascending priority, so plain
 * characteristics exist before calculated ones and alignments. Characteristics that need mirroring
 * are cloned into negated right and left copies before they are added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DataService.Converters;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.RalvaLio;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.Evlelix;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.Lanromex;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	/// <summary>
	/// The instance keeps its dialect parser for its whole lifetime, so parser state such as
	/// Version or CurrentSet carries over from one imported text to the next.
	/// </summary>
	public class SolnedorCsvImporter
	{
		/// <summary>
		/// Numeric attribute keys this importer reads and writes on characteristics; each value is
		/// stored as a string.
		/// </summary>
		private static class AttributeKeys
		{
			public const ushort GeneralTolerance = 2004;
			public const ushort CharacteristicEvaluationPhase = 2006;
			public const ushort NominalValue = 2100;
			public const ushort CutOffValue = 2101;
			public const ushort GeneralToleranceLowerDeviation = 2110;
			public const ushort GeneralToleranceUpperDeviation = 2111;
			public const ushort CharacteristicLayoutType = 2298;
			public const ushort DirectionVectorAlignmentX = 2541;
			public const ushort NominalSystemAlignmentX = 2544;
			public const ushort NominalTextRightLeft = 2582;
			public const ushort MeasuringProgram = 13010;
			public const ushort IdentificationNumber = 13012;
			public const ushort ToleranceChainID = 13013;
		}

		/// <summary>
		/// See page 37 (Solnedor Datensatz-Schnittstelle V5.0) for valid features
		/// </summary>
		private static readonly HashSet<string> ValidSolnedorFeatures = new HashSet<string>( StringComparer.OrdinalIgnoreCase );

		/// <summary>
		/// Matches an optional tolerance chain, a left ID such as "B12.05" or "FM3.1", an optional
		/// second chain and an optional right ID, e.g. "KL1 B12.05 KL2 B12.06"; the whole text must
		/// match.
		/// </summary>
		private static readonly Regex FmkRegex = new Regex("^(?<ToleranceChainLeft>[A-Za-z0-9_/]+)?[ ]*(?<FMKLeft>[BF][M]?[0-9]+\\.[0-9]+)[ ]*(?<ToleranceChainRight>[A-Za-z0-9_/]+)?[ ]*(?<FMKRight>[BF][M]?[0-9]+\\.[0-9]+)?$");

		/// <summary>
		/// Feature keywords are compared case-insensitively, so a first field of "CIR" is accepted
		/// as "cir"; lines whose first field is not in this set are ignored by the main pass.
		/// </summary>
		static SolnedorCsvImporter()
		{
			ValidSolnedorFeatures.Add( "pt" );
			ValidSolnedorFeatures.Add( "pt-c" );
			ValidSolnedorFeatures.Add( "bpt" );
			ValidSolnedorFeatures.Add( "ln" );
			ValidSolnedorFeatures.Add( "cir" );
			ValidSolnedorFeatures.Add( "slt" );
			ValidSolnedorFeatures.Add( "pln" );
			ValidSolnedorFeatures.Add( "cyl" );
			ValidSolnedorFeatures.Add( "sph" );
			ValidSolnedorFeatures.Add( "con" );
			ValidSolnedorFeatures.Add( "set" );
			ValidSolnedorFeatures.Add( "hex" );
			ValidSolnedorFeatures.Add( "ell" );
			ValidSolnedorFeatures.Add( "udf" );
			ValidSolnedorFeatures.Add( "opr" );
			ValidSolnedorFeatures.Add( "adis" );
			ValidSolnedorFeatures.Add( "alg" );
		}

		/// <summary>
		/// Dialect-specific parser that also acts as shared state between the passes: ReadData sets
		/// its Version, ReadTolerances fills its lookup tables, and ReadFile sets CurrentSet and
		/// CurrentMeasurementProgram before it parses each line.
		/// </summary>
		private readonly SolnedorCsvParser _Parser;

		/// <summary>
		/// Any dialect value outside the three handled cases throws ArgumentOutOfRangeException, so
		/// a constructed importer always has a parser. Only the Evlelix parser receives the list of
		/// characteristic names that must not be mirrored.
		/// </summary>
		public SolnedorCsvImporter( SolnedorCsvImporterDialect dialect, bool mirrorSolnedorCharacteristics, string[] notMirrorableSolnedorChars )
		{
			switch (dialect)
			{
				case SolnedorCsvImporterDialect.Evlelix:
				{
					_Parser = new SolnedorCsvParserEvlelix( mirrorSolnedorCharacteristics, notMirrorableSolnedorChars );
					break;
				}
				case SolnedorCsvImporterDialect.RalvaLio:
				{
					_Parser = new SolnedorCsvParserRalvaLio( mirrorSolnedorCharacteristics );
					break;
				}
				case SolnedorCsvImporterDialect.Lanromex:
				{
					_Parser = new SolnedorCsvParserLanromex( mirrorSolnedorCharacteristics );
					break;
				}
				default:
					throw new ArgumentOutOfRangeException( nameof( dialect ), dialect, null );
			}
		}

		/// <summary>
		/// Returns one item per physical line, blank lines included, so list indices stay equal to
		/// zero-based line numbers; ReadTolerances relies on this for its header-line window and
		/// its text-block counts.
		/// </summary>
		private IList<SolnedorDataItem> ReadData( TextReader reader )
		{
			List<SolnedorDataItem> retDataItemList = new List<SolnedorDataItem>();

			string tmpLine = reader.ReadLine();
			while (tmpLine != null)
			{
				if (!string.IsNullOrEmpty( tmpLine ))
				{
					// Both comma and semicolon separate fields, and every field is trimmed; the
					// untrimmed line is kept as well for text blocks.
					string[] spl = tmpLine.Split( new[] {',', ';'} );
					for (int i = 0; i < spl.Length; ++i)
					{
						spl[i] = spl[i].Trim();
					}
					retDataItemList.Add( new SolnedorDataItem( tmpLine, spl ) );
					// A line such as "VER,5.0.1" is split again on dots too, giving
					// "VER","5","0","1" and so Version 5.0.1. Fewer than four parts leaves Version
					// unchanged, and a non-numeric part makes int.Parse throw, which is caught and
					// ignored.
					if (tmpLine.StartsWith( "VER,", StringComparison.OrdinalIgnoreCase ))
					{
						try
						{
							spl = tmpLine.Split( new[] {',', ';', '.'} );
							if (spl.Length >= 4)
							{
								_Parser.Version = new Version( int.Parse( spl[1] ), int.Parse( spl[2] ), int.Parse( spl[3] ) );
							}
						}
						catch (Exception)
						{
							// ignore
						}
					}
				}
				else
				{
					// Empty lines become items with no fields, so both passes skip them but still
					// count them.
					retDataItemList.Add( new SolnedorDataItem( tmpLine, new string[0] ) );
				}

				tmpLine = reader.ReadLine();
			}
			return retDataItemList;
		}

		/// <summary>
		/// Expects at least five fields: column 2 is the integer tolerance type, 3 the upper limit
		/// and 4 the lower limit, e.g. "tol,T1,1,0.1,-0.1" gives upper 0.1 and lower -0.1. A limit
		/// that does not parse as an invariant-culture number stays null.
		/// </summary>
		private static SolnedorTolerance ReadTolerance( string[] line )
		{
			double? upper = null;
			double? lower = null;

			double u;
			if (double.TryParse( line[3], NumberStyles.Float, CultureInfo.InvariantCulture, out u ))
			{
				upper = u;
			}
			double l;
			if (double.TryParse( line[4], NumberStyles.Float, CultureInfo.InvariantCulture, out l ))
			{
				lower = l;
			}

			// An empty or non-integer type column leaves the type as None; any integer is cast
			// without checking that it is a defined enum value.
			SolnedorToleranceType type = SolnedorToleranceType.None;
			if (!string.IsNullOrEmpty( line[2] ))
			{
				int t;
				if (int.TryParse( line[2], out t ))
				{
					type = (SolnedorToleranceType) t;
				}
			}

			// Column 7 equal to "1" marks a control item and column 5 holds the alignment name;
			// shorter lines fall back to false and an empty name.
			bool controlItem = line.Length >= 8 && line[7] == "1";
			string alignmentName = line.Length >= 6 ? line[5] : string.Empty;
			return new SolnedorTolerance( lower, upper ) {Type = type, ControlItem = controlItem, AlignmentName = alignmentName};
		}

		/// <summary>
		/// Every field from column 3 onward is taken as one member of the group, so a line with
		/// only three fields gives an empty group.
		/// </summary>
		private SolnedorTolerance ReadToleranceGroup( string[] line )
		{
			List<string> tols = new List<string>();
			for (int i = 3; i < line.Length; i++)
			{
				tols.Add( line[i] );
			}
			return new SolnedorToleranceGroup( tols.ToArray() );
		}

		/// <summary>
		/// Reads the characteristic identification from the fourth text line of a txt block; a
		/// block with fewer than four lines, or an empty fourth line, yields null.
		/// </summary>
		private static SolnedorCharacteristicIdentification ReadIdentification( string[] texts )
		{
			if (texts.Length > 3 && !string.IsNullOrEmpty( texts[3] ))
			{
				string value = texts[3];
				if (string.IsNullOrWhiteSpace( value ))
				{
					return null;
				}

				// The anchored pattern can match at most once, so a count other than one means the
				// text is not in this form and the FM: prefix is tried instead.
				MatchCollection matches = FmkRegex.Matches( value );

				if (matches.Count == 1)
				{
					GroupCollection groups = matches[0].Groups;

					if (groups["FMKLeft"].Length > 0)
					{
						string leftID = groups["FMKLeft"].Value;
						string rightID = null;

						if (groups["FMKRight"].Length > 0)
						{
							rightID = groups["FMKRight"].Value;
						}
						else
						{
							// Without an explicit right ID, the right one is derived from the left
							// by adding one to the part after the dot, keeping at least its digit
							// count: "B12.05" gives "B12.06" and "B1.9" gives "B1.10".
							int dot = leftID.IndexOf( '.' );
							if (dot > -1)
							{
								string suffix = leftID.Substring( dot + 1 );
								int suffixInteger = int.Parse( suffix ) + 1;
								rightID = leftID.Substring( 0, dot + 1) + suffixInteger.ToString( "D" + suffix.Length );
							}
						}

						// If only a left tolerance chain is present, the right chain reuses it;
						// without a left chain, both chains are null even if a right chain was
						// matched.
						if (groups["ToleranceChainLeft"].Length > 0)
						{
							string leftToleranceChain = groups["ToleranceChainLeft"].Value;
							string rightToleranceChain = leftToleranceChain;
							if (groups["ToleranceChainRight"].Length > 0)
							{
								rightToleranceChain = groups["ToleranceChainRight"].Value;
							}

							return new SolnedorCharacteristicIdentification( leftID, rightID, leftToleranceChain, rightToleranceChain );
						}

						return new SolnedorCharacteristicIdentification( leftID, rightID, null, null );
					}
				}
				else if (value.StartsWith( "FM:" ))
				{
					// A value such as "FM: AL12" gives ID "AL12"; its second character is swapped
					// between L and R in either case, so the right ID becomes "AR12". Any other
					// second character is kept as is, and left and right IDs are then equal.
					string id = value.Substring( 3 ).Trim();
					string baseSide = id.Substring( 1, 1 );
					if (string.Equals( baseSide, "L", StringComparison.OrdinalIgnoreCase ))
					{
						baseSide = "R";
					}
					else if (string.Equals( baseSide, "R", StringComparison.OrdinalIgnoreCase ))
					{
						baseSide = "L";
					}

					string rightID = id.Substring( 0, 1 ) + baseSide + id.Substring( 2 );
					return new SolnedorCharacteristicIdentification( id, rightID, null, null );
				}
			}
			return null;
		}

		/// <summary>
		/// Pre-pass over all lines that builds lookup tables keyed case-insensitively by the name
		/// in column 1; a later line with the same name replaces an earlier one.
		/// </summary>
		private void ReadTolerances( IList<SolnedorDataItem> data, Dictionary<string, string> variables )
		{
			Dictionary<string, SolnedorTolerance> tolerances = new Dictionary<string, SolnedorTolerance>( StringComparer.OrdinalIgnoreCase );
			Dictionary<string, string[]> texts = new Dictionary<string, string[]>( StringComparer.OrdinalIgnoreCase );
			Dictionary<string, SolnedorCharacteristicIdentification> ids = new Dictionary<string, SolnedorCharacteristicIdentification>( StringComparer.OrdinalIgnoreCase );
			Dictionary<string, string> measStrategies = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
			for (int i = 0; i < data.Count; i++)
			{
				string[] line = data[i].Split;
				if (line.Length != 0)
				{
					if (i >= 5 && i <= 10)
					{
						string s = line[0];
						int idx = s.IndexOf( ':' );
						if (idx > 0 && idx < s.Length - 1)
						{
							variables[s.Substring( 0, idx )] = s.Substring( idx + 1 );
						}
					}

					if (line[0].StartsWith( "tol", StringComparison.OrdinalIgnoreCase ))
					{
						tolerances[line[1]] = ReadTolerance( line );
					}
					else if (line[0].StartsWith( "tg", StringComparison.OrdinalIgnoreCase ))
					{
						tolerances[line[1]] = ReadToleranceGroup( line );
					}
					else if (line[0].StartsWith( "txt", StringComparison.OrdinalIgnoreCase ))
					{
						// Column 9 gives how many following lines belong to the text block, capped
						// at the lines left in the file. The loop index is moved past them so that
						// they are never read as records, and blank lines leave null entries.
						int textCount = Math.Min( int.Parse( line[9] ), data.Count - i - 1 );
						string[] txts = new string[textCount];
						for (int j = 0; j < txts.Length; j++)
						{
							i++;
							if (!string.IsNullOrEmpty( data[i].Complete ))
							{
								txts[j] = data[i].Complete.Trim();
							}
						}
						texts[line[1]] = txts;

						SolnedorCharacteristicIdentification id = ReadIdentification( txts );
						if (id != null)
						{
							ids[line[1]] = id;
						}
					}
					else if (line.Length >= 4 && line[0].StartsWith( "mst", StringComparison.OrdinalIgnoreCase ))
					{
						// A measuring strategy is stored only when the program field in column 3
						// is longer than four characters, and its first four characters are
						// dropped: "MP1_Front" becomes "Front".
						string name = line[1];
						string program = line[3];
						if (program.Length > 4)
						{
							program = program.Substring( 4 );
							measStrategies[name] = program;
						}
					}
				}

				// The parser receives the same dictionary instances that this loop fills, so it
				// sees every entry once the pass ends.
				_Parser.Identifications = ids;
				_Parser.Texts = texts;
				_Parser.Tolerances = tolerances;
				_Parser.MeasuringStrategies = measStrategies;
			}
		}

		/// <summary>
		/// Parses one text into deferred actions on the shared result; the characteristics
		/// themselves are added to the plan only when ImportCsv runs those actions.
		/// </summary>
		private void ReadFile( TextReader reader, SolnedorCsvImportResult result )
		{
			IList<SolnedorDataItem> data = ReadData( reader );

			var variables = new Dictionary<string, string>();
			// The tables and header variables must be complete before the main pass, since parsing
			// a characteristic can look up tolerances or texts defined further down the file.
			ReadTolerances( data, variables );

			// Set and measurement program are reset for each text, so a set opened at the end of
			// one file does not reach into the next.
			_Parser.CurrentSet = "";
			int currentSetCounter = -1;
			_Parser.CurrentMeasurementProgram = null;

			for (int i = 0; i <data.Count; ++i)
			{
				string[] line = data[i].Split;
				if (line.Length == 0)
				{
					continue;
				}

				List<InspectionPlanCharacteristic> currentCharacteristics = new List<InspectionPlanCharacteristic>();

				// "Inspectionplan: ABC" yields program "ABC"; the fixed-length cut assumes a colon
				// right after the keyword.
				if (line[0].StartsWith( "Inspectionplan", StringComparison.OrdinalIgnoreCase ))
				{
					_Parser.CurrentMeasurementProgram = line[0].Substring( "Inspectionplan:".Length ).Trim();
				}
				else if (ValidSolnedorFeatures.Contains( line[0] ))
				{
					try
					{
						if (line[0].Equals( "set", StringComparison.OrdinalIgnoreCase ))
						{
							// The counter returned by the parser gives how many following feature
							// lines belong to this set: with 2, the set line brings it to 1, the
							// next two features bring it to 0 and -1, and the set is then cleared.
							_Parser.CurrentSet = line[1];
							currentSetCounter = _Parser.GetCurrentSetCounter( line );
						}
						else if (line[0].Equals( "opr", StringComparison.OrdinalIgnoreCase ))
						{
							// An opr record is followed by its identification line, which is
							// consumed here so the main loop does not parse it again.
							string[] identLine = data[++i].Split;

							SolnedorCharacteristicIdentification identification = _Parser.GetIdentification( identLine );
							var characteristic = _Parser.ParseCharacteristic( identLine, line, currentCharacteristics );
							if (characteristic != null)
							{
								// The list is copied because currentCharacteristics is cleared
								// after this line; the lambdas must keep the characteristics
								// parsed for this record.
								var deferedChars = new List<InspectionPlanCharacteristic>( currentCharacteristics );
								// Priority 2 places opr characteristics after all plain ones at
								// priority 0. Calculated characteristics follow at 3, with edge
								// types held back until 4, presumably so that edges can refer to
								// everything else.
								result.AddDeferedImportAction( 2, () =>
								{
									CreateResultingCharacteristics( result, characteristic, deferedChars, identification );
								});
								result.AddDeferedImportAction( 3, () =>
								{
									SolnedorCalculatedCharacteristicParser.Parse( line, true, characteristic, result, _Parser, SolnedorCalculatedCharacteristicParser.All.Except( new[] {SolnedorCalculatedCharacteristicType.Edge} ) );
								});
								result.AddDeferedImportAction( 4, () =>
								{
									SolnedorCalculatedCharacteristicParser.Parse( line, true, characteristic, result, _Parser, new[] {SolnedorCalculatedCharacteristicType.Edge} );
								});
							}
						}
						else if (line[0].Equals( "alg", StringComparison.OrdinalIgnoreCase ))
						{
							// Alignment lines are parsed from the current index onward, and their
							// finalization runs at priority 5, after every characteristic and
							// calculated characteristic exists.
							_Parser.ParseAlignments( data, i, currentCharacteristics );
							var deferedChars = new List<InspectionPlanCharacteristic>( currentCharacteristics );
							result.AddDeferedImportAction( 5, () =>
							{
								_Parser.FinalizeAlignmentsForCharacteristics( result, deferedChars );
							});
						}
						else
						{
							// This check only sees characteristics already in the plan, which the
							// deferred actions add. A duplicate throws, which the handler below
							// catches, so the line is skipped.
							if (result.InspectionPlan[new PathInformation( new PathElement( InspectionPlanEntity.Characteristic, line[1] ) )] != null)
							{
								throw new InvalidOperationException( "Unable to import Solnedor-File: Duplicate characteristic with name '" + line[1] + "'!" );
							}

							SolnedorCharacteristicIdentification identification = _Parser.GetIdentification( line );

							var characteristic = _Parser.ParseCharacteristic( line, null, currentCharacteristics );
							var deferedChars = new List<InspectionPlanCharacteristic>( currentCharacteristics );
							// Priority 0 runs first, so all plain characteristics of every
							// imported text are in the plan before any other deferred action.
							result.AddDeferedImportAction( 0, () =>
							{
								CreateResultingCharacteristics( result, characteristic, deferedChars, identification );
							});
						}
					}
					catch (Exception)
					{
						// Im Nominalsystem gibt es manchmal Fehler im Karte RZ. Wenn eine Exception auftritt wird die Importdatei ansich auch nicht verwendet,
						// stößt man also  auf ein Merkmal das nicht geparst werden kann wird dieser Fehler ignoriert.
					}

					// Every characteristic produced by this line shares the one variables
					// dictionary of the current text; mirrored copies later receive the same
					// reference.
					foreach (InspectionPlanCharacteristic c in currentCharacteristics)
					{
						result.HeaderVariables[c.Path] = variables;
					}
					currentCharacteristics.Clear();

					// Runs after every valid feature line, the set line itself included; once the
					// counter drops below zero the set name is cleared, and with no open set it
					// just keeps falling.
					--currentSetCounter;
					if (currentSetCounter < 0)
					{
						_Parser.CurrentSet = "";
					}
				}
			}
		}

		/// <summary>
		/// Removes top level items without any children from the inspection plan. This can easily happen if all characteristics within a folder are filtered.
		/// </summary>
		private static void RemoveItemsWithoutChildren(SolnedorCsvImportResult result)
		{
			// The matches are copied into an array first, so removing items does not change the
			// collection while it is being enumerated.
			foreach (InspectionPlanBase item in result.InspectionPlan.Where( item => item.Path.ParentPath.IsRoot && !result.InspectionPlan.GetDirectChildren( item.Path ).Any() ).ToArray())
			{
				result.InspectionPlan.Remove( item.Path );
			}
		}

		/// <summary>
		/// Each string is a complete CSV text, and all of them fill the same result, so deferred
		/// actions from different texts interleave by priority rather than by file.
		/// </summary>
		public SolnedorCsvImportResult ImportCsv( string[] csvTextList )
		{
			SolnedorCsvImportResult result = new SolnedorCsvImportResult();

			foreach (string csvText in csvTextList)
			{
				using (StringReader reader = new StringReader( csvText ))
				{
					ReadFile( reader, result );
				}
			}

			// Actions run in ascending priority and, within a priority, in the order they were
			// queued.
			foreach (int key in result.DeferedImportActions.Keys.OrderBy( k => k ))
			{
				foreach (var action in result.DeferedImportActions[key])
				{
					action.Invoke();
				}
			}

			// Cleanup runs last, after every deferred action has added or removed characteristics.
			RemoveItemsWithoutChildren( result );

			return result;
		}

		/// <summary>
		/// Merges measuring program IDs when the plan already holds a characteristic at the same
		/// path: the existing space-separated IDs and the new ones are joined without duplicates.
		/// </summary>
		private static void ConcatMeasuringPrograms( SolnedorCsvImportResult result, IList<InspectionPlanCharacteristic> characteristics, InspectionPlanCharacteristic characteristic )
		{
			// Link the measuring programs of the others to the base.
			string center = result.InspectionPlan[characteristic.Path]?[AttributeKeys.MeasuringProgram];
			// With no existing entry, or an empty program on it, nothing is changed and the new
			// values stand.
			if (!string.IsNullOrWhiteSpace( center ))
			{
				HashSet<string> ids = new HashSet<string>();
				foreach (string id in new StringTokenizer( center, " " ))
				{
					ids.Add( id );
				}

				string left = characteristic[AttributeKeys.MeasuringProgram];
				if (!string.IsNullOrEmpty( left ))
				{
					foreach (string id in new StringTokenizer( left, " " ))
					{
						ids.Add( id );
					}
				}

				// Logical ordering compares digit runs as numbers, so the existing "P10 P2" plus
				// the new "P2 P3" gives "P2 P3 P10".
				string ordered = string.Join( " ", ids.OrderBy( s => s, StringLogicalComparer.Default ) );
				characteristic[AttributeKeys.MeasuringProgram] = ordered;

				// Every characteristic produced by the same line receives the merged value, not
				// only the base one.
				foreach (InspectionPlanCharacteristic dupl in characteristics)
				{
					dupl[AttributeKeys.MeasuringProgram] = ordered;
				}
			}
		}

		/// <summary>
		/// Adds a parsed characteristic and its related characteristics to the plan, either
		/// unchanged or as mirrored right and left copies, depending on what the dialect parser
		/// decides.
		/// </summary>
		private void CreateResultingCharacteristics( SolnedorCsvImportResult result, InspectionPlanCharacteristic characteristic, List<InspectionPlanCharacteristic> characteristics, SolnedorCharacteristicIdentification identification )
		{
			if (characteristics.Count <= 0)
			{
				// Ignore characteristics without values
				return;
			}

			// Must run before the copies are made, so that mirrored copies inherit the merged
			// measuring programs.
			ConcatMeasuringPrograms( result, characteristics, characteristic );

			InspectionPlanCharacteristic[] calculatedCharacteristicsWithValues = characteristics.ToArray();

			bool needsMirror = _Parser.NeedMirror( characteristic );
			bool isLeftCharacteristicOfIntersected = _Parser.IsLeftCharacteristic( characteristic );
			bool isRightCharacteristicOfIntersected = _Parser.IsRightCharacteristic( characteristic );

			// Without mirroring, the left ID and chain go only to characteristics whose evaluation
			// phase is "1" and to the base characteristic itself; a null identification skips
			// this.
			if (needsMirror == false)
			{
				if (!string.IsNullOrWhiteSpace( identification?.LeftID ) || !string.IsNullOrWhiteSpace( identification?.LeftToleranceChain ))
				{
					foreach (InspectionPlanCharacteristic c in calculatedCharacteristicsWithValues)
					{
						if (c[AttributeKeys.CharacteristicEvaluationPhase] == "1" || c.Path == characteristic.Path)
						{
							c[AttributeKeys.IdentificationNumber] = identification.LeftID;
							c[AttributeKeys.ToleranceChainID] = identification.LeftToleranceChain;
						}
					}
				}

				result.InspectionPlan.AddRange( calculatedCharacteristicsWithValues, null );
				return;
			}

			// A characteristic that already belongs to one side of an intersected pair gets its
			// layout type set on every related characteristic.
			if (isLeftCharacteristicOfIntersected || isRightCharacteristicOfIntersected)
			{
				const ushort key = AttributeKeys.CharacteristicLayoutType;
				string value = isLeftCharacteristicOfIntersected ? ((int) CharacteristicLayoutType.LeftCharacteristicOfIntersected).ToString( CultureInfo.InvariantCulture ) : ((int) CharacteristicLayoutType.RightCharacteristicOfIntersected).ToString( CultureInfo.InvariantCulture );
				SetAttribute( calculatedCharacteristicsWithValues, key, value );
			}

			// If the parser does not measure both sides, a side-bound characteristic is added as
			// is, with no mirrored twin.
			if (!_Parser.CharacteristicsMeasuredOnBothSides && (isLeftCharacteristicOfIntersected || isRightCharacteristicOfIntersected))
			{
				result.InspectionPlan.AddRange( calculatedCharacteristicsWithValues, null );
				return;
			}

			// Doppelte Items anlegen, die X-Achse auf der Seite spiegeln, auf der das ursprüngliche Merkmal nicht liegt
			InspectionPlanCharacteristic[] calculatedCharacteristicsWithoutValues = DuplicateCharacteristicRightLeft( result, characteristic, calculatedCharacteristicsWithValues, identification );
			// Only the clones are added to the plan; the originals in
			// calculatedCharacteristicsWithValues are not.
			SetAttribute( calculatedCharacteristicsWithoutValues, AttributeKeys.NominalTextRightLeft, "1" );

			Dictionary<string, string> charVariables;
			// The clones get new paths, so the header variables of the base path are copied to
			// each of them.
			if (result.HeaderVariables.TryGetValue( characteristic.Path, out charVariables ))
			{
				foreach (InspectionPlanCharacteristic dupl in calculatedCharacteristicsWithoutValues)
				{
					result.HeaderVariables[dupl.Path] = charVariables;
				}
			}

			result.InspectionPlan.AddRange( calculatedCharacteristicsWithoutValues, null );
		}

		/// <summary>
		/// Returns the clones named right followed by those named left, with new UUIDs,
		/// side-specific identification and layout, and one side mirrored in Y.
		/// </summary>
		private InspectionPlanCharacteristic[] DuplicateCharacteristicRightLeft( SolnedorCsvImportResult result, InspectionPlanCharacteristic baseCharacteristic, InspectionPlanCharacteristic[] characteristics, SolnedorCharacteristicIdentification identification )
		{
			// Each copy is a deep clone made by an XML round trip through the SOAP form, so
			// changes to one copy do not reach the other or the source.
			InspectionPlanCharacteristic[] left = characteristics.ToSoap().XmlClone().ToRest();
			InspectionPlanCharacteristic[] right = characteristics.ToSoap().XmlClone().ToRest();

			// Make sure that NULL-attributes will remain NULL when applying the business logic
			for (int i = 0; i < characteristics.Length; ++i)
			{
				foreach (global::Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute attr in characteristics[i].Attributes)
				{
					if (attr.IsNull())
					{
						left[i].InsertNullAttribute( attr.Key );
						right[i].InsertNullAttribute( attr.Key );
					}
				}
			}

			// A location is required because the mirror is derived from its Y coordinate; a
			// characteristic without one throws.
			var location = baseCharacteristic.GetLocation();
			var direction = baseCharacteristic.GetDirection();

			if (!location.HasValue)
			{
				throw new ArgumentException( "Can't duplicate characteristic without location" );
			}

			// The copy on the side opposite the original is the one mirrored: a location Y of
			// 512.3 gives the right copies an X alignment of -512.3, while Y at or below 0 picks
			// the left copies.
			var first = location.Value.Y > 0 ? right : left;
			SetAttribute( first, AttributeKeys.NominalSystemAlignmentX, (-location.Value.Y).ToString( "G17", CultureInfo.InvariantCulture ) );
			if (direction.HasValue)
			{
				SetAttribute( first, AttributeKeys.DirectionVectorAlignmentX, (-direction.Value.Y).ToString( "G17", CultureInfo.InvariantCulture ) );
			}

			// Fresh UUIDs stop the clones from colliding with the source characteristic or with
			// each other.
			foreach (InspectionPlanCharacteristic c in right.Concat( left ))
			{
				c.Uuid = Guid.NewGuid();
			}

			// Only the first mirrored characteristic with general tolerance "Y" has its values
			// negated; if there is none, MirrorTolerances returns at once.
			MirrorTolerances( first.FirstOrDefault( c => c[AttributeKeys.GeneralTolerance] == "Y" ), location.Value );

			// The right array is passed as the left collection, so it receives the left ID and
			// chain, the LeftCharacteristicOfIntersected layout and the "L" adjustment, and the
			// left array receives the opposite.
			SetIdentification( baseCharacteristic, right, left, identification );
			SetAttribute( right, AttributeKeys.CharacteristicLayoutType, ((int) CharacteristicLayoutType.LeftCharacteristicOfIntersected).ToString( CultureInfo.InvariantCulture ) );
			SetAttribute( left, AttributeKeys.CharacteristicLayoutType, ((int) CharacteristicLayoutType.RightCharacteristicOfIntersected).ToString( CultureInfo.InvariantCulture ) );

			_Parser.AdjustCharacteristics( result, right, "L" );
			_Parser.AdjustCharacteristics( result, left, "R" );

			return right.Concat( left ).ToArray();
		}

		/// <summary>
		/// Negates the nominal value to -Y and the cut-off value, and swaps the general deviations
		/// with their signs flipped; a null target does nothing.
		/// </summary>
		private void MirrorTolerances( InspectionPlanCharacteristic target, System.Windows.Media.Media3D.Point3D location )
		{
			if (target == null)
			{
				return;
			}

			if (!string.IsNullOrEmpty( target[AttributeKeys.NominalValue] ))
			{
				target[AttributeKeys.NominalValue] = (-location.Y).ToString( "G17", CultureInfo.InvariantCulture );
			}

			// The stored cut-off must be an invariant-culture number, since double.Parse throws on
			// anything else.
			string s = target[AttributeKeys.CutOffValue];
			if (!string.IsNullOrEmpty( s ))
			{
				double d = double.Parse( s, CultureInfo.InvariantCulture );
				target[AttributeKeys.CutOffValue] = (-d).ToString( "G17", CultureInfo.InvariantCulture );
			}

			// Both limits are read before either deviation is written, so the swap uses the
			// original values: lower -0.2 and upper 0.3 give an upper deviation of 0.2 and a lower
			// deviation of -0.3.
			double? lowerTolerance = target.GetLowerTolerance();
			double? upperTolerance = target.GetUpperTolerance();

			// A deviation is rewritten only when it already holds a value, so characteristics
			// without general deviations keep them empty.
			if (lowerTolerance.HasValue && !string.IsNullOrEmpty( target[AttributeKeys.GeneralToleranceUpperDeviation] ))
			{
				target[AttributeKeys.GeneralToleranceUpperDeviation] = (-lowerTolerance.Value).ToString( CultureInfo.InvariantCulture );
			}
			if (upperTolerance.HasValue && !string.IsNullOrEmpty( target[AttributeKeys.GeneralToleranceLowerDeviation] ))
			{
				target[AttributeKeys.GeneralToleranceLowerDeviation] = (-upperTolerance.Value).ToString( CultureInfo.InvariantCulture );
			}
		}

		/// <summary>
		/// IDs are written only when both left and right IDs are non-blank, and tolerance chains
		/// only when both chains are; either pair can be applied without the other.
		/// </summary>
		private static void SetIdentification( InspectionPlanCharacteristic baseCharacteristic, ICollection<InspectionPlanCharacteristic> leftCharacteristics, ICollection<InspectionPlanCharacteristic> rightCharacteristics, SolnedorCharacteristicIdentification identification )
		{
			if (identification == null)
			{
				return;
			}

			// As in the non-mirrored path, only characteristics with evaluation phase "1" and the
			// base characteristic's path receive identification values.
			if (!string.IsNullOrWhiteSpace( identification.LeftID ) && !string.IsNullOrWhiteSpace( identification.RightID ))
			{
				foreach (InspectionPlanCharacteristic c in leftCharacteristics)
				{
					if (c[AttributeKeys.CharacteristicEvaluationPhase] == "1" || c.Path == baseCharacteristic.Path)
					{
						c[AttributeKeys.IdentificationNumber] = identification.LeftID;
					}
				}

				foreach (InspectionPlanCharacteristic c in rightCharacteristics)
				{
					if (c[AttributeKeys.CharacteristicEvaluationPhase] == "1" || c.Path == baseCharacteristic.Path)
					{
						c[AttributeKeys.IdentificationNumber] = identification.RightID;
					}
				}
			}

			if (!string.IsNullOrWhiteSpace( identification.LeftToleranceChain ) && !string.IsNullOrWhiteSpace( identification.RightToleranceChain ))
			{
				foreach (InspectionPlanCharacteristic c in leftCharacteristics)
				{
					if (c[AttributeKeys.CharacteristicEvaluationPhase] == "1" || c.Path == baseCharacteristic.Path)
					{
						c[AttributeKeys.ToleranceChainID] = identification.LeftToleranceChain;
					}
				}

				foreach (InspectionPlanCharacteristic c in rightCharacteristics)
				{
					if (c[AttributeKeys.CharacteristicEvaluationPhase] == "1" || c.Path == baseCharacteristic.Path)
					{
						c[AttributeKeys.ToleranceChainID] = identification.RightToleranceChain;
					}
				}
			}
		}

		/// <summary>
		/// Writes the same string value under the key on every characteristic in the sequence.
		/// </summary>
		private void SetAttribute( IEnumerable<InspectionPlanCharacteristic> characteristics, ushort key, string value )
		{
			characteristics.ForEach( ch => ch[key] = value );
		}
	}
}

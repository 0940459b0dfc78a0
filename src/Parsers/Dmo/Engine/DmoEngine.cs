/*
 * Interprets lexed DMIS statements, fed one at a time through ExecStatement in file order, and
 * builds DmoOutput objects from OUTPUT commands, which are raised through OutputScopeFinished.
 * Feature, feature actual, tolerance and tolerance actual definitions are kept in global tables
 * or, when output scopes are on, in the tables of the current output. When an output is finished,
 * FindObject resolves the labels that output names. TEXT/OUTFIL, RECALL/DA and user variable
 * statements change shared state (pending texts, measurement region and category, coordinate
 * system) that is stamped onto later outputs or reported through header events. InputFinished must
 * be called after the last statement, because the last or every pending output is only finished
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Engine
{
    /// <summary>
    /// Holds mutable parse state across calls, so one instance serves one input stream; settings
    /// such as UseOutputScopes should be set before the first ExecStatement, because they decide
    /// where definitions are stored.
    /// </summary>
    public class DmoEngine
    {
        /// <summary>
        /// Matches an OUTFIL text that starts with "#M", two digits and a space, for example "#M03
        /// Side"; such a text becomes the measurement region instead of an output text.
        /// </summary>
        private static readonly Regex _MeasurementRegionRegex = new Regex("^#M[0-9]{2} ");
        /// <summary>
        /// Matches an OUTFIL text that starts with "H", four digits and a space, for example "H0100
        /// Bore"; such a text becomes the measurement category and is kept whole.
        /// </summary>
        private static readonly Regex _MeasurementCategoryRegex = new Regex("^H[0-9]{4} ");

        /// <summary>
        /// Counts statements since the last plain TEXT/OUTFIL: -1 before any was seen, 0 while the
        /// statement that set it runs, 1 during the next statement, and 2 afterwards (capped).
        /// CreateOutput tests for 1 to know that the OUTFIL text came directly before the OUTPUT.
        /// </summary>
        private int _CurrentTextOutfilAge = -1;

        /// <summary>
        /// Collects the texts of consecutive TEXT/OUTFIL statements, at most three, oldest first;
        /// any other statement in between empties it, so an OUTPUT picks them up only when they
        /// come directly before it.
        /// </summary>
        private readonly Queue<IPositionalString> _TextQueue = new Queue<IPositionalString>(3);
        /// <summary>
        /// Every accepted OUTPUT in creation order; FindObject and FindNominalOutput walk it
        /// backwards to reach older outputs, and InputFinished finishes all of them when scopes are
        /// off.
        /// </summary>
        private readonly List<DmoOutput> _DmoOutputs = new List<DmoOutput>();
        /// <summary>
        /// The four global tables are keyed by label id; a later definition with the same id
        /// replaces the earlier one, so without scopes every output sees the last definition in the
        /// file.
        /// </summary>
        private readonly Dictionary<string, DmoFeature> _GlobalFeatures = new Dictionary<string, DmoFeature>();
        private readonly Dictionary<string, DmoFeatureActual> _GlobalFeatureActuals = new Dictionary<string, DmoFeatureActual>();
        private readonly Dictionary<string, DmoTolerance> _GlobalTolerances = new Dictionary<string, DmoTolerance>();
        private readonly Dictionary<string, DmoMeasurementValue> _GlobalMeasurementValues = new Dictionary<string, DmoMeasurementValue>();

        private readonly ImportLog _InternalDefaultLog = new ImportLog(ImportLogType.CSV);
        private readonly IPositionalString _InternalEmptyName = new BasicPositionalString(string.Empty);

        /// <summary>
        /// Set by RECALL/DA and never reset, so it applies to every later OUTPUT; while null,
        /// outputs fall back to DefaultCoordinateSystem.
        /// </summary>
        private IPositionalString _ModifiedCoordinateSystem;
        /// <summary>
        /// Region and category start as the empty name and keep their last TEXT/OUTFIL value for
        /// all following outputs until replaced.
        /// </summary>
        private IPositionalString _CurrentMeasurementCategory;
        private IPositionalString _CurrentMeasurementRegion;
        private IPositionalString _CurrentTextOutfil;
        /// <summary>
        /// The output whose scope is open; null before the first accepted OUTPUT and after a
        /// rejected one, so definitions made then go to the global tables even with scopes on.
        /// </summary>
        private DmoOutput _CurrentDmoOutput;

        private ImportLog _ImportLog;
        private IPositionalString _DefaultCoordinateSystem;

        /// <summary>
        /// Receives a copy of a finished output whose label tables are filled with the resolved
        /// definitions; labels that could not be resolved are simply absent from it.
        /// </summary>
        public event EventHandler<OutputScopeFinishedEventArgs> OutputScopeFinished;
        public event EventHandler<HeaderDeclaredEventArgs> HeaderDeclared;
        public event EventHandler<HeaderClearedEventArgs> HeaderCleared;
        public event EventHandler<FileNameDeclaredEventArgs> FileNameDeclared;

        /// <summary>
        /// When true, each OUTPUT closes the previous output and the definitions that follow it
        /// belong to that output; when false, all definitions are global and outputs are finished
        /// together in InputFinished.
        /// </summary>
        public bool UseOutputScopes { get; set; }
        /// <summary>
        /// With scopes on, lets a lookup that fails in an output's own tables fall back to older
        /// outputs and then to the global tables; without it such a lookup returns null.
        /// </summary>
        public bool OutputScopeInheritance { get; set; }

        public IPositionalString DefaultCoordinateSystem
        {
            get { return _DefaultCoordinateSystem; }
            // A null value becomes the shared empty name, so DefaultCoordinateSystem is never null
            // and GetValue can be called on it unguarded.
            set { _DefaultCoordinateSystem = value ?? _InternalEmptyName; }
        }

        /// <summary>
        /// Regexes for coordinate system names that RECALL/DA may switch to besides the default;
        /// with an empty list, only the default name or an empty name is accepted.
        /// </summary>
        public List<Regex> AllowedCoordinateSystems { get; }

        /// <summary>
        /// Each entry is a test regex, a replace regex and a replacement string; ApplyRenaming uses
        /// the first entry whose test regex matches.
        /// </summary>
        public List<Tuple<Regex, Regex, string>> CoordinateSystemAliases { get; }

        public bool IgnoreOutputLabels { get; set; }

        /// <summary>
        /// Minor words listed here are skipped in OUTPUT commands when IgnoreOutputLabels is true;
        /// the set compares case-insensitively with the invariant culture.
        /// </summary>
        public HashSet<string> IgnoreOutputLabelsSet { get; } = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// When true, TEXT/OUTFIL texts that look like a region or category are treated as ordinary
        /// output texts.
        /// </summary>
        public bool ExcludeIdaMeasurementRegionsFromOutfil { get; set; }

        public bool DebugMode { get; set; }

        public ImportLog ImportLog
        {
            get { return _ImportLog; }
            // A null value falls back to the internal CSV log, so the parse methods can always
            // write to ImportLog.
            set { _ImportLog = value ?? _InternalDefaultLog; }
        }

        public DmoEngine()
        {
            // Going through the property setters here applies their null fallbacks, leaving every
            // positional field non-null from the start.
            DefaultCoordinateSystem = _InternalEmptyName;
            AllowedCoordinateSystems = new List<Regex>();
            CoordinateSystemAliases = new List<Tuple<Regex, Regex, string>>();
            _CurrentMeasurementRegion = _InternalEmptyName;
            _CurrentMeasurementCategory = _InternalEmptyName;
            ImportLog = _InternalDefaultLog;
        }

        public void SetDefaultCoordinateSystemName(string name)
        {
            // Passing null ends up, through the property setter, as the empty default name rather
            // than null.
            DefaultCoordinateSystem = name != null
                ? new BasicPositionalString(name)
                : null;
        }

        /// <summary>
        /// Runs one statement and then advances the OUTFIL bookkeeping; the dispatch has to come
        /// first so that CreateOutput still sees the age and queue left by the previous statement.
        /// </summary>
        public void ExecStatement(DmoStatement statement)
        {
            // Raised for every statement type, comments included, and before the statement itself
            // is handled.
            if (!string.IsNullOrWhiteSpace(statement.AdditionalHeaderVariable))
            {
                RaiseHeaderDeclared(statement.AdditionalHeaderVariable, statement.AdditionalHeaderValue);
            }

            switch (statement.StatementType)
            {
                case DmoStatementType.Definition:
                    DispatchDefinition(statement);
                    break;
                case DmoStatementType.Command:
                    DispatchCommand(statement);
                    break;
                case DmoStatementType.Comment:
                    break;
                default:
                    // Any statement type other than definition, command or comment stops the
                    // import with an exception.
                    throw new InvalidOperationException("Unknown dmo statment type: " + statement.StatementType);
            }

            // Age 0 means this statement was a plain TEXT/OUTFIL, so its text joins the queue; a
            // TEXT that set a region or category leaves the age alone and falls into the clearing
            // branch.
            if (_CurrentTextOutfilAge == 0)
            {
                // Keeps at most three entries: with A, B and C queued, a fourth text D drops A and
                // leaves B, C, D.
                if (_TextQueue.Count > 2)
                {
                    _TextQueue.Dequeue();
                }

                _TextQueue.Enqueue(_CurrentTextOutfil);
            }
            else
            {
                // Any other statement, including a comment, breaks the run of texts, so an OUTPUT
                // after a gap gets no Text1 to Text3.
                _TextQueue.Clear();
            }

            // A new OUTFIL at age 0 becomes 1 here; the following statement raises it to 2, where
            // it stays until the next OUTFIL resets it.
            if (_CurrentTextOutfil != null && _CurrentTextOutfilAge < 2)
            {
                _CurrentTextOutfilAge += 1;
            }
        }

        /// <summary>
        /// With scopes, earlier outputs were already finished by CreateOutput, so only the open one
        /// remains; without scopes, nothing was finished yet and every output is finished now
        /// against the final global tables.
        /// </summary>
        public void InputFinished()
        {
            if (UseOutputScopes)
            {
                FinishOutputScope(_CurrentDmoOutput);
                _CurrentDmoOutput = null;
            }
            else
            {
                foreach (var output in _DmoOutputs)
                {
                    FinishOutputScope(output);
                }

                _CurrentDmoOutput = null;
            }
        }

        /// <summary>
        /// Statements without a major word are ignored; the switch compares exact strings, so a
        /// major word spelled differently falls into the default branch.
        /// </summary>
        private void DispatchCommand(DmoStatement statement)
        {
            if (statement.MajorWord == null)
            {
                return;
            }

            switch (statement.MajorWord.PrimaryName.GetValue())
            {
                case "FILNAM":
                    Parse_FILNAM(statement);
                    break;
                case "DATDEF":
                    // Ignore targets for now
                    break;
                case "OUTPUT":
                    Parse_OUTPUT(statement);
                    break;
                case "TEXT":
                    Parse_TEXT(statement);
                    break;
                case "CALL":
                    // Ignore subprogram calls for now
                    break;
                case "RECALL":
                    Parse_RECALL(statement);
                    break;
                case "DMISMD":
                    // Ignore mode switches for now
                    break;
                case "WKPLAN":
                    // Ignore plan orientation commands for now
                    break;
                case "ENDFIL":
                    // Ignore subprogram end marker for now
                    break;
                case "OPEN":
                    // Ignore open states for now
                    break;
                case "SNSLCT":
                    // Ignore unnecessary sensor selections for now
                    break;
                case "CLOSE":
                    // Ignore close states for now
                    break;
                // Unknown commands are only reported in debug mode and are otherwise skipped
                // without a trace.
                default:
                    if (DebugMode)
                    {
                        ImportLog.AppendStandardFormatedLogItem(LogState.Information, "Unsupported dmis command '" + statement.MajorWord.GetValue() + "'",
                                                                             statement.CurrentLine, statementSource: statement.StatementSource);
                    }

                    break;
            }
        }

        private void DispatchDefinition(DmoStatement statement)
        {
            // Any label other than the listed ones is handled as a user variable and reported
            // through header events.
            switch (statement.AssignmentLabel.PrimaryName.GetValue())
            {
                case "F":
                    Parse_F(statement);
                    break;
                case "FA":
                    Parse_FA(statement);
                    break;
                case "T":
                    Parse_T(statement);
                    break;
                case "TA":
                    Parse_TA(statement);
                    break;
                case "S":
                    // Ignore special measurement assignments for now
                    break;
                case "D":
                    // Ignore direction assignments for now
                    break;
                case "DA":
                    // Ignore direction actual assignments for now
                    break;
                default:
                    Parse_UserVar(statement);
                    break;
            }
        }

        private void Parse_F(DmoStatement statement)
        {
            ParseFeature(statement, EnumDmoDefinitionMode.Nominal);
        }

        private void Parse_FA(DmoStatement statement)
        {
            ParseFeature(statement, EnumDmoDefinitionMode.Actual);
        }

        private void Parse_T(DmoStatement statement)
        {
            ParseTolerance(statement, EnumDmoDefinitionMode.Nominal);
        }

        private void Parse_TA(DmoStatement statement)
        {
            ParseTolerance(statement, EnumDmoDefinitionMode.Actual);
        }

        /// <summary>
        /// Finds the first minor word that is not ignored and decides from it whether the OUTPUT
        /// describes features; the full parameter check happens in CreateOutput.
        /// </summary>
        private void Parse_OUTPUT(DmoStatement statement)
        {
            DmoStatementElement firstMinor = null;
            foreach (var minors in statement.Minors)
            {
                // A minor is kept when it has no name, when ignoring is off, or when its name is
                // not in the ignore set.
                if (minors.PrimaryName == null || !IgnoreOutputLabels || !IgnoreOutputLabelsSet.Contains(minors.PrimaryName.Value))
                {
                    firstMinor = minors;
                    break;
                }
            }

            if (firstMinor != null)
            {
                switch (firstMinor.PrimaryName.GetValue())
                {
                    // Both feature kinds lead to CreateOutput, which then checks all parameters,
                    // not just this first one.
                    case "F":
                    case "FA":
                        CreateOutput(statement);
                        break;
                    case "T":
                    case "TA":
                        // An OUTPUT that starts with a tolerance is logged and produces no output.
                        ImportLog.AppendStandardFormatedLogItem(LogState.Information, "Command 'OUTPUT' may not start with minor " + firstMinor.PrimaryName.GetValue(),
                                                          statement.CurrentLine, statementSource: statement.StatementSource);
                        break;
                    case "R":
                        // Ignore result definition for now
                        break;
                    default:
                        ImportLog.AppendStandardFormatedLogItem(LogState.Information, "Unsupported label '" + firstMinor.GetValue() + "' for command 'OUTPUT'",
                                                          statement.CurrentLine, statementSource: statement.StatementSource);
                        break;
                }
            }
            else
            {
                // Also reached when every minor word is in the ignore set.
                ImportLog.AppendStandardFormatedLogItem(LogState.Information, "No labels specified for dmis command 'OUTPUT'",
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
            }
        }

        /// <summary>
        /// Handles TEXT/OUTFIL, sorting its text into category, region or pending output text;
        /// other TEXT sub-commands are only logged in debug mode, and OUTFIL without a text does
        /// nothing.
        /// </summary>
        private void Parse_TEXT(DmoStatement statement)
        {
            if (statement.Minors.Count > 0)
            {
                if (statement.Minors[0].PrimaryName.GetValue() == "OUTFIL")
                {
                    if (statement.Minors.Count > 1)
                    {
                        // The category test runs before the region test; both are skipped when
                        // ExcludeIdaMeasurementRegionsFromOutfil is true.
                        if (!ExcludeIdaMeasurementRegionsFromOutfil && _MeasurementCategoryRegex.IsMatch(statement.Minors[1].PrimaryName.Value))
                        {
                            _CurrentMeasurementCategory = statement.Minors[1].PrimaryName;
                        }
                        else if (!ExcludeIdaMeasurementRegionsFromOutfil && _MeasurementRegionRegex.IsMatch(statement.Minors[1].PrimaryName.Value))
                        {
                            // Drops the leading '#' but keeps the file positions, so "#M03 Side"
                            // is stored as "M03 Side".
                            _CurrentMeasurementRegion = new BasicPositionalString(statement.Minors[1].PrimaryName.Value.Substring(1),
                                                                                  statement.Minors[1].PrimaryName.FilePositionInfos);
                        }
                        else
                        {
                            // Only an ordinary text resets the age to 0, which makes ExecStatement
                            // queue it and lets the next OUTPUT take it as PreceedingOutfil.
                            _CurrentTextOutfil = statement.Minors[1].PrimaryName;
                            _CurrentTextOutfilAge = 0;
                        }
                    }
                }
                else if (DebugMode)
                {
                    ImportLog.AppendStandardFormatedLogItem(LogState.Information, "Unsupported minor word '" + statement.Minors[0].PrimaryName.GetValue() + "' specified for dmis command 'TEXT'",
                                                      statement.CurrentLine, statementSource: statement.StatementSource);
                }
            }
            else
            {
                ImportLog.AppendStandardFormatedLogItem(LogState.Error, "No subcommand specified for dmis command 'TEXT'",
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
            }
        }

        /// <summary>
        /// Only RECALL/DA changes state, by selecting the coordinate system that later outputs
        /// carry; other RECALL forms are ignored.
        /// </summary>
        private void Parse_RECALL(DmoStatement statement)
        {
            if (statement.Minors.Count <= 0)
            {
                return;
            }

            var m = statement.Minors[0];

            if (m.PrimaryName.GetValue() == "DA")
            {
                IPositionalString da = m.SecondaryName;
                var coordinateSystemName = da.GetValue();
                var defaultCoordinateSystemName = DefaultCoordinateSystem.GetValue();

                // An empty label is replaced by an empty string at the same positions and skips
                // the allow check, so it always becomes the current coordinate system.
                if (string.IsNullOrWhiteSpace(da.GetValue()))
                {
                    da = new BasicPositionalString(string.Empty, da.GetAbsoluteFilePositions());
                }
                else if (!coordinateSystemName.Equals(defaultCoordinateSystemName, StringComparison.OrdinalIgnoreCase) &&
                         !CheckAllowedLabel(AllowedCoordinateSystems, coordinateSystemName))
                {
                    // A name that is neither the default (compared case-insensitively) nor matched
                    // by an allowed regex is ignored and the previous coordinate system stays in
                    // effect.
                    return;
                }

                string newName;
                // Renaming runs after the allow check, so the allow regexes see the name as
                // written in the file, not the alias.
                if (ApplyRenaming(CoordinateSystemAliases, da.GetValue(), out newName))
                {
                    da = new BasicPositionalString(newName, da.GetAbsoluteFilePositions());
                }

                _ModifiedCoordinateSystem = da;
            }
        }

        /// <summary>
        /// Reports the part name from FILNAM, taken from the first minor word as a file name
        /// without directory or extension.
        /// </summary>
        private void Parse_FILNAM(DmoStatement statement)
        {
            if (statement.Minors.Count == 0)
            {
                ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Dmis command FILNAM without minor word specifying the part name",
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
                return;
            }

            string file = statement.Minors[0].PrimaryName.GetValue();

            if (file == null)
            {
                return;
            }

            // For example "parts\ABC123.dmi" gives "ABC123", which is trimmed and keeps the
            // positions of the original minor word.
            string name = System.IO.Path.GetFileNameWithoutExtension(file);

            if (!string.IsNullOrWhiteSpace(name))
            {
                var nameString = new BasicPositionalString(name.Trim(), statement.Minors[0].PrimaryName.GetAbsoluteFilePositions());
                RaiseFileNameDeclared(nameString);
            }
        }

        /// <summary>
        /// Reports a user variable assignment as header values under three names: the bare variable
        /// name, the table name joined to it with '_', and the full assignment label.
        /// </summary>
        private void Parse_UserVar(DmoStatement statement)
        {
            if (statement.Minors == null || statement.Minors.Count == 0)
            {
                return;
            }

            IPositionalString name = statement.AssignmentLabel.SecondaryName;
            var tableName = statement.AssignmentLabel.PrimaryName.GetValue();

            // A label without a secondary name is itself the variable name; its table name then
            // falls back to "USER", so "ABC" is reported as "ABC" and "USER_ABC".
            if (statement.AssignmentLabel.SecondaryName == null)
            {
                name = statement.AssignmentLabel.PrimaryName;
                tableName = null;
            }

            if (string.IsNullOrWhiteSpace(tableName))
            {
                tableName = "USER";
            }

            // An empty variable name is reported as "DEF".
            if (string.IsNullOrWhiteSpace(name.GetValue()))
            {
                name = new BasicPositionalString("DEF");
            }

            // All three names are cleared first, so values from an earlier assignment of the same
            // variable do not survive the new ones.
            RaiseHeaderCleared(name.GetValue());
            RaiseHeaderCleared(tableName + "_" + name.GetValue());
            RaiseHeaderCleared(statement.AssignmentLabel.GetValue());

            foreach (var val in statement.Minors)
            {
                // A minor with a secondary name is passed as a whole element, otherwise just its
                // primary name; each minor declares all three names again, so several minors give
                // several declarations per name.
                var value = val.SecondaryName != null ? (IPositionalString)val : val.PrimaryName;

                RaiseHeaderDeclared(name.GetValue(), value);
                RaiseHeaderDeclared(tableName + "_" + name.GetValue(), value);
                RaiseHeaderDeclared(statement.AssignmentLabel.GetValue(), value);
            }
        }

        /// <summary>
        /// Checks that an F or FA assignment has a non-empty id and a FEAT major word (compared in
        /// upper case), then lets DescriptionAlgorithms choose the matching feature description
        /// before storing it.
        /// </summary>
        private void ParseFeature(DmoStatement statement, EnumDmoDefinitionMode mode)
        {
            string mode1 = (mode == EnumDmoDefinitionMode.Actual ? "feature actual" : "feature");

            DmoWord id = statement.AssignmentLabel.SecondaryName;
            if (id == null || string.IsNullOrWhiteSpace(id.GetValue()))
            {
                ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Dmis " + mode1 + " assignment must have a label specifying a non empty id",
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
                return;
            }

            if (statement.MajorWord == null || statement.MajorWord.GetValue().ToUpperInvariant() != "FEAT")
            {
                ImportLog.AppendStandardFormatedLogItem(LogState.Information, "Dmis " + mode1 + " definition of unsupported type '" + (statement.MajorWord != null ? statement.MajorWord.GetValue() : string.Empty) + "' (only 'FEAT' supported)",
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
                return;
            }

            DmoFeatureDescription featureDescription;
            // When no description is identified, nothing is stored.
            if (DescriptionAlgorithms.IdentifyAssignmentCommand(statement, DmoFeatureDescription.AllFeatureDescriptions, mode, mode1, ImportLog, out featureDescription))
            {
                if (mode == EnumDmoDefinitionMode.Actual)
                {
                    CreateActualFeature(statement, featureDescription);
                }
                else
                {
                    CreateFeature(statement, featureDescription);
                }
            }
        }

        /// <summary>
        /// Builds a nominal feature whose attribute mapping pairs each attribute name from the
        /// description with the minor word at the same position.
        /// </summary>
        private void CreateFeature(DmoStatement statement, DmoFeatureDescription featureDescription)
        {
            var id = statement.AssignmentLabel.SecondaryName;
            var newFeature = new DmoFeature(id, featureDescription);
            string[] map = featureDescription.GetMappingDescription(EnumDmoDefinitionMode.Nominal);

            // Positions with a null name are skipped, and minors beyond the map are ignored; with
            // a map of X, Y, Z and two minors only X and Y are mapped.
            for(int i = 0; i < map.Length; i++)
            {
                if (statement.Minors.Count > i && map[i] != null)
                {
                    newFeature.Data.AttributeMappings.Add(map[i], statement.Minors[i].PrimaryName);
                }
            }

            // Add standard attributes
            foreach (var attr in featureDescription.StandardAttributes)
            {
                // Standard attributes fill in only names that no minor word supplied, so values
                // from the statement take precedence.
                if (!newFeature.Data.AttributeMappings.ContainsKey(attr.Key))
                {
                    newFeature.Data.AttributeMappings.Add(attr.Key, attr.Value);
                }
            }

            DmoFeature existingFeature;

            // With scopes off, or before the first accepted OUTPUT, the definition is global;
            // otherwise it belongs to the open output.
            var globalTable = !UseOutputScopes || _CurrentDmoOutput == null
                                  ? _GlobalFeatures
                                  : _CurrentDmoOutput.LocalFeatures;

            // A redefinition is only warned about when both descriptions are known and differ; the
            // line given is the first file position of the earlier definition.
            if (globalTable.TryGetValue(id.GetValue(), out existingFeature)
                && existingFeature.FeatureDescription != null && existingFeature.FeatureDescription != newFeature.FeatureDescription)
            {
                var existingDef = existingFeature.Name.GetAbsoluteFilePositions().FirstOrDefault();
                var lineInfo = existingDef == null ? string.Empty : (" in line " + existingDef.LineNumber);

                ImportLog.AppendStandardFormatedLogItem(LogState.Warning, "Dmis feature 'F(" + id.GetValue() + ")' was already defined differently" + lineInfo,
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
            }

            // The new definition replaces the old one whether or not a warning was logged.
            globalTable[id.GetValue()] = newFeature;
        }

        /// <summary>
        /// Same as CreateFeature but for FA statements, uses the actual mapping and adds no
        /// standard attributes.
        /// </summary>
        private void CreateActualFeature(DmoStatement statement, DmoFeatureDescription featureDescription)
        {
            var id = statement.AssignmentLabel.SecondaryName;
            var newFeature = new DmoFeatureActual(id, featureDescription);
            string[] map = featureDescription.GetMappingDescription(EnumDmoDefinitionMode.Actual);

            for(int i = 0; i < map.Length; i++)
            {
                if (statement.Minors.Count > i && map[i] != null)
                {
                    newFeature.Data.AttributeMappings.Add(map[i], statement.Minors[i].PrimaryName);
                }
            }

            var globalTable = !UseOutputScopes || _CurrentDmoOutput == null
                                  ? _GlobalFeatureActuals
                                  : _CurrentDmoOutput.LocalFeatureActuals;

            DmoFeatureActual existingFeature;
            if (globalTable.TryGetValue(id.GetValue(), out existingFeature)
                && existingFeature.FeatureDescription != null && existingFeature.FeatureDescription != newFeature.FeatureDescription)
            {
                var existingDef = existingFeature.Name.GetAbsoluteFilePositions().FirstOrDefault();
                var lineInfo = existingDef == null ? string.Empty : (" in line " + existingDef.LineNumber);

                ImportLog.AppendStandardFormatedLogItem(LogState.Warning, "Dmis feature actual 'FA(" + id.GetValue() + ")' was already defined differently" + lineInfo,
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
            }

            globalTable[id.GetValue()] = newFeature;
        }

        /// <summary>
        /// Checks that a T or TA assignment has a non-empty id and a TOL major word, then stores a
        /// nominal tolerance for T and a measurement value for TA.
        /// </summary>
        private void ParseTolerance(DmoStatement statement, EnumDmoDefinitionMode mode)
        {
            DmoWord id = statement.AssignmentLabel.SecondaryName;
            string mode1 = (mode == EnumDmoDefinitionMode.Actual ? "tolerance actual" : "tolerance");

            if (id == null || string.IsNullOrWhiteSpace(id.GetValue()))
            {
                ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Dmis " + mode1 + " assignment must have a label specifying an id",
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
                return;
            }

            if (statement.MajorWord == null || statement.MajorWord.GetValue().ToUpperInvariant() != "TOL")
            {
                ImportLog.AppendStandardFormatedLogItem(LogState.Information, "Dmis " + mode1 + " assignment of unsupported type '" + (statement.MajorWord != null ? statement.MajorWord.GetValue() : string.Empty) + "' (only 'TOL' supported)",
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
                return;
            }

            DmoToleranceDescription foundToleranceDescription;
            if (DescriptionAlgorithms.IdentifyAssignmentCommand(statement, DmoToleranceDescription.AllToleranceDescriptions, mode, mode1, ImportLog, out foundToleranceDescription))
            {
                if (mode == EnumDmoDefinitionMode.Nominal)
                {
                    CreateTolerance(statement, foundToleranceDescription);
                }
                else
                {
                    CreateMeasurementValue(statement, foundToleranceDescription);
                }
            }
        }

        /// <summary>
        /// Maps minor words to attribute names by position, as for features, and stores the
        /// tolerance in the table chosen by the current scope.
        /// </summary>
        private void CreateTolerance(DmoStatement statement, DmoToleranceDescription toleranceDescription)
        {
            var id = statement.AssignmentLabel.SecondaryName;
            var tolerance = new DmoTolerance(id, toleranceDescription);

            string[] map = toleranceDescription.GetMappingDescription(EnumDmoDefinitionMode.Nominal);
            for(int i = 0; i < map.Length; i++)
            {
                if (statement.Minors.Count > i && map[i] != null)
                {
                    tolerance.Data.AttributeMappings.Add(map[i], statement.Minors[i].PrimaryName);
                }
            }

            DmoTolerance existingTolerance;
            var globalTable = !UseOutputScopes || _CurrentDmoOutput == null
                                  ? _GlobalTolerances
                                  : _CurrentDmoOutput.LocalTolerances;
            // An existing entry with the same id is replaced; a warning is logged only when both
            // descriptions are known and differ.
            if (globalTable.TryGetValue(id.GetValue(), out existingTolerance))
            {
                var existingDef = existingTolerance.Name.GetAbsoluteFilePositions().FirstOrDefault();
                var lineInfo = existingDef == null ? string.Empty : (" in line " + existingDef.LineNumber);

                if (existingTolerance.ToleranceDescription != null && existingTolerance.ToleranceDescription != tolerance.ToleranceDescription)
                {
                    ImportLog.AppendStandardFormatedLogItem(LogState.Warning, "Dmis tolerance 'T(" + id.GetValue() + ")' was already defined as a different type" + lineInfo,
                                                      statement.CurrentLine, statementSource: statement.StatementSource);
                }
            }

            globalTable[id.GetValue()] = tolerance;
        }

        /// <summary>
        /// Stores a TA definition; unlike the other definitions, each mapped attribute holds the
        /// whole minor element, not only its primary name.
        /// </summary>
        private void CreateMeasurementValue(DmoStatement statement, DmoToleranceDescription measurementValueDescription)
        {
            var id = statement.AssignmentLabel.SecondaryName;
            var measurementValue = new DmoMeasurementValue(id, measurementValueDescription);

            string[] map = measurementValueDescription.GetMappingDescription(EnumDmoDefinitionMode.Actual);
            for(int i = 0; i < map.Length; i++)
            {
                if (map[i] != null && statement.Minors.Count > i)
                {
                    // The map entry is tested before the minor count; both must hold for the
                    // position to be mapped.
                    measurementValue.Data.AttributeMappings.Add(map[i], statement.Minors[i]);
                }
            }

            DmoMeasurementValue existingMeasurement;
            var globalTable = !UseOutputScopes || _CurrentDmoOutput == null
                                  ? _GlobalMeasurementValues
                                  : _CurrentDmoOutput.LocalMeasurementValues;
            if (globalTable.TryGetValue(id.GetValue(), out existingMeasurement))
            {
                var existingDef = existingMeasurement.Name.GetAbsoluteFilePositions().FirstOrDefault();
                var lineInfo = existingDef == null ? string.Empty : (" in line " + existingDef.LineNumber);

                if (existingMeasurement.MeasurementDescription != null && existingMeasurement.MeasurementDescription != measurementValue.MeasurementDescription)
                {
                    ImportLog.AppendStandardFormatedLogItem(LogState.Warning, "Dmis actual 'TA(" + id.GetValue() + ")' was already defined as a different type" + lineInfo,
                                                      statement.CurrentLine, statementSource: statement.StatementSource);
                }
            }

            globalTable[id.GetValue()] = measurementValue;
        }

        /// <summary>
        /// Validates an OUTPUT command and, if it passes, makes it the current output and stamps
        /// the pending texts, coordinate system, region and category onto it.
        /// </summary>
        private void CreateOutput(DmoStatement statement)
        {
            // The previous scope is closed before validation, so a rejected OUTPUT still finishes
            // it and leaves no open scope.
            if (UseOutputScopes)
            {
                FinishOutputScope(_CurrentDmoOutput);
                _CurrentDmoOutput = null;
            }

            // featureIdents and tolIdents detect repeated labels: F and FA share one set and T and
            // TA share the other, so F(A) followed by FA(A) counts as a repeat.
            var featureIdents = new HashSet<string>();
            var tolIdents = new HashSet<string>();
            var anyfeatIdens = new List<IPositionalString>(2);
            var anytolIdens = new List<IPositionalString>(4);
            var featIdents = new List<IPositionalString>(2);
            var featActIdents = new List<IPositionalString>(2);
            var tolIdents2 = new List<IPositionalString>(2);
            var nominaltolerance = false;
            var featureActual = false;
            var tolerenceActual = false;

            // Any error below drops the whole command; a repeated label only skips that parameter.
            for (int c = 0; c < statement.Minors.Count; c++)
            {
                var minor = statement.Minors[c];
                var primaryMinor = minor.PrimaryName;
                var secondaryMinor = minor.SecondaryName;

                if (primaryMinor == null)
                {
                    ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Minor word must be present for parameter " + c + " of dmis command 'OUTPUT'",
                                                      statement.CurrentLine, statementSource: statement.StatementSource);
                    return;
                }

                // Ignored minor words are skipped before the type check, so they are not rejected
                // as unknown.
                if (IgnoreOutputLabels && IgnoreOutputLabelsSet.Contains(primaryMinor.Value))
                {
                    continue;
                }

                switch (primaryMinor.Value)
                {
                    case "F":
                    case "FA":
                    case "T":
                    case "TA":
                        break;
                    default:
                        ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Minor word must either be 'F', 'FA', 'T' or 'TA' for parameter " + (c + 1) + " of dmis command 'OUTPUT'",
                                                          statement.CurrentLine, statementSource: statement.StatementSource);
                        return;
                }

                // Each accepted parameter needs a non-blank label, such as F(A) rather than F.
                if (string.IsNullOrWhiteSpace(secondaryMinor?.Value))
                {
                    ImportLog.AppendStandardFormatedLogItem(LogState.Error, "A label must be present for minor word '" + primaryMinor.Value + "' in parameter " + c + " of dmis command 'OUTPUT'",
                                                      statement.CurrentLine, statementSource: statement.StatementSource);
                    return;
                }

                switch (primaryMinor.Value)
                {
                    case "F":
                    case "FA":
                        // A repeated feature label is warned about and skipped, so it is not added
                        // twice to the ident lists.
                        if (!featureIdents.Add(secondaryMinor.Value))
                        {
                            ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"The label '{secondaryMinor}' is defined multiple times as feature in this 'OUTPUT' dmis command",
                                                              statement.CurrentLine, statementSource: statement.StatementSource);
                            continue;
                        }

                        break;
                    case "T":
                    case "TA":
                        if (!tolIdents.Add(secondaryMinor.Value))
                        {
                            ImportLog.AppendStandardFormatedLogItem(LogState.Warning, $"The label '{secondaryMinor}' is defined multiple times as tolerance in this 'OUTPUT' dmis command",
                                                              statement.CurrentLine, statementSource: statement.StatementSource);
                            continue;
                        }

                        break;
                    default:
                        throw new InvalidOperationException("Check for unique label in unknown minor word. This should not be reachable!");
                }

                // The flags record which kinds occurred; the checks after the loop use them to
                // reject mixed combinations.
                switch (primaryMinor.Value)
                {
                    case "F":
                        featIdents.Add(secondaryMinor);
                        anyfeatIdens.Add(secondaryMinor);
                        break;
                    case "FA":
                        featActIdents.Add(secondaryMinor);
                        anyfeatIdens.Add(secondaryMinor);
                        featureActual = true;
                        break;
                    case "T":
                        tolIdents2.Add(secondaryMinor);
                        anytolIdens.Add(secondaryMinor);
                        nominaltolerance = true;
                        break;
                    case "TA":
                        tolIdents2.Add(secondaryMinor);
                        anytolIdens.Add(secondaryMinor);
                        tolerenceActual = true;
                        break;
                    default:
                        ImportLog.AppendStandardFormatedLogItem(LogState.Error, "Parameter " + c + " '" + primaryMinor.GetValue() + "' is an unknown parameter type for the dmis command 'OUTPUT'",
                                                          statement.CurrentLine, statementSource: statement.StatementSource);
                        return;
                }
            }

            // Allowed combinations are features alone, with nominal tolerances, or feature actuals
            // with tolerance actuals; for example F(A) with TA(B) is rejected, because tolerance
            // actuals need at least one FA.
            if (featIdents.Count == 0 && featActIdents.Count == 0)
            {
                ImportLog.AppendStandardFormatedLogItem(LogState.Warning, "The dmis command 'OUTPUT' must have at least one feature or feature actual",
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
                return;
            }

            if (tolerenceActual && nominaltolerance)
            {
                ImportLog.AppendStandardFormatedLogItem(LogState.Warning, "The dmis command 'OUTPUT' may either have nominal tolerances or tolerance actuals but not both",
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
                return;
            }

            if (featureActual && nominaltolerance)
            {
                ImportLog.AppendStandardFormatedLogItem(LogState.Warning, "The dmis command 'OUTPUT' cannot have feature actuals if nominal tolerances are defined",
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
                return;
            }

            if (!featureActual && tolerenceActual)
            {
                ImportLog.AppendStandardFormatedLogItem(LogState.Warning, "The dmis command 'OUTPUT' requires at least one feature actual if tolerance actuals are defined",
                                                  statement.CurrentLine, statementSource: statement.StatementSource);
                return;
            }

            // Only a command that passed every check is recorded and becomes the target of the
            // definitions that follow.
            _CurrentDmoOutput = new DmoOutput();
            _DmoOutputs.Add(_CurrentDmoOutput);

            _CurrentDmoOutput.FeatureIdents = featIdents.AsReadOnly();
            _CurrentDmoOutput.FeatureActualIdents = featActIdents.AsReadOnly();
            _CurrentDmoOutput.AnyFeatureIdents = anyfeatIdens.AsReadOnly();
            _CurrentDmoOutput.AnyToleranceIdents = anytolIdens.AsReadOnly();

            // Nominal and actual tolerances share tolIdents2; the flag decides which property
            // receives it, and the other one is left as set by DmoOutput.
            if (tolerenceActual)
            {
                _CurrentDmoOutput.ToleranceActualIdents = tolIdents2.AsReadOnly();
            }
            else
            {
                _CurrentDmoOutput.ToleranceIdents = tolIdents2.AsReadOnly();
            }

            // Pending texts are assigned only to outputs without tolerance actuals; with three
            // queued texts A, B and C, Text1 gets A, Text2 gets B and Text3 gets C.
            if (!tolerenceActual)
            {
                foreach (var attr in new[] { "Text1", "Text2", "Text3" })
                {
                    if (_TextQueue.Count > 0)
                    {
                        _CurrentDmoOutput.AttributeMappings[attr] = _TextQueue.Dequeue();
                    }
                }
            }

            // Region and category are copied by reference, so outputs created between two TEXT
            // statements share the same value.
            _CurrentDmoOutput.CoordinateSystem = _ModifiedCoordinateSystem ?? DefaultCoordinateSystem;
            _CurrentDmoOutput.MeasurementRegion = _CurrentMeasurementRegion;
            _CurrentDmoOutput.MeasurementCategory = _CurrentMeasurementCategory;

            // Age 1 means the OUTFIL text was the statement right before this OUTPUT.
            if (_CurrentTextOutfilAge == 1)
            {
                _CurrentDmoOutput.PreceedingOutfil = _CurrentTextOutfil;
            }
            else if (tolerenceActual)
            {
                // Otherwise an actual output borrows the OUTFIL text of its nominal counterpart.
                var nominalOutput = FindNominalOutput(_CurrentDmoOutput);
                if (nominalOutput != null)
                {
                    _CurrentDmoOutput.NominalPrecceedingOutfil = nominalOutput.PreceedingOutfil;
                }
            }
        }

        /// <summary>
        /// Returns the output itself when it has no tolerance actuals; otherwise the newest older
        /// output with the same feature labels in the same order whose nominal tolerance labels
        /// equal its tolerance actual labels, or null.
        /// </summary>
        private DmoOutput FindNominalOutput(DmoOutput dmoOutput)
        {
            if (dmoOutput == null)
            {
                return null;
            }

            if (dmoOutput.ToleranceActualIdents.Count == 0)
            {
                return dmoOutput;
            }

            bool startLookingFurther = false;

            // Outputs are walked from newest to oldest, and matching starts only after the given
            // output has been passed, so only outputs created before it qualify.
            for (int i = _DmoOutputs.Count - 1; i >= 0; i--)
            {
                // SequenceEqual compares the label lists element by element and in order, so the
                // same labels listed in a different order do not match.
                if (startLookingFurther &&
                    Enumerable.SequenceEqual(dmoOutput.AnyFeatureIdents, _DmoOutputs[i].AnyFeatureIdents) &&
                    Enumerable.SequenceEqual(dmoOutput.ToleranceActualIdents, _DmoOutputs[i].ToleranceIdents))
                {
                    return _DmoOutputs[i];
                }

                if (_DmoOutputs[i] == dmoOutput)
                {
                    startLookingFurther = true;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves every label of an output against the definition tables and raises the result on
        /// a copy, leaving the stored output and its tables untouched.
        /// </summary>
        private void FinishOutputScope(DmoOutput dmoOutput)
        {
            if (dmoOutput == null)
            {
                return;
            }

            // The copy's local tables receive the resolved definitions, keyed by each definition's
            // own name.
            var privateCopy = dmoOutput.CopyDescription();

            foreach(var idName in privateCopy.FeatureIdents)
            {
                // Lookups use the original output as the starting point, because the copy is not
                // in _DmoOutputs and FindObject locates scopes by reference.
                var feature = FindFeature(dmoOutput, idName.GetValue());

                // Labels without a definition are left out silently.
                if (feature != null)
                {
                    privateCopy.LocalFeatures.Add(feature.Name.GetValue(), feature);
                }
            }

            foreach(var idName in privateCopy.FeatureActualIdents)
            {
                var actual = FindFeatureActual(dmoOutput, idName.GetValue());

                if (actual != null)
                {
                    privateCopy.LocalFeatureActuals.Add(actual.Name.GetValue(), actual);
                }
            }

            foreach(var idName in privateCopy.ToleranceIdents)
            {
                var tolerance = FindTolerance(dmoOutput, idName.GetValue());

                if (tolerance != null)
                {
                    privateCopy.LocalTolerances.Add(tolerance.Name.GetValue(), tolerance);
                }
            }

            foreach(var idName in privateCopy.ToleranceActualIdents)
            {
                var actual = FindMeasurementValue(dmoOutput, idName.GetValue());

                if (actual != null)
                {
                    privateCopy.LocalMeasurementValues.Add(actual.Name.GetValue(), actual);
                }
            }

            // With scopes off this runs for all outputs only at the end of input, so each output
            // gets the last definition of every label in the file.
            RaiseOutputScopeFinished(privateCopy);
        }

        /// <summary>
        /// Uses the first alias whose test regex matches and replaces with its second regex; later
        /// aliases are not tried even if that replacement leaves the name unchanged.
        /// </summary>
        private static bool ApplyRenaming(IEnumerable<Tuple<Regex, Regex, string>> renameList, string currentLabel, out string newName)
        {
            newName = null;

            foreach (var aliasPair in renameList)
            {
                if (aliasPair.Item1.IsMatch(currentLabel))
                {
                    newName = aliasPair.Item2.Replace(currentLabel, aliasPair.Item3);
                    // Returns true only when the name actually changed; for example a test regex
                    // "^PCS", a replace regex "^PCS_" and an empty replacement turn "PCS_1" into
                    // "1".
                    return newName != currentLabel;
                }
            }

            return false;
        }

        /// <summary>
        /// True if at least one regex matches anywhere in the label; an empty list never matches.
        /// </summary>
        private static bool CheckAllowedLabel(IEnumerable<Regex> coordinateSystemsAllowedSet, string label)
        {
            return coordinateSystemsAllowedSet.Any(allowedRegex => allowedRegex.IsMatch(label));
        }

        /// <summary>
        /// The four public lookups share FindObject and differ only in the global table and the
        /// per-output table they pass in.
        /// </summary>
        public DmoFeature FindFeature(DmoOutput pointOfDefinition, string objectName)
        {
            return FindObject(pointOfDefinition, objectName, _GlobalFeatures,
                              output => output.LocalFeatures);
        }

        public DmoFeatureActual FindFeatureActual(DmoOutput pointOfDefinition, string objectName)
        {
            return FindObject(pointOfDefinition, objectName, _GlobalFeatureActuals,
                              output => output.LocalFeatureActuals);
        }

        public DmoTolerance FindTolerance(DmoOutput pointOfDefinition, string objectName)
        {
            return FindObject(pointOfDefinition, objectName, _GlobalTolerances,
                              output => output.LocalTolerances);
        }

        public DmoMeasurementValue FindMeasurementValue(DmoOutput pointOfDefinition, string objectName)
        {
            return FindObject(pointOfDefinition, objectName, _GlobalMeasurementValues,
                              output => output.LocalMeasurementValues);
        }

        /// <summary>
        /// Without scopes, only the global table is consulted and pointOfDefinition is not used.
        /// </summary>
        private T FindObject<T>(DmoOutput pointOfDefinition, string objectName,
                                IReadOnlyDictionary<string, T> globalTable, Func<DmoOutput, Dictionary<string, T>> localAccessFunc) where T : class
        {
            T objectInstance;

            if (!UseOutputScopes)
            {
                if (!globalTable.TryGetValue(objectName, out objectInstance))
                {
                    return null;
                }

                return objectInstance;
            }

            // With scopes, the output's own table is searched first, which holds the definitions
            // made after that OUTPUT and before the next one.
            if (localAccessFunc(pointOfDefinition).TryGetValue(objectName, out objectInstance))
            {
                return objectInstance;
            }

            if (OutputScopeInheritance)
            {
                bool startSearchAfter = false;

                // Walking from the newest output, matching starts at pointOfDefinition (checking
                // it again) and continues through older outputs, so outputs created after it are
                // never searched.
                for (var i = _DmoOutputs.Count - 1; i >= 0; i--)
                {
                    if (_DmoOutputs[i] == pointOfDefinition)
                    {
                        startSearchAfter = true;
                    }

                    if (startSearchAfter)
                    {
                        if (localAccessFunc(_DmoOutputs[i]).TryGetValue(objectName, out objectInstance))
                        {
                            return objectInstance;
                        }
                    }
                }

                // The global table, which holds definitions made before the first OUTPUT or while
                // no scope was open, is the last fallback.
                if (globalTable.TryGetValue(objectName, out objectInstance))
                {
                    return objectInstance;
                }
            }

            // Without inheritance, a label missing from the output's own table resolves to null
            // even if it is defined globally.
            return null;
        }

        private void RaiseOutputScopeFinished(DmoOutput dmoOutput)
        {
            // Each Raise method does nothing when no handler is attached.
            OutputScopeFinished?.Invoke(this, new OutputScopeFinishedEventArgs(dmoOutput));
        }

        private void RaiseHeaderCleared(string name)
        {
            HeaderCleared?.Invoke(this, new HeaderClearedEventArgs(name));
        }

        private void RaiseHeaderDeclared(string name, IPositionalString value)
        {
            HeaderDeclared?.Invoke(this, new HeaderDeclaredEventArgs(name, value));
        }

        private void RaiseFileNameDeclared(IPositionalString fileName)
        {
            FileNameDeclared?.Invoke(this, new FileNameDeclaredEventArgs(fileName));
        }
    }
}

/*
 * Turns one framed, column-based text inspection report into an inspection plan tree: a root part
 * named after the file, one characteristic per entry and one child characteristic per vector
 * component line. DoParse runs a state machine in which each handler reads lines, mostly through
 * ProcessNextLine, and returns the next state. ProcessNextLine looks up the current state together
 * with the raw line (null at end of input) in StateTransitions. Header lines fill attribute
 * templates on _RootPart through HeaderEntryMap, and body entries add characteristics to it. At
 * EndOfFile, BuildInspectionPlan adds file properties and global variables, maps template
 * attributes, checks mandatory fields and applies path rules; Restart resets _RootPart and
 * _ImportLog for the next parse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Ins
{
    /// <summary>
    /// Instances hold per-parse state in _RootPart and _ImportLog, so a second DoParse on the same
    /// instance sees the children of the first unless Restart runs in between.
    /// </summary>
    public class InsTreeImportParser : TreeImportParserBase
    {
        public InsTreeImportParser(
            IInputSource inputSource,
            Configuration referenceConfiguration,
            CatalogCollection referenceCatalogs,
            InsParserOptions options = null) :
            base(inputSource, referenceConfiguration, referenceCatalogs)
        {
            // A null options argument falls back to a default InsParserOptions, so later reads
            // such as InsParserOptions.InsFragment and TruncationFragment never start from a null
            // options object.
            InsParserOptions = options ?? new InsParserOptions();
            // Init must run here, because DoParse sets the name and templates of _RootPart without
            // creating it.
            Init();
        }

        /// <summary>
        /// C# runs static field initializers before the static constructor body, so HeaderEntries
        /// is already filled when this loop reads it.
        /// </summary>
        static InsTreeImportParser()
        {
            HeaderEntryMap = new Dictionary<string, HeaderEntryDescription>();

            foreach (var headerEntry in HeaderEntries)
            {
                // Dictionary.Add throws on a repeated key, so every primary identifier in
                // HeaderEntries must be unique; "AEND.ST." appears twice only as a secondary
                // identifier, which is not a key here.
                HeaderEntryMap.Add(headerEntry._PrimaryIdentifier, headerEntry);
            }
        }

        /// <summary>
        /// Assigned at the start of each DoParse and cleared by Restart; every logging helper in
        /// this class writes through it, so they are only usable during a parse.
        /// </summary>
        ImportLog _ImportLog;

        /// <summary>
        /// Collects the header attributes and every characteristic entry of the current parse;
        /// ParseEntry adds children, and BuildInspectionPlan wraps it as the tree root.
        /// </summary>
        private InspectionPlanTreeItem _RootPart;

        /// <summary>
        /// Attribute template keys set on the root part from header lines, plus PartName from the
        /// file name.
        /// </summary>
        public const string PartCreator = "Creator";
        public const string PartCompany = "Company";
        public const string PartPhoneNumber = "PhoneNumber";
        public const string PartDate = "Date";
        public const string PartNumber = "PartNumber";
        public const string PartDescription = "PartDescription";
        public const string PartRevisionState = "RevisionState";
        public const string PartState = "State";
        public const string PartBemiNumber = "BemiNumber";
        public const string PartBemiDescription = "BemiDescription";
        public const string PartBemiRevisionState = "BemiRevisionState";
        public const string PartBemiOperation = "BemiOperation";
        public const string PartPositionDescription = "PositionDescription";
        public const string PartPositionNumber = "PositionNumber";
        public const string PartComment = "Comment";
        public const string PartDate2 = "Date2";
        public const string PartModel = "Model";
        public const string PartAxis = "Axis";
        public const string PartPartName = "PartName";

        /// <summary>
        /// Attribute template keys set on characteristic entries and their per-component children
        /// in ParseEntry.
        /// </summary>
        public const string CharText1 = "Text1";
        public const string CharText2 = "Text2";
        public const string CharText3 = "Text3";
        public const string CharOffset = "Offset";
        public const string CharERule = "ERule";
        public const string CharCategory = "Category";
        public const string CharXPosition = "XPosition";
        public const string CharYPosition = "YPosition";
        public const string CharZPosition = "ZPosition";
        public const string CharXDirection = "XDirection";
        public const string CharYDirection = "YDirection";
        public const string CharZDirection = "ZDirection";
        public const string CharUpperAllowance = "UpperAllowance";
        public const string CharLowerAllowance = "LowerAllowance";
        public const string CharBaseName = "BaseName";
        public const string CharLowerLimitValue = "LowerLimitValue";
        public const string CharUpperLimitValue = "UpperLimitValue";
        public const string CharTargetValue = "TargetValue";

        private InsParserOptions InsParserOptions { get; }

        /// <summary>
        /// ParseEntry gives "Feature" to each entry and "FeatureCharacteristic" to each
        /// per-component child.
        /// </summary>
        public static readonly string[] SupportedEntityRoles = { "Feature", "FeatureCharacteristic" };

        /// <summary>
        /// Lists every attribute template key this parser can write, used below to build
        /// SuggestedMappingValues.
        /// </summary>
        public static readonly string[] SupportedTemplateAttributeIdentifiers =
        {
            PartCreator,
            PartCompany,
            PartPhoneNumber,
            PartDate,
            PartNumber,
            PartDescription,
            PartRevisionState,
            PartState,
            PartBemiNumber,
            PartBemiDescription,
            PartBemiRevisionState,
            PartBemiOperation,
            PartPositionDescription,
            PartPositionNumber,
            PartComment,
            PartDate2,
            PartModel,
            PartAxis,
            PartPartName,
            CharText1,
            CharText2,
            CharText3,
            CharOffset,
            CharERule,
            CharCategory,
            CharXPosition,
            CharYPosition,
            CharZPosition,
            CharXDirection,
            CharYDirection,
            CharZDirection,
            CharUpperAllowance,
            CharLowerAllowance,
            CharBaseName,
            CharLowerLimitValue,
            CharUpperLimitValue,
            CharTargetValue,
        };

        /// <summary>
        /// A new set is built on every get, so callers may change the returned set without
        /// affecting later reads.
        /// </summary>
        public static HashSet<string> SuggestedMappingValues
        {
            get
            {
                var map = new HashSet<string>();

                foreach (var attr in SupportedTemplateAttributeIdentifiers)
                {
                    // Each identifier is stored in the form returned by ImportParserHelper.SysExp,
                    // not as the bare constant; the set drops any duplicate results.
                    map.Add(ImportParserHelper.SysExp(attr));
                }

                foreach (var fileProperty in AttributeTemplateHelper.FileProperties)
                {
                    map.Add(ImportParserHelper.SysExp(fileProperty));
                }

                // The literal "0" is added unchanged, next to the wrapped identifiers and file
                // properties.
                map.Add("0");

                return map;
            }
        }

        /// <summary>
        /// Each entry names a header label that ends at a colon and the root attribute key that
        /// receives its value; entries with four arguments also expect a second label and value on
        /// the same line. Labels are matched against upper-cased text, and only BEMERKUNG may
        /// continue over further lines.
        /// </summary>
        private static readonly List<HeaderEntryDescription> HeaderEntries = new List<HeaderEntryDescription>
        {
            new HeaderEntryDescription("ERSTELLER", PartCreator, "DATUM", PartDate2),
            new HeaderEntryDescription("FIRMA", PartCompany, "TELEFON", PartPhoneNumber),
            new HeaderEntryDescription("TEIL-NR.", PartNumber, "AEND.ST.", PartRevisionState),
            new HeaderEntryDescription("TEIL-BEZ.", PartDescription, "STAND", PartState),
            new HeaderEntryDescription("BEMI-NR.", PartBemiNumber, "AEND.ST.", PartBemiRevisionState),
            new HeaderEntryDescription("BEMI-BEZ.", PartBemiDescription, "OP-FOLGE", PartBemiOperation),
            new HeaderEntryDescription("POS-BEZ.", PartPositionDescription, "POS-NR.", PartPositionNumber),
            new HeaderEntryDescription("BEMERKUNG", PartComment) { _MultiLine = true },
            new HeaderEntryDescription("DATE", PartDate),
            new HeaderEntryDescription("MODEL", PartModel),
            new HeaderEntryDescription("3D-AXIS", PartAxis)
        };

        /// <summary>
        /// Marker lines that drive StateTransitions; ProcessNextLine passes the raw, untrimmed line
        /// to the lookup.
        /// </summary>
        private const string HeaderFrame = "+------------------------------------------------------------------------------+";
        private const string PartAttributesMarker = "I------------------------------------------------------------------------------I";
        private const string _HeaderGroupSeperator = "I ---------------------------------------------------------------------------- I";
        private const string CharEntrySeperator = "--------------------------------------------------------------------------------";
        private const string _FooterFrame = "I------------------------------------------------------------------------------+";

        /// <summary>
        /// Maps a state plus a marker line, or null for end of input, to the next state and an
        /// optional resource key that ProcessNextLine logs as a warning. A well-formed file runs
        /// HeaderFrame, title lines, PartAttributesMarker, attribute lines with group separators,
        /// HeaderFrame, then entries split by CharEntrySeperator. In FindNextEntry, AtBody and
        /// InBody only CharEntrySeperator keeps parsing the body, and any other marker or end of
        /// input ends the parse. AtBody is used only as a lookup state; no transition leads to it.
        /// </summary>
        private static readonly Dictionary<StateTransitionIndexPair, StateTransitionInfo> StateTransitions =
            new Dictionary<StateTransitionIndexPair, StateTransitionInfo>
            {
                {
                    new StateTransitionIndexPair(EnumStateContext.Start, null),
                    new StateTransitionInfo(EnumStateContext.EndOfFile, true, "Log.InsHeader.EOF")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.Start, HeaderFrame),
                    new StateTransitionInfo(EnumStateContext.InUpperHeader)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.Start, PartAttributesMarker),
                    new StateTransitionInfo(EnumStateContext.InHeaderBody, true, "Log.InsHeader.PAM")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.Start, _HeaderGroupSeperator),
                    new StateTransitionInfo(EnumStateContext.InHeaderBody, true, "Log.InsHeader.HGS")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.Start, CharEntrySeperator),
                    new StateTransitionInfo(EnumStateContext.InBody, true, "Log.InsHeader.CES")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.Start, _FooterFrame),
                    new StateTransitionInfo(EnumStateContext.EndOfFile, true, "Log.InsHeader.FF")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InUpperHeader, null),
                    new StateTransitionInfo(EnumStateContext.EndOfFile, true, "Log.PartAttributes.EOF")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InUpperHeader, HeaderFrame),
                    new StateTransitionInfo(EnumStateContext.InBody, true, "Log.PartAttributes.HF")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InUpperHeader, PartAttributesMarker),
                    new StateTransitionInfo(EnumStateContext.InHeaderBody)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InUpperHeader, _HeaderGroupSeperator),
                    new StateTransitionInfo(EnumStateContext.InHeaderBody, true, "Log.PartAttributes.HGS")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InUpperHeader, CharEntrySeperator),
                    new StateTransitionInfo(EnumStateContext.InBody, true, "Log.PartAttributes.CES")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InUpperHeader, _FooterFrame),
                    new StateTransitionInfo(EnumStateContext.EndOfFile, true, "Log.PartAttributes.FF")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InHeaderBody, null),
                    new StateTransitionInfo(EnumStateContext.EndOfFile, true, "Log.PartAttributeLine.EOF")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InHeaderBody, HeaderFrame),
                    new StateTransitionInfo(EnumStateContext.InBody)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InHeaderBody, PartAttributesMarker),
                    new StateTransitionInfo(EnumStateContext.InHeaderBody, true, "Log.PartAttributeLine.PAM")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InHeaderBody, _HeaderGroupSeperator),
                    new StateTransitionInfo(EnumStateContext.InHeaderBody)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InHeaderBody, CharEntrySeperator),
                    new StateTransitionInfo(EnumStateContext.InBody, true, "Log.PartAttributeLine.CES")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InHeaderBody, _FooterFrame),
                    new StateTransitionInfo(EnumStateContext.EndOfFile, true, "Log.PartAttributeLine.FF")
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.FindNextEntry, null),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.FindNextEntry, HeaderFrame),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.FindNextEntry, PartAttributesMarker),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.FindNextEntry, _HeaderGroupSeperator),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.FindNextEntry, CharEntrySeperator),
                    new StateTransitionInfo(EnumStateContext.InBody)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.FindNextEntry, _FooterFrame),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.AtBody, null),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.AtBody, HeaderFrame),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.AtBody, PartAttributesMarker),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.AtBody, _HeaderGroupSeperator),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.AtBody, CharEntrySeperator),
                    new StateTransitionInfo(EnumStateContext.InBody)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.AtBody, _FooterFrame),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InBody, null),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InBody, HeaderFrame),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InBody, PartAttributesMarker),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InBody, _HeaderGroupSeperator),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InBody, CharEntrySeperator),
                    new StateTransitionInfo(EnumStateContext.InBody)
                },
                {
                    new StateTransitionIndexPair(EnumStateContext.InBody, _FooterFrame),
                    new StateTransitionInfo(EnumStateContext.EndOfFile)
                }
            };

        /// <summary>
        /// Looks up a HeaderEntries item by its upper-cased primary label; filled once by the
        /// static constructor.
        /// </summary>
        private static readonly Dictionary<string, HeaderEntryDescription> HeaderEntryMap;

        /// <summary>
        /// The base restart runs first, then the log reference is dropped and a fresh empty root
        /// replaces the one that holds the previous parse's data.
        /// </summary>
        public override void Restart()
        {
            base.Restart();

            _ImportLog = null;

            Init();
        }

        private void Init()
        {
            // The empty name is a placeholder; DoParse renames the root from the source file name.
            _RootPart = new InspectionPlanTreeItem(InspectionPlanItemType.Part, string.Empty);
        }

        /// <summary>
        /// Needs exactly one source and always returns from the EndOfFile case, because the loop
        /// has no other exit; exceptions from reading or building propagate after the stream and
        /// reader are disposed.
        /// </summary>
        protected override TreeDataImage DoParse(
            IImportContext context,
            IReadOnlyCollection<IInputSource> sources,
            ImportLog importLog,
            CancelEventArgs e = null,
            bool generateHighlightInformation = false,
            INotifier notifier = null)
        {
            // Passing zero sources or more than one throws ArgumentException before any state is
            // changed.
            if (sources.Count != 1)
                throw new ArgumentException("There must be exactly one source", nameof(sources));

            var source = sources.First();
            TreeDataImage result;

            // Stored in a field so the nested handlers can log without taking the log as a
            // parameter.
            _ImportLog = importLog;

            // The file name without directory or extension names the part; a source named A123.ins
            // gives the root name A123, which is also stored as the PartName template.
            var partName = Path.GetFileNameWithoutExtension(source.GetSourceFullName());
            _RootPart.Name = partName;
            _RootPart.AttributeTemplates.Initialize(
                PartPartName,
                new BasicPositionalString(partName));

            // The provider's intern string cache is cleared when the parse reaches EndOfFile.
            var provider = TreeImportParserBase.CreateTokenProvider(generateHighlightInformation);
            {
                using (var stream = source.GetInputAsStream())
                using (var rdr = new StoringLineCountingReader(new StreamReader(stream), provider))
                {
                    // Every parse begins by searching for the opening HeaderFrame.
                    var state = EnumStateContext.Start;

                    // Each handler consumes lines and returns the next state; the loop ends only
                    // through the return in the EndOfFile case.
                    while (true)
                    {
                        switch (state)
                        {
                            case EnumStateContext.Start:
                                state = FindHeaderFrame(rdr);
                                break;
                            case EnumStateContext.InUpperHeader:
                                state = ParseUpperHeader(rdr);
                                break;
                            case EnumStateContext.InHeaderBody:
                                state = ParseHeaderAttributeLine(rdr);
                                break;
                            case EnumStateContext.InBody:
                                state = ParseEntry(rdr);

                                break;
                            case EnumStateContext.FindNextEntry:
                                state = FindNextEntry(rdr);

                                break;
                            case EnumStateContext.EndOfFile:
                                // Only this branch returns from the loop, so the cache is cleared
                                // before any tree is built.
                                provider.ClearInternStringCache();

                                result = BuildInspectionPlan(
                                    context.GetTargetPath(),
                                    source,
                                    context.GetGlobalVariables());

                                return result;
                            // A state with no handler here, such as AtBody, is logged as an error,
                            // and the parse ends with whatever was collected so far.
                            default:
                                _ImportLog.AppendStandardFormatedLogItem(
                                    LogState.Error,
                                    ResourceHelper.Format<InsTreeImportParser>("Log.UnknownState", state),
                                    rdr.PreviousLineCount + 1);
                                state = EnumStateContext.EndOfFile;

                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Parses the next non-empty line and identify it
        /// </summary>
        /// <param name="rdr">the source reader</param>
        /// <param name="currentState">the current parser state</param>
        /// <param name="transition">if the line triggers a state transition this parameter gets the transition</param>
        /// <returns>true if the line triggers a state transition</returns>
        private bool ProcessNextLine(StoringLineCountingReader rdr, EnumStateContext currentState, out StateTransitionInfo transition, bool ignoreEmptyLine = true)
        {
            // True while inside a $$START_UPDATE block; every line up to and including the
            // matching $$END_UPDATE is dropped.
            var inStartUpdate = false;
            string line;

            while (true)
            {
                line = rdr.ReadLine();

                var lineTrimmed = line?.Trim();

                // With the default ignoreEmptyLine, which every call in this class keeps,
                // whitespace-only lines are skipped too, because the trimmed text is tested.
                if (ignoreEmptyLine && lineTrimmed != null && lineTrimmed.Equals(string.Empty, StringComparison.Ordinal))
                {
                    // ignore empty lines
                    continue;
                }

                if (inStartUpdate)
                {
                    // End of input inside an update block stops the loop with a null line, so the
                    // state's end-of-input transition still applies.
                    if (lineTrimmed == null)
                        break;

                    // The end marker is compared trimmed and case-insensitively, and is itself
                    // skipped by the continue below.
                    if (lineTrimmed != null && lineTrimmed.Equals("$$END_UPDATE", StringComparison.OrdinalIgnoreCase))
                    {
                        inStartUpdate = false;
                    }

                    continue;
                }

                // The start marker is matched trimmed and case-insensitively, and is never passed
                // on to the transition lookup.
                if (lineTrimmed != null && lineTrimmed.Equals("$$START_UPDATE", StringComparison.OrdinalIgnoreCase))
                {
                    // This is the beginning of the update. Ignore it.
                    inStartUpdate = true;
                    continue;
                }

                // Any other line, including null at end of input outside an update block, is
                // handed to the transition lookup.
                break;
            }

            // On a miss the method returns false, and the caller reads the line again from
            // rdr.LastReadLine and treats it as content.
            if (StateTransitions.TryGetValue(new StateTransitionIndexPair(currentState, line), out transition))
            {
                // The warning uses rdr.PreviousLineCount + 1 as its line number, the same offset
                // every log call in this class uses.
                if (transition.IssueWarning != null)
                    _ImportLog.AppendStandardFormatedLogItem(
                        LogState.Warning,
                        ResourceHelper.Get<InsTreeImportParser>(transition.IssueWarning),
                        rdr.PreviousLineCount + 1);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reached after an entry with an empty name line; each call reads one line, and only a
        /// CharEntrySeperator line returns to InBody, while any other marker or end of input ends
        /// the parse.
        /// </summary>
        private EnumStateContext FindNextEntry(StoringLineCountingReader rdr)
        {
            StateTransitionInfo transition;

            if (ProcessNextLine(rdr, EnumStateContext.FindNextEntry, out transition))
                return transition.NewState;

            // Error
            _ImportLog.AppendStandardFormatedLogItem(
                LogState.Warning,
                "Error stub: found random data",
                rdr.PreviousLineCount + 1);

            // Staying in FindNextEntry makes DoParse call this again, so each skipped line of
            // content logs one warning.
            return EnumStateContext.FindNextEntry;
        }

        /// <summary>
        /// Skips content until any marker or end of input; the loop always ends, because Start has
        /// an entry for a null line.
        /// </summary>
        private EnumStateContext FindHeaderFrame(StoringLineCountingReader rdr)
        {
            StateTransitionInfo transition;
            // Example: five lines of content before the frame log three warnings, and then one
            // summary reporting 5 - 3 = 2 more.
            var repeatCount = 0;

            while (!ProcessNextLine(rdr, EnumStateContext.Start, out transition))
            {
                // Only the first three content lines are logged one by one, which keeps a long
                // unrecognised prefix from flooding the log.
                if (repeatCount < 3)
                    _ImportLog.AppendStandardFormatedLogItem(
                        LogState.Warning,
                        ResourceHelper.Get<InsTreeImportParser>("Log.InsHeader.R"),
                        rdr.PreviousLineCount + 1);

                repeatCount++;
            }

            // The summary is written without a line number and only when more than three lines
            // were skipped.
            if (repeatCount > 3)
                _ImportLog.AppendStandardFormatedLogItem(
                    LogState.Success,
                    ResourceHelper.Format<InsTreeImportParser>("Log.Repeat", repeatCount - 3));
            return transition.NewState;
        }

        /// <summary>
        /// Reads the title lines between the HeaderFrame and the PartAttributesMarker; a framed
        /// line counts as valid only if it is blank inside or reads INSPECTION CONTROL-LIST in any
        /// case.
        /// </summary>
        private EnumStateContext ParseUpperHeader(StoringLineCountingReader rdr)
        {
            StateTransitionInfo transition;

            // Each line that is not a marker is checked as a title line, and the loop stops at the
            // first transition.
            while (!ProcessNextLine(rdr, EnumStateContext.InUpperHeader, out transition))
            {
                var line = rdr.LastReadLine.Value.Trim();
                // Reader will remove empty lines, thus no comparison to string.empty needed

                if (line.Length > 1 && line.StartsWith("I") && line.EndsWith("I"))
                {
                    // The Length > 1 test above keeps this Substring from getting a length of -1
                    // on a lone "I"; "II" gives an empty inner text that passes without a warning.
                    line = line.Substring(1, line.Length - 2).Trim();

                    if (line != string.Empty && line.ToUpperInvariant() != "INSPECTION CONTROL-LIST")
                        _ImportLog.AppendStandardFormatedLogItem(
                            LogState.Warning,
                            ResourceHelper.Format<InsTreeImportParser>("Log.PartAttributes.InvalidTitle", line),
                            rdr.PreviousLineCount + 1);
                }
                else
                {
                    _ImportLog.AppendStandardFormatedLogItem(
                        LogState.Warning,
                        ResourceHelper.Get<InsTreeImportParser>("Log.PartAttributes.NoTitle"),
                        rdr.PreviousLineCount + 1);
                }
            }

            return transition.NewState;
        }

        /// <summary>
        /// Handles one header line per call; a framed line with text is parsed for attributes, a
        /// framed blank line is ignored, and an unframed line logs a warning.
        /// </summary>
        private EnumStateContext ParseHeaderAttributeLine(StoringLineCountingReader rdr)
        {
            StateTransitionInfo transition;

            if (ProcessNextLine(rdr, EnumStateContext.InHeaderBody, out transition))
            {
                // A HeaderFrame in the header body may be a group separator and not the end of the
                // header, so the following line decides through CheckForWrongHeaderEnding.
                if (transition.NewState == EnumStateContext.InBody)
                {
                    return CheckForWrongHeaderEnding(rdr);
                }

                return transition.NewState;
            }

            // Every other transition leaves the header body unchanged, including the silent one
            // for a group separator.
            var lineToCheck = rdr.LastReadLine.Value.Trim();

            if (lineToCheck.Length > 1 && lineToCheck.StartsWith("I") && lineToCheck.EndsWith("I"))
            {
                // The same Length > 1 guard as in ParseUpperHeader protects this Substring.
                if (lineToCheck.Substring(1, lineToCheck.Length - 2).Trim() != string.Empty)
                    return ExtractHeaderAttributesFromCurrentLine(rdr);
            }
            else
            {
                _ImportLog.AppendStandardFormatedLogItem(
                    LogState.Warning,
                    ResourceHelper.Get<InsTreeImportParser>("Log.PartAttributeLine.R"),
                    rdr.PreviousLineCount + 1);
            }

            return EnumStateContext.InHeaderBody;
        }

        /// <summary>
        /// Reads fixed-column cells: the label runs from index 1 to the first colon, and the value
        /// runs from after the colon up to the entry's primary length. A second label and value,
        /// when expected, start at primary length + 1. Values are stored on the root part; a short
        /// line yields shorter or empty values, because RetrieveAttributeTemplate clips to the
        /// line.
        /// </summary>
        private EnumStateContext ExtractHeaderAttributesFromCurrentLine(StoringLineCountingReader rdr)
        {
            var nextState = EnumStateContext.InHeaderBody;
            var line = rdr.LastReadLine.Value;
            var lineCount = rdr.PreviousLineCount;
            var charCount = rdr.PreviousCharacterCount;

            // The search starts at index 1, skipping the frame character at index 0.
            var colonIndex = line.IndexOf(':', 1);

            if (colonIndex >= 0)
            {
                // The label is trimmed and upper-cased before lookup, so " Teil-Nr. :" and
                // "TEIL-NR.:" both find the same entry.
                var type = line.Substring(1, colonIndex - 1).Trim().ToUpperInvariant();
                HeaderEntryDescription description;

                if (HeaderEntryMap.TryGetValue(type, out description))
                {
                    // Example: a primary length of 40 with the colon at index 12 gives 28
                    // characters, so the value is taken from indices 13 to 40.
                    var cellLength = description.GetPrimaryLength() - colonIndex;

                    // A negative length means the colon lies beyond the primary cell; this is
                    // logged as a missing primary colon.
                    if (cellLength >= 0)
                    {
                        // A multi-line entry consumes the following lines, so its returned state
                        // replaces InHeaderBody, and any secondary identifier is not read.
                        if (description._MultiLine)
                        {
                            var firstEntry = RetrieveAttributeTemplate(line, colonIndex + 1, cellLength, lineCount, charCount);
                            nextState = CompleteMultilineAttributeTemplate(rdr, firstEntry, description);
                        }
                        else
                        {
                            var entry = RetrieveAttributeTemplate(line, colonIndex + 1, cellLength, lineCount, charCount);
                            // Replace is used so that a repeated header label overwrites the
                            // earlier value.
                            _RootPart.AttributeTemplates.Replace(description._PrimaryMapping, entry);

                            if (description._SecondaryIdentifier != null)
                            {
                                // The second label starts one character after the primary cell; a
                                // line ending before that logs the EOL warning.
                                var secondColonStart = description.GetPrimaryLength() + 1;

                                if (secondColonStart < line.Length)
                                {
                                    var secondColonIndex = line.IndexOf(':', secondColonStart);

                                    if (secondColonIndex >= 0)
                                    {
                                        // The second label is trimmed and upper-cased, like the
                                        // primary one, and must equal the expected secondary
                                        // identifier exactly.
                                        var secondType = line.Substring(secondColonStart, secondColonIndex - secondColonStart).Trim().ToUpperInvariant();

                                        if (secondType == description._SecondaryIdentifier)
                                        {
                                            // Example: a secondary length of 30, a second label
                                            // start of 41 and a colon at 50 give 30 - 9 - 1 = 20
                                            // characters, read from indices 51 to 70.
                                            var secondCellLength = description.GetSecondaryLength() - (secondColonIndex - secondColonStart) - 1;

                                            if (secondCellLength >= 0)
                                            {
                                                var secondEntry = RetrieveAttributeTemplate(line, secondColonIndex + 1, secondCellLength, lineCount, charCount);
                                                _RootPart.AttributeTemplates.Replace(description._SecondaryMapping, secondEntry);
                                            }
                                            else
                                                _ImportLog.AppendStandardFormatedLogItem(
                                                    LogState.Warning,
                                                    ResourceHelper.Get<InsTreeImportParser>("Log.PartAttributeLine.MissingSecondaryColon"),
                                                    lineCount + 1);
                                        }
                                        else
                                            _ImportLog.AppendStandardFormatedLogItem(
                                                LogState.Warning,
                                                ResourceHelper.Format<InsTreeImportParser>("Log.PartAttributeLine.WrongSecondaryIdent", description._SecondaryIdentifier, secondType),
                                                lineCount + 1);
                                    }
                                    else
                                        _ImportLog.AppendStandardFormatedLogItem(
                                            LogState.Warning,
                                            ResourceHelper.Get<InsTreeImportParser>("Log.PartAttributeLine.MissingSecondaryColon"),
                                            lineCount + 1);
                                }
                                else
                                    _ImportLog.AppendStandardFormatedLogItem(
                                        LogState.Warning,
                                        ResourceHelper.Format<InsTreeImportParser>("Log.PartAttributeLine.EOL", description._SecondaryIdentifier),
                                        lineCount + 1);
                            }
                        }
                    }
                    else
                        _ImportLog.AppendStandardFormatedLogItem(
                            LogState.Warning,
                            ResourceHelper.Get<InsTreeImportParser>("Log.PartAttributeLine.MissingPrimaryColon"),
                            lineCount + 1);
                }
                else
                    _ImportLog.AppendStandardFormatedLogItem(
                        LogState.Success,
                        ResourceHelper.Format<InsTreeImportParser>("Log.PartAttributeLine.UnknownIdent", type),
                        lineCount + 1);
            }
            else
                _ImportLog.AppendStandardFormatedLogItem(
                    LogState.Warning,
                    ResourceHelper.Get<InsTreeImportParser>("Log.PartAttributeLine.MissingPrimaryColon"),
                    lineCount + 1);

            return nextState;
        }

        /// <summary>
        /// Collects the continuation lines of a multi-line header value until the next marker and
        /// joins them into one value with the file positions of all its parts. Every non-marker
        /// line up to that marker belongs to the value, whether it is framed or not.
        /// </summary>
        private EnumStateContext CompleteMultilineAttributeTemplate(StoringLineCountingReader rdr, IPositionalString templateFirstLine, HeaderEntryDescription descr)
        {
            // Holds the value already read after the label on the first line, followed by one item
            // for each continuation line.
            var positionalString = new List<IPositionalString>
            {
                templateFirstLine
            };

            EnumStateContext nextState;

            while (true)
            {
                StateTransitionInfo transition;
                if (ProcessNextLine(rdr, EnumStateContext.InHeaderBody, out transition))
                {
                    nextState = transition.NewState;

                    // A HeaderFrame that ends the multi-line value gets the same group-separator
                    // check as in ParseHeaderAttributeLine.
                    if (nextState == EnumStateContext.InBody)
                    {
                        nextState = CheckForWrongHeaderEnding(rdr);
                    }

                    break;
                }

                // Continuation lines have no label, so the cell runs from index 1 for the full
                // primary length; trailing whitespace is removed first.
                var line = rdr.LastReadLine.Value.TrimEnd();
                positionalString.Add(
                    RetrieveAttributeTemplate(
                        line,
                        1,
                        descr.GetPrimaryLength(),
                        rdr.PreviousLineCount,
                        rdr.PreviousCharacterCount));
            }

            var stringBuilder = new System.Text.StringBuilder();
            var positionList = new List<FilePositionInfo>();
            var first = true;

            foreach (var str in positionalString)
            {
                // Null parts are skipped, so they add neither text nor a line break.
                if (str == null)
                    continue;

                if (first)
                {
                    first = false;
                }
                else
                {
                    // A line break goes between parts and not after the last; an empty part still
                    // adds one, so "A", "" and "B" give A, a blank line and B.
                    stringBuilder.Append(Environment.NewLine);
                }

                stringBuilder.Append(str.GetValue());
                positionList.AddRange(str.GetAbsoluteFilePositions());
            }

            // The combined value keeps the file positions of every part, in order.
            IPositionalString combinedStr = new BasicPositionalString(stringBuilder.ToString(), positionList);

            // Written with Replace, so a later BEMERKUNG block overwrites an earlier one.
            _RootPart.AttributeTemplates.Replace(descr._PrimaryMapping, combinedStr);

            return nextState;
        }

        /// <summary>
        /// Looks ahead past a HeaderFrame to decide whether the header really ended. The next
        /// non-blank line is peeked with a raw ReadLine, so update blocks are not skipped here, and
        /// it is handed back with ReReadLastLine before deciding.
        /// </summary>
        private EnumStateContext CheckForWrongHeaderEnding(StoringLineCountingReader rdr)
        {
            string line;
            // Whitespace-only lines are skipped; end of input during the look-ahead ends the
            // parse.
            do
            {
                line = rdr.ReadLine();
                if (line == null)
                    return EnumStateContext.EndOfFile;

                line = line.Trim();
            } while (line == string.Empty);

            rdr.ReReadLastLine();

            // A framed I...I line after the frame means the header continues, so the frame acted
            // as a group separator; this is logged as a warning.
            if (line.StartsWith("I") && line.EndsWith("I"))
            {
                _ImportLog.AppendStandardFormatedLogItem(
                    LogState.Warning,
                    ResourceHelper.Get<InsTreeImportParser>("Log.HeaderFrameAsGroupSeparator"),
                    rdr.PreviousLineCount + 1);

                return EnumStateContext.InHeaderBody;
            }

            // For example, a CharEntrySeperator starts with '-', so the body begins.
            return EnumStateContext.InBody;
        }

        /// <summary>
        /// Parses one entry after a separator line: optional T1, T2 and T3 text lines in that
        /// order, a name line, an optional Offset line, an E rule line that also holds the
        /// category, one line that is read and not used, and then component lines until the next
        /// marker. The entry is added to the root only if it reaches the component lines; an
        /// earlier transition returns its state and drops the partial entry.
        /// </summary>
        private EnumStateContext ParseEntry(StoringLineCountingReader rdr)
        {
            StateTransitionInfo transition;

            // Passing null makes the handler keep names unchanged unless the truncation option is
            // on.
            var ruleHandler = new CharacteristicRenameHandler(InsParserOptions.TruncationFragment.ApplyMpNameRule ? InsParserOptions.TruncationFragment.MpNameRule : null);

            // The name is set later from the truncated name line; the empty name is only a
            // placeholder.
            InspectionPlanTreeItem entry = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, string.Empty);
            entry.AddEntityRole("Feature");
            // In AtBody a second separator right away returns InBody, so DoParse starts a new
            // entry, and any other marker or end of input ends the parse.
            if (ProcessNextLine(rdr, EnumStateContext.AtBody, out transition))
                return transition.NewState;

            var line = rdr.LastReadLine.Value;
            var lineCount = rdr.PreviousLineCount;

            // first special text line(s)?
            if (line.StartsWith("T1", StringComparison.OrdinalIgnoreCase))
            {
                // Text lines are read from index 5 for 56 characters, that is indices 5 to 60, and
                // T2 or T3 is checked only after T1 was found.
                IPositionalString text1 = RetrieveAttributeTemplate(line, 5, 56, lineCount, rdr.PreviousCharacterCount);
                entry.AttributeTemplates.Replace(CharText1, text1);

                if (ProcessNextLine(rdr, EnumStateContext.InBody, out transition))
                    return transition.NewState;
                line = rdr.LastReadLine.Value;

                // second special text line?
                if (line.StartsWith("T2", StringComparison.OrdinalIgnoreCase))
                {
                    IPositionalString text2 = RetrieveAttributeTemplate(line, 5, 56, lineCount, rdr.PreviousCharacterCount);
                    entry.AttributeTemplates.Replace(CharText2, text2);

                    if (ProcessNextLine(rdr, EnumStateContext.InBody, out transition))
                        return transition.NewState;
                    line = rdr.LastReadLine.Value;

                    // third special text line?
                    if (line.StartsWith("T3", StringComparison.OrdinalIgnoreCase))
                    {
                        IPositionalString text3 = RetrieveAttributeTemplate(line, 5, 56, lineCount, rdr.PreviousCharacterCount);
                        entry.AttributeTemplates.Replace(CharText3, text3);

                        if (ProcessNextLine(rdr, EnumStateContext.InBody, out transition))
                            return transition.NewState;
                        line = rdr.LastReadLine.Value;
                    }
                }
            }

            // Allowance Identifier Name line
            IPositionalString namePositional = RetrieveAttributeTemplate(line, default(int?), default(int?), lineCount, rdr.PreviousCharacterCount);
            // The name line is taken whole and trimmed; an empty name drops this entry, and
            // FindNextEntry skips to the next separator.
            if (string.IsNullOrEmpty(namePositional.GetValue()))
            {
                return EnumStateContext.FindNextEntry;
            }

            // The base name, which may be truncated, names the entry and its children; the
            // untrimmed name line is kept for the redefinition message.
            var baseNamePositional = ruleHandler.ApplyTruncationRule(namePositional);
            entry.AddEntityRole("Feature");
            entry.Name = baseNamePositional.GetValue();
            entry.FilePositionInfos.AddRange(baseNamePositional.GetAbsoluteFilePositions());
            entry.AttributeTemplates.Replace(CharBaseName, baseNamePositional);

            if (ProcessNextLine(rdr, EnumStateContext.InBody, out transition))
                return transition.NewState;
            line = rdr.LastReadLine.Value;

            // Offset line?
            if (line.StartsWith(CharOffset, StringComparison.OrdinalIgnoreCase))
            {
                // The Offset value runs from index 10 to the end of the line.
                var offset = RetrieveAttributeTemplate(line, 10, null, lineCount, rdr.PreviousCharacterCount);
                entry.AttributeTemplates.Replace(CharOffset, offset);

                if (ProcessNextLine(rdr, EnumStateContext.InBody, out transition))
                    return transition.NewState;
                line = rdr.LastReadLine.Value;
            }

            // E rule line
            var eRule = RetrieveAttributeTemplate(line, 10, 6, lineCount, rdr.PreviousCharacterCount);
            // The E rule is read from indices 10 to 15 of the line after the name line, or after
            // the Offset line if there is one.
            entry.AttributeTemplates.Replace(CharERule, eRule);

            // from column 72 on is the "*** CATEGORY ***" string
            var category = RetrieveAttributeTemplate(line, 72, default(int?), lineCount, rdr.PreviousCharacterCount);
            // The category is taken from index 72 to the end of the same line that holds the E
            // rule.
            entry.AttributeTemplates.Replace(CharCategory, category);

            // This line is read only so it is consumed; only a marker here changes the flow.
            if (ProcessNextLine(rdr, EnumStateContext.InBody, out transition))
                return transition.NewState;

            // next line(s) is(are) the target - lower tol. - upper tol. of coordinates / angles
            // usually there are tree or four entries but might as well be nX+2 if there are n tolerances
            var compSet = new List<VectorComponentTolerances>(4);
            EnumStateContext newState;

            // ParseVectorsComponents returns false only at a marker or end of input, and newState
            // then holds that transition's state.
            while (true)
            {
                VectorComponentTolerances vc;

                if (!ParseVectorsComponents(rdr, out vc, out newState))
                {
                    break;
                }

                compSet.Add(vc);
            }

            // create an extra child for every single tolerance individual from the compSet
            // also add an additional information about this charValue
            foreach (var vc in compSet)
            {
                // A component becomes a child unless it is "N" with both allowances blank and
                // CreatePosCharacteristicsWithoutTolerance off; the null check drops the
                // placeholders of skipped Angles blocks.
                if (vc?.Component != null &&
                    (!vc.Component.GetValue().Equals("N", StringComparison.InvariantCultureIgnoreCase) ||
                     InsParserOptions.InsFragment.CreatePosCharacteristicsWithoutTolerance ||
                     !string.IsNullOrWhiteSpace(vc.UAllow.GetValue()) ||
                     !string.IsNullOrWhiteSpace(vc.LAllow.GetValue())))
                {
                    // Each child is named base name + "." + component, such as P1.X, and keeps the
                    // file position of the component letter.
                    var subChar = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, baseNamePositional.GetValue() + "." + vc.Component.GetValue(), vc.Component.GetAbsoluteFilePositions());
                    subChar.AddEntityRole("FeatureCharacteristic");
                    // For X, Y and Z the position and direction values go onto the parent entry,
                    // not onto the child; other components set only child attributes.
                    if (vc.Component.GetValue().Equals("X", StringComparison.InvariantCultureIgnoreCase))
                    {
                        entry.AttributeTemplates.Replace(CharXPosition, vc.PositionCoordinate);
                        entry.AttributeTemplates.Replace(CharXDirection, vc.DirectionCoordinate);
                    }

                    if (vc.Component.GetValue().Equals("Y", StringComparison.InvariantCultureIgnoreCase))
                    {
                        entry.AttributeTemplates.Replace(CharYPosition, vc.PositionCoordinate);
                        entry.AttributeTemplates.Replace(CharYDirection, vc.DirectionCoordinate);
                    }

                    if (vc.Component.GetValue().Equals("Z", StringComparison.InvariantCultureIgnoreCase))
                    {
                        entry.AttributeTemplates.Replace(CharZPosition, vc.PositionCoordinate);
                        entry.AttributeTemplates.Replace(CharZDirection, vc.DirectionCoordinate);
                    }

                    // Allowances and limits are set only when the allowance is not blank, so a
                    // child may hold only one of its two limits.
                    if (!string.IsNullOrWhiteSpace(vc.UAllow.GetValue()))
                    {
                        subChar.AttributeTemplates.Replace(CharUpperAllowance, vc.UAllow);

                        if (!string.IsNullOrWhiteSpace( vc.PositionCoordinate.GetValue()) )
                        {
                            // The upper limit is the position plus the upper allowance, combined
                            // with the given addition; for example position 12.5 with upper
                            // allowance 0.3 gives 12.8.
                            var uLimit = ImportParserHelper.PositionalStringDecimalOperation(vc.PositionCoordinate, vc.UAllow, (x, y) => x + y);
                            subChar.AttributeTemplates.Replace(CharUpperLimitValue, uLimit);
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(vc.LAllow.GetValue()))
                    {
                        subChar.AttributeTemplates.Replace(CharLowerAllowance, vc.LAllow);

                        if (!string.IsNullOrWhiteSpace(vc.PositionCoordinate.GetValue()))
                        {
                            // The lower limit also adds its allowance, so a signed lower allowance
                            // of -0.2 on position 12.5 gives 12.3.
                            var lLimit = ImportParserHelper.PositionalStringDecimalOperation(vc.PositionCoordinate, vc.LAllow, (x, y) => x + y);
                            subChar.AttributeTemplates.Replace(CharLowerLimitValue, lLimit);
                        }
                    }

                    // The target value is the position value only, without the offset.
                    if (!string.IsNullOrEmpty(vc.PositionCoordinate.GetValue()))
                    {
                        subChar.AttributeTemplates.Replace(CharTargetValue, vc.PositionCoordinate);
                    }

                    entry.AddChild(subChar);
                }
            }

            InspectionPlanTreeItem oldChild;
            // A root child with the same name logs an informational message; the new entry is
            // still added, and AddChild decides what becomes of the old one.
            if (_RootPart.TryGetChild(entry.Name, out oldChild))
            {
                string str = "";
                // The extra note is added only when truncation changed the name, so the message
                // can show the name before truncation.
                if (entry.Name != namePositional.GetValue())
                {
                    str = ResourceHelper.Format<InsTreeImportParser>("Log.CharEntry.MeasurementPointRedefinedAddition", namePositional);
                }
                
                _ImportLog.AppendStandardFormatedLogItem(
                    LogState.Success,
                    ResourceHelper.Format<InsTreeImportParser>("Log.CharEntry.MeasurementPointRedefined", entry.Name, str),
                    lineCount + 1);
            }

            _RootPart.AddChild(entry);

            // This is the state of the marker that ended the component lines, so the next entry or
            // the end of the parse follows from it.
            return newState;
        }

        /// <summary>
        /// Reads one component line: the component letter at index 7, position at 10 to 23,
        /// direction at 27 to 40, lower allowance at 45 to 51 and upper allowance at 55 to 61. A
        /// line starting with "Angles" skips it and the next three lines and returns true with null
        /// components; any marker on the way returns false with its state.
        /// </summary>
        private bool ParseVectorsComponents(StoringLineCountingReader rdr, out VectorComponentTolerances components, out EnumStateContext newState)
        {
            components = null;
            StateTransitionInfo transition;

            // Returning false is the only way the caller's loop stops, and it happens here on any
            // transition line.
            if (ProcessNextLine(rdr, EnumStateContext.InBody, out transition))
            {
                newState = transition.NewState;
                return false;
            }

            string tmp = rdr.LastReadLine.Value;
            // The Angles check trims and ignores case; every other line is taken as a component
            // line without checking its format.
            if (tmp != null && !tmp.Trim().StartsWith("Angles", StringComparison.OrdinalIgnoreCase))
            {
                // RetrieveAttributeTemplate clips each cell to the line, so a short line yields
                // empty allowances and not an exception.
                components = new VectorComponentTolerances
                {
                    Component = RetrieveAttributeTemplate(tmp, 7, 1, rdr.PreviousLineCount, rdr.PreviousCharacterCount),
                    PositionCoordinate = RetrieveAttributeTemplate(tmp, 10, 14, rdr.PreviousLineCount, rdr.PreviousCharacterCount),
                    DirectionCoordinate = RetrieveAttributeTemplate(tmp, 27, 14, rdr.PreviousLineCount, rdr.PreviousCharacterCount),
                    LAllow = RetrieveAttributeTemplate(tmp, 45, 7, rdr.PreviousLineCount, rdr.PreviousCharacterCount),
                    UAllow = RetrieveAttributeTemplate(tmp, 55, 7, rdr.PreviousLineCount, rdr.PreviousCharacterCount)
                };

                newState = EnumStateContext.InBody;

                return true;
            }

            // skip lines
            if (ProcessNextLine(rdr, EnumStateContext.InBody, out transition))
            {
                // Each of the three following reads can still hit a marker, which ends the
                // component lines with that transition's state.
                newState = transition.NewState;
                return false;
            }

            if (ProcessNextLine(rdr, EnumStateContext.InBody, out transition))
            {
                newState = transition.NewState;
                return false;
            }

            if (ProcessNextLine(rdr, EnumStateContext.InBody, out transition))
            {
                newState = transition.NewState;
                return false;
            }

            // After an Angles block the caller continues with the next line, and adds a null item
            // for this call.
            newState = EnumStateContext.InBody;

            return true;
        }

        /// <summary>
        /// Finishes the tree in a fixed order: file properties and global variables go onto the
        /// root first, so the mapper and the mandatory field check can see them. Path rules come
        /// last, and their result may replace the root.
        /// </summary>
        private TreeDataImage BuildInspectionPlan(
            IEnumerable<PathElement> importTargetPath,
            IInputSource source,
            IReadOnlyDictionary<string, string> globalVariables)
        {
            AttributeTemplateHelper.AddFileProperties(_RootPart, source);

            AttributeTemplateHelper.AddGlobalVariables(_RootPart, globalVariables);

            var newData = new TreeDataImage
            {
                InspectionPlanTreeRoot = _RootPart
            };

            // Maps template attributes on the whole tree using the configured mappings, reference
            // configuration, catalogs and automap flag; values are parsed with the invariant
            // culture.
            new TemplateAttributeMapper(
                    newData,
                    InsParserOptions.MappingFragment.Mappings,
                    ReferenceConfiguration,
                    ReferenceCatalogs,
                    InsParserOptions.MappingFragment.Automap,
                    CultureInfo.InvariantCulture,
                    _ImportLog)
                .Run(null);

            // Checks the mapped tree against the configured mandatory fields, logging to the same
            // import log.
            new MandatoryFieldsHandler(
                    InsParserOptions.MandatoryFieldFragment.MandatoryFields,
                    newData.InspectionPlanTreeRoot,
                    CultureInfo.InvariantCulture,
                    _ImportLog)
                .CheckMandatoryFields();

            // The returned node becomes the new root, because path rules can move the part below
            // the import target path or restructure it.
            newData.InspectionPlanTreeRoot =
                new PathRuleHandler(
                        importTargetPath,
                        PathRuleFragmentHelper.GetParentPartPolicy(InsParserOptions.PathRuleFragment),
                        InsParserOptions.PathRuleFragment.Rules,
                        InsParserOptions.PathRuleFragment.MoveRootCharacteristics,
                        CultureInfo.InvariantCulture,
                        _ImportLog)
                    .ApplyPathRules(newData.InspectionPlanTreeRoot);

            return newData;
        }

        /// <summary>
        /// Holds the trimmed cells of one component line for ParseEntry, each with its file
        /// position.
        /// </summary>
        private class VectorComponentTolerances
        {
            public IPositionalString Component;
            public IPositionalString PositionCoordinate;
            public IPositionalString DirectionCoordinate;
            public IPositionalString LAllow;
            public IPositionalString UAllow;
        }

        /// <summary>
        /// Cuts one cell from a line and trims it, giving a positional string whose position covers
        /// only the trimmed text. With neither start nor length the whole line is used; all indices
        /// are zero-based.
        /// </summary>
        private IPositionalString RetrieveAttributeTemplate(
            string line,
            int? startIndex,
            int? length,
            int lineCount,
            int charCount)
        {
            // Only a null line returns null; callers that call GetValue on the result depend on
            // receiving a non-null line.
            if (line == null)
            {
                _ImportLog.AppendStandardFormatedLogItem(
                    LogState.Error,
                    ResourceHelper.Get<InsTreeImportParser>("Log.ParseAttribute.EOF"),
                    lineCount + 1);
                return null;
            }

            string templateString;

            // Either argument alone selects a cell: start defaults to 0, and a missing length
            // reads to the end of the line.
            if (startIndex.HasValue || length != null)
            {
                startIndex = startIndex ?? 0;

                // A start at or past the end of the line gives an empty value with no position,
                // such as a category on a line shorter than 73 characters.
                if ((startIndex ?? 0) >= line.Length)
                {
                    return new BasicPositionalString(string.Empty);
                }

                // Example: a 30-character line with start 10 and length 56 is clipped to length
                // 20, so indices 10 to 29 are read.
                if (length != null && ((startIndex ?? 0) + length) > line.Length)
                {
                    length = line.Length - (startIndex ?? 0);
                }

                templateString = (length == null)
                    ? line.Substring(startIndex.Value)
                    : line.Substring(startIndex.Value, length.Value);
            }
            else
            {
                templateString = line;
            }

            // Surrounding whitespace is removed from the value; for a fixed-width cell this
            // includes the padding.
            var trimmedTmpStr = templateString.Trim();
            FilePositionInfo positionInfo = null;

            // An empty trimmed value gets no position information.
            if (trimmedTmpStr != string.Empty)
            {
                // Example: a cell "  ABC  " cut at start 10 with charCount 100 gives position 100
                // + 10 + 2 = 112 and length 3, on line lineCount + 1.
                positionInfo = new FilePositionInfo(charCount + (startIndex ?? 0) + templateString.IndexOf(trimmedTmpStr, StringComparison.Ordinal), trimmedTmpStr.Length, lineCount + 1);
            }

            return new BasicPositionalString(trimmedTmpStr, positionInfo);
        }
    }
}

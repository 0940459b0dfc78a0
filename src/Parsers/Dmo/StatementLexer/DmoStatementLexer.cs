/*
 * Splits DMO text into statements one line at a time: GetNextStatement pulls the next non-blank
 * line token from the shared reader and hands it to ParseStatement, which yields a "$$" comment, a
 * definition (label '=' value) or a command (major word '/' minors separated by ','). Lexing
 * errors are never thrown; they are stored on the LineLexingContext, logged by GetNextStatement,
 * and the offending line is skipped. ParseStatementElement, ParseDmoWord and ParseDmoLabelName
 * consume a word plus an optional parenthesized label from the front of the context. One
 * DmoStatementLexerContext instance carries the Bravarex header-detection state across statements,
 * and that state decides whether ':' separates words. Extra header variables are taken from
 * comments and TEXT/OUTFIL strings using the configured EnumUserHeaderSyntax.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer
{
    /// <summary>
    /// Manages DmoStatement individualization from DMO file content. 
    /// Contructed parsers depends on a DmoLineWrappingTextStreamReader and the calling code should avoid direct usage of the DmoLineWrappingTextStreamReader while the Lexer is in use.
    /// </summary>
    public class DmoStatementLexer
    {
        private readonly EnumDmoDialect _Dialect;
        private readonly EnumUserHeaderSyntax _UserHeaderSyntax;
        private readonly ImportLog _ImportLog;
        private readonly DmoLineWrappingTextStreamReader _Reader;
        /// <summary>
        /// The single instance handed to every ParseStatement call, so the Bravarex detection state
        /// set by one statement governs how all later statements are lexed.
        /// </summary>
        private readonly DmoStatementLexerContext _LexerContext;
        /// <summary>
        /// Prefixes tested with StartsWith against a statement's full source text; they are only
        /// consulted in the Bravarex dialect while detection is enabled.
        /// </summary>
        private readonly List<string> _BravarexNonHeaderVariablesBeginnings;

        /// <summary>
        /// Rejected inside a parenthesized label by ParseDmoLabelName; ')' is listed too but is
        /// tested first there as the label terminator, so it ends the label instead of failing.
        /// </summary>
        private static readonly HashSet<char> _InvalidLabelChars = new HashSet<char> { '"', '$', '\'', '(', ')', '@', '[', ']' };
        /// <summary>
        /// Identifier separators; '/' is included so an identifier stops where the major word
        /// marker begins.
        /// </summary>
        private static readonly char[] _DmoSeparators = new[] { '/', '=', ',', '\'', '(', ')' };
        /// <summary>
        /// The Bravarex variants add ':' so that a label stops at ':' while header variables are
        /// still possible.
        /// </summary>
        private static readonly char[] _DmoBravarexSeparators = new[] { ':', '/', '=', ',', '\'', '(', ')' };
        /// <summary>
        /// Value words (those not starting with a letter or '_') omit '/', so in "12/5,3" the first
        /// word is "12/5", cut only at the ','.
        /// </summary>
        private static readonly char[] _DmoValueSeparators = new[] { '=', ',', '\'', '(', ')' };
        private static readonly char[] _DmoBravarexValueSeparators = new[] { ':', '=', ',', '\'', '(', ')' };

        /// <summary>
        /// Creates a new instance of DmoStatementLexer.
        /// </summary>
        /// <param name="reader">The reader used to read lines from the file content</param>
        /// <param name="dialect">The DMO dialect to use</param>
        /// <param name="userHeaderSyntax">Determines if user defined DMO header statements are allowed and how they are syntacticly determined</param>
        /// <param name="bravarexNonHeaderVariablesBeginnings">Statement beginnings that will never be header variables (for EnumDmoDialect.Bravarex only)</param>
        /// <param name="importLog">The import log to use for import process</param>
        public DmoStatementLexer(DmoLineWrappingTextStreamReader reader, EnumDmoDialect dialect, EnumUserHeaderSyntax userHeaderSyntax, List<string> bravarexNonHeaderVariablesBeginnings, ImportLog importLog = null)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            _Reader = reader;
            _Dialect = dialect;
            _UserHeaderSyntax = userHeaderSyntax;
            // Optional; when null, errors found by GetNextStatement are dropped through the
            // null-conditional call and only the line skip remains.
            _ImportLog = importLog;
            _BravarexNonHeaderVariablesBeginnings = bravarexNonHeaderVariablesBeginnings;
            // Starts undecided (null); the first Bravarex definition statement switches detection
            // on, and a statement starting with one of the non-header beginnings switches it off
            // for the rest of the file.
            _LexerContext = new DmoStatementLexerContext { BravarexHeaderDetectionIsEnabled = default(bool?) };
        }

        /// <summary>
        /// Reads the next Dmo statement. Consumes all empty lines and comments.
        /// </summary>
        /// <returns>The next found dmo statement or null if no more statements are available.</returns>
        public DmoStatement GetNextStatement()
        {
            GeneralToken<string> nextLine;

            // Blank and whitespace-only lines are skipped here; a null token means the reader is
            // exhausted, which is reported as a null statement.
            do
            {
                nextLine = _Reader.ReadLineToken();

                if (nextLine == null)
                {
                    return null;
                }
            }
            while (string.IsNullOrWhiteSpace(nextLine.Value));

            // The context is consumed from its front by the parse helpers, and it is also where
            // any lexing error is recorded.
            var context = nextLine.ToLineLexingContext();

            // The reader's position state lets the helpers turn line offsets into file positions
            // through ComputePositionInfos.
            var result = ParseStatement(context, _Reader.GetCurrentPositionState(), _Dialect, _UserHeaderSyntax, //
                _BravarexNonHeaderVariablesBeginnings, _LexerContext);

            // Line and column are stored zero-based, hence the +1 for the log; a line with an
            // error yields no statement, and the recursive call moves on to the following line.
            if (context.GetError() != null)
            {
                _ImportLog?.AppendStandardFormatedLogItem(LogState.Error,
                    context.GetError(), context.GetLineNumber() + 1,
                    context.GetLinePosition() + 1, context.GetBaseString());
                return GetNextStatement();
            }

            return result;
        }

        /// <summary>
        /// Parses the next DMO statement.
        /// </summary>
        /// <param name="context">The context to parse from.</param>
        /// <param name="readerState">The current reader state.</param>
        /// <param name="dialect">The DMO dialect to use.</param>
        /// <param name="userHeaderSyntax">Determines how user defined DMO header variables are recognized.</param>
        /// <param name="bravarexNonHeaderVariablesBeginnings">Statement beginnings that will never be header variables (for EnumDmoDialect.Bravarex only)</param>
        /// <param name="lexerContext">StatementLexerContext which is stored between different statements.</param>
        /// <returns>The next DMO statement inside the context.</returns>
        public static DmoStatement ParseStatement(LineLexingContext context, IReaderState readerState, EnumDmoDialect dialect, EnumUserHeaderSyntax userHeaderSyntax, List<string> bravarexNonHeaderVariablesBeginnings, DmoStatementLexerContext lexerContext)
        {
            // Comment detection runs first in every dialect, so a "$$" line never reaches word
            // parsing.
            var result = TryParseComment(context, readerState, userHeaderSyntax);

            if (dialect == EnumDmoDialect.Bravarex)
            {
                // With a null result this returns immediately; for a comment it can only switch
                // detection off, because only a Definition can switch it on.
                SetBravarexHeaderDetectionMode(result, lexerContext, bravarexNonHeaderVariablesBeginnings);
            }

            if (result is null)
            {
                // Starts as a command; it is retyped to Definition below once an assignment sign
                // follows the first element.
                result = new DmoStatement(DmoStatementType.Command)
                {
                    CurrentLine = readerState.GetCurrentLine(),
                    StatementSource = context.ToString()
                };

                // The first element may be a quoted string, an identifier or a value, each
                // optionally followed by "(label)".
                var nextElement = ParseStatementElement(context, readerState, dialect, lexerContext);

                if (nextElement is null)
                {
                    return null;
                }

                context.TrimLeft();

                // A line holding one element only, e.g. "ABC", becomes a command whose major word
                // is that element and which has no minors.
                if (context.GetLength() == 0)
                {
                    result.MajorWord = nextElement;
                    return result;
                }

                // In Bravarex, ':' acts like '=' for assignments until header detection has been
                // switched off; the separator sets below follow the same rule so the label stops
                // at ':'.
                if (context[0] == '=' || BravarexHeaderVariablesArePossible(dialect, lexerContext) && context[0] == ':')
                {
                    // The first element becomes the label, so the loop below starts with no major
                    // word; in "A=B" the lone identifier B ends up as MajorWord, while in "A=5"
                    // the value 5 ends up as a minor.
                    result.StatementType = DmoStatementType.Definition;
                    result.AssignmentLabel = nextElement;

                    // Skips the '=' or ':' itself.
                    context.MoveStartIndex(1);
                    context.TrimLeft();

                    // A Evlelix "Q=" assignment whose value is not quoted keeps the whole rest of
                    // the line as one string minor word, so separators inside it are not split.
                    if (dialect == EnumDmoDialect.Evlelix && result.AssignmentLabel.PrimaryName?.GetValue().Equals("Q", StringComparison.OrdinalIgnoreCase) == true && context.GetLength() > 0 && context[0] != '\'')
                    {
                        AddRemainingStringAsMinorWord(context, readerState, result);
                        return result;
                    }

                    if (dialect == EnumDmoDialect.Bravarex)
                    {
                        // The label is now known, so the first Bravarex definition enables
                        // detection here; once enabled, the value is taken verbatim as one string
                        // minor word.
                        SetBravarexHeaderDetectionMode(result, lexerContext, bravarexNonHeaderVariablesBeginnings);

                        if (lexerContext.BravarexHeaderDetectionIsEnabled == true)
                        {
                            AddRemainingStringAsMinorWord(context, readerState, result);
                            return result;
                        }
                    }

                    nextElement = ParseStatementElement(context, readerState, dialect, lexerContext);

                    // Null means the value could not be lexed, e.g. "A=" with nothing after it
                    // fails in ParseDmoWord with "Unexpected end of line; expected dmo word or
                    // parameter".
                    if (nextElement is null)
                    {
                        return null;
                    }
                }

                if (dialect == EnumDmoDialect.Bravarex)
                {
                    // At this point detection is only still enabled for commands, so a command
                    // whose source starts with a non-header prefix switches ':' off before its
                    // minors are lexed.
                    SetBravarexHeaderDetectionMode(result, lexerContext, bravarexNonHeaderVariablesBeginnings);
                }

                // Grammar per element: followed by ',' it becomes a minor, followed by '/' it
                // becomes the major word, at end of line it is the last element, and anything else
                // is an error.
                do
                {
                    context.TrimLeft();

                    if (context.GetLength() == 0)
                    {
                        // A lone final identifier becomes the major word only if nothing came
                        // before it; in "X/1" the 1 becomes a minor because X is already the major
                        // word.
                        if (result.MajorWord is null && result.Minors.Count == 0 && nextElement.PrimaryName.WordType == DmoWordType.Identifier)
                        {
                            result.MajorWord = nextElement;
                        }
                        else
                        {
                            result.Minors.Add(nextElement);
                        }

                        return result;
                    }

                    if (context[0] == ',')
                    {
                        result.Minors.Add(nextElement);
                        context.MoveStartIndex(1);
                    }
                    else if (context[0] == '/')
                    {
                        // e.g. "CMD/P1,P2": CMD becomes the major word at '/', P1 becomes a minor
                        // at ',', and P2 becomes a minor at end of line.
                        if (result.MajorWord is null && result.Minors.Count == 0)
                        {
                            result.MajorWord = nextElement;
                            context.MoveStartIndex(1);
                        }
                        else
                        {
                            // A second '/' or a '/' after a ',' lands here, e.g. "A,B/C".
                            context.SetError("A major word may only be specified once per statement and must be specified before any minor word");
                            return null;
                        }
                    }
                    else
                    {
                        // The expected character reported follows the statement so far: '/' while
                        // no major word exists, ',' afterwards.
                        context.SetError(string.Format("Unexpected character '{0}'; expected '{1}'", context[0],
                            result.MajorWord == null ? '/' : ','));
                        return null;
                    }

                    context.TrimLeft();

                    // Special case for TEXT/OUTFIL: the string parameter may hold a user defined header variable
                    if (result.MajorWord?.GetValue().Equals("TEXT") == true && result.Minors.Count == 1 &&
                        result.Minors[0].GetValue().Equals("OUTFIL"))
                    {
                        nextElement = ParseStatementElement(context, readerState, dialect, lexerContext,
                            delegate (GeneralToken<string> token)
                            {
                                // The observer receives the raw text between the quotes before
                                // doubled quotes are collapsed, so key and value are unescaped
                                // separately here; the element itself still becomes a normal
                                // minor.
                                if (TryParseExtraHeader(token.ToLineLexingContext(),
                                        readerState, userHeaderSyntax, out var extra))
                                {
                                    result.AdditionalHeaderVariable = extra.Key.Replace("''", "'");
                                    result.AdditionalHeaderValue =
                                        new BasicPositionalString(extra.Value.GetValue().Replace("''", "'"),
                                            extra.Value.GetAbsoluteFilePositions());
                                }
                            });
                    }
                    else
                    {
                        nextElement = ParseStatementElement(context, readerState, dialect, lexerContext);
                    }
                }
                while (!(nextElement is null));

                // The loop only ends when an element after a separator fails to lex, e.g. a
                // trailing comma in "CMD/P1,", so the partial statement is dropped.
                return null;
            }

            return result;
        }

        /// <summary>
        /// Takes everything from the current position to end of line as one String minor without a
        /// secondary name, keeping quotes and commas as written; a whitespace-only remainder adds
        /// nothing, which leaves the definition without minors.
        /// </summary>
        private static void AddRemainingStringAsMinorWord(LineLexingContext context, IReaderState readerState, DmoStatement result)
        {
            var startIndex = context.GetLinePosition();
            var statementPart = context.ConsumeStringToEnd();

            if (string.IsNullOrWhiteSpace(statementPart.Value))
            {
                return;
            }

            // The end offset is the start plus the consumed length, e.g. start 4 with "a,b" gives
            // the range 4 to 7.
            var lastPosition = startIndex + statementPart.Value.Length;

            var positionInfos = readerState.ComputePositionInfos(startIndex, lastPosition);

            var minorWord = new DmoWord(DmoWordType.String, statementPart.Value, positionInfos);
            result.Minors.Add(new DmoStatementElement(minorWord, null, positionInfos));
        }

        /// <summary>
        /// Tri-state transitions: null becomes true on the first Definition; true becomes false for
        /// good once a statement's source starts with any listed prefix; false is never changed
        /// here.
        /// </summary>
        private static void SetBravarexHeaderDetectionMode(DmoStatement result, DmoStatementLexerContext lexerContext,
            IEnumerable<string> nonHeaderVariablesBeginnings)
        {
            if (result is null)
            {
                return;
            }

            if (lexerContext.BravarexHeaderDetectionIsEnabled == true)
            {
                foreach (var nonHeaderVariablePrefix in nonHeaderVariablesBeginnings)
                {
                    if (result.StatementSource.StartsWith(nonHeaderVariablePrefix))
                    {
                        lexerContext.BravarexHeaderDetectionIsEnabled = false;
                        break;
                    }
                }
            }
            else if (lexerContext.BravarexHeaderDetectionIsEnabled == null && result.StatementType == DmoStatementType.Definition)
            {
                lexerContext.BravarexHeaderDetectionIsEnabled = true;
            }
        }

        private static bool BravarexHeaderVariablesArePossible(EnumDmoDialect dialect, DmoStatementLexerContext lexerContext)
        {
            // Equals(false) on the nullable is true only for a stored false, so both the undecided
            // state and true allow ':' assignments.
            return dialect == EnumDmoDialect.Bravarex && !lexerContext.BravarexHeaderDetectionIsEnabled.Equals(false);
        }

        /// <summary>
        /// A comment needs both '$' characters, so a single '$' falls through to word parsing;
        /// MajorWord holds the text after "$$" up to end of line.
        /// </summary>
        private static DmoStatement TryParseComment(LineLexingContext context, IReaderState readerState, EnumUserHeaderSyntax userHeaderSyntax)
        {
            context.TrimLeft();

            if (context.GetLength() > 1 && context[0] == '$' && context[1] == '$')
            {
                var result = new DmoStatement(DmoStatementType.Comment)
                {
                    CurrentLine = readerState.GetCurrentLine(),
                    StatementSource = context.ToString(),
                    Minors = new List<DmoStatementElement>()
                };

                var currentPosition = context.GetLinePosition();

                context.MoveStartIndex(2);
                // The text is consumed inside a pushed view, so after PopView the context again
                // starts just after "$$", which lets TryParseExtraHeader re-read the same comment
                // text.
                context.PushView();

                var commentToEnd = context.ConsumeStringToEnd();

                context.PopView();

                var positionInfos = readerState.ComputePositionInfos(currentPosition, currentPosition + commentToEnd.Length);

                var comment = new DmoWord(DmoWordType.String, commentToEnd.Value, positionInfos);
                result.MajorWord = new DmoStatementElement(comment, null, positionInfos);

                if (TryParseExtraHeader(context, readerState, userHeaderSyntax, out var extra))
                {
                    result.AdditionalHeaderVariable = extra.Key;
                    result.AdditionalHeaderValue = extra.Value;
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Dispatches on the configured syntax; None never yields a header, and an undefined enum
        /// value throws ArgumentException.
        /// </summary>
        private static bool TryParseExtraHeader(LineLexingContext context, IReaderState readerState, EnumUserHeaderSyntax userHeaderSyntax,
            out KeyValuePair<string, IPositionalString> result)
        {
            switch (userHeaderSyntax)
            {
                case EnumUserHeaderSyntax.None:
                    result = new KeyValuePair<string, IPositionalString>(null, null);
                    return false;
                case EnumUserHeaderSyntax.MultiWhitespace:
                    return TryParseExtraHeaderMultiWhitespace(context, readerState, out result);
                case EnumUserHeaderSyntax.EqualSign:
                    return TryParseExtraHeaderSeparator(context, readerState, c => c == '=', out result);
                case EnumUserHeaderSyntax.Colon:
                    return TryParseExtraHeaderSeparator(context, readerState, c => c == ':', out result);
                case EnumUserHeaderSyntax.Whitespace:
                    return TryParseExtraHeaderSeparator(context, readerState, char.IsWhiteSpace, out result);
                default:
                    throw new ArgumentException("Unknown enum item: " + userHeaderSyntax);
            }
        }

        /// <summary>
        /// Splits at the first character accepted by separatorTest: the key is the text before it
        /// with trailing whitespace trimmed, and the value starts after it with leading whitespace
        /// skipped, e.g. Colon on "Part No : 12" gives "Part No" and "12", while Whitespace gives
        /// "Part" and "No : 12".
        /// </summary>
        private static bool TryParseExtraHeaderSeparator(LineLexingContext context, IReaderState readerState, Func<char, bool> separatorTest,
            out KeyValuePair<string, IPositionalString> result)
        {
            result = new KeyValuePair<string, IPositionalString>(null, null);
            var success = false;

            context.PushView();
            context.TrimLeft();

            var i = 0;

            for (; i < context.GetLength(); i++)
            {
                if (separatorTest(context[i]))
                {
                    break;
                }
            }

            // No separator, or a separator at index 0 that leaves a blank key, returns false.
            if (i < context.GetLength())
            {
                var keyEnd = context.TrimEndIndex(i);
                var key = context.Substring(0, keyEnd);

                context.MoveStartIndex(i + 1);
                context.TrimLeft();

                var valueStart = context.GetLinePosition();
                var value = context.ConsumeStringToEnd().Value;

                if (!string.IsNullOrWhiteSpace(key))
                {
                    var info = new BasicPositionalString(value, readerState.ComputePositionInfos(valueStart, valueStart + value.Length));
                    result = new KeyValuePair<string, IPositionalString>(key, info);
                    success = true;
                }
            }

            // Restoring the view leaves the caller's context where it was, whatever the outcome.
            context.PopView();

            return success;
        }

        /// <summary>
        /// Splits at the first run of two or more whitespace characters, so single spaces stay
        /// inside the key; for "Part No  12" the pair at indices 7 and 8 gives keyEnd 7, key "Part
        /// No" and value "12".
        /// </summary>
        private static bool TryParseExtraHeaderMultiWhitespace(LineLexingContext context, IReaderState readerState, out KeyValuePair<string, IPositionalString> result)
        {
            result = new KeyValuePair<string, IPositionalString>(null, null);
            var success = false;

            context.PushView();
            context.TrimLeft();

            var foundWhiitespaceBeforeNonWhitespace = false;

            for (var i = 0; i < context.GetLength(); i++)
            {
                if (char.IsWhiteSpace(context[i]))
                {
                    if (foundWhiitespaceBeforeNonWhitespace)
                    {

                        // The key ends before the first whitespace of the pair; any further
                        // whitespace is dropped by the TrimLeft after moving past the second one.
                        var keyEnd = i - 1;
                        var key = context.Substring(0, keyEnd);

                        context.MoveStartIndex(i + 1);
                        context.TrimLeft();

                        var valueStart = context.GetLinePosition();
                        var value = context.ConsumeStringToEnd().Value;

                        if (string.IsNullOrWhiteSpace(key))
                        {
                            break;
                        }

                        var info = new BasicPositionalString(value, readerState.ComputePositionInfos(valueStart, valueStart + value.Length));
                        result = new KeyValuePair<string, IPositionalString>(key, info);
                        success = true;
                        break;
                    }

                    foundWhiitespaceBeforeNonWhitespace = true;
                }
                else
                {
                    // Any non-whitespace character resets the flag, so only adjacent whitespace
                    // characters count as a separator.
                    foundWhiitespaceBeforeNonWhitespace = false;
                }
            }

            context.PopView();

            return success;
        }

        /// <summary>
        /// Lexes one word and an optional "(label)" after it; the recorded range runs from the word
        /// start to just past ')' when a label is present, otherwise to the end of the word, e.g.
        /// "X(A)" covers all four characters.
        /// </summary>
        private static DmoStatementElement ParseStatementElement(LineLexingContext context, IReaderState readerState, EnumDmoDialect dialect,
            DmoStatementLexerContext lexerContext, Action<GeneralToken<string>> stringObserver = null)
        {
            context.TrimLeft();

            var currentPosition = context.GetLinePosition();

            var primaryDmoWord = ParseDmoWord(context, readerState, dialect, lexerContext, stringObserver);

            if (primaryDmoWord is null)
            {
                return null;
            }

            var result = new DmoStatementElement(primaryDmoWord, null, null);

            if (result.PrimaryName is null)
            {
                return null;
            }

            var lastPosition = context.GetLinePosition();

            // check for braces
            context.TrimLeft();

            if (context.GetLength() > 0 && context[0] == '(')
            {
                context.MoveStartIndex(1);

                // The label is parsed up to, but not including, ')', which is checked and consumed
                // below.
                result.SecondaryName = ParseDmoLabelName(context, readerState, stringObserver);

                if (result.SecondaryName is null)
                {
                    return null;
                }

                context.TrimLeft();

                if (context.GetLength() <= 0)
                {
                    context.SetError("Unexpected character end of line; expected ')'");
                    return null;
                }

                if (context[0] != ')')
                {
                    context.SetError(string.Format("Unexpected character '{0}'; expected ')'", context[0]));
                    return null;
                }

                context.MoveStartIndex(1);
                lastPosition = context.GetLinePosition();
            }

            result.FilePositionInfos = readerState.ComputePositionInfos(currentPosition, lastPosition);

            return result;
        }

        /// <summary>
        /// Scans to ')', rejecting characters from _InvalidLabelChars and control characters;
        /// valueLength tracks the end of the last non-whitespace character, so in "A B )" the name
        /// is "A B" without the trailing space.
        /// </summary>
        private static DmoWord ParseDmoLabelName(LineLexingContext context, IReaderState readerState, Action<GeneralToken<string>> stringObserver = null)
        {
            context.TrimLeft();

            var valueLength = 0;
            var i = 0;

            while (true)
            {
                if (i >= context.GetLength())
                {
                    // Reaching end of line before ')' is always an error, so an unclosed label
                    // such as "X(A" fails here.
                    context.SetError("Unexpected end of line; expected end of label ')'");
                    return null;
                }

                if (context[i] == ')')
                {
                    break;
                }

                if (_InvalidLabelChars.Contains(context[i]))
                {
                    context.SetError(string.Format("Invalid character '{0}' in label name", context[i]));
                    return null;
                }

                if (context[i] < 32) //Control characters are invalid an everywhere
                {
                    context.SetError(string.Format("Invalid character (ascii {0}) in label name", (int)context[i]));
                    return null;
                }

                i++;

                if (i < context.GetLength())
                {
                    if (!char.IsWhiteSpace(context[i - 1]))
                    {
                        valueLength = i;
                    }
                }
            }

            // "()" gives an empty identifier rather than an error, since valueLength stays 0.
            var result = new DmoWord { WordType = DmoWordType.Identifier, Value = context.Substring(0, valueLength) };

            var start = context.GetLinePosition();
            var end = start + valueLength;

            // Stops at ')' without consuming it; ParseStatementElement consumes it.
            context.MoveStartIndex(i);

            result.FilePositionInfos = readerState.ComputePositionInfos(start, end);

            return result;
        }

        /// <summary>
        /// Three word kinds: a quoted string, an identifier starting with a letter or '_', and a
        /// value starting with anything else, e.g. a digit or '-'.
        /// </summary>
        private static DmoWord ParseDmoWord(LineLexingContext context, IReaderState readerState, EnumDmoDialect dialect, DmoStatementLexerContext lexerContext, Action<GeneralToken<string>> stringObserver = null)
        {
            context.TrimLeft();

            if (context.GetLength() == 0)
            {
                context.SetError("Unexpected end of line; expected dmo word or parameter");
                return null;
            }

            var currentPosition = context.GetLinePosition();

            DmoWord result = new DmoWord();

            int endPosition;

            if (context[0] == '\'')
            {
                // The returned length is the index of the closing quote, e.g. "'abc',X" gives 4,
                // so the content is Substring(1, 3) = "abc" and five characters are consumed.
                var length = context.FindClosingQuote('\'', 0);

                if (length == -1)
                {
                    // An unterminated quote consumes the rest of the line before the error is set.
                    context.MoveStartIndex(context.GetLength());
                    context.SetError("Unexpected end of line; expected quote");
                    return null;
                }

                // The recorded range excludes both quotes, so for "'abc'" at offset p it is p+1 to
                // p+4.
                currentPosition = currentPosition + 1;
                endPosition = currentPosition + length - 1;

                result.WordType = DmoWordType.String;
                var content = context.TokenProvider.Create<string>(context.GetAbsolutePosition() + 1, context.GetLineNumber(), length - 1, context.GetLinePosition() + 1, context.Substring(1, length - 1));

                stringObserver?.Invoke(content);
                // Doubled quotes are collapsed only after the observer has seen the raw content.
                result.Value = content.Value.Replace("''", "'");

                context.MoveStartIndex(length + 1);
            }
            else
            {
                char[] separators;

                if (char.IsLetter(context[0]) || context[0] == '_')
                {
                    // While Bravarex header variables are possible, ':' also ends the word, so
                    // "NAME:X" yields the identifier "NAME".
                    separators = BravarexHeaderVariablesArePossible(dialect, lexerContext) ? _DmoBravarexSeparators : _DmoSeparators;
                    result.WordType = DmoWordType.Identifier;
                }
                else
                {
                    separators = BravarexHeaderVariablesArePossible(dialect, lexerContext) ? _DmoBravarexValueSeparators : _DmoValueSeparators;
                    result.WordType = DmoWordType.Value;
                }

                var index = context.IndexOfAny(separators);

                // The word ends at the first separator with trailing whitespace excluded, e.g.
                // "ABC  /X" gives "ABC"; text that starts with a separator such as ',' gives an
                // empty word with no error and no characters consumed.
                var newWordLength = context.TrimEndIndex(index);

                result.Value = context.Substring(0, newWordLength);
                endPosition = currentPosition + newWordLength;
                context.MoveStartIndex(newWordLength);
            }

            result.FilePositionInfos = readerState.ComputePositionInfos(currentPosition, endPosition);

            return result;
        }
    }
}

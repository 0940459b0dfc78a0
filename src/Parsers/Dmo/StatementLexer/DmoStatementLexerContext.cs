namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer
{
    /// <summary>
    /// A class holding states of the statement lexer which need to be preserved between different statements.
    /// </summary>
    public class DmoStatementLexerContext
    {
        /// <summary>
        /// Determines if Header variables can be parsed. True if yes, false if no, null if it must be checked if it is a header variable.
        /// </summary>
        public bool? BravarexHeaderDetectionIsEnabled { get; set; }
    }
}

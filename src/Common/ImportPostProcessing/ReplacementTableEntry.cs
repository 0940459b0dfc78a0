namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;

    using Zenlelio.WELVIREL.PiWeb.Common.Collections;
    using Zenlelio.WELVIREL.PiWeb.Common.Strings;

    /// <summary>
    /// ReplacementTableEntry matches a value against an entry given in an import option replacement table.
    /// </summary>
    public class ReplacementTableEntry
    {
        /// <summary>
        /// The flags and the regex are all derived in the Match setter, so they stay consistent
        /// with the match text.
        /// </summary>
        private string _Match;
        private bool _IsComment;
        private bool _IsEmptyMatch;
        private bool _IsRegex;
        private Regex _Regex;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplacementTableEntry"/> class.
        /// </summary>
        public ReplacementTableEntry()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplacementTableEntry"/> class.
        /// </summary>
        /// <param name="match"> The value to match against. </param>
        /// <param name="result"> The value to return on a successful match. </param>
        public ReplacementTableEntry(string match, string result)
        {
            // Null is rejected because the Match setter dereferences the value.
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            this.Match = match;
            this.Result = result;
        }

        /// <summary>
        /// Gets or sets the value to match against. This may be a wildcard string.
        /// A starting '#' turns the entry into a comment.
        /// </summary>
        public string Match
        {
            get
            {
                return this._Match;
            }

            set
            {
                this._Match = value;
                // A leading '#' marks a comment, which never matches anything and prints without a
                // result.
                this._IsComment = this._Match.StartsWith("#", StringComparison.Ordinal);
                this._IsEmptyMatch = this._Match.IsEmpty();
                // A '*' or '?' anywhere switches the entry to wildcard matching. Every other
                // character is then compared literally, ignoring case.
                this._IsRegex = this._Match.IndexOf('*') != -1 || this._Match.IndexOf('?') != -1;
                this._Regex = this._IsRegex ? this._Match.WildcardToRegex(true) : null;
            }
        }

        /// <summary>
        /// Gets or sets the value to return on a successful match.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Checks whether a given value matches the entry.
        /// </summary>
        /// <param name="value"> The value to check. </param>
        /// <returns> True in case of a match, false otherwise. </returns>
        public bool IsMatch(string value)
        {
            // The parameterless constructor leaves the match null and both flags false. In that
            // state IsMatch falls through to a plain comparison and returns true only for a null
            // value.
            if (this._IsComment || this._IsEmptyMatch)
            {
                return false;
            }

            if (this._IsRegex)
            {
                return this._Regex.IsMatch(value);
            }

            // A plain match is exact apart from case. Surrounding whitespace is not trimmed.
            return string.Equals(this.Match, value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(this.Match);

            if (!this._IsComment && !this._IsEmptyMatch)
            {
                // The ": result" suffix appears only for entries that can actually match.
                stringBuilder.Append(": ").Append(this.Result);
            }

            return stringBuilder.ToString();
        }
    }
}

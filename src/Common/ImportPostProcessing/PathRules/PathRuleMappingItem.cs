/*
 * Represents one match/result pair for renaming path rule parts, where the match is either a
 * literal or a wildcard pattern. Assigning Match derives whether the line is a comment and whether
 * it needs a regex, and IsMatch uses those flags.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules
{
    public class PathRuleMappingItem
    {
        private string _Match;
        private bool _IsComment;
        private bool _IsRegex;
        private Regex _Regex;

        public PathRuleMappingItem()
        {
        }

        public PathRuleMappingItem(string match, string result)
        {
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

        public string Match
        {
            get { return _Match; }
            set
            {
                _Match = value;
                // Blank text or a leading # marks a comment line, which never matches and prints
                // without a result.
                _IsComment = string.IsNullOrWhiteSpace(_Match) || _Match.StartsWith("#", StringComparison.Ordinal);
                // A * or ? anywhere makes the match a wildcard pattern, converted once to a Regex
                // here.
                _IsRegex = _Match.IndexOf('*') != -1 || _Match.IndexOf('?') != -1;
                _Regex = _IsRegex ? RegExTools.WildcardToRegex(_Match, true) : null;
            }
        }

        public string Result { get; set; }

        public bool IsMatch(string value)
        {
            if (_IsComment)
            {
                return false;
            }

            if (_IsRegex)
            {
                return _Regex.IsMatch(value);
            }

            // Literal matches ignore case ordinally, so part matches PART.
            return string.Equals(this.Match, value, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(this.Match);

            if (!_IsComment)
            {
                builder.Append(": ").Append(this.Result);
            }

            return builder.ToString();
        }
    }
}

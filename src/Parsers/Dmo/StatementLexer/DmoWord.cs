using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer
{
    /// <summary>
    /// Basic string wrapper which adds additional line position information about where the corresponding text sequence occurs inside the source file.
    /// In addition this class can be marked an being an DMO literal or DMO identifier through the WordType Property.
    /// </summary>
    public class DmoWord : ComparablePositionalString
    {
        /// <summary>
        /// Both setters ignore null, so after construction Value and FilePositionInfos are never
        /// null.
        /// </summary>
        private List<FilePositionInfo> _FilePositionInfos;
        private string _Value;

        /// <summary>
        /// A list of FilePositionInfos which corresponds to this string
        /// </summary>
        public List<FilePositionInfo> FilePositionInfos
        {
            get
            {
                return _FilePositionInfos;
            }

            set
            {
                // Assigning null is silently ignored and keeps the previous list, rather than
                // clearing it.
                if (value != null)
                {
                    _FilePositionInfos = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of this object.
        /// </summary>
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                if (value != null)
                {
                    _Value = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag that houses the type of this dmo word (e.g. identifier, string literal)
        /// </summary>
        public DmoWordType WordType { get; set; }

        /// <summary>
        /// Creates a new DmoWord without any positioning information.
        /// </summary>
        public DmoWord()
        {
            // An empty string and empty list, so a default word has a non-null value and no
            // positions until they are set.
            Value = string.Empty;
            _FilePositionInfos = new List<FilePositionInfo>();
        }

        /// <summary>
        /// Creates a new DmoWord.
        /// </summary>
        /// <param name="wordType">The word type of the new word.</param>
        /// <param name="content">The content of the new word. Be advised that an exception is thrown if the content argument is null.</param>
        /// <param name="positionInfos">The position infos of the new word.</param>
        public DmoWord(DmoWordType wordType, string content, IEnumerable<FilePositionInfo> positionInfos)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            WordType = wordType;
            Value = content;
            // Copies the given positions into a new list, so later changes to the source sequence
            // do not affect this word. A null sequence throws here.
            FilePositionInfos = new List<FilePositionInfo>(positionInfos);
        }

        /// <summary>
        /// Gets a list of all absolute file positions
        /// </summary>
        /// <returns>A list of all absolute file positions</returns>
        public override List<FilePositionInfo> GetAbsoluteFilePositions()
        {
            // Returns the internal list itself, so callers that modify it change this word's
            // positions.
            return FilePositionInfos;
        }

        /// <summary>
        /// Gets the value of the positional string
        /// </summary>
        /// <returns>The value of the positional string</returns>
        public override string GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Returns the value of the string.
        /// </summary>
        /// <returns>The value of the string.</returns>
        public override string ToString()
        {
            return Value;
        }
    }
}

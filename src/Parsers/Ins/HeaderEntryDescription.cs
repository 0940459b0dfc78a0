/*
 * Describes one header entry as a primary field and an optional secondary field, each with an
 * identifier, a mapping and an optional width, plus a multi-line flag and width. The Get...Length
 * methods resolve each width: a set value wins, otherwise a default from the 78-wide content line
 * or its 48/30 split into left and right columns.
 */
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Ins
{
    public class HeaderEntryDescription
    {
        private const int _HeaderLeftColoumnWidth = 48;
        private const int _HeaderRightColoumnWidth = 30;
        private const int _HeaderContentWidth = 78;
        public string _PrimaryIdentifier;
        public Nullable<int> _LengthOfPrimaryValue;
        public string _PrimaryMapping;
        public string _SecondaryIdentifier;
        public Nullable<int> _LengthOfSecondaryValue;
        public string _SecondaryMapping;
        /// <summary>
        /// No constructor sets this, so it stays false unless assigned directly.
        /// </summary>
        public bool _MultiLine;
        public Nullable<int> _LengthOfMultiLine;
        /// <summary>
        /// No secondary identifier means the primary takes the whole 78-wide line; with one, it
        /// gets the 48-wide left column.
        /// </summary>
        public int GetPrimaryLength()
        {
            if (_LengthOfPrimaryValue.HasValue)
            {
                return _LengthOfPrimaryValue.Value;
            }
            if (_SecondaryIdentifier == null)
            {
                return _HeaderContentWidth;
            }
            return _HeaderLeftColoumnWidth;
        }

        public int GetSecondaryLength()
        {
            if (_LengthOfSecondaryValue.HasValue)
            {
                return _LengthOfSecondaryValue.Value;
            }
            return _HeaderRightColoumnWidth;
        }

        public int GetMultiLineLength()
        {
            if (_LengthOfMultiLine.HasValue)
            {
                return _LengthOfMultiLine.Value;
            }
            return _HeaderContentWidth;
        }

        /// <summary>
        /// Both lengths are always set here, so the defaults never apply; passing 0 yields width 0.
        /// </summary>
        public HeaderEntryDescription(string primaryIdentifier, int lengthOfPrimaryValue, string primaryMapping, string secondaryIdentifier, int lengthOfSecondaryValue, string secondaryMapping)
        {
            this._PrimaryIdentifier = primaryIdentifier;
            this._LengthOfPrimaryValue = lengthOfPrimaryValue;
            this._PrimaryMapping = primaryMapping;
            this._SecondaryIdentifier = secondaryIdentifier;
            this._LengthOfSecondaryValue = lengthOfSecondaryValue;
            this._SecondaryMapping = secondaryMapping;
        }

        /// <summary>
        /// Lengths stay null, so both Get methods fall back to the 48 and 30 column widths.
        /// </summary>
        public HeaderEntryDescription(string primaryIdentifier, string primaryMapping, string secondaryIdentifier, string secondaryMapping)
        {
            this._PrimaryIdentifier = primaryIdentifier;
            this._PrimaryMapping = primaryMapping;
            this._SecondaryIdentifier = secondaryIdentifier;
            this._SecondaryMapping = secondaryMapping;
        }

        /// <summary>
        /// The secondary identifier stays null, so GetPrimaryLength returns 78.
        /// </summary>
        public HeaderEntryDescription(string primaryIdentifier, string primaryMapping)
        {
            this._PrimaryIdentifier = primaryIdentifier;
            this._PrimaryMapping = primaryMapping;
        }
    }
}

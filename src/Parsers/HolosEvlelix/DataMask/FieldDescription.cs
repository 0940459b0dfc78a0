/*
 * Describes one fixed-column field of a mask: the column it starts at, how many characters it
 * spans, whether it may be blank, and whether it must parse as an integer.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.DataMask
{
	public class FieldDescription
    {
        // PROPERTIES

        public bool AcceptEmpty { get; private set; }

        /// <summary>
        /// A length of -1 means the field runs to the end of the line, so no length cut is made
        /// and, when it is the last field, no trailing-blank check is made.
        /// </summary>
        public int Length { get; private set; }

        public int StartIndex { get; private set; }

        public HolosFieldType FieldType { get; private set; }

        // CONSTRUCTORS

        public FieldDescription(int startIndex = 0, int length = -1, bool acceptEmpty = false, HolosFieldType fieldType = HolosFieldType.String)
        {
            StartIndex = startIndex;
            Length = length;
            AcceptEmpty = acceptEmpty;
            FieldType = fieldType;
        }
    }
}

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// The checkbox entry of a custom separator.
    /// </summary>
    public class CustomCsvSeparator
    {
        /// <summary>
        /// Creates an instance of the checkbox item to configure custom separation characters.
        /// </summary>
        /// <param name="separator">The character to be set as separator.</param>
        /// <param name="isChecked">Whether the separator should be checked or not.</param>
        public CustomCsvSeparator(char separator, bool isChecked)
        {
            // The separator character is fixed once the entry exists; only its checked state can
            // change.
            Separator = separator;
            IsChecked = isChecked;
        }

        /// <summary>
        /// The character which should act as a separator.
        /// </summary>
        public char Separator { get; private set; }

        /// <summary>
        /// Whether the separator is to be set as a current separator or not.
        /// </summary>
        public bool IsChecked { get; set; }
    }
}

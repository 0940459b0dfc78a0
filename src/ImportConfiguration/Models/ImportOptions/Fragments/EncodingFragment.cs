using System.Text;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure an Encoding.
    /// </summary>
    public class EncodingFragment
    {
        public EncodingFragment()
        {
            // Defaults to the system's ANSI code page name, so the default differs between
            // machines.
            EncodingName = Encoding.Default.WebName;
            DefinedByUser = false;
        }

        /// <summary>
        /// Name of the Encoding.
        /// </summary>
        public string EncodingName { get; set; }

        /// <summary>
        /// False marks the encoding as the default rather than one the user picked.
        /// </summary>
        public bool DefinedByUser { get; set; }
    }
}

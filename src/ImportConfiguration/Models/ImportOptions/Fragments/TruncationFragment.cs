namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// A fragment that configures the truncation of part mapping names.
    /// </summary>
    public class TruncationFragment
    {
        /// <summary>
        /// Gets or sets mapping between truncation (reduced length) and mapping name of a part.
        /// </summary>
        public string MpNameRule { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to apply truncation (reduced length) on mapping name of parts or not.
        /// </summary>
        public bool ApplyMpNameRule { get; set; }
    }
}

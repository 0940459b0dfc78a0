namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// A fragment for script sources.
    /// </summary>
    public class ScriptSourceFragment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptSourceFragment"/> class. 
        /// </summary>
        public ScriptSourceFragment()
        {
            // Empty rather than null, so an unset script reads as no code.
            this.ScriptCode = string.Empty;
        }

        /// <summary>
        /// Gets or sets the script code.
        /// </summary>
        public string ScriptCode { get; set; }
    }
}

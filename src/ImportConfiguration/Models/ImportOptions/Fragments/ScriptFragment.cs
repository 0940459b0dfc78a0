namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// A fragment for script settings.
    /// </summary>
    public class ScriptFragment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptFragment"/> class. 
        /// </summary>
        public ScriptFragment()
        {
            // Debug mode is on by default and must be disabled explicitly.
            this.DebugMode = true;
            this.ScriptMain = "Main.js";
        }

        /// <summary>
        /// Gets or sets a value indicating whether the script should be executed in debug mode.
        /// </summary>
        public bool DebugMode { get; set; }

        /// <summary>
        /// Gets or sets the name of the main script file.
        /// </summary>
        public string ScriptMain { get; set; }
    }
}

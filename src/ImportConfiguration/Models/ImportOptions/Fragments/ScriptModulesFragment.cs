namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    using System.Collections.Generic;

    /// <summary>
    /// A fragment for script modules.
    /// </summary>
    public class ScriptModulesFragment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptModulesFragment"/> class.
        /// </summary>
        public ScriptModulesFragment()
        {
            // Starts empty so a section without modules still yields a usable list.
            this.Modules = new List<ScriptModule>();
        }

        /// <summary>
        /// Gets or sets the list of script modules.
        /// </summary>
        public List<ScriptModule> Modules { get; set; }
    }

    /// <summary>
    /// A script module.
    /// </summary>
    public class ScriptModule
    {
        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the content of the script file.
        /// </summary>
        public string Script { get; set; }
    }
}

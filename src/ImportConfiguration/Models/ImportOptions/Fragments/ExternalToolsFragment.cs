/*
 * Holds a list of external tools for a preprocessing step, each with a use flag, a path and
 * arguments. The list starts empty.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to use external tools in a preprocessing step.
    /// </summary>
    public class ExternalToolsFragment
    {
        public ExternalToolsFragment()
        {
            ExternalToolConfigurations = new List<ExternalToolConfiguration>();
        }

        public List<ExternalToolConfiguration> ExternalToolConfigurations { get; set; }

        /// <summary>
        /// Uses public fields rather than properties. Unset fields stay false or null.
        /// </summary>
        public class ExternalToolConfiguration
        {
            public bool IsToolUsed;

            public string ToolPath;

            public string ToolArguments;
        }
    }
}

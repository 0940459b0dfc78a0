namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    #region using...

    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// A fragment that configures the PID import.
    /// </summary>
    public class PidFragment
    {
        /// <summary>
        /// Gets or sets a value indicating whether PID searching in metadata is enabled or not.
        /// </summary>
        public bool EnablePidSearch { get; set; }

        /// <summary>
        /// Gets or sets the regex to detect a PID in the name of a raw data file.
        /// </summary>
        public string PidExpression { get; set; }
        
        /// <summary>
        /// Gets or sets the part name where the detected PID should be added as part attribute.
        /// </summary>
        public string PidPartName { get; set; }

        /// <summary>
        /// Gets or sets the PID mappings.
        /// </summary>
        public PidMappingsGroup PidMappings { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PidFragment"/> class.
        /// </summary>
        public PidFragment()
        {
            this.EnablePidSearch = false;
            // Default part name used when the configuration gives none.
            this.PidPartName = "ProgrammID";
            // Empty rather than null, so a missing expression stays a non-null string.
            this.PidExpression = string.Empty;
            this.PidMappings = new PidMappingsGroup();
        }
    }

    /// <summary>
    /// Contains all PID mappings.
    /// </summary>
    public class PidMappingsGroup
    {
        /// <summary>
        /// Gets or sets the RegEx mapping rules.
        /// </summary>
        public List<PidRegExMappingEntry> RegExMapping { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PidMappingsGroup"/> class.
        /// </summary>
        public PidMappingsGroup()
        {
            // Starts empty and non-null so callers can iterate without a null check.
            this.RegExMapping = new List<PidRegExMappingEntry>();
        }
    }

    /// <summary>
    /// A mapping entry: filter => PID.
    /// </summary>
    public class PidRegExMappingEntry
    {
        /// <summary>
        /// Gets or sets the file name filter (a regular expression).
        /// </summary>
        public string FilterRegEx { get; set; }

        /// <summary>
        /// Gets or sets the PID that should be stored when the file name matches the filter expression.
        /// </summary>
        public string Pid { get; set; }
    }
}

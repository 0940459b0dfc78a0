namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// A fragment that configures the import of MDM files.
    /// </summary>
    public class MdmFragment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MdmFragment"/> class. 
        /// </summary>
        public MdmFragment()
        {
            // Defaults here apply whenever a loaded section omits the values.
            this.DeleteEmptyPartItems = true;
            // Two decimal places, so a calculated 3.14159 would be written as 3.14.
            this.DecimalPlacesForCalculatedValues = 2;
        }

        /// <summary>
        /// Gets or sets a value indicating whether empty measurement objects should be deleted after the import of the file.
        /// </summary>
        public bool DeleteEmptyPartItems { get; set; }

        /// <summary>
        /// Gets or sets the value indicating how many digits after the dot should be inserted into calculated values in MDM.
        /// </summary>
        public int DecimalPlacesForCalculatedValues { get; set; }
    }
}

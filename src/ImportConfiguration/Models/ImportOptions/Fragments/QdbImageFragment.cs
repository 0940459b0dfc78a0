namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// A fragment that configures the import of QDB images.
    /// </summary>
    public class QdbImageFragment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QdbImageFragment"/> class. 
        /// </summary>
        public QdbImageFragment()
        {
            // By default the image root is added as a subpart.
            this.CreateRootAsSubpart = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the QDB image root element should be added as a subpart.
        /// </summary>
        public bool CreateRootAsSubpart { get; set; }
    }
}

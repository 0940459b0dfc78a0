namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    #region Usings

    using System.Collections.Generic;

    using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;

    #endregion

    /// <summary>
    /// Option section listing mandatory fields; the list starts empty and non-null.
    /// </summary>
    public class MandatoryFieldFragment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MandatoryFieldFragment"/> class. 
        /// </summary>
        public MandatoryFieldFragment()
        {
            this.MandatoryFields = new List<MandatoryFieldEntry>();
        }

        /// <summary>
        /// Gets or sets a list of mandatory field mappings.
        /// </summary>
        public List<MandatoryFieldEntry> MandatoryFields { get; set; }
    }
}

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure the GeneralCsv import parsing.
    /// </summary>
    public class GeneralCsvFragment
    {
        public GeneralCsvFragment()
        {
            // False keeps the general CSV importer rather than the custom CSV one.
            UseCustomCsvImporter = false;
        }

        public bool UseCustomCsvImporter { get; set; }
    }
}

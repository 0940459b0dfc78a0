namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure the InsFragment import parsing.
    /// </summary>
    public class InsFragment
    {
        public InsFragment()
        {
            // True by default, so position characteristics get created even without a tolerance.
            CreatePosCharacteristicsWithoutTolerance = true;
        }

        public bool CreatePosCharacteristicsWithoutTolerance { get; set; }
    }
}

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure the InlFragment import parsing.
    /// </summary>
    public class InlFragment
    {
        public InlFragment()
        {
            // True by default, so characteristics that are missing get created.
            CreateMissingCharacteristics = true;
        }

        public bool CreateMissingCharacteristics { get; set; }
    }
}

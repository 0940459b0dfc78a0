namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
   /// <summary>
   /// Answer a strategy gives after an import error.
   /// </summary>
   public enum ImportErrorResumeInstruction
   {
      IgnoreDescription, // what was done so far is kept but the current description file is abandoned
      Abort, // everything is rolled back and no data gets stored at all
   }
}

/*
 * Bit flags that combine, e.g. Success|Pretended = 1|2 = 3; AllUnset is zero, with no flag set.
 */
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
   [Flags]
   public enum ImportResultFlags
   {
      AllUnset = 0,
      Success = 1 << 0,
      Pretended = 1 << 1,
      CausedFailure = 1 << 2,
      FailedValidation = 1 << 3
   }
}

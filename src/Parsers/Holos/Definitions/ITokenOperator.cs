/*
 * Maps one GeneralToken<T> to another token with the same type parameter.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Definitions
{
   public interface ITokenOperator<T>
   {
      GeneralToken<T> Call(GeneralToken<T> token);
   }
}

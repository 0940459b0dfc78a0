/*
 * A Holos field that hands itself to an IHolosFieldVisitor through Accept.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields
{
   public interface IHolosField
   {
      void Accept(IHolosFieldVisitor visitor);
   }
}

/*
 * Ins parser states, from Start through EndOfFile, in declaration order.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Ins
{
   public enum EnumStateContext
   {
      Start,
      InUpperHeader,
      InHeaderBody,
      FindNextEntry,
      AtBody,
      InBody,
      EndOfFile
   }
}

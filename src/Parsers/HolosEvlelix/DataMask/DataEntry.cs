/*
 * Result of one mask match: the mask's identifier and one text token per mask field, in field
 * order.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.DataMask
{
  public class DataEntry
  {
    public EnumMaskIdentifiers Ident;

    public List<GeneralToken<string>> FieldValues = new List<GeneralToken<string>>();
  }
}

/*
 * Columns are picked by number or by the content of their header row cell; JSON stores the member
 * name.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
   [TypeConverter(typeof(LocalizableEnumConverter))]
   [JsonConverter(typeof(StringEnumConverter))]
   public enum ColumnSelectionType
   {
      ColumnNumber,
      HeaderRowCellContent
   }
}

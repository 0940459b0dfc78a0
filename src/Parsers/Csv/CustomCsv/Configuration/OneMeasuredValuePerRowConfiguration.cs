/*
 * Holds the ordered column definitions for the layout with one measured value per row. The list
 * starts empty.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
    public class OneMeasuredValuePerRowConfiguration
    {
        public OneMeasuredValuePerRowConfiguration()
        {
            ColumnDefinitions = new List<ColumnDefinitionConfiguration>();
        }

        public List<ColumnDefinitionConfiguration> ColumnDefinitions { get; set; }
    }
}

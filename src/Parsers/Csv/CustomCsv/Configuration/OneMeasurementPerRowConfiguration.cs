/*
 * Holds the ordered column definitions for the layout with one measurement per row. The list
 * starts empty.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
    public class OneMeasurementPerRowConfiguration
    {
        public OneMeasurementPerRowConfiguration()
        {
            ColumnDefinitions = new List<ColumnDefinitionConfiguration>();
        }

        public List<ColumnDefinitionConfiguration> ColumnDefinitions { get; set; }
    }
}

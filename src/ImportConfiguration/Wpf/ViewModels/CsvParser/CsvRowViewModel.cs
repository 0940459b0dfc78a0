/*
 * Wraps one parsed CSV row as a view model that builds one CsvCellViewModel per cell, in the same
 * order, and keeps the row's index.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
    public class CsvRowViewModel : ViewModelBase<List<CsvCell>>
    {
        #region Construction

        public CsvRowViewModel(List<CsvCell> model, int rowIndex) : base(model)
        {
            RowIndex = rowIndex;
            // ToList builds the cell view models once, so cells later added to or removed from the
            // model list do not show up in Cells.
            Cells = model.Select(c =>
            {
                return new CsvCellViewModel(c);
            }).ToList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Forwards to Cells, so an index outside 0 to Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public CsvCellViewModel this[int index] => Cells[index];
        public List<CsvCellViewModel> Cells { get; }
        public int RowIndex { get; }

        #endregion
    }
}

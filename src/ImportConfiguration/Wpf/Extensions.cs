namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf {
    using System.Windows.Controls;

    /// <summary>
    /// Extensions for DataGrid
    /// </summary>
    public static class Extensions {
        /// <summary>
        /// Get a DataGridRow by index.
        /// </summary>
        /// <param name="grid">Affected DataGrid</param>
        /// <param name="index">row index</param>
        /// <returns>
        /// the searched DataGridRow or a null reference if the index was out of range.
        /// </returns>
        public static DataGridRow GetRow(this DataGrid grid, int index) {
            if (index < 0 || index >= grid.Items.Count) {
                return null;
            }

            // With row virtualization a row outside the viewport has no container yet, so this can
            // be null.
            var row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);

            if (row is null) {
                // Layout is updated and the item scrolled into view so the generator creates the
                // container; the second lookup can still yield null.
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[index]);
                row = grid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            }

            return row;
        }

        /// <summary>
        /// Gets a DataGridRow by SelectedItem
        /// </summary>
        /// <param name="grid">Affected DataGrid</param>
        /// <returns>the selected DataGridRow or null reference if nothing is selected</returns>
        public static DataGridRow GetSelectedRow(this DataGrid grid) {
            if (grid.SelectedItem == null) {
                return null;
            }

            // Same virtualization case as GetRow: an off-screen selected item may have no
            // generated row.
            var row = grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem) as DataGridRow;

            if (row == null) {
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.SelectedItem);
                row = grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem) as DataGridRow;
            }
            return row;
        }
    }
}

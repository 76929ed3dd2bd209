namespace BelneLia.TorroRex.GridControls.Layouts
{
    /// <summary>
    /// The saved state of one selected cell, located by the data source indexes of its row and
    /// column.
    /// </summary>
    public class DataCellLayout
    {
        /// <summary>
        /// Gets or sets the index of the cell's row in the data source.
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// Gets or sets the index of the cell's column in the data source.
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the cell was selected.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the cell was the grid's current cell.
        /// </summary>
        public bool IsCurrentFocused { get; set; }
    }
}

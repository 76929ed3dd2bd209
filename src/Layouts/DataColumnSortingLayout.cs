using System.ComponentModel;

namespace BelneLia.TorroRex.GridControls.Layouts
{
    /// <summary>
    /// The saved sort of one column.
    /// </summary>
    public class DataColumnSortingLayout
    {
        /// <summary>
        /// Gets or sets the index of the sorted column in the data source.
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// Gets or sets the sort direction of the column.
        /// </summary>
        public ListSortDirection SortDirection { get; set; }
    }
}

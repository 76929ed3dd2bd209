using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace BelneLia.TorroRex.GridControls.Layouts
{
    /// <summary>
    /// The saved layout of a grid: filter row visibility, frozen column count, selection, sorting
    /// and the columns that differ from their original state. It is written with XamlWriter and read
    /// back with XamlReader, so every member is a public read/write property or a collection the
    /// class creates itself. Rows and columns are stored by their index in the data source.
    /// </summary>
    public class DataTableLayout
    {
        private readonly List<int> _selectedColumns = new List<int>();
        private readonly List<int> _selectedRows = new List<int>();
        private readonly List<DataCellLayout> _selectedCells = new List<DataCellLayout>();
        private readonly List<DataColumnSortingLayout> _sortedColumns = new List<DataColumnSortingLayout>();
        private readonly List<DataColumnLayout> _columnsLayout = new List<DataColumnLayout>();

        /// <summary>
        /// Gets or sets the visibility of the grid's filter row.
        /// </summary>
        public Visibility FilterHeaderVisibility { get; set; }

        /// <summary>
        /// Gets or sets the number of frozen columns, counted from the left in display order.
        /// </summary>
        public int FrozenColumnCount { get; set; }

        /// <summary>
        /// Gets the data source indexes of the selected columns.
        /// </summary>
        /// <remarks>
        /// Read-only collections are only written by XamlWriter when marked as content; they are
        /// then written as property elements holding the items and filled back by XamlReader
        /// through this getter. Empty collections are not written.
        /// </remarks>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<int> SelectedColumns
        {
            get { return this._selectedColumns; }
        }

        /// <summary>
        /// Gets the data source indexes of the selected rows.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<int> SelectedRows
        {
            get { return this._selectedRows; }
        }

        /// <summary>
        /// Gets the selected cells.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<DataCellLayout> SelectedCells
        {
            get { return this._selectedCells; }
        }

        /// <summary>
        /// Gets the sorted columns, in sort priority order.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<DataColumnSortingLayout> SortedColumns
        {
            get { return this._sortedColumns; }
        }

        /// <summary>
        /// Gets the layouts of the columns that were moved, hidden or shown, filtered or resized.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<DataColumnLayout> ColumnsLayout
        {
            get { return this._columnsLayout; }
        }
    }
}

using System;
using System.Linq;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// Identifies one cell of a <see cref="DataTable"/> by its row and column. Two instances are
    /// equal when they name the same row and column; the default instance is empty.
    /// </summary>
    public struct DataCellInfo : IEquatable<DataCellInfo>
    {
        #region Fields and Ctors

        private readonly DataRow _row;
        private readonly DataColumn _column;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCellInfo"/> structure.
        /// </summary>
        /// <param name="row">The row of the cell.</param>
        /// <param name="column">The column of the cell.</param>
        public DataCellInfo(DataRow row, DataColumn column)
        {
            this._row = row;
            this._column = column;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the row of the cell.
        /// </summary>
        public DataRow Row
        {
            get { return this._row; }
        }

        /// <summary>
        /// Gets the column of the cell.
        /// </summary>
        public DataColumn Column
        {
            get { return this._column; }
        }

        /// <summary>
        /// Gets the row's cell for the column, or null when the cell is empty or the row has none.
        /// </summary>
        public IDataCell Data
        {
            get { return this.IsEmpty ? null : this._row[this._column]; }
        }

        /// <summary>
        /// Gets a value indicating whether the instance names no cell.
        /// </summary>
        public bool IsEmpty
        {
            get { return this._row == null || this._column == null; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a value indicating whether the cell is selected in the specific grid, on its own or
        /// through its row or its column.
        /// </summary>
        /// <param name="gridControl">The grid to look in.</param>
        /// <returns><see langword="true"/> if the cell is selected; otherwise <see langword="false"/>.</returns>
        public bool IsSelectedInGrid(GridControl gridControl)
        {
            if (this.IsEmpty || gridControl == null)
            {
                return false;
            }

            if (this._column.IsColumnSelected || gridControl.InternalSelectionHelper.IsRowSelected(this._row))
            {
                return true;
            }

            return gridControl.SelectedCells.Contains(this);
        }

        /// <inheritdoc />
        public bool Equals(DataCellInfo other)
        {
            return this._row == other._row && this._column == other._column;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is DataCellInfo && this.Equals((DataCellInfo)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            int rowHash = this._row == null ? 0 : this._row.GetHashCode();
            int columnHash = this._column == null ? 0 : this._column.GetHashCode();
            return (rowHash * 397) ^ columnHash;
        }

        #endregion
    }
}

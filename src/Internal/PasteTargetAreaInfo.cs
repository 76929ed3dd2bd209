using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BelneLia.TorroRex.GridControls.Internal
{
    /// <summary>
    /// The rectangle of cells a paste writes to, in display coordinates: rows as the grid shows
    /// them and visible columns in display order. A single selected cell grows to the size of the
    /// clipboard block; a larger selection is filled by repeating the block.
    /// </summary>
    internal class PasteTargetAreaInfo
    {
        #region Properties

        public IList<IList<string>> ClipboardTexts { get; set; }

        public int StartRowIndex { get; set; }

        public int StartColumnIndex { get; set; }

        public int SelectedRowsCount { get; set; }

        public int SelectedColumnsCount { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the rectangle that encloses the grid's selected rows, columns and cells, or null when
        /// nothing shown is selected.
        /// </summary>
        public static NumberSelectionInfo GetSelectionInfo(GridControl gc)
        {
            if (gc == null || gc.DataSource == null || gc.DataGrid == null || !gc.HasSelection)
            {
                return null;
            }

            var rowPositions = GetPositions(GetDisplayedRows(gc));
            var columnPositions = GetPositions(GetDisplayedColumns(gc));

            int top = int.MaxValue;
            int left = int.MaxValue;
            int bottom = -1;
            int right = -1;

            foreach (DataCellInfo cell in gc.TotalSelectedCells)
            {
                int rowIndex;
                int columnIndex;
                if (rowPositions.TryGetValue(cell.Row, out rowIndex) && columnPositions.TryGetValue(cell.Column, out columnIndex))
                {
                    top = Math.Min(top, rowIndex);
                    bottom = Math.Max(bottom, rowIndex);
                    left = Math.Min(left, columnIndex);
                    right = Math.Max(right, columnIndex);
                }
            }

            if (bottom < 0)
            {
                return null;
            }

            return new NumberSelectionInfo
            {
                StartRowIndex = top,
                StartColumnIndex = left,
                SelectedRowsCount = bottom - top + 1,
                SelectedColumnsCount = right - left + 1
            };
        }

        /// <summary>
        /// Creates the target area of the clipboard data for the grid's selection, or null when
        /// nothing shown is selected.
        /// </summary>
        public static PasteTargetAreaInfo Create(GridControl gc, IList<IList<string>> data)
        {
            var selection = GetSelectionInfo(gc);
            if (selection == null)
            {
                return null;
            }

            return new PasteTargetAreaInfo
            {
                ClipboardTexts = data,
                StartRowIndex = selection.StartRowIndex,
                StartColumnIndex = selection.StartColumnIndex,
                SelectedRowsCount = selection.SelectedRowsCount,
                SelectedColumnsCount = selection.SelectedColumnsCount
            };
        }

        /// <summary>
        /// Lists the target cells row by row with the text each receives. The area is first resolved:
        /// a single cell grows to the clipboard block, and the area is cut at the grid's last row and
        /// column, so SelectedRowsCount and SelectedColumnsCount describe the listed cells afterwards.
        /// Missing cells of a short clipboard line receive empty text.
        /// </summary>
        public IEnumerable<PasteCellInfo> ConvertPastingTarget(GridControl gc)
        {
            var result = new List<PasteCellInfo>();
            int dataRowsCount = this.ClipboardTexts == null ? 0 : this.ClipboardTexts.Count;
            int dataColumnsCount = dataRowsCount == 0 ? 0 : this.ClipboardTexts.Max(x => x.Count);
            if (dataColumnsCount == 0 || gc == null || gc.DataSource == null || gc.DataGrid == null)
            {
                return result;
            }

            var rows = GetDisplayedRows(gc);
            var columns = GetDisplayedColumns(gc);

            if (this.SelectedRowsCount == 1 && this.SelectedColumnsCount == 1)
            {
                this.SelectedRowsCount = dataRowsCount;
                this.SelectedColumnsCount = dataColumnsCount;
            }

            this.SelectedRowsCount = Math.Max(0, Math.Min(this.SelectedRowsCount, rows.Count - this.StartRowIndex));
            this.SelectedColumnsCount = Math.Max(0, Math.Min(this.SelectedColumnsCount, columns.Count - this.StartColumnIndex));

            var sourceRowPositions = GetPositions(gc.DataSource.Rows);
            var sourceColumnPositions = GetPositions(gc.DataSource.Columns);

            for (int r = 0; r < this.SelectedRowsCount; r++)
            {
                DataRow row = rows[this.StartRowIndex + r];
                IList<string> line = this.ClipboardTexts[r % dataRowsCount];

                for (int c = 0; c < this.SelectedColumnsCount; c++)
                {
                    DataColumn column = columns[this.StartColumnIndex + c];
                    int lineIndex = c % dataColumnsCount;

                    result.Add(new PasteCellInfo
                    {
                        RowIndex = sourceRowPositions[row],
                        ColumnIndex = sourceColumnPositions[column],
                        CellInfo = new DataCellInfo(row, column),
                        Text = lineIndex < line.Count ? line[lineIndex] : string.Empty
                    });
                }
            }

            return result;
        }

        #endregion

        #region Private helper methods

        private static IList<DataRow> GetDisplayedRows(GridControl gc)
        {
            return gc.BoundRows == null ? new List<DataRow>() : gc.BoundRows.ToList();
        }

        private static IList<DataColumn> GetDisplayedColumns(GridControl gc)
        {
            return gc.DataGrid.Columns.OfType<GridControlColumn>()
                     .Where(x => x.Visibility == Visibility.Visible)
                     .OrderBy(x => x.DisplayIndex)
                     .Select(x => x.DataColumn)
                     .ToList();
        }

        private static Dictionary<T, int> GetPositions<T>(IEnumerable<T> items)
        {
            var positions = new Dictionary<T, int>();
            int index = 0;
            foreach (T item in items)
            {
                positions[item] = index++;
            }

            return positions;
        }

        #endregion
    }
}

/*
 * Reads and changes a GridControl's selection, which is held in three places: the DataGrid's
 * SelectedItems (whole rows), its SelectedCells, and the IsColumnSelected flag on each DataColumn
 * of the data source. Column operations widen to the whole header column span group returned by
 * GetColumnsInSameGroup, so spanned columns are selected and cleared together. Batch changes are
 * wrapped in LockSelectionChanged and UnlockSelectionChanged, a nesting counter that lets one
 * SelectionChanged notification follow several edits. Most public members first check IsReady and
 * do nothing, or yield nothing, while the grid lacks a data source or DataGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.GridControls.Internal
{
    internal class SelectionHelper
    {
        private readonly GridControl _gc;

        public SelectionHelper(GridControl gc)
        {
            if (gc == null) { throw new ArgumentNullException("gc"); }
            this._gc = gc;
        }

        /// <summary>
        /// This is the guard used before touching either the data source or the DataGrid.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return _gc.DataSource != null && DataGrid != null;
            }
        }

        public bool HasSelection
        {
            get
            {
                if (IsReady)
                {
                    // datasource는 있으나 row가 하나도 없는 경우는 Selection을 고려하지 말자.
                    if (_gc.DataSource.Rows.Count == 0) { return false; }
                    // Row and cell selection live in the DataGrid, while column selection lives
                    // only in the flags on the data source columns, so both places are checked.
                    if (DataGrid.SelectedItems.Count > 0) { return true; }
                    if (DataGrid.SelectedCells.Count > 0) { return true; }
                    foreach (DataColumn column in _gc.DataSource.Columns)
                    {
                        if (column.IsColumnSelected) { return true; }
                    }
                }
                return false;
            }
        }

        private DataGrid DataGrid { get { return _gc.DataGrid; } }

        /// <summary>
        /// Every selected item is cast to DataRow, so the DataGrid's items must be DataRow
        /// instances.
        /// </summary>
        public IEnumerable<DataRow> SelectedRows
        {
            get
            {
                if (IsReady)
                {
                    foreach (var item in DataGrid.SelectedItems)
                    {
                        yield return (DataRow)item;
                    }
                }
            }
        }

        /// <summary>
        /// Only visible columns are yielded, so a hidden column whose flag is set is not reported
        /// here.
        /// </summary>
        public IEnumerable<DataColumn> SelectedColumns
        {
            get
            {
                if (IsReady)
                {
                    foreach (DataColumn column in _gc.DataSource.Columns)
                    {
                        if (column.IsColumnSelected && column.Visibility == Visibility.Visible)
                        {
                            yield return column;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cells whose Column is null or hidden are dropped, and each remaining grid cell is
        /// converted through GridControlHelper.GetDataCellInfo.
        /// </summary>
        public IEnumerable<DataCellInfo> SelectedCells
        {
            get
            {
                if (IsReady)
                {
                    foreach (DataGridCellInfo cell in DataGrid.SelectedCells)
                    {
                        if (cell.Column != null)
                        {
                            if (cell.Column.Visibility == Visibility.Visible)
                            {
                                yield return GridControlHelper.GetDataCellInfo(cell);
                            }
                        }
                    }
                }
            }
        }

        public IEnumerable<DataCellInfo> OrderedSelectedCells
        {
            get
            {
                if (IsReady)
                {
                    // Row positions come from BoundRows when present, so the order follows the
                    // rows as currently bound, falling back to the data source's own row order.
                    IList<DataRow> rows = _gc.BoundRows != null ? _gc.BoundRows.ToList() : _gc.DataSource.Rows.ToList();
                    var columns = _gc.DataSource.Columns;

                    // The key is row position times column count plus display index. With 5
                    // columns, the cell in row 2 at display index 3 gets 2 * 5 + 3 = 13, so every
                    // cell of row 2 sorts before any cell of row 3. A row missing from the list
                    // has IndexOf -1 and gets a negative key, which places it first.
                    var query = SelectedCells
                        .Select(x => new
                        {
                            Key = rows.IndexOf(x.Row) * columns.Count + x.Column.DisplayIndex,
                            Cell = x
                        })
                        .OrderBy(c => c.Key)
                        .Select(c => c.Cell);

                    foreach (var item in query)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Expands all three kinds of selection into single cells, in this order: every data source
        /// row for each selected visible column, then each visible unselected column of each
        /// selected row, then the explicitly selected cells. The later stages skip cells an earlier
        /// stage already produced, so no cell is yielded twice, and the result is not sorted.
        /// </summary>
        public IEnumerable<DataCellInfo> TotalSelectedCells
        {
            get
            {
                if (IsReady)
                {
                    // selected column
                    foreach (DataColumn column in SelectedColumns)
                    {
                        foreach (var item in _gc.DataSource.Rows)
                        {
                            yield return new DataCellInfo(item, column);
                        }
                    }
                    // selected row
                    List<DataRow> selectedRows = SelectedRows.ToList();
                    foreach (DataRow row in selectedRows)
                    {
                        foreach (DataColumn column in _gc.DataSource.Columns)
                        {
                            if (!column.IsColumnSelected && column.Visibility == Visibility.Visible)
                            {
                                yield return new DataCellInfo(row, column);
                            }
                        }
                    }
                    // selected cell
                    foreach (var item in SelectedCells)
                    {
                        if (!selectedRows.Contains(item.Row) && !item.Column.IsColumnSelected) // 중복 추가 방지
                        {
                            yield return item;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same row-then-display-index ordering as OrderedSelectedCells to the expanded
        /// TotalSelectedCells.
        /// </summary>
        public IEnumerable<DataCellInfo> TotalOrderedSelectedCells
        {
            get
            {
                if (IsReady)
                {
                    IList<DataRow> rows = _gc.BoundRows != null ? _gc.BoundRows.ToList() : _gc.DataSource.Rows.ToList();
                    var columns = _gc.DataSource.Columns;

                    var query = TotalSelectedCells
                        .Select(x => new
                        {
                            Key = rows.IndexOf(x.Row) * columns.Count + x.Column.DisplayIndex,
                            Cell = x
                        })
                        .OrderBy(c => c.Key)
                        .Select(c => c.Cell);
                    foreach (DataCellInfo item in query)
                    {
                        yield return item;
                    }
                }
            }
        }
        /// <summary>
        /// Requires every column's IsColumnSelected flag to be set, with visibility ignored. The
        /// result is also true when the helper is not ready or there are no columns.
        /// </summary>
        public bool IsAllSelected
        {
            get
            {
                if (IsReady)
                {
                    foreach (DataColumn column in _gc.DataSource.Columns)
                    {
                        if (!column.IsColumnSelected)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Events are held back while the grid's own flag is on or while at least one lock is held.
        /// </summary>
        public bool ResolvedSuppressSelectionChangedEvent { get { return _gc.SupressSelectionChangedEvent || _internalSuppressSelectionChangedEvent > 0; } }

        /// <summary>
        /// Locks nest, so each call must be paired with exactly one UnlockSelectionChanged call.
        /// </summary>
        public void LockSelectionChanged() { _internalSuppressSelectionChangedEvent++; }

        public void UnlockSelectionChanged(bool raiseEvent)
        {
            _internalSuppressSelectionChangedEvent--;
            // Only an unlock that brings the counter back to zero can raise the event. In
            // DeselectAll the lock goes to 1, the nested RemoveColumnSelectionFlagsOnly raises it
            // to 2 and unlocks with false back to 1, and the outer unlock reaches 0 and raises a
            // single SelectionChanged.
            if (raiseEvent && !ResolvedSuppressSelectionChangedEvent) { _gc.OnSelectionChanged(); }
        }

        public void ResetSelection()
        {
            if (IsReady)
            {
                DeselectAll();
            }
        }

        public void SelectAll()
        {
            if (IsReady)
            {
                // Select-all works through column flags only and leaves the DataGrid's items and
                // cells as they are. Returning early when every flag is already set avoids raising
                // SelectionChanged when nothing changes.
                if (IsAllSelected) { return; }
                LockSelectionChanged();
                foreach (DataColumn column in _gc.DataSource.Columns)
                {
                    column.IsColumnSelected = true;
                }
                UnlockSelectionChanged(true);
            }
        }

        public void DeselectAll()
        {
            if (IsReady)
            {
                LockSelectionChanged();
                // Cells, rows and column flags are all cleared under one lock, so only one
                // SelectionChanged is raised.
                DataGrid.UnselectAllCells();
                DataGrid.UnselectAll();
                RemoveColumnSelectionFlagsOnly();
                UnlockSelectionChanged(true);
            }
        }

        /// <summary>
        /// A column counts as selected only when every column in its span group has its flag set.
        /// </summary>
        public bool IsColumnSelected(DataColumn column)
        {
            if (!IsReady)
            {
                return false;
            }
            List<DataColumn> sameGroupColumns = GetColumnsInSameGroup(column);
            foreach (DataColumn item in sameGroupColumns)
            {
                if (!IsColumnSelectedInternal(item))
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsColumnSelectedInternal(DataColumn column) { return column.IsColumnSelected; }

        public void SelectColumn(DataColumn column)
        {
            if (IsReady)
            {
                LockSelectionChanged();
                List<DataColumn> sameGroupColumns = GetColumnsInSameGroup(column);
                foreach (DataColumn item in sameGroupColumns)
                {
                    SelectColumnInternal(item);
                }
                UnlockSelectionChanged(true);
            }
        }
        private void SelectColumnInternal(DataColumn column) { column.IsColumnSelected = true; }

        public void DeselectColumn(DataColumn column)
        {
            if (IsReady)
            {
                LockSelectionChanged();
                List<DataColumn> sameGroupColumns = GetColumnsInSameGroup(column);
                foreach (DataColumn item in sameGroupColumns)
                {
                    DeselectColumnInternal(item);
                }
                UnlockSelectionChanged(true);
            }
        }

        /// <summary>
        /// Clears every column flag without touching DataGrid cells or rows, and unlocks with false
        /// so it raises no event itself. Callers that need the notification raise it from their own
        /// enclosing lock.
        /// </summary>
        public void RemoveColumnSelectionFlagsOnly()
        {
            if (IsReady)
            {
                LockSelectionChanged();
                foreach (DataColumn column in _gc.DataSource.Columns)
                {
                    column.IsColumnSelected = false;
                }
                UnlockSelectionChanged(false);
            }
        }

        private void DeselectColumnInternal(DataColumn column)
        {
            // Nothing happens when the flag is not already set.
            if (IsColumnSelectedInternal(column))
            {
                // The grid cells of this column are removed before its flag is cleared. ToList
                // copies the matches first because SelectedCells is modified inside the loop.
                foreach (var item in DataGrid.SelectedCells.Where(x => (x.Column as GridControlColumn).DataColumn == column).ToList())
                {
                    DataGrid.SelectedCells.Remove(item);
                }
                column.IsColumnSelected = false;
            }
        }

        public bool IsRowSelected(DataRow row)
        {
            // Only whole-row selection in SelectedItems counts here; selected cells within the row
            // do not.
            return IsReady && DataGrid.SelectedItems.Contains(row);
        }

        public void SelectRow(DataRow row)
        {
            // The check keeps the same row from being added to SelectedItems twice.
            if (IsReady && !IsRowSelected(row))
            {
                DataGrid.SelectedItems.Add(row);
            }
        }

        public void DeselectRow(DataRow row)
        {
            if (IsReady && IsRowSelected(row))
            {
                DataGrid.SelectedItems.Remove(row);
            }
        }

        public void SelectCell(DataCellInfo cell)
        {
            // TargetGridColumn is required because DataGrid cells are identified by row item and
            // grid column.
            if (IsReady && cell.Row != null && cell.Column != null && cell.Column.TargetGridColumn != null)
            {
                DataGridCellInfo c = new DataGridCellInfo(cell.Row, cell.Column.TargetGridColumn);
                // An already selected cell is skipped, and CurrentCell moves only when a cell is
                // newly added.
                if (!DataGrid.SelectedCells.Contains(c))
                {
                    DataGrid.SelectedCells.Add(c);
                    DataGrid.CurrentCell = c;
                }
            }
        }

        public void DeselectCell(DataCellInfo cell)
        {
            if (IsReady && cell.Row != null && cell.Column != null && cell.Column.TargetGridColumn != null)
            {
                DataGridCellInfo c = new DataGridCellInfo(cell.Row, cell.Column.TargetGridColumn);
                if (DataGrid.SelectedCells.Contains(c))
                {
                    DataGrid.SelectedCells.Remove(c);
                }
            }
        }

        public void FocusOnTopFirstCell()
        {
            if (IsReady && _gc.DataGrid.Columns.Count > 0)
            {
                // Uses the column shown at display position 0, which can differ from the first
                // entry in Columns once columns are reordered.
                GridControlColumn gcc = _gc.DataGrid.ColumnFromDisplayIndex(0) as GridControlColumn;
                FocusOnTopFirstCell(gcc.DataColumn);

            }
        }

        public void FocusOnTopFirstCell(DataColumn column)
        {
            if (!IsReady)
            {
                return;
            }
            if (column == null)
            {
                return;
            }
            var viewportRows = _gc.ViewportRows;
            if (viewportRows != null)
            {
                // The first row in the viewport is the target, so this is the top visible row
                // rather than row 0 of the data.
                var firstViewportRow = viewportRows.FirstOrDefault();
                if (firstViewportRow != null)
                {
                    var cell = new DataCellInfo(firstViewportRow, column);
                    _gc.CurrentCell = cell;
                    // Focus is moved only when the cell has a host control that is not already
                    // focused.
                    if (cell.Data != null && cell.Data.HostControl != null && !cell.Data.HostControl.IsFocused)
                    {
                        cell.Data.HostControl.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the HasSelection flags from scratch. All flags are cleared first, then each
        /// selected grid cell marks its row and its whole column span group. Finally, if any
        /// visible column is column-selected, every data source row and each of those columns is
        /// marked.
        /// </summary>
        public void UpdateRowAndColumnSelectionStatus()
        {
            if (IsReady)
            {
                foreach (DataRow rowItem in _gc.DataSource.Rows)
                {
                    rowItem.HasSelection = false;
                }

                foreach (DataColumn columnItem in _gc.DataSource.Columns)
                {
                    columnItem.HasSelection = false;
                }

                foreach (DataGridCellInfo cellInfo in _gc.DataGrid.SelectedCells)
                {
                    if (cellInfo.Item != null && cellInfo.Column != null)
                    {
                        (cellInfo.Item as DataRow).HasSelection = true;
                        DataColumn dataColumn = (cellInfo.Column as GridControlColumn).DataColumn;
                        var groupColumns = GetColumnsInSameGroup(dataColumn);
                        foreach (var item in groupColumns)
                        {
                            item.HasSelection = true;
                        }
                    }
                }

                var selectedColumns = SelectedColumns.ToList();
                if (selectedColumns.Count > 0)
                {
                    foreach (DataRow rowItem in _gc.DataSource.Rows)
                    {
                        rowItem.HasSelection = true;
                    }

                    foreach (DataColumn columnItem in selectedColumns)
                    {
                        columnItem.HasSelection = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the span leader first, followed by its slavers, whether the input is the leader
        /// or one of its slavers. A column outside any span comes back alone.
        /// </summary>
        private List<DataColumn> GetColumnsInSameGroup(DataColumn column)
        {
            List<DataColumn> result = new List<DataColumn>();
            if (_gc.InternalHeaderColumnSpanHelper.IsColumnSpanLeader(column))
            {
                IList<DataColumn> slavers = _gc.InternalHeaderColumnSpanHelper.GetColumnSpanSlavers(column);
                result.Add(column);
                result.AddRange(slavers);
            }
            else if (_gc.InternalHeaderColumnSpanHelper.IsColumnSpanSlaver(column))
            {
                DataColumn leader = _gc.InternalHeaderColumnSpanHelper.GetColumnSpanLeader(column);
                IList<DataColumn> slavers = _gc.InternalHeaderColumnSpanHelper.GetColumnSpanSlavers(leader);
                result.Add(leader);
                result.AddRange(slavers);
            }
            else
            {
                result.Add(column);
            }
            return result;
        }

        #region Private Fields
        /// <summary>
        /// Lock depth: any value above zero holds back SelectionChanged.
        /// </summary>
        private int _internalSuppressSelectionChangedEvent = 0;
        #endregion
    }
}

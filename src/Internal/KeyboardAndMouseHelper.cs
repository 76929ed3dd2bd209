/*
 * Turns keyboard, mouse and wheel input on a GridControl into cell selection, editing, sorting,
 * scrolling and Enter/Tab navigation. The Do* methods are called with the grid and the routed
 * event, and they mark the event handled only when they act on it. Enter and Tab go through
 * EnterToCell, which chooses the direction. GetRow and GetGridColumn then step through visible
 * rows and columns in display order, wrapping when allowed, and MoveToCell makes the chosen cell
 * the grid's current cell and its only selected cell. ShouldSkipKey decides which keys are left
 * alone instead of starting an edit.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelneLia.TorroRex.GridControls.Internal
{
    internal static class KeyboardAndMouseHelper
    {
        public static void DoPreviewKeyDown(GridControl gc, KeyEventArgs e)
        {
            // Ctrl+A is checked before ShouldSkipKey, because ShouldSkipKey returns true for every
            // key pressed while Ctrl alone is held, and that would otherwise drop this shortcut.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                gc.SelectAll();
                e.Handled = true;
                return;
            }

            if (!ShouldSkipKey(e.Key))
            {
                // Key handling works only when the key came from inside a cell. Keys raised from
                // headers or other parts of the grid fall through untouched.
                var cellControl = GridControlHelper.GetAncestor<GridControlCell>(e.OriginalSource as DependencyObject, gc);
                if (cellControl != null)
                {
                    if (e.Key == Key.Return)
                    {
                        // Enter moves down with row wrap allowed, while Tab moves sideways without
                        // row wrap. The result of EnterToCell decides whether the key is consumed,
                        // so when no target is found the grid's default handling still runs.
                        e.Handled = EnterToCell(gc, 1, 0, true);
                    }
                    else if (e.Key == Key.Tab)
                    {
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            e.Handled = EnterToCell(gc, 0, -1, false);
                        }
                        else
                        {
                            e.Handled = EnterToCell(gc, 0, 1, false);
                        }
                    }
                    else if (e.Key == Key.Escape)
                    {
                        // Escape leaves edit mode with the commit flag set to true. The key is not
                        // marked handled, so it keeps routing.
                        cellControl.EndEditModeIfPossible(true);
                    }
                    else if (e.Key == Key.F2)
                    {
                        // F2 is consumed only if editing actually began, for example not on a cell
                        // that refuses edit mode.
                        if (cellControl.BeginEditModeIfPossible(true))
                        {
                            e.Handled = true;
                        }
                    }
                    else if (e.Key == Key.Space)
                    {
                        // Space toggles only editable checkbox or boolean cells that already hold
                        // a bool. For example, true becomes false and the key is consumed. A null
                        // value or a non-bool value is left alone, and the key passes through.
                        if (!cellControl.Cell.IsReadOnly
                            && (cellControl.Cell.UIType == CellUIType.CheckBox || cellControl.Cell.ValueType == DataRow.BooleanType)
                            && cellControl.Cell.Value is bool)
                        {
                            bool boolValue = (bool)cellControl.Cell.Value;
                            cellControl.Cell.Value = !boolValue;
                            e.Handled = true;
                        }
                    }
                    else if ((e.Key != Key.ImeProcessed && !ShouldSkipKey(e.Key))
                        || (e.Key == Key.ImeProcessed && !ShouldSkipKey(e.ImeProcessedKey)))
                    {
                        cellControl.BeginEditModeIfPossible(true);
                        // The internal editor is focused only when focus sits on the cell itself
                        // or outside it. If focus is already inside the editor, it is not moved.
                        if (cellControl.IsKeyboardFocused || !cellControl.IsKeyboardFocusWithin)
                        {
                            cellControl.TryFocusInternalEditor();
                        }
                    }
                }
            }
        }

        public static void DoPreviewMouseLeftButtonDown(GridControl gc, MouseButtonEventArgs e)
        {
            // When either modifier is held, this handler leaves the grid's own multi-select
            // behaviour to run unchanged.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                || (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                // Don't affect Ctrl-key and Shift-key
                return;
            }

            var cellControl = GridControlHelper.GetCellControl(e, gc);
            if (cellControl != null)
            {
                // Edit state is read before CurrentCell is changed, so the check further down
                // reflects the state from before the click.
                bool isInEdit = cellControl.IsInEditMode;
                var destinationCell = new DataGridCellInfo(cellControl);
                gc.DataGrid.CurrentCell = destinationCell;
                DataCellInfo cellInfo = GridControlHelper.GetDataCellInfo(destinationCell);

                // A plain click on a cell that is not being edited clears the cell selection,
                // unless dragging is enabled, in which case the selection is kept so it can be
                // dragged.
                if (!isInEdit && !gc.IsAllowDrag)
                {
                    gc.DataGrid.UnselectAllCells();
                }
            }
        }

        public static void DoPreviewMouseRightButtonDown(GridControl gc, MouseButtonEventArgs e)
        {
            var cellControl = GridControlHelper.GetCellControl(e, gc);

            if (cellControl != null)
            {
                bool isInEdit = cellControl.IsInEditMode;
                var destinationCell = new DataGridCellInfo(cellControl);
                gc.DataGrid.CurrentCell = destinationCell;

                var cellInfo = GridControlHelper.GetDataCellInfo(destinationCell);
                // Right-clicking a cell that is already part of the selection keeps the whole
                // selection. Right-clicking outside it makes the clicked cell the only selected
                // cell.
                if (!cellInfo.IsSelectedInGrid(gc))
                {
                    gc.DataGrid.UnselectAllCells();
                    gc.DataGrid.SelectedCells.Add(destinationCell);
                }

                // If the cell was not editing before these steps but is now, the edit is ended
                // without committing, so a right-click never leaves a cell in edit mode.
                if (!isInEdit && cellControl.IsInEditMode)
                {
                    cellControl.EndEditModeIfPossible(commitChange: false);
                }
            }
        }

        public static void DoMouseDoubleClick(GridControl gc, MouseButtonEventArgs e)
        {
            if (gc.SortingMode != SortingMode.NotAllowed)
            {
                // Change sort mode on header double click
                var header = GridControlHelper.GetAncestor<DataColumnHeaderControl>(e.OriginalSource as DependencyObject, gc);
                // Only a double-click on the header's selection area counts. Double-clicks
                // elsewhere on the header are ignored here.
                if (header != null && header.DragAndDropHelper.IsMouseOnSelectionArea(e))
                {
                    DataColumn column = header.Column;
                    if (column.CanSorting)
                    {
                        // The direction is read before ClearSorts, so the toggle is based on the
                        // column's previous state: none becomes ascending, ascending becomes
                        // descending, and descending becomes ascending again.
                        ListSortDirection? direction = gc.SortingInfo.GetSortDirection(column);
                        // A plain double-click, or any double-click in single-column mode,
                        // replaces all sorts with this column's sort. Ctrl in multi-column mode
                        // keeps the other sorted columns and only changes this one.
                        if (Keyboard.Modifiers != ModifierKeys.Control || gc.SortingMode == SortingMode.AllowSingleColumnSorting)
                        {
                            gc.SortingInfo.ClearSorts();
                        }

                        if (!direction.HasValue)
                        {
                            gc.SortingInfo.SetSort(column, ListSortDirection.Ascending);
                        }
                        else if (direction.Value == ListSortDirection.Ascending)
                        {
                            gc.SortingInfo.SetSort(column, ListSortDirection.Descending);
                        }
                        else
                        {
                            gc.SortingInfo.SetSort(column, ListSortDirection.Ascending);
                        }

                        e.Handled = true;
                    }
                }
            }
        }

        public static void DoPreviewMouseWheel(GridControl gc, MouseWheelEventArgs e)
        {
            // Wheel scrolling with any modifier held is left to other handlers.
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            if (!gc.IsAncestorOf(e.OriginalSource as DependencyObject))
            {
                return;
            }

            // Only the sign of Delta matters, and each notch scrolls once through
            // InternalScrollHelper. A zero delta takes the else branch and scrolls down.
            if (e.Delta > 0)
            {
                gc.InternalScrollHelper.ScrollVertically(isUp: true);
            }
            else
            {
                gc.InternalScrollHelper.ScrollVertically(isUp: false);
            }

            // The event is marked handled so the inner scroll viewer does not scroll a second
            // time.
            e.Handled = true;
        }

        public static void DoPreviewMouseDoubleClick(GridControl gc, MouseButtonEventArgs e)
        {
            var cellControl = GridControlHelper.GetCellControl(e, gc);
            if (cellControl != null)
            {
                // A double-click starts editing unless the cell is already editing or
                // IsEditModeCombo is set on it.
                if (!cellControl.IsInEditMode && !cellControl.IsEditModeCombo)
                {
                    cellControl.BeginEditModeIfPossible(true);
                }
            }
        }

        /// <summary>
        /// Moves the current cell by one step and returns whether the key should count as handled.
        /// The row step is checked before the column step, so Enter passes (1, 0) and Tab passes
        /// (0, ±1). Missing grid or data leaves the key unhandled.
        /// </summary>
        private static bool EnterToCell(GridControl gc, int rowAddition, int columnAddition, bool allowRecycle)
        {
            if (gc == null
                || gc.DataSource == null
                || gc.DataGrid == null)
            {
                return false;
            }

            var currentCell = gc.DataGrid.CurrentCell;
            DataTable dataSource = gc.DataSource;

            // This is null when the current item is not a DataRow. GetRow then treats null as the
            // position before the first row.
            var currentRow = currentCell.Item as DataRow;
            if (rowAddition == 1)
            {
                // Enter moves to the next visible row. If that row turned out to be the first
                // visible row because of a wrap, GetNextNavigationColumn also moves to the next
                // column.
                currentRow = GetRow(gc, currentRow, farward: true, allowRecycle: allowRecycle);
                var currentColumn = GetNextNavigationColumn(gc, currentCell, currentRow);

                // When skipping read-only cells, the search keeps stepping down rows, and across
                // columns on each wrap, until it finds an editable cell. It stops and returns
                // false when the row or column runs out.
                if (gc.SkipReadonlyCellsWhenNavigation)
                {
                    while (currentRow != null && currentColumn != null)
                    {
                        // This cast assumes every grid column is a GridControlColumn.
                        var dataCell = currentRow[(currentColumn as GridControlColumn).DataColumn];
                        if (dataCell != null && dataCell.IsReadOnly == false)
                        {
                            return MoveToCell(gc, currentRow, currentColumn);
                        }

                        currentRow = GetRow(gc, currentRow, farward: true, allowRecycle: allowRecycle);
                        currentColumn = GetNextNavigationColumn(gc, new DataGridCellInfo(currentRow, currentColumn), currentRow);
                    }

                    return false;
                }
                else
                {
                    return MoveToCell(gc, currentRow, currentColumn);
                }
            }
            else if (rowAddition == -1)
            {
                currentRow = GetRow(gc, currentRow, farward: false, allowRecycle: allowRecycle);
                return MoveToCell(gc, currentRow, currentCell.Column);
            }
            else if (columnAddition == 1)
            {
                // Tab picks the next column with column wrap always on. GetNextNavigationRow moves
                // to the next row only when that column wrapped back to the left.
                var currentColumn = GetGridColumn(gc, currentCell.Column, farward: true, allowRecycle: true);
                currentRow = GetNextNavigationRow(gc, currentCell, currentColumn, forward: true, allowRecycle: allowRecycle);

                if (gc.SkipReadonlyCellsWhenNavigation)
                {
                    while (currentRow != null && currentColumn != null)
                    {
                        var dataCell = currentRow[(currentColumn as GridControlColumn).DataColumn];
                        if (dataCell != null && dataCell.IsReadOnly == false)
                        {
                            return MoveToCell(gc, currentRow, currentColumn);
                        }

                        // The cell just tested may be missing, so the step starts from its row
                        // and column.
                        var basedCell = new DataGridCellInfo(currentRow, currentColumn);
                        currentColumn = GetGridColumn(gc, currentColumn, farward: true, allowRecycle: true);
                        currentRow = GetNextNavigationRow(gc, basedCell, currentColumn, forward: true, allowRecycle: allowRecycle);
                    }

                    return false;
                }
                else
                {
                    return MoveToCell(gc, currentRow, currentColumn);
                }
            }
            else if (columnAddition == -1)
            {
                var currentColumn = GetGridColumn(gc, currentCell.Column, farward: false, allowRecycle: true);
                currentRow = GetNextNavigationRow(gc, currentCell, currentColumn, forward: false, allowRecycle: allowRecycle);

                if (gc.SkipReadonlyCellsWhenNavigation)
                {
                    while (currentRow != null && currentColumn != null)
                    {
                        var dataCell = currentRow[(currentColumn as GridControlColumn).DataColumn];
                        if (dataCell != null && dataCell.IsReadOnly == false)
                        {
                            return MoveToCell(gc, currentRow, currentColumn);
                        }

                        // The cell just tested may be missing, so the step starts from its row
                        // and column.
                        var basedCell = new DataGridCellInfo(currentRow, currentColumn);
                        currentColumn = GetGridColumn(gc, currentColumn, farward: false, allowRecycle: true);
                        currentRow = GetNextNavigationRow(gc, basedCell, currentColumn, forward: false, allowRecycle: allowRecycle);
                    }

                    return false;
                }
                else
                {
                    return MoveToCell(gc, currentRow, currentColumn);
                }
            }

            return false;
        }

        /// <summary>
        /// Used by Enter to pick the column after a row step. When the new row is the first visible
        /// row (the step wrapped, or started from no row), it returns the next editable visible
        /// column without wrapping. If no such column exists, GetGridColumn returns the same column
        /// and this returns null, so navigation stops.
        /// </summary>
        private static DataGridColumn GetNextNavigationColumn(GridControl gc, DataGridCellInfo basedCell, DataRow row)
        {
            var firstVisibleRow = gc.DataGrid.ItemsSource.OfType<DataRow>().Where(x => x.Visibility == Visibility.Visible).FirstOrDefault();
            if (row == firstVisibleRow)
            {
                var nextColumn = GetGridColumn(gc, basedCell.Column, farward: true, allowRecycle: false);
                return nextColumn == basedCell.Column ? null : nextColumn;
            }

            return basedCell.Column;
        }

        /// <summary>
        /// Decides whether a column step crossed a row edge by comparing display indices. For
        /// example, tabbing forward from display index 4 to a wrapped index 0 gives 0 &lt;= 4, so
        /// the row advances. Getting the same column back, with equal indices, also advances.
        /// Otherwise the row stays the same.
        /// </summary>
        private static DataRow GetNextNavigationRow(GridControl gc, DataGridCellInfo basedCell, DataGridColumn column, bool forward, bool allowRecycle)
        {
            if (forward && column.DisplayIndex <= basedCell.Column.DisplayIndex)
            {
                return GetRow(gc, basedCell.Item as DataRow, true, allowRecycle: allowRecycle);
            }
            else if (!forward && column.DisplayIndex >= basedCell.Column.DisplayIndex)
            {
                return GetRow(gc, basedCell.Item as DataRow, false, allowRecycle: allowRecycle);
            }
            else
            {
                return basedCell.Item as DataRow;
            }
        }

        /// <summary>
        /// Walks the visible rows in ItemsSource order while tracking the previous row. Going
        /// forward, it returns the row after basedRow. Going backward, it returns the row before
        /// basedRow. At either end it wraps to the first or last visible row only when allowRecycle
        /// is true, and otherwise returns null. A basedRow that is not among the visible rows gives
        /// null, except that a null basedRow going forward matches on the first pass and gives the
        /// first row.
        /// </summary>
        private static DataRow GetRow(GridControl gc, DataRow basedRow, bool farward, bool allowRecycle)
        {
            DataRow firstRow = null;
            DataRow previousRow = null;

            var visibleRows = gc.DataGrid.ItemsSource.OfType<DataRow>().Where(x => x.Visibility == Visibility.Visible);
            foreach (var row in visibleRows)
            {
                if (firstRow == null)
                {
                    firstRow = row;
                }

                if (!farward && row == basedRow)
                {
                    if (previousRow != null)
                    {
                        return previousRow;
                    }
                    else if (allowRecycle)
                    {
                        return visibleRows.LastOrDefault();
                    }
                }

                if (farward && previousRow == basedRow)
                {
                    return row;
                }

                previousRow = row;
            }

            // This catches forward steps from the last visible row, which the loop never resolves
            // because no row follows it.
            if (farward && previousRow == basedRow && allowRecycle)
            {
                return firstRow;
            }

            return null;
        }

        /// <summary>
        /// Finds the neighbouring visible column by DisplayIndex. Going right, the first pass
        /// accepts only columns whose DataColumn is not read-only. The wrap-around pass from index
        /// 0 accepts any visible column. Going left, both passes need visibility only. When nothing
        /// qualifies, the given column itself is returned, and callers compare against it to detect
        /// that case.
        /// </summary>
        private static DataGridColumn GetGridColumn(GridControl gc, DataGridColumn gridColumn, bool farward, bool allowRecycle)
        {
            int displayIndex = gridColumn.DisplayIndex;
            int colCount = gc.DataGrid.Columns.Count;

            if (farward)
            {
                for (int i = displayIndex + 1; i < colCount; ++i)
                {
                    var column = gc.DataGrid.ColumnFromDisplayIndex(i);
                    if (column.Visibility == Visibility.Visible && (column as GridControlColumn).DataColumn.IsReadOnly == false)
                    {
                        return column;
                    }
                }

                if (allowRecycle)
                {
                    for (int i = 0; i < displayIndex; ++i)
                    {
                        var column = gc.DataGrid.ColumnFromDisplayIndex(i);
                        if (column.Visibility == Visibility.Visible)
                        {
                            return column;
                        }
                    }
                }

                return gridColumn;
            }
            else
            {
                for (int i = displayIndex - 1; i >= 0; --i)
                {
                    var column = gc.DataGrid.ColumnFromDisplayIndex(i);
                    if (column.Visibility == Visibility.Visible)
                    {
                        return column;
                    }
                }

                if (allowRecycle)
                {
                    for (int i = colCount - 1; i > displayIndex; --i)
                    {
                        var column = gc.DataGrid.ColumnFromDisplayIndex(i);
                        if (column.Visibility == Visibility.Visible)
                        {
                            return column;
                        }
                    }
                }

                return gridColumn;
            }
        }

        /// <summary>
        /// With both a row and a column, the target becomes the current cell and the only selected
        /// cell.
        /// </summary>
        private static bool MoveToCell(GridControl gridControl, DataRow row, DataGridColumn column)
        {
            if (row != null && column != null)
            {
                var destinationCell = new DataGridCellInfo(row, column);
                gridControl.DataGrid.CurrentCell = destinationCell;
                gridControl.DataGrid.SelectedCells.Clear();
                gridControl.DataGrid.SelectedCells.Add(destinationCell);
                return true;
            }

            // With no target, an edit in the focused current cell is ended with the commit flag
            // set to true, and the callback puts focus back on the cell. The key then counts as
            // handled. Otherwise false lets the grid's default handling run.
            var currentCellInfo = gridControl.CurrentCell;
            if (currentCellInfo.Data != null)
            {
                var cellControl = currentCellInfo.Data.HostControl;
                if (cellControl != null && cellControl.IsKeyboardFocusWithin && cellControl.IsInEditMode)
                {
                    cellControl.EndEditModeIfPossible(true, () => cellControl.Focus());
                    return true;
                }
            }

            return false;
        }

        private static bool ShouldSkipKey(Key key)
        {
            // Navigation, function, lock and modifier keys never start editing. F2 is absent from
            // this list because it is handled explicitly.
            switch (key)
            {
                case Key.Pause:
                case Key.Capital:
                case Key.Prior:
                case Key.Next:
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                case Key.Snapshot:
                case Key.Insert:
                case Key.Delete:
                case Key.F1:
                case Key.F3:
                case Key.F4:
                case Key.F5:
                case Key.F6:
                case Key.F7:
                case Key.F8:
                case Key.F9:
                case Key.F10:
                case Key.F11:
                case Key.F12:
                case Key.NumLock:
                case Key.Scroll:
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.System:
                    // Even if we want the cell to handle these key strokes, we'd better not enter to edit mode,
                    // till now, only the paste event will do this, other emacs event, like ctrl+a has be rejected
                    // when IsInEditMode
                    return true;
            }

            // Any key pressed with Ctrl alone is skipped, so Ctrl shortcuts such as paste reach
            // the cell without starting an edit.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                return true;
            }

            return false;
        }
    }
}

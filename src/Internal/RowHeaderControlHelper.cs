using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BelneLia.TorroRex.GridControls.Internal
{
    /// <summary>
    /// Routes mouse input on one row header into row selection (click, Shift-click for a range from
    /// the current row, Ctrl-click to toggle) and, while the grid allows row reordering, into
    /// dragging the selected rows to the place the grid's row indicator line points at.
    /// </summary>
    internal class RowHeaderControlHelper
    {
        /// <summary>
        /// Data format of the dragged rows; only row headers of the same application accept it.
        /// </summary>
        private static readonly string DraggedRowsFormat = typeof(RowHeaderControlHelper).FullName;

        private readonly DataRowHeaderControl _control;

        private Point? _mouseDownPosition;

        /// <summary>
        /// Set when a plain click lands on a row of a multi-row selection: the selection stays so it
        /// can be dragged, and shrinks to the clicked row if the button is released without a drag.
        /// </summary>
        private bool _selectOnlyOnRelease;

        public RowHeaderControlHelper(DataRowHeaderControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            _control = control;
            _control.AllowDrop = true;
        }

        private DataRow Row
        {
            get
            {
                var row = _control.DataContext as DataRow;
                return row == null || row.IsFakeRow ? null : row;
            }
        }

        private GridControl GridControl
        {
            get
            {
                var gc = GridControlHelper.GetAncestor<GridControl>(_control);
                return gc == null || gc.DataSource == null || gc.DataGrid == null ? null : gc;
            }
        }

        public void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var row = this.Row;
            var gc = this.GridControl;
            if (row == null || gc == null || !gc.AllowSelectRow)
            {
                return;
            }

            var selection = gc.InternalSelectionHelper;
            selection.LockSelectionChanged();

            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && gc.CurrentDataRow != null)
            {
                SelectRowsBetween(gc, gc.CurrentDataRow, row);
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (selection.IsRowSelected(row))
                {
                    selection.DeselectRow(row);
                }
                else
                {
                    selection.SelectRow(row);
                }
            }
            else
            {
                _selectOnlyOnRelease = gc.AllowRowReorder && selection.IsRowSelected(row) && gc.SelectedRows.Count() > 1;
                if (!_selectOnlyOnRelease)
                {
                    selection.DeselectAll();
                    selection.SelectRow(row);
                }

                MakeCurrent(gc, row);
            }

            selection.UnlockSelectionChanged(true);

            _mouseDownPosition = e.GetPosition(_control);
            if (gc.AllowRowReorder)
            {
                // A drag may leave the header before it is long enough to start.
                _control.CaptureMouse();
            }

            e.Handled = true;
        }

        public void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || _mouseDownPosition == null)
            {
                return;
            }

            var row = this.Row;
            var gc = this.GridControl;
            if (row == null || gc == null || !gc.AllowRowReorder)
            {
                return;
            }

            Vector moved = e.GetPosition(_control) - _mouseDownPosition.Value;
            if (Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance && Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance)
            {
                return;
            }

            _mouseDownPosition = null;
            _selectOnlyOnRelease = false;
            _control.ReleaseMouseCapture();

            List<DataRow> rows = gc.InternalSelectionHelper.IsRowSelected(row) ? gc.SelectedRows.ToList() : new List<DataRow> { row };
            DragDrop.DoDragDrop(_control, new DataObject(DraggedRowsFormat, rows), DragDropEffects.Move);
            gc.UpdateRowIndicatorLine(Visibility.Hidden);
        }

        public void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            var row = this.Row;
            var gc = this.GridControl;
            if (_selectOnlyOnRelease && row != null && gc != null)
            {
                gc.InternalSelectionHelper.LockSelectionChanged();
                gc.InternalSelectionHelper.DeselectAll();
                gc.InternalSelectionHelper.SelectRow(row);
                gc.InternalSelectionHelper.UnlockSelectionChanged(true);
            }

            _selectOnlyOnRelease = false;
            _mouseDownPosition = null;
            _control.ReleaseMouseCapture();
        }

        /// <summary>
        /// A right click on a row outside the selection selects that row, so the context menu that
        /// the grid opens next acts on it.
        /// </summary>
        public void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            var row = this.Row;
            var gc = this.GridControl;
            if (row == null || gc == null || !gc.AllowSelectRow || gc.InternalSelectionHelper.IsRowSelected(row))
            {
                return;
            }

            gc.InternalSelectionHelper.LockSelectionChanged();
            gc.InternalSelectionHelper.DeselectAll();
            gc.InternalSelectionHelper.SelectRow(row);
            gc.InternalSelectionHelper.UnlockSelectionChanged(true);
            MakeCurrent(gc, row);
        }

        public void OnDragOver(DragEventArgs e)
        {
            var gc = this.GridControl;
            if (gc != null && gc.AllowRowReorder && e.Data.GetDataPresent(DraggedRowsFormat))
            {
                gc.UpdateRowIndicatorLine(Visibility.Visible, element => e.GetPosition(element));
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        public void OnDragLeave(DragEventArgs e)
        {
            var gc = this.GridControl;
            if (gc != null)
            {
                gc.UpdateRowIndicatorLine(Visibility.Hidden);
            }
        }

        public void OnDrop(DragEventArgs e)
        {
            var gc = this.GridControl;
            if (gc == null || !gc.AllowRowReorder || !e.Data.GetDataPresent(DraggedRowsFormat))
            {
                return;
            }

            int targetIndex = gc.GetRowIndexOfRowIndicator();
            gc.UpdateRowIndicatorLine(Visibility.Hidden);

            var rows = e.Data.GetData(DraggedRowsFormat) as List<DataRow>;
            if (rows != null && targetIndex >= 0)
            {
                MoveRows(gc, rows, targetIndex);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Moves the rows, in their present order, in front of the row at the target index of the
        /// data source's rows, and selects them.
        /// </summary>
        private static void MoveRows(GridControl gc, List<DataRow> rows, int targetIndex)
        {
            var sourceRows = gc.DataSource.Rows;
            var movingRows = rows.Where(x => sourceRows.Contains(x)).OrderBy(x => sourceRows.IndexOf(x)).ToList();
            if (movingRows.Count == 0)
            {
                return;
            }

            // Rows taken out in front of the target move the target up.
            int insertIndex = targetIndex - movingRows.Count(x => sourceRows.IndexOf(x) < targetIndex);
            foreach (DataRow row in movingRows)
            {
                sourceRows.Remove(row);
            }

            insertIndex = Math.Max(0, Math.Min(insertIndex, sourceRows.Count));
            for (int i = 0; i < movingRows.Count; i++)
            {
                sourceRows.Insert(insertIndex + i, movingRows[i]);
            }

            gc.InternalSelectionHelper.LockSelectionChanged();
            gc.InternalSelectionHelper.DeselectAll();
            foreach (DataRow row in movingRows)
            {
                gc.InternalSelectionHelper.SelectRow(row);
            }

            gc.InternalSelectionHelper.UnlockSelectionChanged(true);
        }

        /// <summary>
        /// Selects the rows from one row to another, both included, in the order the grid shows them.
        /// </summary>
        private static void SelectRowsBetween(GridControl gc, DataRow fromRow, DataRow toRow)
        {
            var boundRows = gc.BoundRows == null ? new List<DataRow>() : gc.BoundRows.ToList();
            int fromIndex = boundRows.IndexOf(fromRow);
            int toIndex = boundRows.IndexOf(toRow);

            gc.InternalSelectionHelper.DeselectAll();
            if (fromIndex < 0 || toIndex < 0)
            {
                gc.InternalSelectionHelper.SelectRow(toRow);
                return;
            }

            for (int i = Math.Min(fromIndex, toIndex); i <= Math.Max(fromIndex, toIndex); i++)
            {
                gc.InternalSelectionHelper.SelectRow(boundRows[i]);
            }
        }

        /// <summary>
        /// Makes the row the grid's current row, the anchor of a later Shift-click, and focuses its
        /// first shown cell, so the keyboard commands reach the grid.
        /// </summary>
        private static void MakeCurrent(GridControl gc, DataRow row)
        {
            gc.CurrentDataRow = row;

            var column = gc.ColumnFromDisplayIndex(0);
            if (column != null)
            {
                gc.CurrentCell = new DataCellInfo(row, column);
                IDataCell data = gc.CurrentCell.Data;
                if (data != null && data.HostControl != null)
                {
                    data.HostControl.Focus();
                }
            }
        }
    }
}

/*
 * Turns mouse input on one column header into grid actions: resizing a column by dragging a thin
 * strip at either header edge, opening the filter popup from the filter icon, and selecting
 * columns by click, Ctrl-click, Shift-click or dragging across headers. The public handlers expect
 * the header's preview mouse events in press, move and release order. A left press picks one mode
 * and records it in _isDraggingSplitter or _isDownAtFilterIcon, and the left release acts on that
 * mode and then calls Reset. Selection ranges start from an anchor column, the one whose
 * IsLastTimeSelected flag SetLastSelectedFlag set on the grid's DataColumn objects.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BelneLia.TorroRex.GridControls.Internal
{
    internal class HeaderControlDragAndDropHelper
    {
        /// <summary>
        /// Not read anywhere; the edge strip and the filter icon's right inset
        /// both use SplitterDraggingMinimumLength.
        /// </summary>
        private const double GridLineThumbWidth = 4.0;
        /// <summary>
        /// Width, in device-independent pixels, of the resize strip at each header edge. It is also
        /// the smallest horizontal travel a splitter drag must cover before any width changes, and
        /// the right inset of the filter icon's hit box.
        /// </summary>
        private const double SplitterDraggingMinimumLength = 4.0;

        /// <summary>
        /// The header whose input this helper handles; its Column links to the owners below, and
        /// its coordinates are the frame for every hit test.
        /// </summary>
        private readonly DataColumnHeaderControl _headerControl;

        /// <summary>
        /// Set by a press on the splitter strip and cleared by Reset; while true, moves only show
        /// the resize cursor and the release applies the width change.
        /// </summary>
        private bool _isDraggingSplitter;
        /// <summary>
        /// Set by a press on the filter icon, so that the release opens the popup only when both
        /// the press and the release land on the icon.
        /// </summary>
        private bool _isDownAtFilterIcon;
        /// <summary>
        /// Press position in header coordinates, recorded only for splitter drags; the release
        /// subtracts its X to get the drag length, and DoDragAndDropSplitter uses it to tell a
        /// left-edge press from a right-edge one.
        /// </summary>
        private Point _mouseDownPosition;

        /// <summary>
        /// Each owner is read through the previous one, so any of them may be null before the
        /// header is bound to a column; IsReady checks only the first two.
        /// </summary>
        private DataColumn DataColumnOwner { get { return _headerControl.Column; } }
        private GridControlColumn GridControlColumnOwner { get { return DataColumnOwner == null ? null : DataColumnOwner.TargetGridColumn; } }
        private GridControl GridControlOwner { get { return GridControlColumnOwner == null ? null : GridControlColumnOwner.GridControlOwner; } }

        private bool IsReady { get { return DataColumnOwner != null && GridControlColumnOwner != null; } }

        public bool IsLastTimeSelected
        {
            get;
            private set;
        }

        public HeaderControlDragAndDropHelper(DataColumnHeaderControl headerControl)
        {
            if (headerControl == null)
            {
                throw new ArgumentNullException("headerControl");
            }

            _headerControl = headerControl;
        }

        /// <summary>
        /// Checks run in priority order. A press outside the selection area only moves the range
        /// anchor and leaves the event unhandled for the nested control. A splitter press starts a
        /// resize, a filter-icon press is only remembered, and any other press changes the column
        /// selection when the grid allows it.
        /// </summary>
        public void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!IsReady)
            {
                return;
            }
            if (!IsMouseOnSelectionArea(e))
            {
                SetLastSelectedFlag();
                return;
            }
            if (IsMouseOnSplitter(e))
            {
                // Capturing keeps move and release events coming to this header when the pointer
                // is dragged past its edges, as a resize usually is; Reset releases the capture.
                _headerControl.CaptureMouse();
                _isDraggingSplitter = true;
                _mouseDownPosition = e.GetPosition(_headerControl);
                e.Handled = true;
                return;
            }
            if (IsMouseOnFilterIcon(e))
            {
                _isDownAtFilterIcon = true;
                e.Handled = true;
                return;
            }

            if (GridControlOwner.AllowSelectColumn)
            {
                // Without Ctrl or Shift, this click always becomes the new range anchor. With a
                // modifier the old anchor is kept unless no selected column carries the flag, so a
                // series of Shift-clicks all range from the same first column.
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                {
                    SetLastSelectedFlag();
                }
                else
                {
                    if (GetLastSelectedColumn() == null)
                    {
                        SetLastSelectedFlag();
                    }
                }

                var isCurrentSelectedColumn = DataColumnOwner.IsColumnSelected;

                // The Select and Deselect calls below sit between LockSelectionChanged and
                // UnlockSelectionChanged(true), so every lock here is paired with an unlock at the
                // end of this block.
                GridControlOwner.InternalSelectionHelper.LockSelectionChanged();

                // In case: CTRL key
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Ctrl toggles this column in or out of the existing selection; only a newly
                    // added column gets focus moved to its top cell.
                    if (GridControlOwner.InternalSelectionHelper.IsColumnSelected(DataColumnOwner))
                    {
                        GridControlOwner.InternalSelectionHelper.DeselectColumn(DataColumnOwner);
                    }
                    else
                    {
                        GridControlOwner.InternalSelectionHelper.SelectColumn(DataColumnOwner);
                        GridControlOwner.InternalSelectionHelper.FocusOnTopFirstCell(DataColumnOwner);
                    }
                }
                // In case: SHIFT key
                else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    // With the anchor at display index 5 and this column at 2, columns 2 through 5
                    // become the whole selection. Without an anchor, this column is only added to
                    // the existing selection.
                    var lastSelectedColumn = GetLastSelectedColumn();

                    if (lastSelectedColumn == null)
                    {
                        GridControlOwner.InternalSelectionHelper.SelectColumn(DataColumnOwner);
                    }
                    else
                    {
                        SelectColumnsBetween(lastSelectedColumn, DataColumnOwner);                        
                    }

                    GridControlOwner.InternalSelectionHelper.FocusOnTopFirstCell(DataColumnOwner);
                }
                // In case: deselect all and select this column, and focus on the top first cell of this column.
                else
                {
                    // A plain click replaces the whole selection with this single column.
                    GridControlOwner.InternalSelectionHelper.DeselectAll();
                    GridControlOwner.InternalSelectionHelper.SelectColumn(DataColumnOwner);
                    GridControlOwner.InternalSelectionHelper.FocusOnTopFirstCell(DataColumnOwner);
                }

                if (GridControlOwner != null)
                {
                    GridControlOwner.InternalSelectionHelper.UnlockSelectionChanged(true);
                }
            }
        }

        /// <summary>
        /// With the button up, this only picks the cursor: resize arrows over either edge strip, a
        /// hand over the filter icon and an arrow elsewhere. With the button down, it keeps the
        /// resize cursor during a splitter drag; otherwise it treats the move as a drag-select.
        /// </summary>
        public void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
            {
                if (!IsMouseOnSelectionArea(e))
                {
                    _headerControl.Cursor = Cursors.Arrow;
                }

                if (IsMouseOnSplitter(e))
                {
                    _headerControl.Cursor = Cursors.SizeWE;
                }
                else if (IsMouseOnFilterIcon(e))
                {
                    _headerControl.Cursor = Cursors.Hand;
                }
                else
                {
                    _headerControl.Cursor = Cursors.Arrow;
                }

                return;
            }

            // Dragging the splitter
            if (_isDraggingSplitter)
            {
                _headerControl.Cursor = Cursors.SizeWE;
                return;
            }

            // While the left button is held over another header, the range from the anchor to this
            // one replaces the selection; for example, an anchor at index 1 and the pointer over
            // index 4 selects 1 to 4. Nothing happens over the anchor itself.
            var lastSelectedColumn = GetLastSelectedColumn();
            if (lastSelectedColumn != null && DataColumnOwner != null && lastSelectedColumn != DataColumnOwner)
            {
                SelectColumnsBetween(lastSelectedColumn, DataColumnOwner);
            }

            // If column reordering is not enabled, mark the event as handled.
            if (!GridControlOwner.AllowColumnReorder)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Finishes whichever mode the press started. Reset runs on every path past IsReady, so
        /// neither the flags nor the mouse capture carry over into the next press.
        /// </summary>
        public void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!IsReady)
            {
                return;
            }

            // End dragging the splitter
            if (_isDraggingSplitter)
            {
                var curDragPoint = e.GetPosition(_headerControl);
                // The length is signed: positive when the button is released to the right of the
                // press point, which widens the dragged column, and negative when released to the
                // left, which narrows it. For example, a press at X 98 and a release at X 130 give
                // +32.
                double length = curDragPoint.X - _mouseDownPosition.X;
                DoDragAndDropSplitter(length);
                e.Handled = true;
            }
            else if (_isDownAtFilterIcon)
            {
                // The popup opens only when the release is also over the icon, so pressing on the
                // icon and sliding away cancels it. Its minimum width matches the column's current
                // width.
                if (IsMouseOnFilterIcon(e))
                {
                    var popup = new Filter.DataColumnFilterPopup(DataColumnOwner);
                    popup.PlacementTarget = _headerControl;
                    popup.Placement = PlacementMode.MousePoint;
                    popup.MinWidth = GridControlColumnOwner.ActualWidth;
                    popup.IsOpen = true;
                }

                e.Handled = true;
            }

            Reset();
        }

        /// <summary>
        /// An existing multi-column selection is kept when the right-clicked column is part of it;
        /// otherwise the selection becomes just this column. The event is left unhandled.
        /// </summary>
        public void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (DataColumnOwner == null || GridControlColumnOwner == null || GridControlOwner == null)
            {
                return;
            }

            if (!GridControlOwner.SelectedColumns.Contains(DataColumnOwner))
            {
                GridControlOwner.DeselectAll();
                GridControlOwner.SelectColumn(DataColumnOwner);
            }
        }

        /// <summary>
        /// First clears the whole selection, then selects every column whose display index lies in
        /// the inclusive range between the two columns, whichever of them comes first on screen.
        /// Ctrl-added columns outside the range are therefore dropped. For example, indexes 6 and 3
        /// give start 3 and end 6, which selects four columns.
        /// </summary>
        private void SelectColumnsBetween(DataColumn fromColumn, DataColumn toColumn)
        {
            int fromIndex = fromColumn.TargetGridColumn.DisplayIndex;
            int toIndex = toColumn.TargetGridColumn.DisplayIndex;
            int start = Math.Min(fromIndex, toIndex);
            int end = Math.Max(fromIndex, toIndex);

            GridControlOwner.InternalSelectionHelper.DeselectAll();
            foreach (var column in GridControlOwner.DataSource.Columns)
            {
                var pos = column.TargetGridColumn.DisplayIndex;
                if (((pos >= start) && (pos <= end)))
                {
                    GridControlOwner.InternalSelectionHelper.SelectColumn(column);
                }
            }
        }

        /// <summary>
        /// Drags shorter than 4 pixels in either direction are ignored, so a plain click on the
        /// strip changes nothing. A press within the first 4 pixels resizes the left neighbour; any
        /// other press, such as at X 97 on a 100-wide header, resizes this column.
        /// </summary>
        private void DoDragAndDropSplitter(double length)
        {
            if (Math.Abs(length) < SplitterDraggingMinimumLength)
            {
                return;
            }

            // If pressed at the left edge, drag the left column. Otherwise, drag this column.
            if (_mouseDownPosition.X <= SplitterDraggingMinimumLength && _mouseDownPosition.X <= _headerControl.ActualWidth / 2)
            {
                // If pressed near boundary of column, drag the left column
                var col = GetLeftColumnToDrag();
                // GetColumnAt returns null when no column sits at the wanted display index, for
                // example to the left of a span leader at index 0, and then nothing is resized.
                if (col != null)
                {
                    // Columns in a header span go through TryShareAdditionalColumnWidth; other
                    // columns, and all columns when the grid has no spans, are resized on their
                    // own.
                    if (!GridControlOwner.InternalHeaderColumnSpanHelper.HasColumnSpan)
                    {
                        UpdateColumnWithAddtionalWidth(col, length);
                    }
                    else
                    {
                        if (GridControlOwner.InternalHeaderColumnSpanHelper.IsColumnSpanLeader(col)
                         || GridControlOwner.InternalHeaderColumnSpanHelper.IsColumnSpanSlaver(col))
                        {
                            TryShareAdditionalColumnWidth(col, length);
                        }
                        else
                        {
                            UpdateColumnWithAddtionalWidth(col, length);
                        }
                    }
                }
            }
            else
            {
                // Otherwise, drag this column
                var col = DataColumnOwner;

                // This branch applies the same span rule as the one above, but to this column.
                if (!GridControlOwner.InternalHeaderColumnSpanHelper.HasColumnSpan)
                {
                    UpdateColumnWithAddtionalWidth(col, length);
                }
                else
                {
                    if (GridControlOwner.InternalHeaderColumnSpanHelper.IsColumnSpanLeader(col)
                        || GridControlOwner.InternalHeaderColumnSpanHelper.IsColumnSpanSlaver(col))
                    {
                        TryShareAdditionalColumnWidth(col, length);
                    }
                    else
                    {
                        UpdateColumnWithAddtionalWidth(col, length);
                    }
                }
            }
        }

        /// <summary>
        /// For a span slaver, the neighbour is taken to the left of its span leader rather than to
        /// the left of this header, so dragging the left edge of a spanned group resizes the column
        /// before the group. Every other case takes this column's display index minus one.
        /// </summary>
        private DataColumn GetLeftColumnToDrag()
        {
            if (!GridControlOwner.InternalHeaderColumnSpanHelper.HasColumnSpan)
            {
                return GetColumnAt(-1);
            }

            if (GridControlOwner.InternalHeaderColumnSpanHelper.IsColumnSpanLeader(DataColumnOwner))
            {
                return GetColumnAt(-1);
            }

            if (!GridControlOwner.InternalHeaderColumnSpanHelper.IsColumnSpanSlaver(DataColumnOwner))
            {
                return GetColumnAt(-1);
            }

            // For a span slaver, take the column to the left of its span leader.
            var leader = GridControlOwner.InternalHeaderColumnSpanHelper.GetColumnSpanLeader(DataColumnOwner);
            return GetColumnAt(leader, -1);
        }

        /// <summary>
        /// Sets an absolute width from ActualWidth plus the change, clamped so the result is never
        /// negative; for example, a 50-pixel column dragged by -80 gets width 0.
        /// UpdateColumnFrozenLine runs after each change.
        /// </summary>
        private void UpdateColumnWithAddtionalWidth(DataColumn column, double additionalWidth)
        {
            double realAdditionalWidth = additionalWidth;
            if (realAdditionalWidth <= -column.TargetGridColumn.ActualWidth)
            {
                realAdditionalWidth = -column.TargetGridColumn.ActualWidth;
            }
            column.TargetGridColumn.Width = new DataGridLength(column.TargetGridColumn.ActualWidth + realAdditionalWidth);
            GridControlOwner.InternalFreezingHelper.UpdateColumnFrozenLine();
        }

        /// <summary>
        /// For a slaver, the drag length is split evenly over the span leader and all its slavers;
        /// for example, 30 pixels over a leader with two slavers adds 10 to each. A leader, like
        /// any column that is not a slaver, gets the whole length alone.
        /// </summary>
        private void TryShareAdditionalColumnWidth(DataColumn slaverColumn, double additionalWidth)
        {
            HeaderColumnSpanHelper helper = GridControlOwner.InternalHeaderColumnSpanHelper;
            if (helper.IsColumnSpanSlaver(slaverColumn))
            {
                DataColumn leaderColumn = helper.GetColumnSpanLeader(slaverColumn);
                var slaverColumns = helper.GetColumnSpanSlavers(leaderColumn);
                // group together leader column and its slaver columns, the leader column is always in first place
                var spannedColumns = new System.Collections.Generic.List<DataColumn>();
                spannedColumns.Add(leaderColumn);
                spannedColumns.AddRange(slaverColumns);
                // The count is at least 1 because the leader is always added, so this division
                // never divides by zero.
                double width = additionalWidth / spannedColumns.Count;
                foreach (var col in spannedColumns)
                {
                    UpdateColumnWithAddtionalWidth(col, width);
                }
            }
            else
            {
                UpdateColumnWithAddtionalWidth(slaverColumn, additionalWidth);
            }
        }

        /// <summary>
        /// Clears both mode flags, and releases mouse capture only if this header still holds it.
        /// </summary>
        private void Reset()
        {
            if (_headerControl.IsMouseCaptured)
            {
                _headerControl.ReleaseMouseCapture();
            }
            _isDraggingSplitter = false;
            _isDownAtFilterIcon = false;
        }

        /// <summary>
        /// The anchor is the first column, in DataSource order, that has a header control, carries
        /// IsLastTimeSelected and is still selected. A flagged column that has since been
        /// deselected no longer counts, which gives null.
        /// </summary>
        private DataColumn GetLastSelectedColumn()
        {
            foreach (var column in GridControlOwner.DataSource.Columns)
            {
                if (column.HeaderControl != null && column.IsLastTimeSelected && GridControlOwner.InternalSelectionHelper.IsColumnSelected(column))
                {
                    return column;
                }
            }
            return null;
        }

        /// <summary>
        /// Makes this column the only flagged one among the columns that have a header control.
        /// Columns without one keep their flag, but GetLastSelectedColumn ignores them anyway.
        /// </summary>
        private void SetLastSelectedFlag()
        {
            foreach (var column in GridControlOwner.DataSource.Columns)
            {
                if (column.HeaderControl != null)
                {
                    if (column != DataColumnOwner)
                    {
                        column.IsLastTimeSelected = false;
                    }
                    else
                    {
                        column.IsLastTimeSelected = true;
                    }
                }
            }
        }

        private DataColumn GetColumnAt(int offset)
        {
            return GetColumnAt(DataColumnOwner, offset);
        }

        /// <summary>
        /// Looks columns up by display index rather than list position, so reordered columns
        /// resolve to their on-screen neighbour. It returns null when no column has that index, for
        /// example -1.
        /// </summary>
        private DataColumn GetColumnAt(DataColumn baseColumn, int offset)
        {
            var pos = baseColumn.TargetGridColumn.DisplayIndex + offset;
            return GridControlOwner.DataSource.Columns.FirstOrDefault(x => x.TargetGridColumn.DisplayIndex == pos);
        }

        /// <summary>
        /// The pointer must be inside the header's bounds. Because &amp;&amp; binds tighter than
        /// ||, the left 4-pixel strip counts only when this column is not first on screen, while
        /// the right strip counts for every column. For example, with width 100 the pointer must be
        /// at X below 4 or above 96.
        /// </summary>
        private bool IsMouseOnSplitter(MouseEventArgs e)
        {
            var pos = e.GetPosition(_headerControl);
            if (IsReady && pos.X >= 0 && pos.X <= _headerControl.ActualWidth && pos.Y >= 0 && pos.Y <= _headerControl.ActualHeight)
            {
                if (pos.X < SplitterDraggingMinimumLength && GridControlColumnOwner.DisplayIndex > 0 || pos.X > _headerControl.ActualWidth - SplitterDraggingMinimumLength)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hits only when the column's Filter element is collapsed and the grid allows record
        /// filtering. The hit box matches the 14x14 icon drawn by RenderFilterFlag: X from width-18
        /// to width-4 and Y within 7 of the vertical centre. For a 100x30 header, that is X 82 to
        /// 96 and Y 8 to 22.
        /// </summary>
        private bool IsMouseOnFilterIcon(MouseEventArgs e)
        {
            if (DataColumnOwner != null && DataColumnOwner.Filter.Visibility == Visibility.Collapsed && GridControlOwner != null && GridControlOwner.AllowRecordFiltering)
            {
                var pos = e.GetPosition(_headerControl);
                if (pos.X <= _headerControl.ActualWidth - SplitterDraggingMinimumLength && pos.X >= _headerControl.ActualWidth - 18 && pos.Y >= _headerControl.ActualHeight/2 - 7 && pos.Y <= _headerControl.ActualHeight/2 + 7)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks run in order and the first match decides. A header control around the event
        /// source means selection area. The column filter control, editors, combo boxes, text
        /// boxes, buttons and other focusable controls do not count, so the press handler returns
        /// without handling their clicks. Content hosted in a popup is also excluded.
        /// </summary>
        public bool IsMouseOnSelectionArea(MouseEventArgs e)
        {
            if (GridControlHelper.GetAncestor<DataColumnHeaderControl>(e.OriginalSource as DependencyObject, _headerControl) != null)
            {
                return true;
            }

            if (GridControlHelper.GetAncestor<Filter.DataColumnFilterControl>(e.OriginalSource as DependencyObject, _headerControl) != null)
            {
                return false;
            }

            if (GridControlHelper.GetAncestor<Infragistics.Windows.Editors.ValueEditor>(e.OriginalSource as DependencyObject, _headerControl) != null)
            {
                return false;
            }

            if (GridControlHelper.GetAncestor<System.Windows.Controls.ComboBox>(e.OriginalSource as DependencyObject, _headerControl) != null)
            {
                return false;
            }

            if (GridControlHelper.GetAncestor<System.Windows.Controls.TextBox>(e.OriginalSource as DependencyObject, _headerControl) != null)
            {
                return false;
            }

            if (GridControlHelper.GetAncestor<System.Windows.Controls.Primitives.ButtonBase>(e.OriginalSource as DependencyObject, _headerControl) != null)
            {
                return false;
            }

            // Any focusable Control found around the source, other than this header itself, keeps
            // the click for itself.
            var control = GridControlHelper.GetAncestor<System.Windows.Controls.Control>(e.OriginalSource as DependencyObject, _headerControl);
            if (control != null && control != _headerControl && control.Focusable)
            {
                return false;
            }

            // Recognises popup content by its element chain: an AdornerDecorator, then a Decorator
            // as its parent, then a visual parent whose logical Parent is a Popup.
            var adornerDecorator = GridControlHelper.GetAncestor<System.Windows.Documents.AdornerDecorator>(e.OriginalSource as DependencyObject, _headerControl);
            if (adornerDecorator != null)
            {
                var parentDecorator = adornerDecorator.Parent as System.Windows.Controls.Decorator;
                if (parentDecorator != null)
                {
                    var parentFrameworkElement = System.Windows.Media.VisualTreeHelper.GetParent(parentDecorator) as FrameworkElement;
                    if (parentFrameworkElement != null && parentFrameworkElement.Parent is System.Windows.Controls.Primitives.Popup)
                    {
                        return false;
                    }
                }
            }

            // Anything not matched above, such as a non-focusable element inside the header,
            // counts as selection area.
            return true;
        }
        
    }
}

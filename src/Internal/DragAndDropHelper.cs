/*
 * Lets the user drag the selected cells out as text and drop text onto a single cell. A left press
 * on the current, selected cell arms a drag. Moving at least 10 pixels with the button held starts
 * a copy drag that carries text built from the selection, and releasing the button disarms it. On
 * drop, only the first value of the incoming text is parsed into the target cell.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BelneLia.TorroRex.GridControls.Internal
{
    internal class DragAndDropHelper
    {
        /// <summary>
        /// Straight-line distance the pointer must move from the press point before a drag starts.
        /// </summary>
        private const double DraggingStartDistance = 10;

        private readonly GridControl _gc;
        /// <summary>
        /// Cell armed by the last press; null when no drag can start.
        /// </summary>
        private GridControlCell _mouseDownCellControl = null;
        private Point _mouseDownPosition;

        public GridControlCell MouseDownCellControl
        {
            get
            {
                return _mouseDownCellControl;
            }
        }

        public DragAndDropHelper(GridControl gc)
        {
            if (gc == null)
            {
                throw new ArgumentNullException("gc");
            }

            _gc = gc;
        }

        /// <summary>
        /// Arms only when the pressed cell is the current cell and is selected, and is either not
        /// editing or editing as a combo; any other press clears the armed cell.
        /// </summary>
        public void DoPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var cellControl = GridControlHelper.GetCellControl(e, _gc);
            if (cellControl != null)
            {
                if (cellControl.Cell != null && cellControl.IsCurrent)
                {
                    if (!cellControl.IsInEditMode || cellControl.IsEditModeCombo)
                    {
                        var cell = new DataCellInfo(cellControl.Cell.Row, cellControl.Cell.Column);
                        if (cell.IsSelectedInGrid(_gc))
                        {
                            _mouseDownCellControl = cellControl;
                            // Stored relative to the grid, so later move positions are compared in
                            // the same coordinates.
                            _mouseDownPosition = e.GetPosition(_gc);
                            return;
                        }
                    }
                }
            }

            _mouseDownCellControl = null;
        }

        public void DoPreviewMouseMove(MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (_mouseDownCellControl != null)
                {
                    var delta = e.GetPosition(_gc) - _mouseDownPosition;
                    // Length is the straight-line distance, so moving 6 px right and 8 px down
                    // gives exactly 10 and starts the drag.
                    if (delta.Length >= DraggingStartDistance)
                    {
                        // Disarmed before the drag, so one press starts at most one drag.
                        _mouseDownCellControl = null;
                        DataObject data = new DataObject();
                        data.SetText(CreateDraggingText());

                        // Lets the grid act on the data object before the drag begins.
                        _gc.OnDataDragging(data);

                        DragDrop.DoDragDrop(_gc, data, DragDropEffects.Copy);
                    }
                }
            }
        }

        public void DoPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_mouseDownCellControl != null)
            {
                _mouseDownCellControl = null;
            }
        }

        public void DoDrop(DragEventArgs e)
        {
            if (_gc.AllowDrop)
            {
                string text = null;
                
                // Unicode text is preferred; plain text is read only when the Unicode form is
                // missing or is not a string.
                if (e.Data.GetDataPresent(DataFormats.UnicodeText))
                {
                    text = e.Data.GetData(DataFormats.UnicodeText) as string;
                }

                if (text == null)
                {
                    if (e.Data.GetDataPresent(DataFormats.Text))
                    {
                        text = e.Data.GetData(DataFormats.Text) as string;
                    }
                }

                if (!string.IsNullOrWhiteSpace(text))
                {
                    // dragged text may hold more than one value separated by tabs,
                    // which is currently not supported,
                    // so only the text up to the first tab(\t) character is used
                    int index = text.IndexOf('\t');
                    if (index > 0)
                    {
                        text = text.Substring(0, index);
                    }

                    // further some contents can be copied with extra information, e.g. "xx xx\r\n" from Excel
                    index = text.IndexOf(Environment.NewLine);
                    if (index > 0)
                    {
                        text = text.Substring(0, index);
                    }

                    // Checked again because trimming can leave only whitespace, for example when
                    // two spaces come before the first tab.
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        var cellControl = GridControlHelper.GetAncestor<GridControlCell>(e.OriginalSource as DependencyObject, _gc);
                        if (cellControl != null)
                        {
                            if (cellControl.Cell != null)
                            {
                                // The value is written only into an editable cell that accepts the
                                // text; otherwise the drop changes nothing.
                                if (!cellControl.Cell.IsReadOnly)
                                {
                                    if (cellControl.Cell.CanParse(text))
                                    {
                                        cellControl.Cell.Parse(text);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the dragged text from the selected rows, columns and cells, and takes header
        /// inclusion from the clipboard copy mode. None counts as including the header, while the
        /// column-selection mode includes it only when at least one column is selected.
        /// </summary>
        public string CreateDraggingText()
        {
            var rows = _gc.DataSource.Rows;
            var columns = _gc.DataSource.Columns;
            bool isIncludeHeader = true;
            switch (_gc.ClipboardCopyMode)
            {
                case GridControlClipboardCopyMode.ExcludeHeader:
                    isIncludeHeader = false;
                    break;

                case GridControlClipboardCopyMode.None:
                case GridControlClipboardCopyMode.IncludeHeader:
                    isIncludeHeader = true;
                    break;

                case GridControlClipboardCopyMode.IncludeHeaderOnlyWhenColumnSelected:
                    if (_gc.SelectedColumns.Count() > 0)
                    {
                        isIncludeHeader = true;
                    }
                    else
                    {
                        isIncludeHeader = false;
                    }

                    break;
            }

            return GridClipboardHelper.GenerateTextToCopy(
                _gc.DataSource, _gc.SelectedRows, _gc.SelectedColumns, _gc.TotalOrderedSelectedCells, isIncludeHeader, null, null);
        }
    }
}

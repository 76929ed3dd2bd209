using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelneLia.TorroRex.GridControls.Internal
{
    /// <summary>
    /// Draws a <see cref="GridControlCell"/> outside its templates: its background, its selection and
    /// current state, and the display text of its data cell.
    /// </summary>
    internal static class GridControlCellHelper
    {
        /// <summary>
        /// Space between the cell's edges and its text.
        /// </summary>
        private const double TextPadding = 3.0;

        /// <summary>
        /// Width the prefix image of the cell templates takes at the left, margins included.
        /// </summary>
        private const double PrefixImageWidth = 20.0;

        private static readonly Brush SelectionBrush;
        private static readonly Pen CurrentCellPen;

        static GridControlCellHelper()
        {
            var selectionBrush = new SolidColorBrush(SystemColors.HighlightColor) { Opacity = 0.3 };
            selectionBrush.Freeze();
            SelectionBrush = selectionBrush;

            var currentCellPen = new Pen(SystemColors.HighlightBrush, 1.0);
            currentCellPen.Freeze();
            CurrentCellPen = currentCellPen;

            // Cells draw their selection themselves, so a cell is redrawn whenever the DataGrid
            // selects or unselects it.
            EventManager.RegisterClassHandler(typeof(GridControlCell), DataGridCell.SelectedEvent, new RoutedEventHandler(OnCellSelectionChanged), true);
            EventManager.RegisterClassHandler(typeof(GridControlCell), DataGridCell.UnselectedEvent, new RoutedEventHandler(OnCellSelectionChanged), true);
        }

        /// <summary>
        /// Gets the height the cell needs to show its whole text wrapped to its width.
        /// </summary>
        public static double GetDesiredHeightToRenderText(GridControlCell cell)
        {
            var formattedText = CreateFormattedText(cell);
            if (formattedText == null)
            {
                return 0.0;
            }

            double width = GetTextWidth(cell);
            if (width > 0.0)
            {
                formattedText.MaxTextWidth = width;
            }

            return formattedText.Height + (2 * TextPadding) + cell.Cell.Margin.Top + cell.Cell.Margin.Bottom;
        }

        /// <summary>
        /// Fills the cell with the data cell's background, or the cell control's own, under
        /// everything else the cell shows. The fill also makes the whole cell take mouse clicks.
        /// </summary>
        public static void RenderBorderAndBackground(GridControlCell cell, DrawingContext dc)
        {
            Brush background = cell.Cell != null && cell.Cell.Background != null ? cell.Cell.Background : cell.Background;
            if (background != null)
            {
                dc.DrawRectangle(background, null, new Rect(cell.RenderSize));
            }
        }

        /// <summary>
        /// Marks a selected cell, on its own or through its column, and frames the current cell.
        /// </summary>
        public static void RenderCellBackground(GridControlCell cell, DrawingContext dc)
        {
            var rect = new Rect(cell.RenderSize);
            bool isColumnSelected = cell.Cell != null && cell.Cell.Column != null && cell.Cell.Column.IsColumnSelected;

            if (cell.IsSelected || isColumnSelected)
            {
                dc.DrawRectangle(SelectionBrush, null, rect);
            }

            if (cell.IsCurrent && rect.Width > 1 && rect.Height > 1)
            {
                dc.DrawRectangle(null, CurrentCellPen, new Rect(0.5, 0.5, rect.Width - 1, rect.Height - 1));
            }
        }

        /// <summary>
        /// Draws the display text of the data cell, or its no-value text, with the data cell's font,
        /// foreground, alignment and margin.
        /// </summary>
        public static void RenderText(GridControlCell cell, DrawingContext dc)
        {
            var formattedText = CreateFormattedText(cell);
            if (formattedText == null)
            {
                return;
            }

            Thickness margin = cell.Cell.Margin;
            double left = margin.Left + TextPadding + (cell.Cell.PrefixImage != null ? PrefixImageWidth : 0.0);
            double width = GetTextWidth(cell);
            double height = Math.Max(0.0, cell.ActualHeight - margin.Top - margin.Bottom);
            if (width <= 0.0 || height <= 0.0)
            {
                return;
            }

            formattedText.MaxTextWidth = width;
            bool isMultiline = cell.GridColumn != null && cell.GridColumn.GridControlOwner != null && cell.GridColumn.GridControlOwner.IsMultilineAllowedInCell;
            if (!isMultiline)
            {
                formattedText.MaxLineCount = 1;
                formattedText.Trimming = TextTrimming.CharacterEllipsis;
            }

            switch (cell.Cell.ContentHorizontalAlignment)
            {
                case HorizontalAlignment.Right:
                    formattedText.TextAlignment = TextAlignment.Right;
                    break;
                case HorizontalAlignment.Center:
                    formattedText.TextAlignment = TextAlignment.Center;
                    break;
                default:
                    formattedText.TextAlignment = TextAlignment.Left;
                    break;
            }

            double top = margin.Top + Math.Max(0.0, (height - formattedText.Height) / 2);

            dc.PushClip(new RectangleGeometry(new Rect(cell.RenderSize)));
            dc.DrawText(formattedText, new Point(left, top));
            dc.Pop();
        }

        /// <summary>
        /// Redraws the realized cells of a column, after its whole-column selection changed.
        /// </summary>
        public static void InvalidateColumnCells(DataColumn column)
        {
            if (column.TargetGridColumn == null || column.TargetGridColumn.GridControlOwner == null)
            {
                return;
            }

            var dataGrid = column.TargetGridColumn.GridControlOwner.DataGrid;
            if (dataGrid == null)
            {
                return;
            }

            foreach (object item in dataGrid.Items)
            {
                var row = item as DataRow;
                // Only rows with a container are shown, and those have loaded their cells.
                if (row != null && dataGrid.ItemContainerGenerator.ContainerFromItem(item) != null)
                {
                    IDataCell data = row[column];
                    if (data != null && data.HostControl != null)
                    {
                        data.HostControl.InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the text a data cell shows: its ValueAsString, which is already the no-value text
        /// when it holds no value and has passed through DataTable.FixCellDisplayText. Never null.
        /// </summary>
        public static string GetDisplayText(IDataCell cell)
        {
            if (cell == null)
            {
                return string.Empty;
            }

            return cell.ValueAsString ?? string.Empty;
        }

        private static void OnCellSelectionChanged(object sender, RoutedEventArgs e)
        {
            ((GridControlCell)sender).InvalidateVisual();
        }

        /// <summary>
        /// The text of the data cell with its font and foreground, or null when it has none.
        /// </summary>
        private static FormattedText CreateFormattedText(GridControlCell cell)
        {
            IDataCell data = cell.Cell;
            if (data == null)
            {
                return null;
            }

            string text = GetDisplayText(data);
            if (text.Length == 0)
            {
                return null;
            }

            var typeface = new Typeface(cell.FontFamily, data.FontStyle, data.FontWeight, cell.FontStretch);
            return new FormattedText(text,
                                     CultureInfo.CurrentCulture,
                                     cell.FlowDirection,
                                     typeface,
                                     cell.FontSize,
                                     data.Foreground ?? cell.Foreground,
                                     VisualTreeHelper.GetDpi(cell).PixelsPerDip);
        }

        /// <summary>
        /// The width left for the text between the cell's margin, padding and prefix image.
        /// </summary>
        private static double GetTextWidth(GridControlCell cell)
        {
            Thickness margin = cell.Cell.Margin;
            // Before its first arrange the cell has no width yet; its column has.
            double cellWidth = cell.ActualWidth > 0.0 || cell.Column == null ? cell.ActualWidth : cell.Column.ActualWidth;
            double width = cellWidth - margin.Left - margin.Right - (2 * TextPadding);
            if (cell.Cell.PrefixImage != null)
            {
                width -= PrefixImageWidth;
            }

            return Math.Max(0.0, width);
        }
    }
}

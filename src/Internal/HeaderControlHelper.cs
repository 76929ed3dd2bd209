/*
 * Measures a column header and draws its parts directly into a DrawingContext: the wrapped,
 * centred header text, the background or hover fill with the selection inset, the sort triangle
 * and the filter icon. Each method reads the header's fonts, brushes and size together with the
 * bound column's state. Each draws nothing when the column is missing, and most also skip drawing
 * when the header is too small. The two sort triangles are built once, frozen and cached in static
 * fields, so every header reuses them.
 */
using BelneLia.TorroRex.GridControls.Filter;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace BelneLia.TorroRex.GridControls.Internal
{
    internal static class HeaderControlHelper
    {
        private static PathGeometry _sortAscendingGeometry;
        private static PathGeometry _sortDescendingGeometry;

        /// <summary>
        /// Returns the desired size. The text wraps to the available width less 4 when that width
        /// is finite, then 10 pixels are added to the width and 14 to the height, and both are
        /// floored; for example, text measuring 53.6 by 16 gives 63 by 30. An empty header, or a
        /// header without a column, gives 0 by 0.
        /// </summary>
        public static Size GetSizeToRenderText(DataColumnHeaderControl control, Size availableSize)
        {
            if (control.Column != null)
            {
                string text = control.Column.Header;
                if (!string.IsNullOrEmpty(text))
                {
                    // The text is shaped for this header's DPI, the same way RenderText shapes it,
                    // so the measured size fits the drawn text.
                    double pixelsPerDip = VisualTreeHelper.GetDpi(control).PixelsPerDip;
                    var formattedText = new FormattedText(text, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch), control.FontSize, control.Foreground, pixelsPerDip);
                    if (!double.IsInfinity(availableSize.Width))
                    {
                        formattedText.MaxTextWidth = Math.Max(0, availableSize.Width - 4);
                    }
                    return new Size(Math.Floor(formattedText.Width + 10), Math.Floor(formattedText.Height + 14));
                }
            }
            return new Size(0, 0);
        }

        public static void RenderText(DataColumnHeaderControl control, DrawingContext dc)
        {
            if (control.Column != null)
            {
                string text = control.Column.Header;
                if (!string.IsNullOrEmpty(text))
                {
                    double pixelsPerDip = VisualTreeHelper.GetDpi(control).PixelsPerDip;

                    var formattedText = new FormattedText(text, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch), control.FontSize, control.Foreground, pixelsPerDip);
                    // Text is centred across the full width: the wrap width leaves 2 pixels at
                    // each edge, and the text starts after the left one.
                    formattedText.MaxTextWidth = Math.Max(0, control.ActualWidth - 4);
                    formattedText.TextAlignment = TextAlignment.Center;

                    // Top and Bottom keep a 2-pixel margin, and any other alignment centres the
                    // text; for example, a height of 30 and a text height of 16 give y 7.
                    double y = 0;
                    switch (control.Column.HeaderTextVerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            y = 2;
                            break;

                        case VerticalAlignment.Bottom:
                            y = control.ActualHeight - formattedText.Height - 2;
                            break;

                        default:
                            y = (control.ActualHeight - formattedText.Height) / 2;
                            break;
                    }

                    var origin = new Point(2, y);
                    dc.DrawText(formattedText, origin);
                }
            }
        }

        /// <summary>
        /// The hover fill, when a hover brush exists, replaces the background, and both get a
        /// 1-pixel border pen. The selection rectangle is drawn over the fill, inset 4 pixels from
        /// the left and right and 2 from the top and bottom.
        /// </summary>
        public static void RenderBackground(DataColumnHeaderControl control, DrawingContext dc)
        {
            if (control.IsHovered && control.MouseOverBrush != null)
            {
                dc.DrawRectangle(control.MouseOverBrush, new Pen(control.BorderBrush, 1), new Rect(control.RenderSize));
            }
            else if (control.Background != null)
            {
                dc.DrawRectangle(control.Background, new Pen(control.BorderBrush, 1), new Rect(control.RenderSize));
            }

            // render column selection color on header
            if (control.Column != null && control.Column.HasSelection && control.ColumnSelectionBrush != null)
            {
                // make sure the inset selection rectangle has a positive size
                if (control.ActualWidth > 8 && control.ActualHeight > 4)
                {
                    dc.DrawRectangle(control.ColumnSelectionBrush, null, new Rect(4, 2, control.ActualWidth - 8, control.ActualHeight - 4));
                }
            }
        }

        public static void RenderSortDirectionFlag(DataColumnHeaderControl control, DrawingContext dc)
        {
            if (control.Column != null && control.Column.TargetGridColumn != null && control.ActualWidth > 6 + 4 + 4 && control.ActualHeight > 2 + 2 + 6)
            {
                var sortDirection = control.Column.TargetGridColumn.GridControlOwner.SortingInfo.GetSortDirection(control.Column);
                if (sortDirection != null)
                {
                    // Moves the 8-by-4 triangle to the horizontal centre, 1 pixel from the top;
                    // for example, a width of 100 puts it at X 46.
                    var flagTransform = new TranslateTransform((control.ActualWidth - 8) * 0.5, 1);
                    flagTransform.Freeze();
                    dc.PushTransform(flagTransform);
                    dc.DrawGeometry(Brushes.LightBlue, null, GetSortGeometry(sortDirection.Value));
                    dc.Pop();
                }
            }
        }

        /// <summary>
        /// The icon is drawn only when the Filter element is not visible, filtering is allowed and
        /// the header is larger than 40 by 20. Its 14x14 rectangle, 4 pixels from the right edge
        /// and vertically centred, is the same box that IsMouseOnFilterIcon hit-tests.
        /// </summary>
        public static void RenderFilterFlag(DataColumnHeaderControl control, DrawingContext dc)
        {
            if (control.Column != null && control.Column.TargetGridColumn != null && control.Column.Filter.Visibility != Visibility.Visible && control.Column.TargetGridColumn.GridControlOwner.AllowRecordFiltering && control.ActualWidth > 40 && control.ActualHeight > 20)
            {
                // A column whose filter has a selected operand shows the FilterWithValue icon
                // instead of the plain one.
                var filterIcon = string.IsNullOrEmpty(control.Column.Filter.SelectedOperand) ? ImageSourceHelper.Filter : ImageSourceHelper.FilterWithValue;
                dc.DrawImage(filterIcon, new Rect(control.ActualWidth - 18, control.ActualHeight / 2 - 7, 14, 14));
            }
        }

        /// <summary>
        /// Ascending is an upward triangle through (0,4), (4,0) and (8,4), and descending points
        /// down through (0,0), (8,0) and (4,4). The segments are unstroked and the figure is
        /// closed, so the shape shows only as a fill, matching the null pen in
        /// RenderSortDirectionFlag. Because the geometry is frozen, every header can share it.
        /// </summary>
        private static Geometry GetSortGeometry(ListSortDirection sortDirection)
        {
            if (sortDirection == ListSortDirection.Ascending)
            {
                const double eachWidth = 4;
                const double eachHeight = 4;

                if (_sortAscendingGeometry == null)
                {
                    var figure = new PathFigure();
                    figure.StartPoint = new Point(0, eachHeight);
                    var lineSegment = new LineSegment(new Point(eachWidth, 0), false);
                    lineSegment.Freeze();
                    figure.Segments.Add(lineSegment);
                    lineSegment = new LineSegment(new Point(eachWidth * 2, eachHeight), false);
                    lineSegment.Freeze();
                    figure.Segments.Add(lineSegment);
                    figure.IsClosed = true;
                    figure.Freeze();
                    _sortAscendingGeometry = new PathGeometry();
                    _sortAscendingGeometry.Figures.Add(figure);
                    _sortAscendingGeometry.Freeze();
                }
                return _sortAscendingGeometry;
            }
            else
            {
                const double eachWidth = 4;
                const double eachHeight = 4;
                if (_sortDescendingGeometry == null)
                {
                    var figure = new PathFigure();
                    figure.StartPoint = new Point(0, 0);
                    var lineSegment = new LineSegment(new Point(eachWidth * 2, 0), false);
                    lineSegment.Freeze();
                    figure.Segments.Add(lineSegment);
                    lineSegment = new LineSegment(new Point(eachWidth, eachHeight), false);
                    lineSegment.Freeze();
                    figure.Segments.Add(lineSegment);
                    figure.IsClosed = true;
                    figure.Freeze();
                    _sortDescendingGeometry = new PathGeometry();
                    _sortDescendingGeometry.Figures.Add(figure);
                    _sortDescendingGeometry.Freeze();
                }
                return _sortDescendingGeometry;
            }

        }
    }
}

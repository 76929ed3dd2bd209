using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BelneLia.TorroRex.GridControls.Internal
{
    /// <summary>
    /// Lays the content of a <see cref="GridControl"/> out into page-sized elements for printing.
    /// </summary>
    internal static class PrintingHelper
    {
        /// <summary>
        /// Width of a column that has neither a rendered nor a declared width while the grid has
        /// no default width either.
        /// </summary>
        private const double FallbackColumnWidth = 100.0;

        /// <summary>
        /// Height of a row when the grid gives no usable row height.
        /// </summary>
        private const double FallbackRowHeight = 25.0;

        /// <summary>
        /// Space between the title, the table and the footer.
        /// </summary>
        private const double SectionSpacing = 6.0;

        /// <summary>
        /// Text of the page number; {0} is the page, {1} the page count.
        /// </summary>
        private const string PageNumberFormat = "Page {0} of {1}";

        /// <summary>
        /// Brush of the cell lines.
        /// </summary>
        private static readonly Brush LineBrush = Freeze(new SolidColorBrush(Color.FromRgb(0x80, 0x80, 0x80)));

        /// <summary>
        /// Background of the header cells.
        /// </summary>
        private static readonly Brush HeaderBackground = Freeze(new SolidColorBrush(Color.FromRgb(0xEE, 0xEE, 0xEE)));

        /// <summary>
        /// Lays the grid's visible columns and shown rows out into pages of the specific size. Each
        /// page holds the title, a table of header and cell texts, and a footer with the page number
        /// and the additional footer. The first <paramref name="frozenRows"/> rows and
        /// <paramref name="frozenColumns"/> columns are repeated on every page. Columns that don't
        /// fit spill onto further pages; the pages go down first, then across: all pages of the
        /// first columns from top to bottom, then those of the next columns.
        /// </summary>
        /// <param name="gc">The grid control.</param>
        /// <param name="availablePrintSize">The size of a page.</param>
        /// <param name="frozenRows">The number of leading rows repeated on every page.</param>
        /// <param name="frozenColumns">The number of leading columns repeated on every page.</param>
        /// <param name="title">The title on every page, or null for none.</param>
        /// <param name="additionalFooter">Text shown in the footer beside the page number, or null.</param>
        /// <param name="ignoreLastColumn">Whether the last visible column is left out.</param>
        /// <param name="columnHeaderTextFunc">Gives the header text of a column; null takes <see cref="DataColumn.Header"/>.</param>
        /// <returns>The measured and arranged pages; none when the grid has no data source or no visible column.</returns>
        public static IEnumerable<FrameworkElement> GenerateGenericPrintPages(GridControl gc, Size availablePrintSize, int frozenRows, int frozenColumns, string title, string additionalFooter, bool ignoreLastColumn, Func<DataColumn, string> columnHeaderTextFunc)
        {
            if (gc == null)
            {
                throw new ArgumentNullException("gc");
            }

            if (!IsUsableLength(availablePrintSize.Width) || !IsUsableLength(availablePrintSize.Height))
            {
                throw new ArgumentException("The print size must have a positive, finite width and height.", "availablePrintSize");
            }

            List<FrameworkElement> pages = new List<FrameworkElement>();
            DataTable table = gc.DataSource;
            if (table == null || table.Columns == null)
            {
                return pages;
            }

            List<DataColumn> columns = GetPrintedColumns(table.Columns, ignoreLastColumn);
            if (columns.Count == 0)
            {
                return pages;
            }

            List<DataRow> rows = GetPrintedRows(gc);
            PageLayout layout = new PageLayout(gc, availablePrintSize, title, additionalFooter);

            // Columns: widths capped to the page, the frozen ones, then bands of the others that
            // each fit beside the frozen ones.
            double[] widths = columns.Select(column => Math.Min(GetColumnWidth(gc, column), layout.PageWidth)).ToArray();
            int frozenColumnCount = GetFrozenColumnCount(widths, frozenColumns, layout.PageWidth);
            List<List<int>> columnBands = GetColumnBands(widths, frozenColumnCount, layout.PageWidth);

            // Rows: the frozen ones, then bands of the others that each fit below the header and
            // the frozen rows.
            long pageCountLimit = (long)columnBands.Count * Math.Max(1, rows.Count);
            layout.MeasureSections(pageCountLimit);
            int rowsPerPage = Math.Max(1, (int)Math.Floor(((layout.TableHeight - layout.RowHeight) / layout.RowHeight) + 1e-6));
            int frozenRowCount = Math.Min(Math.Max(0, frozenRows), rows.Count);

            // At least one row besides the frozen ones fits on a page; fewer frozen rows are
            // repeated otherwise.
            frozenRowCount = Math.Min(frozenRowCount, Math.Max(0, rowsPerPage - 1));
            List<List<int>> rowBands = GetRowBands(rows.Count, frozenRowCount, Math.Max(1, rowsPerPage - frozenRowCount));

            List<string> headerTexts = columns.Select(column => GetHeaderText(column, columnHeaderTextFunc)).ToList();
            int pageCount = columnBands.Count * rowBands.Count;
            int pageNumber = 0;

            // Down then across: every row band of a column band before the next column band.
            foreach (List<int> columnBand in columnBands)
            {
                List<int> pageColumns = Enumerable.Range(0, frozenColumnCount).Concat(columnBand).ToList();

                foreach (List<int> rowBand in rowBands)
                {
                    List<int> pageRows = Enumerable.Range(0, frozenRowCount).Concat(rowBand).ToList();
                    pageNumber++;

                    FrameworkElement tableElement = CreateTable(
                        pageColumns.Select(c => widths[c]).ToList(),
                        pageColumns.Select(c => headerTexts[c]).ToList(),
                        pageRows.Select(r => pageColumns.Select(c => GetCellData(rows[r], columns[c])).ToList()).ToList(),
                        layout.RowHeight);

                    pages.Add(layout.CreatePage(tableElement, pageNumber, pageCount));
                }
            }

            return pages;
        }

        #region Columns and rows

        /// <summary>
        /// Returns the visible columns in display order, without the last one when asked. While
        /// every visible column has a grid column, the display indexes are the grid's and give the
        /// order; otherwise (the grid realizes only some columns, or none) the table's own order is
        /// used, since a grid display index then covers only the realized columns.
        /// </summary>
        /// <param name="tableColumns">The columns of the table.</param>
        /// <param name="ignoreLastColumn">Whether the last visible column is left out.</param>
        /// <returns>The columns to print.</returns>
        private static List<DataColumn> GetPrintedColumns(IList<DataColumn> tableColumns, bool ignoreLastColumn)
        {
            var visible = tableColumns.Select((column, index) => new { Column = column, Index = index })
                                      .Where(x => x.Column != null && x.Column.Visibility == Visibility.Visible)
                                      .ToList();

            List<DataColumn> columns;
            if (visible.All(x => x.Column.TargetGridColumn != null))
            {
                columns = visible.OrderBy(x => x.Column.DisplayIndex).ThenBy(x => x.Index).Select(x => x.Column).ToList();
            }
            else
            {
                columns = visible.Select(x => x.Column).ToList();
            }

            if (ignoreLastColumn && columns.Count > 0)
            {
                columns.RemoveAt(columns.Count - 1);
            }

            return columns;
        }

        /// <summary>
        /// Returns the rows the user sees, in their order. The grid's items source holds them: the
        /// filtered rows in sort order. Without a grid (no template yet) <see cref="GridControl.BoundRows"/>
        /// would give the unfiltered table, so the filtered rows are taken. While the grid shows its
        /// placeholder row for an empty view, <see cref="GridControl.BoundRows"/> is null and the
        /// filtered rows are empty as well. Hidden and placeholder rows are left out.
        /// </summary>
        /// <param name="gc">The grid control.</param>
        /// <returns>The rows to print.</returns>
        private static List<DataRow> GetPrintedRows(GridControl gc)
        {
            IEnumerable<DataRow> rows = (gc.DataGrid != null) ? gc.BoundRows : null;
            if (rows == null)
            {
                rows = gc.GetFilteredRows();
            }

            if (rows == null)
            {
                return new List<DataRow>();
            }

            return rows.Where(row => row != null && !row.IsFakeRow && row.Visibility == Visibility.Visible).ToList();
        }

        /// <summary>
        /// Returns the printed width of a column: the rendered width of its grid column, unless the
        /// grid column is a virtualization placeholder whose width stands for hidden neighbours;
        /// else its declared width; else the grid's default column width; else a fixed width.
        /// </summary>
        /// <param name="gc">The grid control.</param>
        /// <param name="column">The column.</param>
        /// <returns>The width.</returns>
        private static double GetColumnWidth(GridControl gc, DataColumn column)
        {
            GridControlColumn gridColumn = column.TargetGridColumn;
            if (gridColumn != null && gridColumn.VirtualizingWidth == null && IsUsableLength(gridColumn.ActualWidth))
            {
                return gridColumn.ActualWidth;
            }

            if (column.Width.HasValue && IsUsableLength(column.Width.Value))
            {
                return column.Width.Value;
            }

            if (gc.DataGrid != null && IsUsableLength(gc.DataGrid.ColumnWidth.DisplayValue))
            {
                return gc.DataGrid.ColumnWidth.DisplayValue;
            }

            return FallbackColumnWidth;
        }

        /// <summary>
        /// Returns how many leading columns are repeated on every page. At least one column is left
        /// to follow them, and the repeated ones take at most half the page width, so room is left
        /// for the others; fewer are repeated otherwise.
        /// </summary>
        /// <param name="widths">The column widths.</param>
        /// <param name="frozenColumns">The number asked for.</param>
        /// <param name="pageWidth">The page width.</param>
        /// <returns>The number of repeated columns.</returns>
        private static int GetFrozenColumnCount(double[] widths, int frozenColumns, double pageWidth)
        {
            int count = Math.Min(Math.Max(0, frozenColumns), Math.Max(0, widths.Length - 1));
            while (count > 0 && widths.Take(count).Sum() > pageWidth / 2)
            {
                count--;
            }

            return count;
        }

        /// <summary>
        /// Splits the columns after the frozen ones into bands that each fit on a page beside the
        /// frozen ones. A column wider than the room left is narrowed to it. With no other columns
        /// there is one empty band, so the frozen columns are still printed.
        /// </summary>
        /// <param name="widths">The column widths; those narrowed are changed.</param>
        /// <param name="frozenColumnCount">The number of repeated columns.</param>
        /// <param name="pageWidth">The page width.</param>
        /// <returns>The column indexes of each band.</returns>
        private static List<List<int>> GetColumnBands(double[] widths, int frozenColumnCount, double pageWidth)
        {
            double room = pageWidth - widths.Take(frozenColumnCount).Sum();
            List<List<int>> bands = new List<List<int>>();
            List<int> band = new List<int>();
            double used = 0;

            for (int i = frozenColumnCount; i < widths.Length; i++)
            {
                widths[i] = Math.Min(widths[i], room);
                if (band.Count > 0 && used + widths[i] > room + 0.01)
                {
                    bands.Add(band);
                    band = new List<int>();
                    used = 0;
                }

                band.Add(i);
                used += widths[i];
            }

            if (band.Count > 0 || bands.Count == 0)
            {
                bands.Add(band);
            }

            return bands;
        }

        /// <summary>
        /// Splits the rows after the frozen ones into bands of a page each. With no other rows
        /// there is one empty band, so the header and the frozen rows are still printed.
        /// </summary>
        /// <param name="rowCount">The number of rows.</param>
        /// <param name="frozenRowCount">The number of repeated rows.</param>
        /// <param name="rowsPerBand">The number of other rows on a page.</param>
        /// <returns>The row indexes of each band.</returns>
        private static List<List<int>> GetRowBands(int rowCount, int frozenRowCount, int rowsPerBand)
        {
            List<List<int>> bands = new List<List<int>>();
            for (int start = frozenRowCount; start < rowCount; start += rowsPerBand)
            {
                bands.Add(Enumerable.Range(start, Math.Min(rowsPerBand, rowCount - start)).ToList());
            }

            if (bands.Count == 0)
            {
                bands.Add(new List<int>());
            }

            return bands;
        }

        /// <summary>
        /// Returns the header text of a column from the function when given, else its header.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="columnHeaderTextFunc">The function, or null.</param>
        /// <returns>The header text.</returns>
        private static string GetHeaderText(DataColumn column, Func<DataColumn, string> columnHeaderTextFunc)
        {
            string text = (columnHeaderTextFunc != null) ? columnHeaderTextFunc(column) : column.Header;
            return text ?? string.Empty;
        }

        /// <summary>
        /// Returns the cell of a row and a column as the grid shows it: its value as a string, or the
        /// text for a missing value, with its horizontal alignment.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <returns>The text and alignment of the cell.</returns>
        private static CellData GetCellData(DataRow row, DataColumn column)
        {
            IDataCell cell = row[column];
            if (cell == null)
            {
                return new CellData(string.Empty, TextAlignment.Left);
            }

            string text = GridControlCellHelper.GetDisplayText(cell);
            TextAlignment alignment = TextAlignment.Left;
            if (cell.ContentHorizontalAlignment == HorizontalAlignment.Right)
            {
                alignment = TextAlignment.Right;
            }
            else if (cell.ContentHorizontalAlignment == HorizontalAlignment.Center)
            {
                alignment = TextAlignment.Center;
            }

            return new CellData(text, alignment);
        }

        #endregion

        #region Elements

        /// <summary>
        /// Creates the table of one page: a header row, then one row per cell list, each cell a
        /// bordered, one-line text trimmed to the column width.
        /// </summary>
        /// <param name="widths">The column widths.</param>
        /// <param name="headers">The header texts.</param>
        /// <param name="cells">The cells of each row.</param>
        /// <param name="rowHeight">The height of every row, the header's too.</param>
        /// <returns>The table element.</returns>
        private static FrameworkElement CreateTable(IList<double> widths, IList<string> headers, IList<List<CellData>> cells, double rowHeight)
        {
            Grid tableGrid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };

            foreach (double width in widths)
            {
                tableGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
            }

            for (int r = 0; r <= cells.Count; r++)
            {
                tableGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(rowHeight) });
            }

            for (int c = 0; c < widths.Count; c++)
            {
                AddCell(tableGrid, 0, c, new CellData(headers[c], TextAlignment.Left), true);
            }

            for (int r = 0; r < cells.Count; r++)
            {
                for (int c = 0; c < widths.Count; c++)
                {
                    AddCell(tableGrid, r + 1, c, cells[r][c], false);
                }
            }

            return tableGrid;
        }

        /// <summary>
        /// Adds one bordered cell to the table. Each cell draws its right and bottom lines; those
        /// of the first column and the header row also draw the left and top lines.
        /// </summary>
        /// <param name="tableGrid">The table.</param>
        /// <param name="row">The row position.</param>
        /// <param name="column">The column position.</param>
        /// <param name="data">The text and alignment.</param>
        /// <param name="isHeader">Whether the cell is a header cell.</param>
        private static void AddCell(Grid tableGrid, int row, int column, CellData data, bool isHeader)
        {
            TextBlock textBlock = new TextBlock
            {
                Text = data.Text,
                TextAlignment = data.Alignment,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3, 0, 3, 0)
            };

            Border border = new Border
            {
                BorderBrush = LineBrush,
                BorderThickness = new Thickness(column == 0 ? 0.5 : 0, row == 0 ? 0.5 : 0, 0.5, 0.5),
                ClipToBounds = true,
                Child = textBlock
            };

            if (isHeader)
            {
                textBlock.FontWeight = FontWeights.Bold;
                border.Background = HeaderBackground;
            }

            Grid.SetRow(border, row);
            Grid.SetColumn(border, column);
            tableGrid.Children.Add(border);
        }

        /// <summary>
        /// Returns whether a length is positive and finite.
        /// </summary>
        /// <param name="value">The length.</param>
        /// <returns><see langword="true"/> if the length can size an element.</returns>
        private static bool IsUsableLength(double value)
        {
            return value > 0 && !double.IsInfinity(value) && !double.IsNaN(value);
        }

        /// <summary>
        /// Freezes a brush so that pages made on any thread can share it.
        /// </summary>
        /// <param name="brush">The brush.</param>
        /// <returns>The frozen brush.</returns>
        private static Brush Freeze(Brush brush)
        {
            brush.Freeze();
            return brush;
        }

        #endregion

        #region Nested types

        /// <summary>
        /// The text and horizontal alignment of one printed cell.
        /// </summary>
        private struct CellData
        {
            public CellData(string text, TextAlignment alignment)
            {
                this.Text = text;
                this.Alignment = alignment;
            }

            public string Text { get; private set; }

            public TextAlignment Alignment { get; private set; }
        }

        /// <summary>
        /// The frame every page shares: its size, font, title and footer, and the height left for
        /// the table.
        /// </summary>
        private class PageLayout
        {
            private readonly string _title;
            private readonly string _additionalFooter;
            private readonly FontFamily _fontFamily;
            private readonly double _fontSize;
            private double _titleHeight;
            private double _footerHeight;

            public PageLayout(GridControl gc, Size pageSize, string title, string additionalFooter)
            {
                this.PageWidth = pageSize.Width;
                this.PageHeight = pageSize.Height;
                this._title = title;
                this._additionalFooter = additionalFooter;
                this._fontFamily = gc.FontFamily;
                this._fontSize = IsUsableLength(gc.FontSize) ? gc.FontSize : 12.0;

                double rowHeight = gc.GetRowHeight();
                this.RowHeight = IsUsableLength(rowHeight) ? rowHeight : FallbackRowHeight;
            }

            public double PageWidth { get; private set; }

            public double PageHeight { get; private set; }

            public double RowHeight { get; private set; }

            /// <summary>
            /// Gets the height left for the table between the title and the footer.
            /// </summary>
            public double TableHeight
            {
                get
                {
                    return Math.Max(0, this.PageHeight - this._titleHeight - this._footerHeight);
                }
            }

            /// <summary>
            /// Measures the title and the footer. The footer is measured with a page number of as
            /// many digits as the page count can have, so no real page number makes it taller.
            /// </summary>
            /// <param name="pageCountLimit">A number not below the page count.</param>
            public void MeasureSections(long pageCountLimit)
            {
                Size available = new Size(this.PageWidth, double.PositiveInfinity);

                this._titleHeight = 0;
                if (!string.IsNullOrEmpty(this._title))
                {
                    FrameworkElement titleElement = this.CreateTitle();
                    titleElement.Measure(available);
                    this._titleHeight = titleElement.DesiredSize.Height + SectionSpacing;
                }

                string digits = new string('8', pageCountLimit.ToString(CultureInfo.InvariantCulture).Length);
                FrameworkElement footerElement = this.CreateFooter(string.Format(CultureInfo.CurrentCulture, PageNumberFormat, digits, digits));
                footerElement.Measure(available);
                this._footerHeight = footerElement.DesiredSize.Height + SectionSpacing;
            }

            /// <summary>
            /// Creates one page: the title on top, the table below it, the footer at the bottom;
            /// measured and arranged to the page size.
            /// </summary>
            /// <param name="tableElement">The table of the page.</param>
            /// <param name="pageNumber">The page number, from one.</param>
            /// <param name="pageCount">The page count.</param>
            /// <returns>The page.</returns>
            public FrameworkElement CreatePage(FrameworkElement tableElement, int pageNumber, int pageCount)
            {
                Grid page = new Grid
                {
                    Width = this.PageWidth,
                    Height = this.PageHeight,
                    Background = Brushes.White
                };

                TextElement.SetFontFamily(page, this._fontFamily);
                TextElement.SetFontSize(page, this._fontSize);
                TextElement.SetForeground(page, Brushes.Black);

                page.RowDefinitions.Add(new RowDefinition { Height = new GridLength(this._titleHeight) });
                page.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                page.RowDefinitions.Add(new RowDefinition { Height = new GridLength(this._footerHeight) });

                if (!string.IsNullOrEmpty(this._title))
                {
                    FrameworkElement titleElement = this.CreateTitle();
                    titleElement.VerticalAlignment = VerticalAlignment.Top;
                    Grid.SetRow(titleElement, 0);
                    page.Children.Add(titleElement);
                }

                Border tableHost = new Border { ClipToBounds = true, Child = tableElement };
                Grid.SetRow(tableHost, 1);
                page.Children.Add(tableHost);

                FrameworkElement footerElement = this.CreateFooter(string.Format(CultureInfo.CurrentCulture, PageNumberFormat, pageNumber, pageCount));
                footerElement.VerticalAlignment = VerticalAlignment.Bottom;
                Grid.SetRow(footerElement, 2);
                page.Children.Add(footerElement);

                Size size = new Size(this.PageWidth, this.PageHeight);
                page.Measure(size);
                page.Arrange(new Rect(size));
                page.UpdateLayout();

                return page;
            }

            /// <summary>
            /// Creates the title: bold, larger than the cells, centred and wrapped.
            /// </summary>
            /// <returns>The title element.</returns>
            private FrameworkElement CreateTitle()
            {
                return new TextBlock
                {
                    Text = this._title,
                    FontFamily = this._fontFamily,
                    FontSize = this._fontSize * 1.5,
                    FontWeight = FontWeights.Bold,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                };
            }

            /// <summary>
            /// Creates the footer: the additional footer on the left, wrapped, and the page number
            /// on the right.
            /// </summary>
            /// <param name="pageNumberText">The page number text.</param>
            /// <returns>The footer element.</returns>
            private FrameworkElement CreateFooter(string pageNumberText)
            {
                DockPanel footer = new DockPanel { LastChildFill = true };

                TextBlock pageNumberBlock = new TextBlock
                {
                    Text = pageNumberText,
                    FontFamily = this._fontFamily,
                    FontSize = this._fontSize,
                    Margin = new Thickness(SectionSpacing, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Bottom
                };
                DockPanel.SetDock(pageNumberBlock, Dock.Right);
                footer.Children.Add(pageNumberBlock);

                footer.Children.Add(new TextBlock
                {
                    Text = this._additionalFooter ?? string.Empty,
                    FontFamily = this._fontFamily,
                    FontSize = this._fontSize,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Bottom
                });

                return footer;
            }
        }

        #endregion
    }
}

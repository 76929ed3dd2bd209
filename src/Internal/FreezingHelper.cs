/*
 * Keeps the inner grid's FrozenColumnCount and its column display order in step, so that the
 * frozen columns are those whose DisplayIndex is below that count, and places the line that marks
 * the frozen edge. FreezeColumn and UnfreezeColumn move a column across that boundary and then
 * call UpdateFrozenColumnCount, which redraws the line each time it runs. Entry points quietly do
 * nothing when the grid, the source or the column's grid column is missing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.GridControls.Internal
{
    /// <summary>
    /// Represents a helper class in handling column freezing issues.
    /// </summary>
    internal class FreezingHelper
    {
        private readonly GridControl _gc;

        public FreezingHelper(GridControl gc)
        {
            if (null == gc)
            {
                throw new ArgumentNullException("gc");
            }

            _gc = gc;
        }

        public bool IsColumnFrozen(DataColumn column)
        {
            return this.IsReady(column) && _gc.DataGrid.FrozenColumnCount > column.TargetGridColumn.DisplayIndex;
        }

        public void FreezeColumn(DataColumn column)
        {
            if (false == this.IsReady(column))
            {
                return;
            }

            // Already-frozen columns are left alone. Otherwise the column moves to the first
            // unfrozen slot and the count grows by one: with 2 frozen, a column at index 5 goes to
            // index 2 and the count becomes 3.
            if (column.TargetGridColumn.DisplayIndex >= _gc.DataGrid.FrozenColumnCount)
            {
                column.TargetGridColumn.DisplayIndex = _gc.DataGrid.FrozenColumnCount;
                this.UpdateFrozenColumnCount(_gc.DataGrid.FrozenColumnCount + 1);
            }
        }

        public void UnfreezeColumn(DataColumn column)
        {
            if (false == this.IsReady(column))
            {
                return;
            }

            if (column.TargetGridColumn.DisplayIndex < _gc.DataGrid.FrozenColumnCount)
            {
                // The column returns to its index in the source column list, but never in front of
                // the last frozen slot, which becomes unfrozen after the decrement. With 3 frozen,
                // a column at source index 4 goes to 4, and one at source index 1 goes to 2.
                column.TargetGridColumn.DisplayIndex = Math.Max(_gc.DataGrid.FrozenColumnCount - 1, _gc.DataSource.Columns.IndexOf(column));
                this.UpdateFrozenColumnCount(_gc.DataGrid.FrozenColumnCount - 1);
            }
        }

        public void Initialize()
        {
            if (null != _gc.DataSource)
            {
                // Only sets the count from the columns marked IsFrozen; it moves no column.
                this.UpdateFrozenColumnCount(_gc.DataSource.Columns.Count(x => x.IsFrozen));
            }
        }

        public void UpdateFrozenColumnCount(int frozenColumnCount)
        {
            if (null != _gc.DataGrid)
            {
                _gc.DataGrid.FrozenColumnCount = frozenColumnCount;

                // Force update frozen column line.
                this.UpdateColumnFrozenLine();
            }
        }

        internal void UpdateColumnFrozenLine()
        {
            var frozenLine = _gc.ColumnFrozenLine;
            var grid = _gc.DataGrid;

            double offset;
            if (null != frozenLine && null != grid)
            {
                // The line is hidden when the grid is not visible or when no column is frozen.
                if (Visibility.Visible != grid.Visibility || 0 >= grid.FrozenColumnCount)
                {
                    frozenLine.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    offset = 0.0d;
                    if ((grid.HeadersVisibility & DataGridHeadersVisibility.Row) == DataGridHeadersVisibility.Row)
                    {
                        offset += grid.RowHeaderActualWidth;
                    }

                    for (var i = 0; i < grid.FrozenColumnCount; ++i)
                    {
                        var column = grid.ColumnFromDisplayIndex(i);
                        if (Visibility.Visible == column.Visibility)
                        {
                            offset += column.ActualWidth;
                        }
                    }

                    // The offset is the row header width, when row headers are shown, plus the
                    // ActualWidth of each visible frozen column; hidden frozen columns add
                    // nothing. With a 20-wide row header and frozen widths 100 and 50, the left
                    // margin is 169, one unit left of the frozen edge.
                    frozenLine.Margin = new Thickness(offset - 1.0d, 0.0d, 0.0d, 0.0d);
                    frozenLine.Visibility = Visibility.Visible;
                }
            }
        }

        private bool IsReady(DataColumn column)
        {
            return null != column && null != column.TargetGridColumn && null != _gc.DataGrid && null != _gc.DataSource;
        }
    }
}

/*
 * Builds and maintains the grid's view columns from the data source's columns. ReInitializeColumns
 * first cancels any pending background load, then either creates every view column at once or,
 * from 100 columns on, hands the work to the nested AsyncLoader, which adds 50 columns immediately
 * and the rest in dispatcher-queued batches. While enhanced virtualizing is on, each horizontal
 * scroll runs UpdateColumnsWithRemoval, which keeps view columns only near the viewport plus the
 * first, last and frozen ones. It then widens two placeholder columns so the scroll extent still
 * matches the full width. Removing a view column also clears its data column's TargetGridColumn
 * link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BelneLia.TorroRex.GridControls.EventArgs;

namespace BelneLia.TorroRex.GridControls.Internal
{
    internal class ColumnVirtualizationHelper
    {
        /// <summary>
        /// Column count at which ReInitializeColumns switches from building every view column at
        /// once to the batched AsyncLoader: 99 columns still go the regular way, 100 do not.
        /// </summary>
        private const int EnhancedColumnVirtualizingPoint = 100;
        /// <summary>
        /// Number of view columns the batched load adds synchronously before it yields to the
        /// dispatcher.
        /// </summary>
        private const int MinInitializedColumns = 50;
        /// <summary>
        /// Extra pixels kept realized on each side of the viewport, so columns just off screen
        /// already exist when scrolling begins.
        /// </summary>
        private const double VirtualizingMargin = 100.0; //pixel

        /// <summary>
        /// Grid whose DataSource columns are read and whose DataGrid columns are rebuilt; the
        /// nested loader reads the same instance.
        /// </summary>
        private readonly GridControl _gc;
        private readonly AsyncLoader _asyncLoader;

        /// <summary>
        /// Guards every rebuild: true only when there is a data source with a column list and an
        /// inner DataGrid to fill.
        /// </summary>
        private bool IsReady
        {
            get
            {
                return _gc.DataSource != null
                       && _gc.DataSource.Columns != null
                       && _gc.DataGrid != null;
            }
        }

        /// <summary>
        /// Gates OnHorizontalScrollChanged; while it is false, scrolling returns before touching
        /// the column set.
        /// </summary>
        public bool IsEnhancedVirtualizing { get; private set; }

        public ColumnVirtualizationHelper(GridControl gc)
        {
            if (gc == null)
            {
                throw new ArgumentNullException("gc");
            }

            _gc = gc;
            _asyncLoader = new AsyncLoader(this);
        }

        /// <summary>
        /// Rebuilds the view columns from scratch for the current data source and does nothing
        /// until IsReady.
        /// </summary>
        public void ReInitializeColumns()
        {
            if (!IsReady)
            {
                return;
            }

            // StepLoad returns at once while this flag is false, so on the regular path a batch
            // still queued from an earlier load adds nothing.
            _asyncLoader.AsyncLoadingFlag = false;
            
            int columnCount = _gc.DataSource.Columns.Count;

            // Updates the grid-wide default width before any view column is created on either
            // path.
            UpdateGenericColumnWidth();

            if (columnCount < EnhancedColumnVirtualizingPoint)
            {
                DoRegularInitializing();
                IsEnhancedVirtualizing = false;
            }
            else
            {
                _asyncLoader.StartLoading();
                IsEnhancedVirtualizing = false;
            }
        }

        /// <summary>
        /// Clears the grid and adds one view column per data column in source order, naming each
        /// data column C0, C1, ... by its position, so every rebuild restarts the names at C0.
        /// </summary>
        private void DoRegularInitializing()
        {
            _gc.DataGrid.Columns.Clear();

            int index = 0;
            bool existsHeaderColumnSpans = false;

            foreach (DataColumn dataColumn in _gc.DataSource.Columns)
            {
                if (!existsHeaderColumnSpans && dataColumn.HeaderColumnSpan > 1)
                {
                    existsHeaderColumnSpans = true;
                }
            
                dataColumn.Name = string.Format("C{0}", index++);
                _gc.DataGrid.Columns.Add(new GridControlColumn(_gc, dataColumn));
            }

            // Called once, after all columns exist, passing whether any header spans more than one
            // column.
            _gc.InternalHeaderColumnSpanHelper.PrepareColumnSpanInfomation(existsHeaderColumnSpans);
        }

        private void DoVirtualizingInitializing()
        {
            _gc.DataGrid.Columns.Clear();

            bool existsHeaderColumnSpans = false;
            int totalColumns = _gc.DataSource.Columns.Count;
            var defaultWidth = _gc.DataGrid.ColumnWidth.DisplayValue;
            double widthBehindLastColumn = 0.0;

            for (int i = 0; i < totalColumns; i++)
            {
                var dataColumn = _gc.DataSource.Columns[i];
                dataColumn.Name = string.Format("C{0}", i);
                if (!existsHeaderColumnSpans && dataColumn.HeaderColumnSpan > 1)
                {
                    existsHeaderColumnSpans = true;
                }

                if (i < MinInitializedColumns)
                {
                    _gc.DataGrid.Columns.Add(new GridControlColumn(_gc, dataColumn));
                }
                else if (i < totalColumns - 1)
                {
                    widthBehindLastColumn += dataColumn.Width.GetValueOrDefault(defaultWidth);
                }
            }

            var lastDataColumn = _gc.DataSource.Columns[totalColumns - 1];
            if (lastDataColumn.TargetGridColumn == null)
            {
                var columnWidth = lastDataColumn.Width.GetValueOrDefault(defaultWidth);
                var gridViewColumn = new GridControlColumn(_gc, lastDataColumn);
                if (widthBehindLastColumn > 0.0)
                {
                    gridViewColumn.VirtualizingWidth = widthBehindLastColumn + columnWidth;
                }
                
                _gc.DataGrid.Columns.Add(gridViewColumn);
            }

            _gc.InternalHeaderColumnSpanHelper.PrepareColumnSpanInfomation(existsHeaderColumnSpans);
        }

        /// <summary>
        /// When every data column has an explicit width, makes the first column's width the grid's
        /// default; if any column lacks a width, the default is left unchanged. Example: widths 80,
        /// 120 and 60 set the default to 80.
        /// </summary>
        public void UpdateGenericColumnWidth()
        {
            if (_gc.DataSource != null && _gc.DataGrid != null && _gc.DataSource.Columns.Count > 0)
            {
                var dataColumn = _gc.DataSource.Columns.FirstOrDefault(x => !x.Width.HasValue);

                if (dataColumn == null)
                {
                    _gc.DataGrid.ColumnWidth = new DataGridLength(_gc.DataSource.Columns[0].Width.Value);
                }
            }
        }

        /// <summary>
        /// Rebuilds the realized column set for the new scroll position and shows a wait cursor
        /// while doing so.
        /// </summary>
        public void OnHorizontalScrollChanged()
        {
            if (!IsEnhancedVirtualizing)
            {
                return;
            }

            if (!IsReady)
            {
                return;
            }

            if (_gc.InternalScrollHelper.ScrollViewer == null)
            {
                return;
            }

            _gc.Cursor = Cursors.Wait;

            TimingDebugger.BeingTimingBlock("ColumnVirtualizationHelper.OnHorizontalScrollChanged");

            UpdateColumnsWithRemoval();

            // The arrow cursor comes back through the dispatcher at Input priority, which runs
            // after the higher-priority layout and render work queued by the rebuild, so the wait
            // cursor stays up until the new columns are laid out.
            _gc.Dispatcher.BeginInvoke(
                (Action)
                    (() =>
                    {
                        _gc.Cursor = Cursors.Arrow;
                    }),
                DispatcherPriority.Input
                , Array.Empty<object>());

            TimingDebugger.EndTimingBlock();
        }

        /// <summary>
        /// Walks every data column from left to right, summing widths to get each column's
        /// horizontal span. It sorts each column as left of, inside or right of the viewport
        /// widened by VirtualizingMargin, then removes view columns outside that band, creates
        /// missing ones and sizes two placeholders.
        /// </summary>
        private void UpdateColumnsWithRemoval()
        {
            var defaultWidth = _gc.DataGrid.ColumnWidth.DisplayValue;
            var hOffset = _gc.InternalScrollHelper.ScrollViewer.HorizontalOffset;
            var viewWidth = _gc.InternalScrollHelper.ScrollViewer.ViewportWidth;
            var extentWidth = _gc.InternalScrollHelper.ScrollViewer.ExtentWidth;
            var margin = VirtualizingMargin;
            // Band of content coordinates to keep realized; the right edge is clamped to the
            // extent so it cannot pass the end of the content.
            var leftExposed = hOffset - margin;
            var rightExposed = Math.Min(hOffset + viewWidth + margin, extentWidth);
            double currentWidth = 0.0;
            double widthBefore = 0.0;
            double widthAfter = 0.0;
            DataColumn firstColumn = null;
            DataColumn lastColumn = null;
            DataColumn leftPlaceholderColumn = null;
            DataColumn rightPlaceholderColumn = null;
            
            var exposedColumns = new List<DataColumn>();
            bool existsFrozenColumn = false;
            bool continusExposedStarted = false;

            int totalColumns = _gc.DataSource.Columns.Count;
            for (int i = 0; i < totalColumns; i++)
            {
                var dataColumn = _gc.DataSource.Columns[i];
                var gridViewColumn = dataColumn.TargetGridColumn;
                // Set for the first, last and frozen columns: these stay realized regardless of
                // position, so their widths are never folded into a placeholder.
                bool dontDealWithVirtualizingWidth = false;
                if (i == 0)
                {
                    firstColumn = dataColumn;
                    exposedColumns.Add(firstColumn);
                    dontDealWithVirtualizingWidth = true;
                }
                else if (i == totalColumns - 1)
                {
                    lastColumn = dataColumn;
                    if (!exposedColumns.Contains(lastColumn))
                    {
                        exposedColumns.Add(lastColumn);
                    }
                    dontDealWithVirtualizingWidth = true;
                }

                if (dataColumn.IsFrozen)
                {
                    if (!exposedColumns.Contains(dataColumn))
                    {
                        exposedColumns.Add(dataColumn);
                    }

                    dontDealWithVirtualizingWidth = true;

                    if (!existsFrozenColumn)
                    {
                        existsFrozenColumn = true;
                    }
                }

                // Measured before the placeholder width is cleared just below, so a placeholder's
                // inflated ActualWidth is not taken as its own width.
                var columnWidth = GetColumnNecessaryWidth(dataColumn, defaultWidth);
                if (gridViewColumn != null)
                {
                    if (gridViewColumn.VirtualizingWidth.HasValue)
                    {
                        // Placeholder widths from the previous pass are reset here; the new ones
                        // are assigned at the end.
                        gridViewColumn.VirtualizingWidth = null;
                    }
                }

                // A column whose right edge is at or before the band's left edge is hidden.
                // Example: 20 columns of 100 px, extent 2000, offset 500 and viewport 400 give the
                // band 400..1000. Columns 0 to 3 fall left, with 1 to 3 adding 300 to widthBefore
                // and column 3 becoming the left placeholder. Columns 4 to 9 are inside, column 10
                // is the right placeholder, columns 10 to 18 add 900 to widthAfter, and column 19
                // is kept as the last column.
                if (currentWidth + columnWidth <= leftExposed)
                {
                    if (!dontDealWithVirtualizingWidth)
                    {
                        widthBefore += columnWidth;
                    }

                    // Replaced by each hidden column in turn, so it ends as the hidden column next
                    // to the band; it later carries widthBefore.
                    leftPlaceholderColumn = dataColumn;
                }
                else if (currentWidth < rightExposed)
                {
                    // The left placeholder joins the realized set just before the first column
                    // inside the band, so it directly precedes that column in display order.
                    if (!continusExposedStarted && leftPlaceholderColumn != null)
                    {
                        if (!exposedColumns.Contains(leftPlaceholderColumn))
                        {
                            exposedColumns.Add(leftPlaceholderColumn);
                        }
                    }

                    if (!exposedColumns.Contains(dataColumn))
                    {
                        exposedColumns.Add(dataColumn);
                    }
                }
                else
                {
                    // The first column past the band becomes the right placeholder, and its own
                    // width is also counted into widthAfter.
                    if (rightPlaceholderColumn == null)
                    {
                        rightPlaceholderColumn = dataColumn;
                        if (!exposedColumns.Contains(rightPlaceholderColumn))
                        {
                            exposedColumns.Add(rightPlaceholderColumn);
                        }
                    }

                    if (!dontDealWithVirtualizingWidth)
                    {
                        widthAfter += columnWidth;
                    }
                }

                currentWidth += columnWidth;
            }

            //remove columns that no longer exposed
            var currentColumns = _gc.DataGrid.Columns.ToList();
            // Drops view columns whose data column is not in the realized set and clears the data
            // column's link, so a later pass creates a fresh view column for it.
            foreach (GridControlColumn viewColumn in currentColumns)
            {
                if (!exposedColumns.Contains(viewColumn.DataColumn))
                {
                    _gc.DataGrid.Columns.Remove(viewColumn);
                    viewColumn.DataColumn.TargetGridColumn = null;
                }
            }

            //add some first time exposedColumns
            int displayIndex = 0;
            // DisplayIndex is assigned in the order columns joined exposedColumns, packing the
            // realized columns into consecutive positions 0, 1, 2 and so on.
            foreach (var dataColumn in exposedColumns)
            {
                var column = dataColumn.TargetGridColumn;
                if (column == null)
                {
                    column = new GridControlColumn(_gc, dataColumn);
                    _gc.DataGrid.Columns.Add(column);
                }

                column.DisplayIndex = displayIndex++;
            }

            // Freezing setup is re-run against the new column set before the placeholder widths
            // are applied.
            _gc.InternalFreezingHelper.Initialize();

            // Placeholders absorb the widths of the columns they stand for, so the scroll extent
            // stays as if every column were present; in the example, column 3 gets 300 and column
            // 10 gets 900.
            if (widthBefore > 0.0 && leftPlaceholderColumn != null)
            {
                leftPlaceholderColumn.TargetGridColumn.VirtualizingWidth = widthBefore;
            }

            if (widthAfter > 0.0 && rightPlaceholderColumn != null)
            {
                rightPlaceholderColumn.TargetGridColumn.VirtualizingWidth = widthAfter;
            }
        }

        /// <summary>
        /// Width a column takes in the layout: its declared or default width when it has no view
        /// column or is currently a placeholder, and otherwise its view column's rendered
        /// ActualWidth.
        /// </summary>
        private static double GetColumnNecessaryWidth(DataColumn column, double defaultWidth)
        {
            if (column.TargetGridColumn == null)
            {
                return column.Width.GetValueOrDefault(defaultWidth);
            }

            if (column.TargetGridColumn.VirtualizingWidth.HasValue)
            {
                return column.Width.GetValueOrDefault(defaultWidth);
            }

            return column.TargetGridColumn.ActualWidth;
        }

        /// <summary>
        /// Adds view columns in batches over several dispatcher turns, so a large column set is not
        /// built in one pass on the UI thread.
        /// </summary>
        private class AsyncLoader
        {
            /// <summary>
            /// Columns added per background batch after the first synchronous 50.
            /// </summary>
            private const int StepInitializedColumns = 500;
            
            private readonly GridControl _gc;
            /// <summary>
            /// Next source index to add; _totalCount is the column count captured when loading
            /// started.
            /// </summary>
            private int _loadedCount;
            private int _totalCount;

            /// <summary>
            /// Set by StartLoading and cleared by ReInitializeColumns; StepLoad does nothing while
            /// it is false.
            /// </summary>
            public bool AsyncLoadingFlag { get; set; }

            public AsyncLoader(ColumnVirtualizationHelper helper)
            {
                if (helper == null)
                {
                    throw new ArgumentNullException("helper");
                }

                _gc = helper._gc;
            }

            /// <summary>
            /// Clears the grid, adds the first 50 columns now and leaves the rest to queued
            /// batches. Example: 1234 columns reach 50 now, then 550, 1050 and 1234 in three
            /// background steps.
            /// </summary>
            public void StartLoading()
            {
                AsyncLoadingFlag = true;
                _loadedCount = 0;
                _totalCount = _gc.DataSource.Columns.Count;
                _gc.DataGrid.Columns.Clear();
                StepLoad(MinInitializedColumns);
                // Span bookkeeping reads only the data columns, so it is prepared once for the
                // whole load, as the regular path does.
                _gc.InternalHeaderColumnSpanHelper.PrepareColumnSpanInfomation(_gc.DataSource.Columns.Any(x => x.HeaderColumnSpan > 1));
            }

            private void StepLoad(int steps)
            {
                if (!AsyncLoadingFlag)
                {
                    return;
                }

                if (_gc == null)
                {
                    _totalCount = 0;
                    _loadedCount = 0;
                    return;
                }

                TimingDebugger.BeingTimingBlock($"AsyncLoader.StepLoad {_loadedCount}/{_totalCount}");

                // With the data source gone, empties the grid and stops without queueing another
                // step.
                if (_gc != null && _gc.DataSource == null)
                {
                    _totalCount = 0;
                    _loadedCount = 0;
                    _gc.DataGrid.Columns.Clear();
                    TimingDebugger.EndTimingBlock();
                    return;
                }

                // Clamped so the final batch stops at the column count captured at start.
                int newLoadedCount = Math.Min(_totalCount, _loadedCount + steps);
                for (int i = _loadedCount; i < newLoadedCount; i++)
                {
                    var dataColumn = _gc.DataSource.Columns[i];
                    // Uses the same C-plus-index naming as the regular path, so column names do
                    // not depend on which path built them.
                    dataColumn.Name = string.Format("C{0}", i);
                    _gc.DataGrid.Columns.Add(new GridControlColumn(_gc, dataColumn));
                }

                _loadedCount = newLoadedCount;
                TimingDebugger.EndTimingBlock();

                // Re-queues itself at Background priority, below input and rendering, until every
                // column has been added.
                if (_loadedCount < _totalCount)
                {
                    _gc.Dispatcher.BeginInvoke((Action<int>)StepLoad,
                        DispatcherPriority.Background,
                        new object[] { StepInitializedColumns });
                }
            }
        }
    }
}

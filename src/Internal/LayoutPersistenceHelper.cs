/*
 * Saves a grid's layout as a XAML string of a DataTableLayout and applies such a string back. The
 * layout covers the filter header, frozen column count, sorts, column order, visibility, filter
 * and width, plus the selection if requested. Columns and rows are identified by their positions
 * in the DataSource's Columns and Rows. A layout loaded before the grid has both a DataGrid and a
 * DataSource is kept in _cachedSettings, and FlushCachedLayoutSettings applies it once both exist.
 * Selection is restored last, through the dispatcher, after the rest of the layout has been
 * applied.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using BelneLia.TorroRex.GridControls.Layouts;

namespace BelneLia.TorroRex.GridControls.Internal
{
    internal class LayoutPersistenceHelper
    {
        #region Private fields

        private const string ParseSettingsException
            = "Cannot deserialize given settings into a " +
              "BelneLia.TorroRex.GridControls.Layouts.DataTableLayout instance.";

        private readonly GridControl _gc;
        /// <summary>
        /// Holds only the most recent layout that could not be applied yet. A later load replaces
        /// it, and applying it clears it.
        /// </summary>
        private DataTableLayout _cachedSettings;

        #endregion

        #region Ctor

        public LayoutPersistenceHelper(GridControl gc)
        {
            if (gc == null)
            {
                throw new ArgumentNullException(nameof(gc));
            }

            _gc = gc;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns null instead of an empty layout when there is no data source or grid, so callers
        /// can tell that nothing was saved.
        /// </summary>
        public string SaveLayoutSettings(bool includeSelectionStatus)
        {
            if (_gc.DataSource != null && _gc.DataGrid != null)
            {
                var settings = InternalSaveLayoutSettings(includeSelectionStatus);
                return XamlWriter.Save(settings);
            }
            else
            {
                return null;
            }
        }

        public void LoadLayoutSettings(string settings)
        {
            // A blank string is a no-op and leaves the current layout unchanged.
            if (string.IsNullOrWhiteSpace(settings))
            {
                return;
            }

            // Any exception in this block surfaces as a LayoutSerializationException with the
            // original exception as its inner exception. That includes the wrong-type case thrown
            // here and errors raised while applying the layout.
            try
            {
                var layout = XamlReader.Parse(settings) as DataTableLayout;
                if (layout == null)
                {
                    throw new LayoutSerializationException(ParseSettingsException);
                }

                InternalLoadLayoutSettings(layout);
            }
            catch (Exception ex)
            {
                throw new LayoutSerializationException(ParseSettingsException, ex);
            }
        }

        /// <summary>
        /// Applies a pending layout only once the grid can take it. Calling this with nothing
        /// pending, or while the grid is still not ready, does nothing.
        /// </summary>
        public void FlushCachedLayoutSettings()
        {
            if (CanApplySettings && _cachedSettings != null)
            {
                ApplyLayoutSettings(_cachedSettings);
                _cachedSettings = null;
            }
        }

        #endregion

        #region Private methods

        private DataTableLayout InternalSaveLayoutSettings(bool includeSelectionStatus)
        {
            var layout = new DataTableLayout
            {
                FilterHeaderVisibility = _gc.FilterHeaderVisibility,
                FrozenColumnCount = _gc.DataGrid.FrozenColumnCount
            };

            var dataSource = _gc.DataSource;

            // Selected columns, rows and cells are all saved as data-source indices. Each cell
            // also records whether it matches the current cell's row and column.
            if (includeSelectionStatus)
            {
                // Selected status
                var selectedColumns = _gc.SelectedColumns.ToList();
                if (selectedColumns.Count > 0)
                {
                    foreach (var selectedColumn in selectedColumns)
                    {
                        layout.SelectedColumns.Add(dataSource.Columns.IndexOf(selectedColumn));
                    }
                }

                var selectedRows = _gc.SelectedRows.ToList();
                if (selectedRows.Count > 0)
                {
                    foreach (var selectedRow in selectedRows)
                    {
                        layout.SelectedRows.Add(dataSource.Rows.IndexOf(selectedRow));
                    }
                }

                var selectedCells = _gc.SelectedCells.ToList();
                if (selectedCells.Count > 0)
                {
                    var currentCell = _gc.CurrentCell;
                    foreach (var selectedCell in selectedCells)
                    {
                        var rowIndex = dataSource.Rows.IndexOf(selectedCell.Row);
                        var colIndex = dataSource.Columns.IndexOf(selectedCell.Column);
                        layout.SelectedCells.Add(new DataCellLayout
                        {
                            RowIndex = rowIndex,
                            ColumnIndex = colIndex,
                            IsSelected = true,
                            IsCurrentFocused = selectedCell.Column == currentCell.Column
                                && selectedCell.Row == currentCell.Row
                        });
                    }
                }
            }

            // Sort info
            foreach (var sortItem in _gc.SortingInfo.SortedItems)
            {
                layout.SortedColumns.Add(new DataColumnSortingLayout
                {
                    ColumnIndex = dataSource.Columns.IndexOf(sortItem.Column),
                    SortDirection = sortItem.SortDirection
                });
            }

            // Columns info
            var unitColumnWidth = _gc.DataGrid.ColumnWidth.DisplayValue;
            // A column entry is written only if the column moved, its visibility differs from its
            // original, it has a non-blank filter operand, or its width changed. Untouched columns
            // are left out, and the load step leaves those columns as they are.
            foreach (GridControlColumn column in _gc.DataGrid.Columns)
            {
                var dataColumn = column.DataColumn;
                var index = dataSource.Columns.IndexOf(dataColumn);
                var displayIndex = column.DisplayIndex;
                var visibility = column.Visibility;
                var operatorValue = dataColumn.Filter.SelectedOperator;
                var operand = dataColumn.Filter.SelectedOperand;
                bool widthChanged = false;

                var renderedWidth = column.ActualWidth;
                // Width counts as changed only for columns without a virtualizing width. For
                // example, with no OriginalWidth, a unit width of 100 and an actual width of 150,
                // the widths are not close, so RenderedWidth 150 is saved.
                widthChanged = !column.VirtualizingWidth.HasValue
                    && !GridControlColumn.AreClose(column.OriginalWidth.GetValueOrDefault(unitColumnWidth), renderedWidth);

                if (displayIndex != index
                    || visibility != column.OriginalVisibility
                    || !string.IsNullOrWhiteSpace(operand)
                    || widthChanged)
                {
                    var columnLayout = new DataColumnLayout
                    {
                        Index = index,
                        Visibility = visibility,
                        FilterSelectedOperator = operatorValue,
                        FilterSelectedOperand = operand
                    };

                    // DisplayIndex is stored only when it differs from the data index. Otherwise
                    // it keeps its default, and the load step then leaves the column's position
                    // alone.
                    if (displayIndex != index && displayIndex != DataColumnLayout.UnsetDisplayIndex)
                    {
                        columnLayout.DisplayIndex = displayIndex;
                    }

                    if (widthChanged)
                    {
                        columnLayout.RenderedWidth = renderedWidth;
                    }

                    layout.ColumnsLayout.Add(columnLayout);
                }
            }

            return layout;
        }

        #region Load layout settings

        /// <summary>
        /// Applies the layout now if the grid is ready, and clears any older pending layout.
        /// Otherwise it keeps this layout until FlushCachedLayoutSettings runs.
        /// </summary>
        private void InternalLoadLayoutSettings(DataTableLayout settings)
        {
            if (CanApplySettings)
            {
                ApplyLayoutSettings(settings);
                _cachedSettings = null;
            }
            else
            {
                _cachedSettings = settings;
            }
        }

        private void ApplyLayoutSettings(DataTableLayout settings)
        {
            _gc.FilterHeaderVisibility = settings.FilterHeaderVisibility;
            // Filter header visibility is set and synced before column filters are assigned below.
            _gc.SyncColumnsFilterVisibility();

            // Columns info
            var widthChanged = false;
            // Entries are applied in ascending DisplayIndex order, so lower positions are placed
            // before higher ones. Indices beyond the current column count are skipped.
            foreach (var columnLayout in settings.ColumnsLayout.OrderBy(x => x.DisplayIndex))
            {
                var column = FindColumnByIndex(columnLayout.Index);
                if (column != null)
                {
                    if (columnLayout.DisplayIndex != DataColumnLayout.UnsetDisplayIndex)
                    {
                        column.DisplayIndex = columnLayout.DisplayIndex;
                    }

                    if (column.Visibility != columnLayout.Visibility)
                    {
                        column.Visibility = columnLayout.Visibility;
                        // ApplyVisibilityChange runs only when visibility actually changes.
                        column.ApplyVisibilityChange();
                    }

                    column.Filter.SelectedOperator = columnLayout.FilterSelectedOperator;
                    column.Filter.SelectedOperand = columnLayout.FilterSelectedOperand;

                    if (columnLayout.RenderedWidth.HasValue)
                    {
                        if (!widthChanged)
                        {
                            widthChanged = true;
                        }

                        column.Width = columnLayout.RenderedWidth.Value;
                    }
                }
            }

            if (widthChanged)
            {
                // virtualizing columns need this to work properly
                _gc.InternalColumnVirtualizationHelper.UpdateGenericColumnWidth();

                // After the width of several columns are changed, we need to refresh Width property in bound DataGridColumn objects.
                // Looks like DataGridColumn doesn't have the change notification when the width of ColumnDefinition is changed.
                var unitColumnLength = _gc.DataGrid.ColumnWidth;
                var unitColumnWidth = unitColumnLength.DisplayValue;
                foreach (GridControlColumn column in _gc.DataGrid.Columns)
                {
                    if (column.DataColumn.Width.HasValue)
                    {
                        column.Width = new DataGridLength(column.DataColumn.Width.Value);
                    }
                    else
                    {
                        column.Width = unitColumnLength;
                    }
                }
            }

            // Sort info
            if (settings.SortedColumns.Count > 0)
            {
                _gc.SortingInfo.ClearSorts();
                foreach (var sortInfo in settings.SortedColumns)
                {
                    var column = FindColumnByIndex(sortInfo.ColumnIndex);
                    if (column != null)
                    {
                        _gc.SortingInfo.SetSort(column, sortInfo.SortDirection);
                    }
                }
            }

            _gc.InternalFreezingHelper.UpdateFrozenColumnCount(settings.FrozenColumnCount);

            // Selection is restored later, at Loaded priority, after the column and sort changes
            // above have been processed.
            _gc.Dispatcher.BeginInvoke(
                new Action<DataTableLayout>(ReloadSelections),
                DispatcherPriority.Loaded,
                settings);
        }

        private void ReloadSelections(DataTableLayout settings)
        {
            // A layout without a saved selection leaves the current selection untouched.
            if (settings.SelectedColumns.Count == 0
                && settings.SelectedRows.Count == 0
                && settings.SelectedCells.Count == 0)
            {
                return;
            }

            // Notifications are locked while the selection is rebuilt and unlocked at the end.
            _gc.InternalSelectionHelper.LockSelectionChanged();
            _gc.DeselectAll();

            // Set selection
            if (settings.SelectedColumns.Count > 0)
            {
                foreach (var index in settings.SelectedColumns)
                {
                    var column = FindColumnByIndex(index);
                    if (column != null)
                    {
                        _gc.SelectColumn(column);
                    }
                }
            }
            else if (settings.SelectedRows.Count > 0)
            {
                foreach (var index in settings.SelectedRows)
                {
                    var row = FindRowByIndex(index);
                    if (row != null)
                    {
                        _gc.SelectRow(row);
                    }
                }
            }
            else if (settings.SelectedCells.Count > 0)
            {
                foreach (var cell in settings.SelectedCells)
                {
                    var column = FindColumnByIndex(cell.ColumnIndex);
                    var row = FindRowByIndex(cell.RowIndex);
                    if (column != null && row != null)
                    {
                        _gc.SelectCell(new DataCellInfo(row, column));
                    }
                }
            }

            _gc.InternalSelectionHelper.UnlockSelectionChanged(true);
        }

        #endregion

        /// <summary>
        /// Returns null for an index at or beyond the current column count, so a layout saved from
        /// a wider table skips those entries instead of failing.
        /// </summary>
        private DataColumn FindColumnByIndex(int columnIndex)
        {
            if (columnIndex < _gc.DataSource.Columns.Count)
            {
                return _gc.DataSource.Columns[columnIndex];
            }

            return null;
        }

        /// <summary>
        /// Like FindColumnByIndex, this returns null for an index at or beyond the current row
        /// count.
        /// </summary>
        private DataRow FindRowByIndex(int rowIndex)
        {
            if (rowIndex < _gc.DataSource.Rows.Count)
            {
                return _gc.DataSource.Rows[rowIndex];
            }

            return null;
        }

        /// <summary>
        /// Settings can be applied only when both the DataGrid and the DataSource exist. Otherwise
        /// loading goes through the cache.
        /// </summary>
        private bool CanApplySettings
        {
            get { return _gc.DataGrid != null && _gc.DataSource != null; }
        }

        #endregion
    }
}

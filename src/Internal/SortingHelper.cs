/*
 * Rebuilds the grid's items source from the filtered rows in the order described by SortingInfo.
 * InvalidateSorting queues one re-sort on the grid's Dispatcher and merges repeated calls through
 * _invalidateSortingFlag, while DoDefaultSorting sorts at once. Cell values come from
 * InternalCellValueHelper and are ordered with GenericObjectComparer.Default, with the first sort
 * item as the primary key and later items as tie-breakers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace BelneLia.TorroRex.GridControls.Internal
{
    internal class SortingHelper
    {
        private readonly GridControl _gridControl;

        public SortingHelper(GridControl gridControl)
        {
            if (gridControl == null) { throw new ArgumentNullException("gridControl"); }
            this._gridControl = gridControl;
        }

        /// <summary>
        /// Created on first use and then kept for the life of the helper.
        /// </summary>
        public GridControlSortingInfo SortingInfo
        {
            get
            {
                if (_sortingInfo == null)
                {
                    _sortingInfo = new GridControlSortingInfo(_gridControl);
                }
                return _sortingInfo;
            }
        }

        public void InvalidateSorting()
        {
            // While a callback is queued, further calls do nothing. The flag is cleared when the
            // queued work or a direct DoDefaultSorting call runs.
            if (!_invalidateSortingFlag)
            {
                _invalidateSortingFlag = true;
                _gridControl.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // If any sort item refers to a column no longer in the data source, all sorts
                    // are dropped without raising events before re-sorting.
                    var invalidSortItem = this._gridControl.DataSource != null ? SortingInfo.SortedItems.FirstOrDefault(x => !_gridControl.DataSource.Columns.Contains(x.Column)) : null;
                    if (invalidSortItem != null)
                    {
                        SortingInfo.ClearSortsWithoutEvents();
                    }

                    DoDefaultSorting();
                    _invalidateSortingFlag = false;
                }));
            }
        }

        public void DoDefaultSorting()
        {
            // Clearing the flag here lets the next InvalidateSorting queue a new callback, even if
            // an earlier queued one has not run yet.
            if (_invalidateSortingFlag)
            {
                _invalidateSortingFlag = false;
            }

            if (_gridControl.DataGrid != null && _gridControl.DataSource != null)
            {
                IList<DataRow> rows = _gridControl.InternalFilterHelper.GetFilteredRows();
                // Newly added rows are kept out of sorting. Only the first such row is held back
                // and appended after the sorted rows.
                IEnumerable<DataRow> filteredRows = rows?.Where(r => !r.IsNewlyAdded);
                DataRow newlyAdded = rows?.FirstOrDefault(r => r.IsNewlyAdded);

                if (rows != null)
                {
                    if (SortingInfo.SortedItems.Count == 0)
                    {
                        // With no sort items the filtered rows are used in their given order, with
                        // any newly added row kept in its own position.
                        _gridControl.DirectlySetItemsSource(rows);
                    }
                    else
                    {
                        DataColumnSortingItem firstItem = SortingInfo.SortedItems[0];
                        IOrderedEnumerable<DataRow> sortedRows = null;
                        if (firstItem.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                        {
                            sortedRows = filteredRows
                                .OrderBy(x => _gridControl.InternalCellValueHelper.GetCellValue(x, firstItem.Column), GenericObjectComparer.Default);
                        }
                        else
                        {
                            sortedRows = filteredRows
                                .OrderByDescending(x => _gridControl.InternalCellValueHelper.GetCellValue(x, firstItem.Column), GenericObjectComparer.Default);
                        }

                        for (int i = 1; i < SortingInfo.SortedItems.Count; i++)
                        {
                            // sortedItem is declared inside the loop so each ThenBy lambda
                            // captures its own item. This matters because the lambdas run only
                            // when ToList enumerates, after the loop has finished.
                            DataColumnSortingItem sortedItem = SortingInfo.SortedItems[i];
                            if (sortedItem.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                            {
                                sortedRows = sortedRows.ThenBy(x => _gridControl.InternalCellValueHelper.GetCellValue(x, sortedItem.Column), GenericObjectComparer.Default);
                            }
                            else
                            {
                                sortedRows = sortedRows.ThenByDescending(x => _gridControl.InternalCellValueHelper.GetCellValue(x, sortedItem.Column), GenericObjectComparer.Default);
                            }
                        }

                        // Enumeration happens here, so GetCellValue is called for every row at
                        // this point rather than when the ordering was built.
                        List<DataRow> list = sortedRows.ToList();
                        if (newlyAdded != null)
                        {
                            list.Add(newlyAdded);
                        }
                        _gridControl.DirectlySetItemsSource(list);
                    }
                }
            }
        }

        #region Private Fields
        private GridControlSortingInfo _sortingInfo;
        private bool _invalidateSortingFlag;
        #endregion
    }
}

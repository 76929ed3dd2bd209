/*
 * Keeps a grid's sort state as a list of column and direction pairs, in the order each column was
 * first sorted, exposed read-only through SortedItems. Every change notifies the affected
 * DataColumn of its old and new directions. Unless notifications are locked, the grid's DataSource
 * is also told that the sorting info changed. LockNotification and UnlockNotification nest through
 * a counter, so a batch of changes can be reported once at the end.
 */
namespace BelneLia.TorroRex.GridControls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;    
    using System.Linq;

    /// <summary>
    /// 描述列类数据排序子项类。
    /// </summary>
    public class DataColumnSortingItem
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="column">DataColumn对象</param>
        /// <param name="sortDirection">ListSortDirection对象</param>
        public DataColumnSortingItem(DataColumn column, ListSortDirection sortDirection)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            this.Column = column;
            this.SortDirection = sortDirection;
        }

        /// <summary>
        /// 获取DataColumn对象。
        /// </summary>
        public DataColumn Column { get; private set; }

        /// <summary>
        /// 获取或设置ListSortDirection对象。
        /// </summary>
        public ListSortDirection SortDirection { get; set; }
    }

    /// <summary>
    /// 描述网格控件数据排序信息类。
    /// </summary>
    public class GridControlSortingInfo
    {
        /// <summary>
        /// 排序集合对象。
        /// </summary>
        private readonly List<DataColumnSortingItem> _sortedItems;

        /// <summary>
        /// 网格控件对象。
        /// </summary>
        private readonly GridControl _gridControl;

        /// <summary>
        /// 判断更新标志变量。
        /// </summary>
        private int _suppressUpdateFlag;        

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="gridControl">网格控件对象</param>
        public GridControlSortingInfo(GridControl gridControl)
        {
            if (gridControl == null)
            {
                throw new ArgumentNullException("gridControl");
            }

            this._gridControl = gridControl;
            this._sortedItems = new List<DataColumnSortingItem>();
            // SortedItems wraps the same list, so callers see later changes but cannot alter it.
            this.SortedItems = new ReadOnlyCollection<DataColumnSortingItem>(this._sortedItems);
        }

        /// <summary>
        /// 获取排序列表对象。
        /// </summary>
        public ReadOnlyCollection<DataColumnSortingItem> SortedItems { get; private set; }

        /// <summary>
        /// 获取数据集对象中指定集合内指定的数据列对象的排序方向。
        /// </summary>
        /// <param name="column">数据列对象</param>
        /// <returns>An object of System.Nullable.</returns>
        public ListSortDirection? GetSortDirection(DataColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // A column with no entry yields null, meaning it is unsorted.
            var found = this._sortedItems.FirstOrDefault(x => x.Column == column);
            if (found != null)
            {
                return found.SortDirection;
            }

            return null;
        }

        /// <summary>
        /// 设置数据集对象中指定集合内指定的数据列对象的排序方向。
        /// </summary>
        /// <param name="column">数据列对象</param>
        /// <param name="sortDirection">排序方向</param>
        public void SetSort(DataColumn column, ListSortDirection sortDirection)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // Only columns of the grid's current DataSource may be sorted; with no DataSource
            // every call throws.
            if ((this._gridControl.DataSource == null) || !this._gridControl.DataSource.Columns.Contains(column))
            {
                throw new ArgumentException("Specified column is not in the columns collection of the target GridControl's DataSource.");
            }

            var found = this._sortedItems.FirstOrDefault(x => x.Column == column);
            if (found != null)
            {
                // Setting the same direction again changes nothing and raises no notification. A
                // new direction keeps the column's place in the list. The data source is told
                // before the column.
                if (found.SortDirection != sortDirection)
                {
                    var oldDirection = found.SortDirection;
                    found.SortDirection = sortDirection;
                    this.OnSortingInfoChanged();
                    this.NotifyColumn(found.Column, oldDirection, sortDirection);
                }
            }
            else
            {
                // A new column is appended at the end, and the column sees null as its old
                // direction.
                this._sortedItems.Add(new DataColumnSortingItem(column, sortDirection));
                this.OnSortingInfoChanged();
                this.NotifyColumn(column, null, sortDirection);
            }
        }

        /// <summary>
        /// 移除数据集对象中排序列表指定数据列中的排序。
        /// </summary>
        /// <param name="column">数据列对象</param>
        public void RemoveSort(DataColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            var found = this._sortedItems.FirstOrDefault(x => x.Column == column);
            if (found != null)
            {
                // The entry is removed before notifying, and the column is told its old direction
                // with null as the new one.
                this._sortedItems.Remove(found);
                this.OnSortingInfoChanged();
                this.NotifyColumn(column, found.SortDirection, null);
            }
        }

        /// <summary>
        /// 清空数据集对象中排序集合中的排序。
        /// </summary>
        public void ClearSorts()
        {
            // An empty list raises nothing; otherwise each column is notified and then the data
            // source once.
            if (this._sortedItems.Count > 0)
            {
                this.ClearSortsWithoutEvents();
                this.OnSortingInfoChanged();
            }
        }

        /// <summary>
        /// 清除给定数据列的排序，而不报告“行”或“网格”中发生了更改。
        /// </summary>
        public void ClearSortsWithoutEvents()
        {
            if (this._sortedItems.Count > 0)
            {
                // Each column is told it lost its direction while its entry is still in the list.
                // The list is cleared only afterwards, and the DataSource is not notified.
                foreach (var item in this._sortedItems)
                {
                    this.NotifyColumn(item.Column, item.SortDirection, null);
                }

                this._sortedItems.Clear();
            }
        }
        
        /// <summary>
        /// 锁定通知标志变量。
        /// </summary>
        public void LockNotification()
        {
            // Each lock must be paired with an UnlockNotification. While the counter is above
            // zero, OnSortingInfoChanged does nothing, though columns are still notified.
            this._suppressUpdateFlag++;
        }

        /// <summary>
        /// 解锁通知标志变量，并根据指定值判断是否触发事件。
        /// </summary>
        /// <param name="notify">通知标志</param>
        public void UnlockNotification(bool notify)
        {
            // The event fires only when the last lock is released and notify is true. Example:
            // lock, lock, then UnlockNotification(true) leaves 1 and raises no event; a second
            // UnlockNotification(true) reaches 0 and fires once. Unlocking with false leaves
            // changes made during the lock unreported.
            this._suppressUpdateFlag--;
            if (notify && (this._suppressUpdateFlag == 0))
            {
                this.OnSortingInfoChanged();
            }
        }

        /// <summary>
        /// 通知指定数据列排序方向被更改。
        /// </summary>
        /// <param name="column">指定的数据列对象</param>
        /// <param name="oldDirection">ListSortDirection旧值</param>
        /// <param name="newDirection">ListSortDirection新值</param>
        private void NotifyColumn(DataColumn column, ListSortDirection? oldDirection, ListSortDirection? newDirection)
        {
            column.OnSortDirectionChanged(oldDirection, newDirection);
        }

        /// <summary>
        /// 触发数据集对象排序信息变化事件。
        /// </summary>
        private void OnSortingInfoChanged()
        {
            // The event is also skipped when the grid has no DataSource.
            if ((this._suppressUpdateFlag == 0) && (this._gridControl.DataSource != null))
            {
                this._gridControl.DataSource.OnSortingInfoChanged();
            }
        }

        /// <summary>
        /// 判断表是否具有相应排序的信息。
        /// </summary>
        /// <returns>返回是否具有排序信息。</returns>
        public bool HasSortInfo()
        {
            return (this._sortedItems.Count > 0);
        }
    }
}

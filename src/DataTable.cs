using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using BelneLia.TorroRex.GridControls.Bindings;
using BelneLia.TorroRex.GridControls.Filter;
using BelneLia.TorroRex.GridControls.Internal;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// Represents a data source of <see cref="GridControl"/>
    /// </summary>
    public class DataTable : NotifiableObjectBase, IRecordsProvider<object>
    {
        /// <summary>
        /// Identifies the <see cref="Tag"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(DataTable));

        /// <summary>
        /// Columns can be set only by this class and its subclasses. Reset replaces it with an
        /// empty collection.
        /// </summary>
        private static readonly DependencyPropertyKey ColumnsPropertyKey = DependencyProperty.RegisterReadOnly("Columns", typeof(ReadOnlyCollection<DataColumn>), typeof(DataTable), new PropertyMetadata((d, e) => ((DataTable)d)._fakeRowsForHorizontalScrollBar = null));

        /// <summary>
        /// Identifies the <see cref="Columns"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = ColumnsPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey RowsPropertyKey = DependencyProperty.RegisterReadOnly("Rows", typeof(ObservableCollection<DataRow>), typeof(DataTable), new PropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="Rows"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RowsProperty = RowsPropertyKey.DependencyProperty;

        /// <summary>
        /// Created on first use, and dropped when Columns is replaced so that it is built again for
        /// the new columns.
        /// </summary>
        private IEnumerable<DataRow> _fakeRowsForHorizontalScrollBar;

        /// <summary>
        /// Gets or sets an arbitrary object value associated with this data table.
        /// </summary>
        /// <value>An arbitrary object value associated with this data table.</value>
        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        #region Columns

        /// <summary>
        /// Gets the columns of the <see cref="DataTable"/>.
        /// </summary>
        /// <value>A <see cref="ReadOnlyCollection{DataColumn}"/> object that is composed of <see cref="DataColumn"/>s.</value>
        public ReadOnlyCollection<DataColumn> Columns
        {
            get { return (ReadOnlyCollection<DataColumn>)GetValue(ColumnsProperty); }
            protected set { SetValue(ColumnsPropertyKey, value); }
        }

        #endregion

        #region Rows

        /// <summary>
        /// Gets all the <see cref="DataRow"/>s of the <see cref="DataTable"/>.
        /// </summary>
        /// <value>The <see cref="DataRow"/>s.</value>
        public ObservableCollection<DataRow> Rows
        {
            get { return (ObservableCollection<DataRow>)GetValue(RowsProperty); }
            private set { SetValue(RowsPropertyKey, value); }
        }

        internal IEnumerable<DataRow> FakeRowsForHorizontalScrollBar
        {
            get
            {
                if (_fakeRowsForHorizontalScrollBar == null)
                {
                    // Built through CreateRow, so an override decides the row's type. The row
                    // captures the Columns collection current at this moment.
                    DataRow row = CreateRow();
                    row.IsFakeRow = true;

                    _fakeRowsForHorizontalScrollBar = new List<DataRow> { row };
                }

                return _fakeRowsForHorizontalScrollBar;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTable"/> class.
        /// </summary>
        /// <param name="columns">The specific columns of the created data table.</param>
        public DataTable(IEnumerable<DataColumn> columns = null)
        {
            TimingDebugger.BeingTimingBlock("DataTable.Construction");

            if (columns != null)
            {
                // Copied into a new list, so later changes to the caller's sequence do not reach
                // the table. With no columns given, Columns stays null, and CreateRow throws
                // ArgumentNullException from the DataRow constructor until Columns is set.
                Columns = new ReadOnlyCollection<DataColumn>(new List<DataColumn>(columns));
            }

            Rows = new ObservableCollection<DataRow>();
            // Attached to this one collection. Rows has a private setter, so the subscription
            // stays valid for the table's life.
            Rows.CollectionChanged += Rows_CollectionChanged;

            TimingDebugger.EndTimingBlock();
        }

        void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Raised once per change, so UpdateDataRange(n) notifies the grid n + 1 times: one
            // Clear and n Adds.
            if (GridControl != null)
            {
                GridControl.OnDataSourceRowsChanged();
            }
        }

        /// <summary>
        /// Gets the <see cref="GridControl"/> bound to the data table.
        /// </summary>
        public GridControl GridControl { get; internal set; }

        /// <summary>
        /// Updates the datatable with the specific records count. A new record will be automatically created and added to the record collection.
        /// </summary>
        /// <param name="count">The number of the new records.</param>
        public void UpdateDataRange(int count)
        {
            TimingDebugger.BeingTimingBlock("DataTable.UpdateDataRange");
            // All existing rows and their loaded cells are dropped. A count of zero or less leaves
            // the table empty. New rows load cells only when first read.
            Rows.Clear();

            for (int i = 0; i < count; i++)
            {
                Rows.Add(CreateRow());
            }
            TimingDebugger.EndTimingBlock();
        }

        /// <summary>
        /// Refreshes all loaded cells to display the newly updated data.
        /// </summary>
        public void RefreshData()
        {
            //We need to suspend the cell value changed report temporarily while refreshing the data.
            try
            {
                // Suspended inside the try, so the finally always rebalances the counter, even
                // when a row refresh throws.
                SuspendCellValueChangedReport();

                // Stays empty when no grid is bound, which skips restoring the current flag below.
                var currentCell = default(DataCellInfo);

                if (GridControl != null)
                {
                    currentCell = GridControl.CurrentCell;
                }

                foreach (DataRow row in Rows)
                {
                    row.RefreshLoadedData();
                }

                // The current cell is captured before the rows refresh, and its data is flagged
                // current again afterwards.
                if (!currentCell.IsEmpty)
                {
                    var internalDataCell = currentCell.Data as IDataCellInternal;

                    if (internalDataCell != null)
                    {
                        internalDataCell.IsCurrent = true;
                    }
                }
            }
            finally
            {
                ResumeCellValueChangedReport();
            }
        }

        /// <summary>
        /// Creates a new <see cref="DataRow"/> with the columns of the current data table.
        /// </summary>
        /// <returns>A <see cref="DataRow"/> object.</returns>
        public virtual DataRow CreateRow()
        {
            // Every row shares the table's Columns instance.
            return new DataRow(this, Columns);
        }

        /// <summary>
        /// Calls the <see cref="OnRowValuesQueried"/> method for all the rows.
        /// </summary>
        /// <remarks>This method is may be used to export data. It is used to make sure all data are returned by the data source before exporting.</remarks>
        public void EnsureAllRowsData()
        {
            TimingDebugger.BeingTimingBlock("DataTable.EnsureAllRowsData");
            foreach (DataRow row in Rows)
            {
                // Only rows with no loaded cell are queried. The base OnRowValuesQueried does
                // nothing, so actual loading depends on an override.
                if (!row.HasData)
                {
                    OnRowValuesQueried(row);
                }
            }
            TimingDebugger.EndTimingBlock();
        }

        /// <summary>
        /// Reset the data table.
        /// </summary>
        public virtual void Reset()
        {
            Rows.Clear();
            Columns = new ReadOnlyCollection<DataColumn>(new List<DataColumn>());

            if (GridControl != null)
            {
                GridControl.RefreshData();
            }
        }

        #region Cell Value Changed Report

        internal bool IsCellValueChangedReportEnabled
        {
            // Reporting is on only while the counter is zero or below. Suspend and Resume nest and
            // must be paired. The counter is not clamped, so an extra Resume drives it negative
            // and a later single Suspend leaves reporting on.
            get { return _cellValueChangedReportLock <= 0; }
        }

        private int _cellValueChangedReportLock = 0;

        /// <summary>
        /// Suspend the cell value changed reporting
        /// </summary>
        public void SuspendCellValueChangedReport()
        {
            _cellValueChangedReportLock++;
        }

        /// <summary>
        /// Resume the cell value changed reporting
        /// </summary>
        public void ResumeCellValueChangedReport()
        {
            _cellValueChangedReportLock--;
        }

        #endregion

        #region Data Source Events

        /// <summary>
        /// This method is called when a <see cref="GridControl"/> is bound to the current data source.
        /// </summary>
        protected internal virtual void OnBoundToGridControl()
        {
        }

        /// <summary>
        /// This method is invoked when a column's header is changed.
        /// </summary>
        /// <param name="column">Source <see cref="DataColumn"/> that the header is changed.</param>
        /// <param name="oldHeader">The old header string.</param>
        /// <param name="newHeader">The new header string.</param>
        protected internal virtual void OnColumnHeaderChanged(DataColumn column, string oldHeader, string newHeader)
        {
        }

        /// <summary>
        /// This method is invoked when sorting information, such as <see cref="DataColumn.SortingDirection"/>, <see cref="DataColumn.SortingPriority"/>are changed.
        /// </summary>
        protected internal virtual void OnSortingInfoChanged()
        {
            if (GridControl != null)
            {
                GridControl.InvalidateSorting();
            }
        }

        /// <summary>
        /// This method is invoked when <see cref="DataColumn.FilterFunction"/>, <see cref="DataColumn.FilterOperand"/> or <see cref="DataColumn.FilterOperator"/> is changed.
        /// </summary>
        protected internal virtual void OnFilteringChanged()
        {
            if (GridControl != null)
            {
                GridControl.InternalFilterHelper.DoDefaultFiltering();
            }
        }

        /// <summary>
        /// Gets the data of the specific cell for the <see cref="DataGrid"/> control's internal logics to use.
        /// </summary>
        /// <param name="row">The specific <see cref="DataRow"/></param>
        /// <param name="column">The specific <see cref="DataColumn"/></param>
        /// <returns>The data of the cell.</returns>
        protected internal virtual object GetDirectCellValue(DataRow row, DataColumn column)
        {
            // Reading through the indexer loads the cell from OnCellValueQueried if it is not
            // loaded yet.
            IDataCell cell = row[column];
            if (cell != null)
            {
                return cell.Value;
            }
            return null;
        }

        /// <summary>
        /// This method is invoked when text of a cell should be displayed. It allows users to customize the text. 
        /// </summary>
        /// <param name="cell">The specific cell.</param>
        /// <param name="text">The original text.</param>
        /// <returns>The customized text.</returns>
        /// <remarks>Although read-only, the text parameter represents the text displayed which may have been fixed by other additional procedures for non-string typed values, such as DateTime, Int32 and etc.</remarks>
        protected internal virtual string FixCellDisplayText(IDataCell cell, string text)
        {
            return text;
        }


        /// <summary>
        /// This method is invoked when the end user tries to view/edit the content of the <see cref="DataColumn.Filter"/> at run time.
        /// </summary>
        /// <param name="column">The column to which the filter is applied to.</param>
        /// <returns>All allowed filtering operands.</returns>
        /// <remarks>Normally <see cref="DataColumn.FilterOperand"/> is free of text. However in some scenario, limiting the text is helpful for both the user's operation(such as, avoiding typos) and code design(embodied in some logics that are based on <see cref="DataColumn.FilterOperand"/>)</remarks>
        /// <example>If a datacolumn is named "Gender", then the <see cref="DataColumn.FilterOperand"/> can only be "male" or "female"(case insensitive). In another case the <see cref="DataColumn.FilterOperand"/> can only be "male", "female" or empty.</example>
        protected internal virtual IList<string> OnFilterOperandsQueried(DataColumn column)
        {
            return null;
        }

        /// <summary>
        /// This method is invoked when the <see cref="GridControl"/> control performs its default filtering, or a <see cref="DataFilterLambda"/> is completed.
        /// </summary>
        /// <param name="cell">The cell whose value is to be brought into the validating process.</param>
        /// <param name="filterOperand">The <see cref="DataColumn.Filter"/>'s <see cref="DataColumn.FilterOperand"/> property.</param>
        /// <param name="filterOperator">The <see cref="DataColumn.Filter"/>'s <see cref="DataColumn.FilterOperator"/> property.</param>
        /// <returns><see langword="true">If the cell fits the validation; otherwise <see langword="false"/>.</see></returns>
        public virtual bool CanCellPassFilter(DataCellInfo cell, string filterOperand, DataColumnFilterOperator filterOperator)
        {
            // Precedence: a custom FilterFunction first, then the bound grid's helper, then
            // FilterHelper on the raw value. Only the last path rejects a cell with no data
            // outright.
            if (FilterFunction != null)
            {
                return FilterFunction(cell, filterOperand, filterOperator);
            }
            else
            {
                if (GridControl != null)
                {
                    return GridControl.InternalFilterHelper.CanCellPassFilter(cell, filterOperand, filterOperator);
                }
                else
                {
                    IDataCell data = cell.Data;
                    return data != null && FilterHelper.CanPassFilter(data.Value, filterOperand, filterOperator);
                }
            }
        }

        /// <summary>
        /// This method is invoked when a row is queried by <see cref="GridControl"/> to diplay data.
        /// </summary>
        /// <param name="row">The queried <see cref="DataRow"/>.</param>
        /// <remarks>This method is particularly useful to fetch data from native data source on demand. If the row contains null data, <see cref="OnCellValueQueried"/> will invoked automatically.</remarks>
        protected internal virtual void OnRowValuesQueried(DataRow row)
        {
        }

        /// <summary>
        /// Performs the process when a column's visibility is changed. The internal code of <see cref="GridControl"/> will invoke this method when neccesary. 
        /// </summary>
        protected internal virtual void OnColumnsVisibilityChanged()
        {
            if (GridControl != null)
            {
                GridControl.OnDataSourceColumnsVisibilityChanged();
            }
        }

        /// <summary>
        /// Handles the event that a cell value in a <see cref="DataRow"/> is queried at run-time.
        /// </summary>
        /// <param name="row">The specific <see cref="DataRow"/>.</param>
        /// <param name="column">The specific <see cref="DataColumn"/>.</param>
        /// <returns>A <see cref="IDataCell"/> instance, or <see langword="null"/> if given <paramref name="row"/> or <paramref name="column"/> is not supported by the <see cref="DataTable"/>.</returns>
        protected internal virtual IDataCell OnCellValueQueried(DataRow row, DataColumn column)
        {
            return null;
        }

        /// <summary>
        /// Performs the process when a cell value is changed, either by calling <see cref="IDataCell.Value"/> or by end-user's action.
        /// </summary>
        /// <param name="cell">The cell whose value changed.</param>
        /// <param name="oldValue">The old value of the cell.</param>
        /// <param name="newValue">The new value of the cell.</param>
        /// <remarks>
        /// Different from the other OnXXX methods which are controlled by the data table's bound <see cref="GridControl"/> and will not be invoked if the grid control is not loaded, 
        /// The invocation of this method does not depend on the native grid control.
        /// </remarks>
        protected internal virtual void OnCellValueChanged(IDataCell cell, object oldValue, object newValue)
        {
            if (cell.Column != null)
            {
                // A changed value can change which operands exist, so the column's available
                // operands are reset.
                cell.Column.Filter.ResetAvailableOperands();
            }
        }

        /// <summary>
        /// Performs the process when a cell value is changed, either by calling <see cref="IDataCell.Value"/> or by end-user's action.
        /// </summary>
        /// <param name="cell">The cell whose value changed.</param>
        /// <param name="oldUnits">The old value of the cell.</param>
        /// <param name="newUnits">The new value of the cell.</param>
        protected internal virtual void OnCellUnitsChanged(IDataCell cell, string oldUnits, string newUnits)
        {
        }

        /// <summary>
        /// Performs the necessary actions when a cell's item source is queried by the <see cref="DataGrid"/> control just before using it.
        /// </summary>
        /// <param name="cell">The specific <see cref="IDataCell"/>.</param>
        /// <remarks>This method is useful if the <see cref="IDataCell"/>'s <see cref="IDataCell.ItemsSource"/> property should be determined at run-time.</remarks>
        protected internal virtual void OnCellItemsSourceQueried(IDataCell cell)
        {
            if (cell == null)
            {
                return;
            }

            // An items source that is already loaded is kept. The column's source serves only as a
            // fallback.
            if (cell.IsItemsSourceLoaded)
            {
                return;
            }

            if (cell.Column != null && cell.Column.CellsItemsSource != null)
            {
                cell.ItemsSource = cell.Column.CellsItemsSource;
            }
        }

        /// <summary>
        /// Performs the necessary actions when the end user attempted to clear a cell's content(by pressing DELETE), before user leaving the editing phase.
        /// </summary>
        /// <param name="cell">The <see cref="IDataCell"/> whose content is cleared.</param>
        /// <param name="defaultValue">The value used to cover the cell's old value.</param>
        /// <returns><see langword="true"/> If the cell is cleared and the event is handled; otherwise <see langword="false"/>.</returns>
        protected internal virtual bool OnCellValueCleared(IDataCell cell, object defaultValue)
        {
            // The base always accepts the clear and returns true.
            cell.Value = defaultValue;
            return true;
        }

        #endregion

        /// <summary>
        /// Filtering function.
        /// </summary>
        public Func<DataCellInfo,string, DataColumnFilterOperator, bool> FilterFunction { get; set; }

        /// <summary>
        /// Performs the validation when the end user brings changes to the cell's content.
        /// </summary>
        /// <param name="cell">The <see cref="IDataCell"/> that is exiting editing phase.</param>
        /// <param name="val">The value to be set to the cell.</param>
        /// <returns><see langword="true"/> If the validation succeeded; otherwise <see langword="false"/>, keeping the cell in editing phase.</returns>
        public bool DoOuterValidation(IDataCell cell, object val)
        {
            // With no grid bound, every value passes.
            return GridControl == null || GridControl.DoOuterValidation(cell, val);
        }

        /// <summary>
        /// The filtered columns is the order for which column gets filtered.
        /// </summary>
        public List<DataColumn> FilteredColumn
        {
            get
            {
                return _filteredColumns;
            }
            set
            {
                _filteredColumns = value;
            }
        }

        /// <summary>
        /// Columns in the order their filters were first set. Each column appears at most once.
        /// </summary>
        private List<DataColumn> _filteredColumns = new List<DataColumn>();

        /// <summary>
        /// Determines the presense of a column filtered record.
        /// </summary>
        /// <param name="column"> The DataColumn for which we inquire the presence of a filter definition.</param>
        /// <param name="operand">The operand for which we inquire a filter. Empty to clear</param>
        public void OrderFilterOperand(DataColumn column, string operand)
        {
            // A blank or whitespace-only operand removes the column. A non-blank one appends the
            // column only if it is absent, so changing an existing filter keeps its original
            // position.
            if (string.IsNullOrWhiteSpace(operand))
            {
                // empty filter, remove the column from the list if exist
                if (FilteredColumn.Contains(column))
                {
                    FilteredColumn.Remove(column);
                }
            }
            else
            {
                // When adding the DataColumn, we make sure it is unique.
                if (!FilteredColumn.Contains(column))
                {
                    FilteredColumn.Add(column);
                }
            }
        }

        /// <inheritdoc />
        public virtual int Count()
        {
            // The base table reports no records; overrides supply them.
            return 0;
        }

        /// <inheritdoc />
        public virtual IList<object> GetRange(int startIndex, int count)
        {
            return new List<object>();
        }

        /// <summary>
        /// Returns the entire business object in case of needing to retrieve non-visible columns 
        /// when using BindingDataTable with an IList XXXDataItem as the ItemSource.
        /// </summary>
        /// <param name="row"> The target dataRow containing the data item.</param>
        public virtual object GetDataItem(DataRow row)
        {
            return null;
        }

        /// <summary>
        /// Returns the list of business objects which correspond to the filtered rows.
        /// </summary>
        public virtual List<object> GetFilterDataItem()
        {
            var list = new List<object>();

            if (GridControl != null)
            {
                // Only BindingDataRow rows carry a data item, and other rows are skipped. With no
                // grid bound the list is empty.
                foreach (DataRow row in GridControl.GetFilteredRows())
                {
                    var bindingRow = row as BindingDataRow;
                    if (bindingRow != null)
                    {
                        list.Add(bindingRow.DataItem);
                    }
                }
                    
            }
            return list;
        }
    }
}

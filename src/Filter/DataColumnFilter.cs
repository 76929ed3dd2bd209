/*
 * Holds the filter state for one data column as dependency properties: an operator, an operand
 * string, a visibility, and lazily built lists of available operators and operands. Changing the
 * operator or operand runs NotifyFilterChanged. When a column and owner grid exist and no lock is
 * set, it reorders operands, refilters the data source and clears every cached operand list.
 * Callers that change the operator and operand together wrap the changes in
 * SuppressFilterChangeNotification and FreeFilterChangeNotification so only one refresh happens.
 * Operators are built the first time the filter becomes visible, with the owning grid allowed to
 * edit them through FilterOperatorsQueried.
 */
namespace BelneLia.TorroRex.GridControls.Filter
{
    using System.Windows;

    public class DataColumnFilter : NotifiableObjectBase
    {
        // This field denotes whether to suppress notification via NotifyFilterChanged method.
        // When SelectedOperator and SelectedOperand change at the same time, we want to changes
        // notifies at once, so as to avoid double refresh.
        private bool _suppressNotification;

        /// <summary>
        /// Set once in the constructor and never null. Every lookup of the target grid column and
        /// owner goes through it.
        /// </summary>
        public DataColumn Column { get; private set; }

        public DataColumnFilterOperator SelectedOperator
        {
            get { return (DataColumnFilterOperator)this.GetValue(SelectedOperatorProperty); }
            set { this.SetValue(SelectedOperatorProperty, value); }
        }

        /// <summary>
        /// Defaults to Equal. WPF calls the callback only when the value actually changes, so
        /// setting Equal again triggers no refresh.
        /// </summary>
        public static readonly DependencyProperty SelectedOperatorProperty =
            DependencyProperty.Register("SelectedOperator", typeof(DataColumnFilterOperator), typeof(DataColumnFilter), new PropertyMetadata(DataColumnFilterOperator.Equal, OnSelectedOperatorPropertyChanged));

        /// <summary>
        /// The key is private, so only this class can assign AvailableOperators, and only inside
        /// OnVisibilityChanged.
        /// </summary>
        private static readonly DependencyPropertyKey AvailableOperatorsPropertyKey =
            DependencyProperty.RegisterReadOnly("AvailableOperators", typeof(System.Collections.Generic.IEnumerable<DataColumnFilterOperator>), typeof(DataColumnFilter), new PropertyMetadata());

        public static readonly DependencyProperty AvailableOperatorsProperty = AvailableOperatorsPropertyKey.DependencyProperty;

        public System.Collections.Generic.IEnumerable<DataColumnFilterOperator> AvailableOperators
        {
            get { return (System.Collections.Generic.IEnumerable<DataColumnFilterOperator>)GetValue(AvailableOperatorsProperty); }
            private set { SetValue(AvailableOperatorsPropertyKey, value); }
        }

        /// <summary>
        /// No default is given, so the operand starts null. Setting the same string again does not
        /// fire the callback.
        /// </summary>
        public static readonly DependencyProperty SelectedOperandProperty =
            DependencyProperty.Register("SelectedOperand", typeof(string), typeof(DataColumnFilter), new PropertyMetadata(OnSelectedOperandPropertyChanged));

        public string SelectedOperand
        {
            get { return (string)this.GetValue(SelectedOperandProperty); }
            set { this.SetValue(SelectedOperandProperty, value); }
        }

        /// <summary>
        /// Read-only for outsiders. UpdateAvailableOperands fills it and ResetAvailableOperands
        /// clears it.
        /// </summary>
        private static readonly DependencyPropertyKey AvailableOperandsPropertyKey =
            DependencyProperty.RegisterReadOnly("AvailableOperands", typeof(System.Collections.Generic.IEnumerable<string>), typeof(DataColumnFilter), new PropertyMetadata());

        public static readonly DependencyProperty AvailableOperandsProperty = AvailableOperandsPropertyKey.DependencyProperty;

        public System.Collections.Generic.IEnumerable<string> AvailableOperands
        {
            get { return (System.Collections.Generic.IEnumerable<string>)GetValue(AvailableOperandsProperty); }
            private set { SetValue(AvailableOperandsPropertyKey, value); }
        }

        /// <summary>
        /// Starts Collapsed, so the first switch to Visible runs OnVisibilityChanged and builds the
        /// operator list.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(DataColumnFilter), new PropertyMetadata(Visibility.Collapsed, OnVisibilityPropertyChanged));

        public Visibility Visibility
        {
            get { return (Visibility)this.GetValue(VisibilityProperty); }
            set { this.SetValue(VisibilityProperty, value); }
        }

        public DataColumnFilter(DataColumn column)
        {
            if (column == null)
                throw new System.ArgumentNullException("column");

            this.Column = column;
        }

        /// <summary>
        /// Converts the operand text to the column's DefaultDataType through
        /// DataColumn.ConvertStringToObject on every read. Nothing is cached.
        /// </summary>
        public object ResolvedValidSelectedOperand
        {
            get { return DataColumn.ConvertStringToObject(this.SelectedOperand, this.Column.DefaultDataType); }
        }

        /// <summary>
        /// Fills the operand cache only while it is empty, and only when the column has a target
        /// grid column whose owner grid exists. Otherwise it stays null. Calling it again after a
        /// fill is a no-op until ResetAvailableOperands clears the cache.
        /// </summary>
        public void UpdateAvailableOperands()
        {
            if (this.AvailableOperands == null)
            {
                GridControl gridControl;
                GridControlColumn targetGridColumn = this.Column.TargetGridColumn;
                if (targetGridColumn != null && (gridControl = targetGridColumn.GridControlOwner) != null)
                    this.AvailableOperands = gridControl.InternalFilterHelper.GetColumnFilterOperands(this.Column);
            }
        }

        /// <summary>
        /// Clearing the cache makes the next UpdateAvailableOperands ask the grid's filter helper
        /// again.
        /// </summary>
        public void ResetAvailableOperands()
        {
            if (this.AvailableOperands != null)
                this.AvailableOperands = null;
        }

        /// <summary>
        /// Blocks NotifyFilterChanged until FreeFilterChangeNotification runs. Calls are not
        /// counted, so one free undoes any number of suppress calls.
        /// </summary>
        public void SuppressFilterChangeNotification()
        {
            this._suppressNotification = true;
        }

        public void FreeFilterChangeNotification(bool notifyChange)
        {
            // The flag must be cleared before notifying. Otherwise NotifyFilterChanged would
            // return at its first check and the batched change would never be applied.
            this._suppressNotification = false;
            if (notifyChange)
                this.NotifyFilterChanged();
        }

        /// <summary>
        /// Applies the filter to the owning grid's data source. It returns early when notifications
        /// are suppressed, when there is no target column or owner, when the grid's filter helper
        /// holds its update lock, or when there is no data source. The order is fixed: first the
        /// operand is ordered, then the data source is told filtering changed, then the operand
        /// caches are cleared.
        /// </summary>
        private void NotifyFilterChanged()
        {
            if (this._suppressNotification)
                return;

            GridControlColumn targetGridColumn = this.Column.TargetGridColumn;

            if (targetGridColumn == null || targetGridColumn.GridControlOwner == null)
                return;

            GridControl gridControl = targetGridColumn.GridControlOwner;
            if (gridControl.InternalFilterHelper.IsFilterChangedUpdateLocked)
                return;

            if (gridControl.DataSource == null)
                return;

            gridControl.DataSource.OrderFilterOperand(this.Column, this.SelectedOperand);
            gridControl.DataSource.OnFilteringChanged();
            // Cached operand lists are reset after filtering, so each one is built again on its
            // next use.
            gridControl.ResetAvailableOperands();
        }

        private void OnSelectedOperatorChanged(DataColumnFilterOperator oldValue, DataColumnFilterOperator newValue)
        {
            this.NotifyFilterChanged();
        }

        private void OnSelectedOperandChanged(string oldValue, string newValue)
        {
            // Redraws the header before any refiltering, so it reflects the new operand even when
            // notification is suppressed.
            if (this.Column.HeaderControl != null)
                this.Column.HeaderControl.InvalidateVisual();

            this.NotifyFilterChanged();
        }

        /// <summary>
        /// Builds AvailableOperators only the first time the filter becomes visible. Later shows
        /// find it non-null and keep the same list. With no target grid column it uses the default
        /// operators. Otherwise it raises FilterOperatorsQueried on the owner grid and stores the
        /// list the handlers leave behind.
        /// </summary>
        private void OnVisibilityChanged(Visibility oldValue, Visibility newValue)
        {
            if (newValue == Visibility.Visible && this.AvailableOperators == null)
            {
                System.Collections.Generic.IEnumerable<DataColumnFilterOperator> defaultFilterOperators = Internal.FilterHelper.GetDefaultFilterOperators(this.Column);

                GridControlColumn targetGridColumn = this.Column.TargetGridColumn;

                if (targetGridColumn == null)
                {
                    this.AvailableOperators = defaultFilterOperators;
                }
                else
                {
                    // The args copy the default operators into a new list, and handlers add to or
                    // remove from that copy.
                    var args = new EventArgs.FilterOperatorsQueriedEventArgs(this.Column, defaultFilterOperators, GridControl.FilterOperatorsQueriedEvent, this.Column.TargetGridColumn.GridControlOwner);
                    targetGridColumn.GridControlOwner.OnFilterOperatorsQueried(args);
                    AvailableOperators = args.Operators;
                }
            }

            // Runs on every visibility change, hiding included, so the header template always
            // picks up the new state.
            this.Column.InvalidateHeaderControlTemplate();
        }

        /// <summary>
        /// Static WPF callback that forwards to the instance handler. The same pattern is used for
        /// the operand and visibility callbacks.
        /// </summary>
        private static void OnSelectedOperatorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DataColumnFilter).OnSelectedOperatorChanged((DataColumnFilterOperator)e.OldValue, (DataColumnFilterOperator)e.NewValue);
        }

        private static void OnSelectedOperandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DataColumnFilter).OnSelectedOperandChanged((string)e.OldValue, (string)e.NewValue);
        }

        private static void OnVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DataColumnFilter).OnVisibilityChanged((Visibility)e.OldValue, (Visibility)e.NewValue);
        }
    }
}

/*
 * Hosts a templated WPF DataGrid and drives it from the DataTable assigned to DataSource. Setting
 * that property links the table to this grid and calls RefreshData, which rebuilds columns and
 * binds rows through EnsureDataGridItemsSource once OnApplyTemplate has found the DataGrid part.
 * Ten helper objects are created in the constructor, each holding this grid; selection, sorting,
 * filtering, freezing, scrolling, drag-and-drop and layout calls are passed to them, while this
 * class keeps the shared state and raises the routed events. Class-level command bindings gate
 * each menu command through CanExecute and the CommandExecuting event. Preview command handlers
 * answer Copy, Paste, Cut and Delete before the inner DataGrid's own bindings are asked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using BelneLia.TorroRex.GridControls.AutomationPeers;
using BelneLia.TorroRex.GridControls.EventArgs;
using BelneLia.TorroRex.GridControls.Internal;
using BelneLia.TorroRex.GridControls.Properties;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// OnApplyTemplate looks each of these named parts up with 'as', so a missing part or one of
    /// another type leaves its field null. A missing DataGrid part skips all wiring and binding,
    /// and a missing container or indicator line turns zooming and the row drop indicator into
    /// no-ops.
    /// </summary>
    [TemplatePart(Name = PART_DataGrid, Type = typeof(DataGrid))]
    [TemplatePart(Name = PART_GridContainer, Type = typeof(Grid))]
    [TemplatePart(Name = PART_ColumnFrozenLine, Type = typeof(Border))]
    [TemplatePart(Name = PART_DataDraggingLine, Type = typeof(Line))]
    public class GridControl : Control
    {
        private System.Guid ControlId = System.Guid.NewGuid();

        #region Contants

        private const string PART_DataGrid = "PART_DataGrid";
        private const string PART_GridContainer = "PART_GridContainer";
        private const string PART_ColumnFrozenLine = "PART_ColumnFrozenLine";
        private const string PART_DataDraggingLine = "PART_DataDraggingLine";

        /// <summary>
        /// Used as the DataGrid's MinRowHeight whenever real rows are bound, as its fixed RowHeight
        /// unless multiline cells are allowed, and as the value GetRowHeight reports regardless of
        /// actual row sizes.
        /// </summary>
        private const double DefaultRowHeight = 25.0;

        #endregion

        #region Fields

        /// <summary>
        /// Parsed once per instance by BrushConverter. The DataGrid receives it only in
        /// InitializeAfterLoaded, so it must be set before the inner grid first loads to have any
        /// effect.
        /// </summary>
        private System.Windows.Media.Brush _alternatingRowBackground = new System.Windows.Media.BrushConverter().ConvertFromString("#F4F9FD") as System.Windows.Media.Brush;

        #endregion

        #region Properties

        private System.Guid id = Guid.NewGuid();
        /// <summary>
        /// Null until OnApplyTemplate finds the template part, so most members below test it before
        /// use; _dataGrid is the same object exposed as a public field.
        /// </summary>
        protected internal DataGrid DataGrid
        {
            get { return _dataGrid; }
        }

        internal Border ColumnFrozenLine
        {
            get { return _columnFrozenLine; }
        }

        internal Line RowIndicatorLine
        {
            get { return _rowIndicatorLine; }
        }

        #endregion

        #region Dependency Properties

        #region TitleProperty

        public static readonly DependencyProperty TitleProperty
            = DependencyProperty.Register("Title", typeof(string), typeof(GridControl));

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        #endregion

        #region DataSourceProperty

        /// <summary>
        /// The change callback unlinks the old table from this grid, links the new one, raises
        /// DataSourceChanged, rebinds through RefreshData and then re-marks the last row.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty
            = DependencyProperty.Register("DataSource", typeof(DataTable), typeof(GridControl),
            new FrameworkPropertyMetadata(OnDataSourcePropertyChanged));

        public DataTable DataSource
        {
            get
            {
                return (DataTable)GetValue(DataSourceProperty);
            }
            set
            {

                SetValue(DataSourceProperty, value);
            }
        }

        #endregion

        #region CoverTextProperty

        /// <summary>
        /// Any non-empty text hides the inner DataGrid (Visibility.Hidden, so it keeps its layout
        /// space); null or empty shows it again.
        /// </summary>
        public static readonly DependencyProperty CoverTextProperty
            = DependencyProperty.Register("CoverText", typeof(string), typeof(GridControl),
            new FrameworkPropertyMetadata(OnCoverTextPropertyChanged));

        public string CoverText
        {
            get
            {
                return (string)GetValue(CoverTextProperty);
            }
            set
            {
                SetValue(CoverTextProperty, value);
            }
        }

        #endregion

        #region CurrentCellProperty

        /// <summary>
        /// Kept in step with DataGrid.CurrentCell in both directions: the DataGrid's
        /// CurrentCellChanged handler writes it, and its own change callback writes the DataGrid's
        /// current cell and CurrentDataRow.
        /// </summary>
        public static readonly DependencyProperty CurrentCellProperty
            = DependencyProperty.Register("CurrentCell", typeof(DataCellInfo), typeof(GridControl),
            new FrameworkPropertyMetadata(OnCurrentCellPropertyChanged));

        public DataCellInfo CurrentCell
        {
            get
            {
                return (DataCellInfo)GetValue(CurrentCellProperty);
            }
            set
            {
                SetValue(CurrentCellProperty, value);
            }
        }

        #endregion

        #region CurrentDataRowProperty

        /// <summary>
        /// Written by OnCurrentCellChanged whenever a non-empty cell becomes current; its callback
        /// moves the IsCurrent flag from the old row to the new one.
        /// </summary>
        public static readonly DependencyProperty CurrentDataRowProperty
            = DependencyProperty.Register("CurrentDataRow", typeof(DataRow), typeof(GridControl),
            new FrameworkPropertyMetadata(OnCurrentDataRowPropertyChanged));

        public DataRow CurrentDataRow
        {
            get
            {
                return (DataRow)GetValue(CurrentDataRowProperty);
            }
            set
            {
                SetValue(CurrentDataRowProperty, value);
            }
        }

        #endregion

        #region SelectionUnitProperty

        public static readonly DependencyProperty SelectionUnitProperty
            = DependencyProperty.Register("SelectionUnit", typeof(DataGridSelectionUnit), typeof(GridControl),
            new FrameworkPropertyMetadata(DataGridSelectionUnit.CellOrRowHeader));

        /// <summary>
        /// Retrieve and change system selection unit for inner gird: "System.Windows.Controls.DataGridSelectionUnit"
        /// </summary>
        public DataGridSelectionUnit SelectionUnit
        {
            get { return (DataGridSelectionUnit)GetValue(SelectionUnitProperty); }
            set { SetValue(SelectionUnitProperty, value); }
        }

        #endregion

        #region SelectionModeProperty

        public static readonly DependencyProperty SelectionModeProperty
            = DependencyProperty.Register("SelectionMode", typeof(DataGridSelectionMode), typeof(GridControl),
            new UIPropertyMetadata(DataGridSelectionMode.Extended));

        /// <summary>
        /// Retrieve and change system SelectionMode for inner gird: "System.Windows.Controls.DataGridSelectionMode"
        /// </summary>
        public DataGridSelectionMode SelectionMode
        {
            get { return (DataGridSelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        #endregion

        #region SortingModeProperty

        /// <summary>
        /// Read by the sort commands: NotAllowed disables all four of them, and
        /// AllowSingleColumnSorting makes each new sort clear the existing ones even when Ctrl is
        /// held.
        /// </summary>
        public static readonly DependencyProperty SortingModeProperty
            = DependencyProperty.Register("SortingMode", typeof(SortingMode), typeof(GridControl),
            new FrameworkPropertyMetadata(SortingMode.AllowMultipleColumnsSorting));

        public SortingMode SortingMode
        {
            get
            {
                return (SortingMode)GetValue(SortingModeProperty);
            }
            set
            {
                SetValue(SortingModeProperty, value);
            }
        }

        #endregion
        #region AllowRecordFilteringProperty

        /// <summary>
        /// Also gates FilterHeaderCommand. Changing it makes every column of the current DataSource
        /// rebuild its header template.
        /// </summary>
        public static readonly DependencyProperty AllowRecordFilteringProperty
            = DependencyProperty.Register("AllowRecordFiltering", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(true, OnAllowRecordFilteringPropertyChanged));

        public bool AllowRecordFiltering
        {
            get
            {
                return (bool)GetValue(AllowRecordFilteringProperty);
            }
            set
            {
                SetValue(AllowRecordFilteringProperty, value);
            }
        }

        #endregion

        #region AllowColumnChooserProperty

        public static readonly DependencyProperty AllowColumnChooserProperty
            = DependencyProperty.Register("AllowColumnChooser", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(true));

        public bool AllowColumnChooser
        {
            get
            {
                return (bool)GetValue(AllowColumnChooserProperty);
            }
            set
            {
                SetValue(AllowColumnChooserProperty, value);
            }
        }

        #endregion

        #region AllowColumnReorderProperty

        public static readonly DependencyProperty AllowColumnReorderProperty
            = DependencyProperty.Register("AllowColumnReorder", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(true));

        public bool AllowColumnReorder
        {
            get
            {
                return (bool)GetValue(AllowColumnReorderProperty);
            }
            set
            {
                SetValue(AllowColumnReorderProperty, value);
            }
        }

        #endregion

        #region AllowRowReorderProperty

        public static readonly DependencyProperty AllowRowReorderProperty
            = DependencyProperty.Register("AllowRowReorder", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(false));

        public bool AllowRowReorder
        {
            get
            {
                return (bool)GetValue(AllowRowReorderProperty);
            }
            set
            {
                SetValue(AllowRowReorderProperty, value);
            }
        }

        #endregion

        #region AllowSelectAllProperty

        public static readonly DependencyProperty AllowSelectAllProperty
            = DependencyProperty.Register("AllowSelectAll", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(true));

        public bool AllowSelectAll
        {
            get
            {
                return (bool)GetValue(AllowSelectAllProperty);
            }
            set
            {
                SetValue(AllowSelectAllProperty, value);
            }
        }

        #endregion

        #region AllowSelectColumnProperty

        public static readonly DependencyProperty AllowSelectColumnProperty
            = DependencyProperty.Register("AllowSelectColumn", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(true));

        public bool AllowSelectColumn
        {
            get
            {
                return (bool)GetValue(AllowSelectColumnProperty);
            }
            set
            {
                SetValue(AllowSelectColumnProperty, value);
            }
        }

        #endregion

        #region AllowSelectRowProperty

        public static readonly DependencyProperty AllowSelectRowProperty
            = DependencyProperty.Register("AllowSelectRow", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(true));

        public bool AllowSelectRow
        {
            get
            {
                return (bool)GetValue(AllowSelectRowProperty);
            }
            set
            {
                SetValue(AllowSelectRowProperty, value);
            }
        }

        #endregion

        #region AllowColumnFreezeProperty

        public static readonly DependencyProperty AllowColumnFreezeProperty
            = DependencyProperty.Register("AllowColumnFreeze", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(true));

        public bool AllowColumnFreeze
        {
            get
            {
                return (bool)GetValue(AllowColumnFreezeProperty);
            }
            set
            {
                SetValue(AllowColumnFreezeProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// A plain CLR property, not a dependency property, so it cannot be bound or styled, and it
        /// is copied to the DataGrid only once, after the inner grid's first Loaded event.
        /// </summary>
        public System.Windows.Media.Brush AlternatingRowBackground
        {
            get
            {
                return _alternatingRowBackground;
            }
            set
            {
                _alternatingRowBackground = value;
            }
        }


        #region ClipboardCopyModeProperty

        public static readonly DependencyProperty ClipboardCopyModeProperty
            = DependencyProperty.Register("ClipboardCopyMode", typeof(GridControlClipboardCopyMode), typeof(GridControl),
            new FrameworkPropertyMetadata(GridControlClipboardCopyMode.IncludeHeaderOnlyWhenColumnSelected));

        public GridControlClipboardCopyMode ClipboardCopyMode
        {
            get
            {
                return (GridControlClipboardCopyMode)GetValue(ClipboardCopyModeProperty);
            }
            set
            {
                SetValue(ClipboardCopyModeProperty, value);
            }
        }

        #endregion

        #region FilterHeaderVisibilityProperty

        /// <summary>
        /// Starts Collapsed. Each change is pushed to the Filter.Visibility of every column in
        /// DataSource; columns added later keep their own value until SyncColumnsFilterVisibility
        /// runs again.
        /// </summary>
        public static readonly DependencyProperty FilterHeaderVisibilityProperty
            = DependencyProperty.Register("FilterHeaderVisibility", typeof(Visibility), typeof(GridControl),
            new FrameworkPropertyMetadata(Visibility.Collapsed, OnFilterHeaderVisibilityPropertyChanged));

        public Visibility FilterHeaderVisibility
        {
            get
            {
                return (Visibility)GetValue(FilterHeaderVisibilityProperty);
            }
            set
            {
                SetValue(FilterHeaderVisibilityProperty, value);
            }
        }

        #endregion

        #region IsHorizontalScrollDeferredProperty

        public static readonly DependencyProperty IsHorizontalScrollDeferredProperty
            = DependencyProperty.Register("IsHorizontalScrollDeferred", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(false));

        public bool IsHorizontalScrollDeferred
        {
            get
            {
                return (bool)GetValue(IsHorizontalScrollDeferredProperty);
            }
            set
            {
                SetValue(IsHorizontalScrollDeferredProperty, value);
            }
        }

        #endregion

        #region IsVerticalScrollDeferredProperty

        public static readonly DependencyProperty IsVerticalScrollDeferredProperty
            = DependencyProperty.Register("IsVerticalScrollDeferred", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(false));

        public bool IsVerticalScrollDeferred
        {
            get
            {
                return (bool)GetValue(IsVerticalScrollDeferredProperty);
            }
            set
            {
                SetValue(IsVerticalScrollDeferredProperty, value);
            }
        }

        #endregion

        #region ZoomFactorProperty

        /// <summary>
        /// 1.0 means no transform. ApplyZoomFactor ignores zero or negative values, leaving the
        /// previous transform in place.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty
            = DependencyProperty.Register("ZoomFactor", typeof(double), typeof(GridControl),
            new FrameworkPropertyMetadata(1.0, OnZoomFactorPropertyChanged));

        public double ZoomFactor
        {
            get
            {
                return (double)GetValue(ZoomFactorProperty);
            }
            set
            {
                SetValue(ZoomFactorProperty, value);
            }
        }

        #endregion

        #region SupressSelectionChangedEventProperty

        public static readonly DependencyProperty SupressSelectionChangedEventProperty
            = DependencyProperty.Register("SupressSelectionChangedEvent", typeof(bool), typeof(GridControl));


        /// <summary>
        /// Retrieve and change whether to suppress the selection changed event of cell/row/column of DataGrid and so on
        /// </summary>
        public bool SupressSelectionChangedEvent
        {
            get { return (bool)GetValue(SupressSelectionChangedEventProperty); }
            set { SetValue(SupressSelectionChangedEventProperty, value); }
        }

        #endregion

        #region HorizontalScrollBarVisibilityProperty

        /// <summary>
        /// AddOwner reuses the ScrollViewer property's identity with an Auto default for this type,
        /// so the template can bind the inner scroll viewer to it like any own property.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty
            = ScrollViewer.HorizontalScrollBarVisibilityProperty.AddOwner(typeof(GridControl), new FrameworkPropertyMetadata(ScrollBarVisibility.Auto));

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get
            {
                return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
            }
            set
            {
                SetValue(HorizontalScrollBarVisibilityProperty, value);
            }
        }

        #endregion

        #region VerticalScrollBarVisibilityProperty

        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty
            = ScrollViewer.VerticalScrollBarVisibilityProperty.AddOwner(typeof(GridControl), new FrameworkPropertyMetadata(ScrollBarVisibility.Auto));

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get
            {
                return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            }
            set
            {
                SetValue(VerticalScrollBarVisibilityProperty, value);
            }
        }

        #endregion

        #region ShowLastRowAsNewlyAddedProperty

        /// <summary>
        /// When true, UpdateLastRow flags the table's last row as IsNewlyAdded. Toggling it,
        /// replacing DataSource or changing the row set re-runs that update.
        /// </summary>
        public static readonly DependencyProperty ShowLastRowAsNewlyAddedProperty
            = DependencyProperty.Register("ShowLastRowAsNewlyAdded", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(false, OnShowLastRowAsNewlyAddedPropertyChanged));

        public bool ShowLastRowAsNewlyAdded
        {
            get
            {
                return (bool)GetValue(ShowLastRowAsNewlyAddedProperty);
            }
            set
            {
                SetValue(ShowLastRowAsNewlyAddedProperty, value);
            }
        }

        #endregion

        #region SkipReadonlyCellsWhenNavigationProperty

        public static readonly DependencyProperty SkipReadonlyCellsWhenNavigationProperty
            = DependencyProperty.Register("SkipReadonlyCellsWhenNavigation", typeof(bool), typeof(GridControl));


        /// <summary>
        /// Retrieve and change whether to skip readonly cells when navigating
        /// </summary>
        public bool SkipReadonlyCellsWhenNavigation
        {
            get { return (bool)GetValue(SkipReadonlyCellsWhenNavigationProperty); }
            set { SetValue(SkipReadonlyCellsWhenNavigationProperty, value); }
        }

        #endregion

        #region HeadersVisibilityProperty

        public static readonly DependencyProperty HeadersVisibilityProperty
            = DependencyProperty.Register("HeadersVisibility", typeof(DataGridHeadersVisibility), typeof(GridControl),
            new FrameworkPropertyMetadata(DataGridHeadersVisibility.All));


        /// <summary>
        /// Retrieve and change system headers visibility for inner gird: "System.Windows.Controls.DataGridHeadersVisibility"
        /// </summary>
        public DataGridHeadersVisibility HeadersVisibility
        {
            get { return (DataGridHeadersVisibility)GetValue(HeadersVisibilityProperty); }
            set { SetValue(HeadersVisibilityProperty, value); }
        }


        #endregion

        #region IsMultilineAllowedInCellProperty

        /// <summary>
        /// When true, UpdateRowHeight clears the DataGrid's local RowHeight so rows size to their
        /// content; when false, rows are fixed at DefaultRowHeight.
        /// </summary>
        public static readonly DependencyProperty IsMultilineAllowedInCellProperty
            = DependencyProperty.Register("IsMultilineAllowedInCell", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(false, OnIsMultilineAllowedInCellPropertyChanged));

        public bool IsMultilineAllowedInCell
        {
            get
            {
                return (bool)GetValue(IsMultilineAllowedInCellProperty);
            }
            set
            {
                SetValue(IsMultilineAllowedInCellProperty, value);
            }
        }


        #endregion

        #endregion

        #region Public Interface

        /// <summary>
        /// If any cells inside DataGrid is selected now.
        /// </summary>
        public bool HasSelection
        {
            get { return InternalSelectionHelper.HasSelection; }
        }

        /// <summary>
        /// Get all selected rows from the grid. The result doesn't include the rows whose cells are selected.
        /// </summary>
        public IEnumerable<DataRow> SelectedRows
        {
            get { return InternalSelectionHelper.SelectedRows; }
        }

        /// <summary>
        /// Get all selected columns from grid
        /// </summary>
        public IEnumerable<DataColumn> SelectedColumns
        {
            get { return InternalSelectionHelper.SelectedColumns; }
        }

        public IEnumerable<DataCellInfo> SelectedCells
        {
            get { return InternalSelectionHelper.SelectedCells; }
        }

        public IEnumerable<DataCellInfo> OrderedSelectedCells
        {
            get { return InternalSelectionHelper.OrderedSelectedCells; }
        }

        /// <summary>
        /// Get all selected cells from grid, including those cells whose rows or columns are selected.
        /// </summary>
        public IEnumerable<DataCellInfo> TotalSelectedCells
        {
            get { return InternalSelectionHelper.TotalSelectedCells; }
        }

        public IEnumerable<DataCellInfo> TotalOrderedSelectedCells
        {
            get { return InternalSelectionHelper.TotalOrderedSelectedCells; }
        }

        /// <summary>
        /// Returns the GridControlSortingInfo instance which holds all sorting information to grid.
        /// </summary>
        public GridControlSortingInfo SortingInfo
        {
            get { return InternalSortHelper.SortingInfo; }
        }

        // Retrieve the the Size for current Datagrid Control to scrollbar
        public Size DataGridControlSize
        {
            // Width is the sum of ActualWidth over visible columns plus RowHeaderWidth plus 12;
            // height is item count times RowHeight plus 60. With three visible 100-wide columns, a
            // 20-wide row header, 10 items and RowHeight 25: width 300 + 20 + 12 = 332, height 250
            // + 60 = 310. It reads _dataGrid without a null check, so the template must already be
            // applied.
            get
            {
                Size objSize = new Size();
                double objWidth = 0;
                double objHeight = 0;

                // Compute the Control Width
                foreach (DataGridColumn objColumn in this._dataGrid.Columns)
                {
                    if (objColumn.Visibility == Visibility.Visible)
                    {
                        objWidth = objWidth + objColumn.ActualWidth;
                    }
                }
                // Reserve extra 12 Pixel for Header
                objWidth = objWidth + this._dataGrid.RowHeaderWidth + 12;

                // Compute the Control Height
                objHeight = this._dataGrid.Items.Count * this._dataGrid.RowHeight + 60; // 60 is considered in reserver

                objSize.Width = objWidth;
                objSize.Height = objHeight;

                //Return size
                return objSize;
            }
        }

        public System.Windows.Controls.DataGrid DataGridControlInstance
        {
            get
            {
                return this._dataGrid;
            }
        }

        /// <summary>
        /// Retrive the rows that grid datasource bind to. When the sorting or filtering is applied the result of this property maybe
        /// different from that in DataGridControl.DataSource.Rows.
        /// </summary>
        public IEnumerable<DataRow> BoundRows
        {
            // The DataGrid's ItemsSource may be a sorted or filtered sequence rather than
            // DataSource.Rows. The result is null when the placeholder
            // FakeRowsForHorizontalScrollBar is bound, i.e. the table has no rows. Before the
            // template is applied it falls back to DataSource.Rows. An ItemsSource that is not an
            // IEnumerable<DataRow> also gives null through the 'as' cast.
            get
            {
                if (this.DataSource != null)
                {
                    if (this.DataGrid != null)
                    {
                        if (this.DataGrid.ItemsSource != this.DataSource.FakeRowsForHorizontalScrollBar)
                        {
                            return this.DataGrid.ItemsSource as IEnumerable<DataRow>;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return this.DataSource.Rows;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public IEnumerable<DataRow> ViewportRows
        {
            // Offset and viewport height are truncated to int and used as item counts. For
            // example, offset 40.0 and viewport 20.7 with 50 bound rows give skip 40 and take
            // min(20, 10) = 10. Null comes back when the template or scroll viewer is missing,
            // when BoundRows is null, or when nothing is left to take. rows.Count() walks the
            // whole sequence on each call.
            get
            {
                if (this.DataGrid != null && this.DataGrid.ItemsSource != null
                    && this.InternalScrollHelper.ScrollViewer != null)
                {
                    IEnumerable<DataRow> rows = this.BoundRows;
                    if (rows != null)
                    {
                        int skipCount = (int)this.InternalScrollHelper.ScrollViewer.VerticalOffset;
                        int takeCount = Math.Min((int)this.InternalScrollHelper.ScrollViewer.ViewportHeight,
                            rows.Count() - skipCount);

                        if (takeCount > 0)
                        {
                            return rows.Skip(skipCount).Take(takeCount);
                        }
                    }
                }

                return null;
            }
        }

        #endregion

        #region Events

        public event EventHandler<DefaultContextMenuEventArgs> DefaultContextMenuOpening
        {
            add { AddHandler(DefaultContextMenuOpeningEvent, value); }
            remove { RemoveHandler(DefaultContextMenuOpeningEvent, value); }
        }

        public event EventHandler<CommandExecutingEventArgs> CommandExecuting
        {
            add { AddHandler(CommandExecutingEvent, value); }
            remove { RemoveHandler(CommandExecutingEvent, value); }
        }

        /// <summary>
        /// Raised through OnDefaultContextMenuOpening, which the default context menu path can call
        /// so handlers may alter or suppress the built-in menu; it bubbles like most events here.
        /// </summary>
        public static readonly RoutedEvent DefaultContextMenuOpeningEvent
            = EventManager.RegisterRoutedEvent("DefaultContextMenuOpening", RoutingStrategy.Bubble,
            typeof(EventHandler<DefaultContextMenuEventArgs>), typeof(GridControl));

        public static readonly RoutedEvent CommandExecutingEvent
            = EventManager.RegisterRoutedEvent("CommandExecuting", RoutingStrategy.Bubble,
            typeof(EventHandler<CommandExecutingEventArgs>), typeof(GridControl));

        public static readonly RoutedEvent SelectionChangedEvent
            = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(GridControl));

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public static readonly RoutedEvent CellControlEditModeChangedEvent
            = EventManager.RegisterRoutedEvent("CellControlEditModeChanged", RoutingStrategy.Bubble,
            typeof(EventHandler<GridControlCellEventArgs>), typeof(GridControl));

        public event EventHandler<GridControlCellEventArgs> CellControlEditModeChanged
        {
            add { AddHandler(CellControlEditModeChangedEvent, value); }
            remove { RemoveHandler(CellControlEditModeChangedEvent, value); }
        }



        public static readonly RoutedEvent DataCopyingEvent
            = EventManager.RegisterRoutedEvent("DataCopying", RoutingStrategy.Bubble,
            typeof(EventHandler<GridControlCopyEventArgs>), typeof(GridControl));

        public event EventHandler<GridControlCopyEventArgs> DataCopying
        {
            add { AddHandler(DataCopyingEvent, value); }
            remove { RemoveHandler(DataCopyingEvent, value); }
        }


        public static readonly RoutedEvent DataDeletingEvent
            = EventManager.RegisterRoutedEvent("DataDeleting", RoutingStrategy.Bubble,
            typeof(EventHandler<GridControlDeleteEventArgs>), typeof(GridControl));

        public event EventHandler<GridControlDeleteEventArgs> DataDeleting
        {
            add { AddHandler(DataDeletingEvent, value); }
            remove { RemoveHandler(DataDeletingEvent, value); }
        }


        public static readonly RoutedEvent DataPastingEvent
            = EventManager.RegisterRoutedEvent("DataPasting", RoutingStrategy.Bubble,
            typeof(EventHandler<GridControlPastingEventArgs>), typeof(GridControl));

        public event EventHandler<GridControlPastingEventArgs> DataPasting
        {
            add { AddHandler(DataPastingEvent, value); }
            remove { RemoveHandler(DataPastingEvent, value); }
        }

        public static readonly RoutedEvent DataPasteCompleteEvent
            = EventManager.RegisterRoutedEvent("DataPasteCompleted", RoutingStrategy.Bubble,
            typeof(EventHandler<GridControlPasteCompletedEventArgs>), typeof(GridControl));

        public event EventHandler<GridControlPasteCompletedEventArgs> DataPasteCompleted
        {
            add { AddHandler(DataPasteCompleteEvent, value); }
            remove { RemoveHandler(DataPasteCompleteEvent, value); }
        }


        public static readonly RoutedEvent DataDraggingEvent
            = EventManager.RegisterRoutedEvent("DataDragging", RoutingStrategy.Bubble,
            typeof(EventHandler<GridControlDataDraggingEventArgs>), typeof(GridControl));

        public event EventHandler<GridControlDataDraggingEventArgs> DataDragging
        {
            add { AddHandler(DataDraggingEvent, value); }
            remove { RemoveHandler(DataDraggingEvent, value); }
        }


        public static readonly RoutedEvent ScrollChangedEvent
            = EventManager.RegisterRoutedEvent("ScrollChanged", RoutingStrategy.Bubble,
            typeof(EventHandler<GridControlScrollChangedEventArgs>), typeof(GridControl));

        public event EventHandler<GridControlScrollChangedEventArgs> ScrollChanged
        {
            add { AddHandler(ScrollChangedEvent, value); }
            remove { RemoveHandler(ScrollChangedEvent, value); }
        }


        public static readonly RoutedEvent FilterOperatorsQueriedEvent
            = EventManager.RegisterRoutedEvent("FilterOperatorsQueried", RoutingStrategy.Bubble,
            typeof(EventHandler<FilterOperatorsQueriedEventArgs>), typeof(GridControl));

        public event EventHandler<FilterOperatorsQueriedEventArgs> FilterOperatorsQueried
        {
            add { AddHandler(FilterOperatorsQueriedEvent, value); }
            remove { RemoveHandler(FilterOperatorsQueriedEvent, value); }
        }


        /// <summary>
        /// Direct routing: only handlers attached to this grid itself see CanPasteChecking, and it
        /// is raised from CanPasteData each time WPF re-queries Paste's CanExecute.
        /// </summary>
        public static readonly RoutedEvent CanPasteCheckingEvent
            = EventManager.RegisterRoutedEvent("CanPasteChecking", RoutingStrategy.Direct,
            typeof(EventHandler<GridControlCanPasteEventArgs>), typeof(GridControl));

        public event EventHandler<GridControlCanPasteEventArgs> CanPasteChecking
        {
            add { AddHandler(CanPasteCheckingEvent, value); }
            remove { RemoveHandler(CanPasteCheckingEvent, value); }
        }


        public static readonly RoutedEvent CanCutCheckingEvent
            = EventManager.RegisterRoutedEvent("CanCutChecking", RoutingStrategy.Direct,
            typeof(EventHandler<GridControlCanCutEventArgs>), typeof(GridControl));

        public event EventHandler<GridControlCanCutEventArgs> CanCutChecking
        {
            add { AddHandler(CanCutCheckingEvent, value); }
            remove { RemoveHandler(CanCutCheckingEvent, value); }
        }

        public static readonly RoutedEvent CellPopupOpeningEvent
            = EventManager.RegisterRoutedEvent("CellPopupOpening", RoutingStrategy.Bubble,
            typeof(EventHandler<GridControlCellPopupEventArgs>), typeof(GridControl));

        public event EventHandler<GridControlCellPopupEventArgs> CellPopupOpening
        {
            add { AddHandler(CellPopupOpeningEvent, value); }
            remove { RemoveHandler(CellPopupOpeningEvent, value); }
        }

        /// <summary>
        /// A plain CLR event, not routed; DoOuterValidation raises it synchronously and returns
        /// whatever Result the handlers leave.
        /// </summary>
        public event EventHandler<CellValueValidateEventArgs> GridCellValidation;



        /// <summary>
        /// Raised synchronously by BeingBatchCellDataUpdate and EndBatchCellDataUpdate, with no
        /// nesting count, so callers must pair the calls themselves.
        /// </summary>
        public event EventHandler BatchCellDataUpdateStarted;
        public event EventHandler BarchCellDataUpdateEnded;

        public static readonly RoutedEvent ColumnDragCompletedEvent
            = EventManager.RegisterRoutedEvent("ColumnDragCompleted", RoutingStrategy.Bubble,
            typeof(EventHandler<ColumnDragCompletedEventArgs>), typeof(GridControl));

        public event EventHandler<ColumnDragCompletedEventArgs> ColumnDragCompleted
        {
            add { AddHandler(ColumnDragCompletedEvent, value); }
            remove { RemoveHandler(ColumnDragCompletedEvent, value); }
        }

        public static readonly RoutedEvent ColumnDraggingEvent
            = EventManager.RegisterRoutedEvent("ColumnDragging", RoutingStrategy.Bubble,
            typeof(EventHandler<ColumnDraggingEventArgs>), typeof(GridControl));

        public event EventHandler<ColumnDraggingEventArgs> ColumnDragging
        {
            add { AddHandler(ColumnDraggingEvent, value); }
            remove { RemoveHandler(ColumnDraggingEvent, value); }
        }

        /// <summary>
        /// Registered but not raised through the element tree: TryCellPaste only uses it to build
        /// CellPastingEventArgs and fires the plain CLR CellPasting event instead.
        /// </summary>
        public static readonly RoutedEvent CellPastingEvent
            = EventManager.RegisterRoutedEvent("CellPasting", RoutingStrategy.Bubble,
                typeof(EventHandler<CellPastingEventArgs>), typeof(GridControl));

        public static readonly RoutedEvent DataSourceChangedEvent
            = EventManager.RegisterRoutedEvent("DataSourceChanged", RoutingStrategy.Bubble,
            typeof(EventHandler<DataSourceChangedEventArgs>), typeof(GridControl));

        public event EventHandler<DataSourceChangedEventArgs> DataSourceChanged
        {
            add { AddHandler(DataSourceChangedEvent, value); }
            remove { RemoveHandler(DataSourceChangedEvent, value); }
        }

        #endregion

        #region RountedCommands

        /// <summary>
        /// Menu texts come from the resource file when the type initializes. ClearCellFilterCommand
        /// and ClearAllFiltersCommand below are plain RoutedCommands with no display text.
        /// </summary>
        public static readonly RoutedUICommand SelectAllCommand
            = new RoutedUICommand(Properties.Resources.GridControl_ContextMenu_SelectAll, "SelectAll", typeof(GridControl));

        public static readonly RoutedUICommand SelectColumnCommand
            = new RoutedUICommand(Properties.Resources.GridControl_ContextMenu_SelectColumn, "SelectColumn", typeof(GridControl));

        public static readonly RoutedUICommand SelectRowCommand
            = new RoutedUICommand(Properties.Resources.GridControl_ContextMenu_SelectRow, "SelectRow", typeof(GridControl));

        public static readonly RoutedUICommand DisplayColumnChooserCommand
            = new RoutedUICommand(Properties.Resources.GridControl_ContextMenu_ChooseColumn, "DisplayColumnChooser", typeof(GridControl));

        public static readonly RoutedUICommand SortAscendingCommand
            = new RoutedUICommand(Properties.Resources.GridControl_ContextMenu_SortAscending, "SortAscending", typeof(GridControl));

        public static readonly RoutedUICommand SortDescendingCommand
            = new RoutedUICommand(Properties.Resources.GridControl_ContextMenu_SortDescending, "SortDescending", typeof(GridControl));

        public static readonly RoutedUICommand RemoveSortingCommand
            = new RoutedUICommand(Properties.Resources.GridControl_ContextMenu_RemoveSorting, "RemoveSorting", typeof(GridControl));

        public static readonly RoutedUICommand ClearSortingsCommand
            = new RoutedUICommand(Properties.Resources.GridControl_ContextMenu_ClearSortings, "ClearSortings", typeof(GridControl));

        public static readonly RoutedUICommand FreezeColumnCommand
            = new RoutedUICommand(Properties.Resources.GridControl_ContextMenu_FreezeColumn, "FreezeColumn", typeof(GridControl));

        public static readonly RoutedUICommand UnfreezeColumnCommand
            = new RoutedUICommand(Properties.Resources.GridControl_ContextMenu_UnfreezeColumn, "UnfreezeColumn", typeof(GridControl));

        public static readonly RoutedUICommand FilterHeaderCommand
            = new RoutedUICommand(Properties.Resources.GridControl_ContextMenu_ShowRecordFilterLine, "FilterHeader", typeof(GridControl));

        public static readonly RoutedCommand ClearCellFilterCommand
            = new RoutedCommand("ClearCellFilter", typeof(GridControl));

        public static readonly RoutedCommand ClearAllFiltersCommand
            = new RoutedCommand("ClearAllFilters", typeof(GridControl));

        #endregion

        /// <summary>
        /// Runs once per process. It points the default style key at this type so the theme style
        /// for GridControl applies, turns off IsTabStop so Tab skips the outer control, and
        /// registers class-wide command and input bindings shared by every instance.
        /// </summary>
        static GridControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(GridControl), new FrameworkPropertyMetadata(typeof(GridControl)));
            IsTabStopProperty.OverrideMetadata(typeof(GridControl),
                new FrameworkPropertyMetadata(false));

            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(SelectAllCommand, SelectAllCommand_Executed, SelectAllCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(SelectColumnCommand, SelectColumnCommand_Executed, SelectColumnCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(SelectRowCommand, SelectRowCommand_Executed, SelectRowCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(DisplayColumnChooserCommand, DisplayColumnChooserCommand_Executed, DisplayColumnChooserCommand_CanExecute));

            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(SortAscendingCommand, SortAscendingCommand_Executed, SortAscendingCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(SortDescendingCommand, SortDescendingCommand_Executed, SortDescendingCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(RemoveSortingCommand, RemoveSortingCommand_Executed, RemoveSortingCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(ClearSortingsCommand, ClearSortingsCommand_Executed, ClearSortingsCommand_CanExecute));

            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(FreezeColumnCommand, FreezeColumnCommand_Executed, FreezeColumnCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(UnfreezeColumnCommand, UnfreezeColumnCommand_Executed, UnfreezeColumnCommand_CanExecute));

            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(FilterHeaderCommand, FilterHeaderCommand_Executed, FilterHeaderCommand_CanExecute));

            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(ClearCellFilterCommand, ClearCellFilterCommand_Executed, ClearCellFilterCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(GridControl),
                new CommandBinding(ClearAllFiltersCommand, ClearAllFiltersCommand_Executed, ClearAllFiltersCommand_CanExecute));

            CommandManager.RegisterClassInputBinding(typeof(GridControl),
                new InputBinding(SelectAllCommand, new KeyGesture(Key.A, ModifierKeys.Control)));

            // These set Text on WPF's shared static ApplicationCommands, so the new labels appear
            // on every Copy and Paste menu item in the process, not only this grid's.
            ApplicationCommands.Copy.Text = Properties.Resources.GridControl_ContextMenu_Copy;
            ApplicationCommands.Paste.Text = Properties.Resources.GridControl_ContextMenu_Paste;

            // Class input bindings map the usual keys to the application commands; the instance
            // preview handlers then decide whether the grid takes each command.
            CommandManager.RegisterClassInputBinding(typeof(GridControl),
                new InputBinding(ApplicationCommands.Cut, new KeyGesture(Key.X, ModifierKeys.Control)));
            CommandManager.RegisterClassInputBinding(typeof(GridControl),
                new InputBinding(ApplicationCommands.Copy, new KeyGesture(Key.C, ModifierKeys.Control)));
            CommandManager.RegisterClassInputBinding(typeof(GridControl),
                new InputBinding(ApplicationCommands.Paste, new KeyGesture(Key.V, ModifierKeys.Control)));
            CommandManager.RegisterClassInputBinding(typeof(GridControl),
                new InputBinding(ApplicationCommands.Delete, new KeyGesture(Key.Delete)));
            CommandManager.RegisterClassInputBinding(typeof(GridControl),
                new InputBinding(ApplicationCommands.Undo, new KeyGesture(Key.Z, ModifierKeys.Control)));

        }

        /// <summary>
        /// Every helper receives this grid before any template exists, so helper constructors must
        /// not touch the DataGrid part; the helper fields are readonly and live as long as the
        /// control.
        /// </summary>
        public GridControl()
        {
            TimingDebugger.RegisterTimingReportKey(this);
            TimingDebugger.Reset();
            TimingDebugger.BeingTimingBlock("GridControl.Construction");

            InternalScrollHelper = new ScrollHelper(this);
            InternalSortHelper = new SortingHelper(this);
            InternalSelectionHelper = new SelectionHelper(this);
            InternalFreezingHelper = new FreezingHelper(this);
            InternalFilterHelper = new FilterHelper(this);
            InternalCellValueHelper = new CellValueHelper(this);
            InternalDragAndDropHelper = new DragAndDropHelper(this);
            InternalHeaderColumnSpanHelper = new HeaderColumnSpanHelper(this);
            InternalColumnVirtualizationHelper = new ColumnVirtualizationHelper(this);
            InternalLayoutPersistenceHelper = new LayoutPersistenceHelper(this);

            // Attached per instance, not per class, so they run in the tunnelling phase for
            // commands routed through this grid, before any binding on the inner DataGrid.
            CommandManager.AddPreviewCanExecuteHandler(this, CommandManager_PreviewCanExecute);
            CommandManager.AddPreviewExecutedHandler(this, CommandManager_PreviewExecuted);

            TimingDebugger.EndTimingBlock();

        }

        /// <summary>
        /// This runs in the preview (tunnelling) phase, so the grid answers CanExecute for Copy,
        /// Paste and Cut and marks it handled before the inner DataGrid's own command bindings are
        /// asked. Delete is answered the same way while keyboard focus is on a grid element, since
        /// the DataGrid's own answer (it deletes no rows) would swallow the Delete key. Undo is not
        /// answered here and follows normal routing.
        /// </summary>
        private void CommandManager_PreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy)
            {
                e.CanExecute = GridClipboardHelper.CanCopy(this);
                e.Handled = true;
            }
            else if (e.Command == ApplicationCommands.Paste)
            {
                e.CanExecute = CanPasteData();
                e.Handled = true;
            }
            else if (e.Command == ApplicationCommands.Cut)
            {
                e.CanExecute = CanCutData();
                e.Handled = true;
            }
            else if (e.Command == ApplicationCommands.Delete && IsGridElement(Keyboard.FocusedElement))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private void CommandManager_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy runs when the focused element is a grid element or the GridControl itself.
            // Handlers first see DataCopying and may fill or mark the args; default copy fills
            // them only when unhandled. OnDataCopying then sees the final args, and
            // SendToClipboard runs in either case.
            if (e.Command == ApplicationCommands.Copy)
            {
                IInputElement source = Keyboard.FocusedElement;
                // The extra GridControl test is needed because IsGridElement only searches
                // ancestors, so the grid itself holding focus would not count.
                if (IsGridElement(source) || source is GridControl)
                {
                    GridControlCopyEventArgs args = new GridControlCopyEventArgs(this, DataCopyingEvent, this);

                    // Raise DataCopying event to outside.
                    this.RaiseEvent(args);

                    // Do default copy action if not handledd
                    if (!args.Handled)
                    {
                        GridClipboardHelper.DoDefaultCopy(args);
                    }

                    // Call virtual method
                    OnDataCopying(args);

                    // Send copied data to clipboard
                    args.SendToClipboard();

                    e.Handled = true;
                }
            }
            else if (e.Command == ApplicationCommands.Paste)
            {
                // Paste only runs with focus on a grid element. The clipboard lines and target
                // selection are read once and shared by the pasting args, the paste itself and the
                // completed args.
                if (IsGridElement(Keyboard.FocusedElement))
                {
                    var textlines = GridClipboardHelper.GetPlainTextsFromClipboard();
                    var selection = PasteTargetAreaInfo.GetSelectionInfo(this);
                    GridControlPastingEventArgs pastingArgs =
                        new GridControlPastingEventArgs(textlines, this, DataPastingEvent);
                    pastingArgs.StartRowIndex = selection.StartRowIndex;
                    pastingArgs.StartColumnIndex = selection.StartColumnIndex;
                    pastingArgs.SelectedRowsCount = selection.SelectedRowsCount;
                    pastingArgs.SelectedColumnsCount = selection.SelectedColumnsCount;
                    // An exception from a DataPasting handler is swallowed, and paste then goes on
                    // with whatever PastingData and Cancel values the args hold.
                    try
                    {
                        this.OnDataPasting(pastingArgs);
                    }
                    catch (Exception) { }


                    // PastingData, not the raw clipboard lines, is pasted, so a DataPasting
                    // handler can rewrite the text to be written into the cells.
                    PasteTargetAreaInfo paste = new PasteTargetAreaInfo()
                    {
                        ClipboardTexts = pastingArgs.PastingData,
                        StartRowIndex = selection.StartRowIndex,
                        StartColumnIndex = selection.StartColumnIndex,
                        SelectedRowsCount = selection.SelectedRowsCount,
                        SelectedColumnsCount = selection.SelectedColumnsCount
                    };

                    if (!pastingArgs.Cancel)
                    {
                        try
                        {
                            if (paste != null)
                            {
                                // ShouldDelayPasting, set by a handler, chooses
                                // DoDefaultPasteOneByOne over the single-pass default paste.
                                if (pastingArgs.ShouldDelayPasting)
                                {
                                    GridClipboardHelper.DoDefaultPasteOneByOne(this, paste);
                                }
                                else
                                {
                                    GridClipboardHelper.DoDefaultPaste(this, paste);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // A failed paste is not reported as done: the error goes on to the
                            // caller, and neither Handled nor the completed event follows.
                            throw;
                        }
                        pastingArgs.Handled = true;
                    }
                    // Raise paste completed event to outside subscribers.
                    GridControlPasteCompletedEventArgs pasteCompletedArgs = new GridControlPasteCompletedEventArgs(textlines, this, DataPasteCompleteEvent);
                    // The completed args carry the original clipboard lines, not a rewritten
                    // PastingData, and they are raised even when the paste was cancelled; their
                    // handlers' exceptions are swallowed too.
                    pasteCompletedArgs.StartRowIndex = selection.StartRowIndex;
                    pasteCompletedArgs.StartColumnIndex = selection.StartColumnIndex;
                    pasteCompletedArgs.SelectedRowsCount = selection.SelectedRowsCount;
                    pasteCompletedArgs.SelectedColumnsCount = selection.SelectedColumnsCount;
                    try
                    {
                        this.OnDataPasteCompleted(pasteCompletedArgs);
                    }
                    catch (Exception) { }


                    // After a cancel, Handled is whatever DataPasting handlers left, so an
                    // unhandled Paste keeps routing to other command bindings.
                    e.Handled = pastingArgs.Handled;
                }
            }
            else if (e.Command == ApplicationCommands.Cut)
            {
                if (IsGridElement(Keyboard.FocusedElement))
                {
                    // Cut, like Delete below, is taken only with focus on a grid element;
                    // OnDataCutting copies first and then may execute Delete.
                    OnDataCutting();
                    e.Handled = true;
                }
            }
            else if (e.Command == ApplicationCommands.Delete)
            {
                if (IsGridElement(Keyboard.FocusedElement))
                {
                    OnDataDeleting();
                    e.Handled = true;
                }
            }

        }

        private void OnDataPasteCompleted(GridControlPasteCompletedEventArgs args)
        {
            this.RaiseEvent(args);
        }

        /// <summary>
        /// A cell or header control counts directly. Any other element counts only when a
        /// GridControl is among its visual ancestors and no column or row header control is. So a
        /// text box inside a header is excluded, and an element outside any grid returns false.
        /// </summary>
        private static Boolean IsGridElement(IInputElement element)
        {
            bool isGridElement = element is GridControlCell ||
                element is DataColumnHeaderControl ||
                element is DataRowHeaderControl;
            if (!isGridElement)
            {
                DependencyObject columnHeaderControl =
                    GetParentByType(element as DependencyObject, typeof(DataColumnHeaderControl));
                DependencyObject rowHeaderControl =
                    GetParentByType(element as DependencyObject, typeof(DataRowHeaderControl));
                if ((columnHeaderControl == null) && (rowHeaderControl == null) &&
                    (GetParentByType(element as DependencyObject, typeof(GridControl)) != null))
                {
                    isGridElement = true;
                }
            }
            return isGridElement;
        }


        /// <summary>
        /// The walk starts at the element's visual parent, never the element itself. It returns the
        /// first ancestor whose type equals or derives from parenttype. It stops with null at the
        /// tree root or at a non-visual such as a text run, since VisualTreeHelper accepts only
        /// Visual and Visual3D objects. Recursion depth equals the number of ancestors walked.
        /// </summary>
        public static DependencyObject GetParentByType(DependencyObject orginctrl, Type parenttype)
        {
            if (orginctrl == null)
                return null;

            if (!(orginctrl is System.Windows.Media.Visual) && !(orginctrl is System.Windows.Media.Media3D.Visual3D))
                return null;

            DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(orginctrl);
            if (parent == null)
                return null;
            if (parent.GetType().IsSubclassOf(parenttype) || parent.GetType().Equals(parenttype))
                return parent;

            return GetParentByType(parent, parenttype);


        }

        #region Private Fields

        /// <summary>
        /// Uses the first DataSource column's header control; 0 comes back with no template, no
        /// table or no columns, and ActualHeight itself is 0 until that header has been laid out.
        /// </summary>
        public double GetColumnHeaderHeight()
        {
            if (this.DataGrid != null && this.DataSource != null
                && this.DataSource.Columns.Count > 0)
            {
                return this.DataSource.Columns[0].GetHeaderControl().ActualHeight;
            }

            return 0;
        }

        /// <summary>
        /// Always the constant row height, even when multiline cells let rows grow.
        /// </summary>
        public double GetRowHeight()
        {
            return DefaultRowHeight;
        }

        public DataGrid _dataGrid;
        private Grid _gridContainer;
        private Border _columnFrozenLine;
        private Line _rowIndicatorLine;
        /// <summary>
        /// Set by the first Loaded of the inner grid so InitializeAfterLoaded is queued at most
        /// once per control instance.
        /// </summary>
        private bool _initializedAfterLoaded = false;

        /// <summary>
        /// Each helper is given this grid in the constructor and reaches back into it; members of
        /// this class pass calls to them rather than keeping that state here.
        /// </summary>
        internal readonly ScrollHelper InternalScrollHelper;
        internal readonly SortingHelper InternalSortHelper;
        internal readonly SelectionHelper InternalSelectionHelper;
        internal readonly FreezingHelper InternalFreezingHelper;
        internal readonly FilterHelper InternalFilterHelper;
        internal readonly CellValueHelper InternalCellValueHelper;
        internal readonly DragAndDropHelper InternalDragAndDropHelper;
        internal readonly HeaderColumnSpanHelper InternalHeaderColumnSpanHelper;
        internal readonly ColumnVirtualizationHelper InternalColumnVirtualizationHelper;
        internal readonly LayoutPersistenceHelper InternalLayoutPersistenceHelper;

        #endregion

        #region Protected Methods

        /// <summary>
        /// A click on a cell control is marked handled in the bubbling phase, after the preview
        /// handlers have acted. Clicks elsewhere move focus to the grid when focus lies outside it,
        /// so its class key and command bindings start to receive input.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (GridControlHelper.GetCellControl(e, this) != null)
            {
                e.Handled = true;
            }
            else if (!this.IsKeyboardFocusWithin)
            { 
                this.Focus();
            }

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Raises CommandExecuting synchronously and returns false when a handler sets Cancel. The
        /// CanExecute handlers call it last, so it fires only when their own checks pass, and it
        /// fires on every CanExecute re-query, not just on execution.
        /// </summary>
        protected virtual Boolean OnCommandExecuting(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            CommandExecutingEventArgs e = new CommandExecutingEventArgs(command, CommandExecutingEvent, this);
            this.RaiseEvent(e);

            return !e.Cancel;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Re-reads all parts each time a template is applied. With a DataGrid part present, the
        /// order is: subscribe to its events, bind data, apply cover-text visibility, set up scroll
        /// bars, zoom, and finally place the frozen line once columns exist.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _dataGrid = this.GetTemplateChild(PART_DataGrid) as DataGrid;
            _gridContainer = this.GetTemplateChild(PART_GridContainer) as Grid;
            _columnFrozenLine = this.GetTemplateChild(PART_ColumnFrozenLine) as Border;
            _rowIndicatorLine = this.GetTemplateChild(PART_DataDraggingLine) as Line;

            if (_dataGrid != null)
            {
                _dataGrid.Loaded += new RoutedEventHandler(_dataGrid_Loaded);
                _dataGrid.LoadingRow += new EventHandler<DataGridRowEventArgs>(_dataGrid_LoadingRow);
                _dataGrid.SelectedCellsChanged += new SelectedCellsChangedEventHandler(_dataGrid_SelectedCellsChanged);
                _dataGrid.CurrentCellChanged += _dataGrid_CurrentCellChanged;

                _dataGrid.ColumnReordering += _dataGrid_ColumnReordering;
                _dataGrid.ColumnReordered += _dataGrid_ColumnReordered;

                this.RefreshData();

                this.UpdateInnerGirdVisibility();

                InternalScrollHelper.InitializeScrollBars();

                // The default zoom of 1 needs no transform, so ApplyZoomFactor is only called for
                // other values here.
                if (this.ZoomFactor != 1)
                {
                    this.ApplyZoomFactor();
                }

                this.InternalFreezingHelper.UpdateColumnFrozenLine();
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Turns the DataGrid's column reordering into the ColumnDragging routed event; a handler's
        /// Cancel cancels the drag in the inner grid.
        /// </summary>
        private void _dataGrid_ColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
        {
            ColumnDraggingEventArgs args = new ColumnDraggingEventArgs(ColumnDraggingEvent, sender);
            this.OnColumnDragging(args);
            e.Cancel = args.Cancel;
        }

        /// <summary>
        /// The source passed on is the inner DataGrid, not this control.
        /// </summary>
        private void _dataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            ColumnDragCompletedEventArgs args = new ColumnDragCompletedEventArgs(ColumnDragCompletedEvent, sender);
            this.OnColumnDragCompleted(args);
        }

        /// <summary>
        /// The full rebuild. ItemsSource is dropped and columns are re-created before RebindData
        /// binds rows, and cached layout settings are flushed only after columns exist to receive
        /// them. A null DataSource empties both rows and columns. Nothing happens before the
        /// template provides a DataGrid.
        /// </summary>
        public void RefreshData()
        {
            TimingDebugger.BeingTimingBlock("GridControl.RefreshData");
            if (this.DataGrid != null)
            {
                if (this.DataSource != null)
                {
                    this.DataGrid.ItemsSource = null;

                    this.InternalColumnVirtualizationHelper.ReInitializeColumns();

                    RebindData();

                    this.InternalLayoutPersistenceHelper.FlushCachedLayoutSettings();
                }
                else
                {
                    this.DataGrid.ItemsSource = null;
                    this.DataGrid.Columns.Clear();
                }
            }
            TimingDebugger.EndTimingBlock();
        }

        /// <summary>
        /// Binds DataSource.Rows and resets all view state. Selection, cell-value cache, filter
        /// operands and sorting are cleared or invalidated each time, so callers lose the current
        /// selection and sort results are recomputed.
        /// </summary>
        public void RebindData()
        {
            if (this.DataSource == null ||
                this.DataGrid == null)
            {
                return;
            }

            TimingDebugger.BeingTimingBlock("GridControl.RebindData");

            // Columns are re-created only when none exist, so a plain rebind keeps the column
            // objects and their widths and order.
            if (this.DataGrid.Columns.Count == 0)
            {
                this.DataGrid.ItemsSource = null;
                this.InternalColumnVirtualizationHelper.ReInitializeColumns();
            }

            this.DirectlySetItemsSource(this.DataSource.Rows);
            if (this.DataSource != null)
            {
                // Tells the table it is now bound, after its rows have been handed to the
                // DataGrid.
                this.DataSource.OnBoundToGridControl();
            }

            this.InternalFreezingHelper.Initialize();
            this.InternalSelectionHelper.ResetSelection();
            this.InternalCellValueHelper.ClearCache();
            this.InternalFilterHelper.ClearColumnsFilterOperands();
            this.InternalSortHelper.InvalidateSorting();

            TimingDebugger.EndTimingBlock();
        }

        /// <summary>
        /// Passes caller-chosen rows (for example a sorted or filtered sequence) to the DataGrid,
        /// keeping the same empty-table handling as every other bind.
        /// </summary>
        internal void DirectlySetItemsSource(IEnumerable<DataRow> rows)
        {
            this.EnsureDataGridItemsSource(rows);
        }

        internal void OnDataSourceRowsChanged()
        {
            // We need invalidate the sorting when data source and rows are recreated. If he didn't call
            // following IsSorted() results false. It's difficult that we sort sorted items again.
            if (this.InternalSortHelper.SortingInfo.HasSortInfo() ||
                this.InternalFilterHelper.HasFiltering)
            {
                this.InternalSortHelper.InvalidateSorting();
            }
            else
            {
                // With no sort or filter active, the table's rows can be bound directly instead of
                // being recomputed.
                this.EnsureDataGridItemsSource(this.DataSource.Rows);
            }

            // The row set may have a new last row, so the newly-added marker is moved.
            this.UpdateLastRow();
        }

        /// <summary>
        /// Empty hook that subclasses override to react when column visibility in the data source
        /// changes.
        /// </summary>
        protected internal virtual void OnDataSourceColumnsVisibilityChanged()
        {
        }

        /// <summary>
        /// Both the DataSource and the DataGrid must exist. Otherwise this returns without touching
        /// the DataGrid.
        /// </summary>
        private void EnsureDataGridItemsSource(IEnumerable<DataRow> rows)
        {
            if (this.DataSource == null || this.DataGrid == null)
            {
                return;
            }

            // An empty sequence, or one whose first element is null, binds the table's
            // FakeRowsForHorizontalScrollBar with zero row heights, so those rows take no vertical
            // space. The reference check avoids reassigning when that collection is already bound.
            if ((rows == null || rows.FirstOrDefault() == null))
            {
                if (this.DataGrid.ItemsSource != this.DataSource.FakeRowsForHorizontalScrollBar)
                {
                    this.DataGrid.ItemsSource = this.DataSource.FakeRowsForHorizontalScrollBar;
                    this.DataGrid.MinRowHeight = 0;
                    this.DataGrid.RowHeight = 0;
                }
            }
            else if (this.DataGrid.ItemsSource != rows)
            {
                // Real rows restore the minimum row height zeroed for the placeholder, then
                // reapply the multiline rule. The same sequence object already bound is not
                // reassigned.
                this.DataGrid.ItemsSource = rows;
                this.DataGrid.MinRowHeight = DefaultRowHeight;
                this.UpdateRowHeight();
            }
        }

        /// <summary>
        /// X is the current row's index within ItemsSource (bound order), Y the column's index in
        /// DataGrid.Columns (collection order, not display order). IndexOf gives -1 for a missing
        /// row or column. Null comes back when ItemsSource is not an IList&lt;DataRow&gt;.
        /// </summary>
        public Point? GetCurrentActiveCellAsPoint()
        {
            if (this.DataGrid != null && this.DataGrid.ItemsSource != null)
            {
                IList<DataRow> itemSource = this.DataGrid.ItemsSource as IList<DataRow>;
                if (itemSource != null)
                {
                    return new Point(itemSource.IndexOf(this.DataGrid.CurrentCell.Item as DataRow),
                        this.DataGrid.Columns.IndexOf(this.DataGrid.CurrentCell.Column));
                }
            }

            return null;
        }

        /// <summary>
        /// X indexes DataSource.Rows and Y indexes DataGrid.Columns; out-of-range or negative
        /// values are ignored. The cell becomes current and replaces the whole cell selection. For
        /// example, point (2, 1) selects row 2's second column.
        /// </summary>
        public void SetCurrentActiveCellInPoint(Point activeCellPoint)
        {
            if (activeCellPoint.X >= 0 && activeCellPoint.Y >= 0 &&
                this.DataGrid != null && this.DataSource != null &&
                this.DataSource.Rows.Count > activeCellPoint.X && this.DataGrid.Columns.Count > activeCellPoint.Y)
            {
                DataRow row = this.DataSource.Rows[(int)activeCellPoint.X];
                DataGridColumn column = this.DataGrid.Columns[(int)activeCellPoint.Y];
                DataGridCellInfo cell = new DataGridCellInfo(row, column);

                this.DataGrid.CurrentCell = cell;

                this.DataGrid.UnselectAllCells();
                this.DataGrid.SelectedCells.Add(cell);
            }
        }

        /// <summary>
        /// Clears the flag on the previously marked row first, so at most one row is flagged at a
        /// time. The last row is then marked only when the option is on and the table has rows.
        /// </summary>
        internal void UpdateLastRow()
        {
            if (this._cachedLastRow != null)
            {
                this._cachedLastRow.IsNewlyAdded = false;
                this._cachedLastRow = null;
            }

            if (this.ShowLastRowAsNewlyAdded && this.DataSource != null)
            {
                DataRow lastRow = this.DataSource.Rows.LastOrDefault();
                if (lastRow != null)
                {
                    lastRow.IsNewlyAdded = true;
                    this._cachedLastRow = lastRow;
                }
            }
        }

        /// <summary>
        /// Runs at template time and on each CoverText change; the frozen-column line is
        /// repositioned afterwards.
        /// </summary>
        private void UpdateInnerGirdVisibility()
        {
            if (this._dataGrid != null)
            {
                if (!string.IsNullOrEmpty(this.CoverText))
                {
                    this._dataGrid.Visibility = Visibility.Hidden;
                }
                else
                {
                    this._dataGrid.Visibility = Visibility.Visible;
                }

                this.InternalFreezingHelper.UpdateColumnFrozenLine();
            }
        }

        /// <summary>
        /// Runs once, deferred from the first Loaded. It copies the alternating background, then
        /// rewires a button to SelectAllCommand so that button goes through this grid's toggle.
        /// </summary>
        private void InitializeAfterLoaded()
        {
            this._dataGrid.AlternatingRowBackground = this.AlternatingRowBackground;
            // The button is taken as the first child of the first visual child of the DataGrid
            // template's DG_ScrollViewer element. If the template lacks that element, or the child
            // is not a Grid or Button, nothing is rewired.
            ScrollViewer scrollViewer = this._dataGrid.Template.FindName("DG_ScrollViewer", this._dataGrid) as ScrollViewer;
            if (scrollViewer != null)
            {
                Grid grid = VisualTreeHelper.GetChild(scrollViewer, 0) as Grid;
                if (grid != null && grid.Children.Count > 0)
                {
                    Button button = grid.Children[0] as Button;
                    if (button != null)
                    {
                        button.Command = SelectAllCommand;
                    }
                }
            }

            this.InternalFreezingHelper.UpdateColumnFrozenLine();
        }

        /// <summary>
        /// Scales the container part evenly on both axes as a LayoutTransform, so layout and scroll
        /// extents follow the zoom. For example, 1.5 enlarges everything by half. Exactly 1 removes
        /// the transform, and zero or negative values are ignored.
        /// </summary>
        private void ApplyZoomFactor()
        {
            if (this.ZoomFactor > 0 && this._gridContainer != null)
            {
                if (this.ZoomFactor != 1)
                {
                    this._gridContainer.LayoutTransform = new ScaleTransform(this.ZoomFactor, this.ZoomFactor);
                }
                else
                {
                    this._gridContainer.LayoutTransform = null;
                }
            }
        }

        /// <summary>
        /// ClearValue drops the local RowHeight so the DataGrid's default automatic height lets
        /// multi-line cells grow; otherwise rows are pinned to DefaultRowHeight.
        /// </summary>
        private void UpdateRowHeight()
        {
            if (this.DataGrid != null)
            {
                if (this.IsMultilineAllowedInCell)
                {
                    this.DataGrid.ClearValue(DataGrid.RowHeightProperty);
                }
                else
                {
                    this.DataGrid.RowHeight = DefaultRowHeight;
                }
            }
        }

        public void SelectAll()
        {
            this.InternalSelectionHelper.SelectAll();
        }

        public void DeselectAll()
        {
            this.InternalSelectionHelper.DeselectAll();
        }

        /// <summary>
        /// The column and row select and deselect methods throw on null before passing to the
        /// selection helper; the cell variants further down pass their argument on unchecked.
        /// </summary>
        public void SelectColumn(DataColumn column)
        {
            if (column == null)
            {
                throw new System.ArgumentNullException("column");
            }

            this.InternalSelectionHelper.SelectColumn(column);
        }

        public void DeselectColumn(DataColumn column)
        {
            if (column == null)
            {
                throw new System.ArgumentNullException("column");
            }

            this.InternalSelectionHelper.DeselectColumn(column);
        }

        public void SelectRow(DataRow row)
        {
            if (row == null)
            {
                throw new System.ArgumentNullException("row");
            }

            this.InternalSelectionHelper.SelectRow(row);
        }

        public void DeselectRow(DataRow row)
        {
            if (row == null)
            {
                throw new System.ArgumentNullException("row");
            }

            this.InternalSelectionHelper.DeselectRow(row);
        }

        public void SelectCell(DataCellInfo cell)
        {
            InternalSelectionHelper.SelectCell(cell);
        }

        public void DeselectCell(DataCellInfo cell)
        {
            InternalSelectionHelper.DeselectCell(cell);
        }

        /// <summary>
        /// The range check uses DataSource.Columns.Count. Null comes back for an out-of-range index
        /// or when the column at that display position is not a GridControlColumn.
        /// </summary>
        public DataColumn ColumnFromDisplayIndex(int displayIndex)
        {
            if (this.DataGrid != null && this.DataSource != null &&
                displayIndex >= 0 && displayIndex < this.DataSource.Columns.Count)
            {
                GridControlColumn gridColumn = this.DataGrid.ColumnFromDisplayIndex(displayIndex) as GridControlColumn;
                if (gridColumn != null)
                {
                    return gridColumn.DataColumn;
                }
            }

            return null;
        }

        public void InvalidateSorting()
        {
            this.InternalSortHelper.InvalidateSorting();
        }

        /// <summary>
        /// The settings string is produced and consumed by the layout persistence helper; selection
        /// state is included only when asked for.
        /// </summary>
        public string SaveLayoutSettings(bool includeSelectionStatus = false)
        {
            return this.InternalLayoutPersistenceHelper.SaveLayoutSettings(includeSelectionStatus);
        }

        public void LoadLayoutSettings(string settings)
        {
            this.InternalLayoutPersistenceHelper.LoadLayoutSettings(settings);
        }

        /// <summary>
        /// Every optional argument is forwarded unchanged to PrintingHelper; zero frozen rows and
        /// columns and a null title are its defaults.
        /// </summary>
        public IEnumerable<FrameworkElement> GenerateGenericPrintPages(Size availablePrintSize,
            Int32 frozenRows = 0, Int32 frozenColumns = 0,
            String title = null, String additionalFooter = null,
            Boolean ignoreLastColumn = false,
            Func<DataColumn, String> columnHeaderTextFunc = null)
        {
            return PrintingHelper.GenerateGenericPrintPages(this, availablePrintSize,
                frozenRows, frozenColumns, title, additionalFooter, ignoreLastColumn, columnHeaderTextFunc);
        }

        /// <summary>
        /// Rows not in BoundRows, such as rows hidden by a filter, and calls made while the table
        /// is empty are ignored silently.
        /// </summary>
        public void ScrollIntoView(DataRow row)
        {
            if (row == null)
            {
                throw new System.ArgumentNullException("row");
            }

            if (this.DataGrid != null && this.BoundRows != null && this.BoundRows.Contains(row))
            {
                this.DataGrid.ScrollIntoView(row);
            }
        }

        /// <summary>
        /// Scrolls horizontally only: the first row already in view, or the first bound item when
        /// no viewport rows are known, is paired with the column, so the vertical position stays
        /// put. Columns without a TargetGridColumn are ignored.
        /// </summary>
        public void ScrollIntoView(DataColumn column)
        {
            if (column == null)
            {
                throw new System.ArgumentNullException("column");
            }

            if (this.DataGrid != null && this.DataSource != null &&
                this.DataSource.Columns.Contains(column) &&
                column.TargetGridColumn != null)
            {
                IEnumerable<DataRow> viewportRows = this.ViewportRows;
                if (viewportRows == null)
                {
                    DataRow firstRow = DataGrid.ItemsSource.Cast<DataRow>().FirstOrDefault();
                    if (firstRow != null)
                    {
                        this.DataGrid.ScrollIntoView(firstRow, column.TargetGridColumn);
                    }
                }
                else
                {
                    DataRow firstViewPortRow = viewportRows.FirstOrDefault();
                    if (firstViewPortRow != null)
                    {
                        this.DataGrid.ScrollIntoView(firstViewPortRow, column.TargetGridColumn);
                    }
                }
            }
        }

        /// <summary>
        /// An empty cell throws. A valid cell scrolls both axes to its row and column.
        /// </summary>
        public void ScrollIntoView(DataCellInfo cell)
        {
            if (cell.IsEmpty)
            {
                throw new ArgumentException("Parameter cell cannot be empty.");

            }

            if (this.DataGrid != null && this.DataSource != null &&
                cell.Column.TargetGridColumn != null)
            {
                this.DataGrid.ScrollIntoView(cell.Row, cell.Column.TargetGridColumn);
            }
        }

        /// <summary>
        /// Copies the current FilterHeaderVisibility into every column filter; with no DataSource
        /// this does nothing.
        /// </summary>
        public void SyncColumnsFilterVisibility()
        {
            if (this.DataSource != null)
            {
                foreach (var column in this.DataSource.Columns)
                {
                    column.Filter.Visibility = this.FilterHeaderVisibility;
                }
            }
        }

        public Boolean IsColumnFrozen(DataColumn column)
        {
            return this.InternalFreezingHelper.IsColumnFrozen(column);
        }

        public void FreezeColumn(DataColumn column)
        {
            this.InternalFreezingHelper.FreezeColumn(column);
        }

        public void UnfreezeColumn(DataColumn column)
        {
            this.InternalFreezingHelper.UnfreezeColumn(column);
        }

        /// <summary>
        /// Showing walks the realized rows in view and stops at the first one under the pointer.
        /// The upper half, boundary included, puts the line on the row's top with Tag (row, true);
        /// the lower half puts it on the bottom with Tag (row, false). For a 25-high row, Y 10
        /// picks the top and Y 20 the bottom. If no row is hit, the line keeps its previous
        /// position and visibility.
        /// </summary>
        public void UpdateRowIndicatorLine(Visibility visibility, Func<IInputElement, Point> mousePositionCalculator = null)
        {
            if (_rowIndicatorLine != null)
            {
                if (visibility == Visibility.Visible)
                {
                    IEnumerable<DataRow> rows = ViewportRows;
                    if (rows != null)
                    {
                        foreach (DataRow row in rows.ToList())
                        {
                            var rowContainer = this.DataGrid.ItemContainerGenerator.ContainerFromItem(row) as DataGridRow;
                            if (rowContainer != null)
                            {
                                Point pointToRowContainer;
                                if (mousePositionCalculator != null)
                                {
                                    pointToRowContainer = mousePositionCalculator(rowContainer);
                                }
                                else
                                {
                                    pointToRowContainer = Mouse.GetPosition(rowContainer);
                                }

                                // Y uses a half-open range, so a point exactly on the bottom edge
                                // belongs to the next row.
                                if (pointToRowContainer.X >= 0 && pointToRowContainer.X <= rowContainer.ActualWidth &&
                                    pointToRowContainer.Y >= 0 && pointToRowContainer.Y < rowContainer.ActualHeight)
                                {
                                    if (pointToRowContainer.Y <= rowContainer.ActualHeight / 2)
                                    {
                                        Point topInDataGrid = rowContainer.TranslatePoint(new Point(0, 0), this);
                                        _rowIndicatorLine.Margin = new Thickness(0, topInDataGrid.Y - 0.5, 0, 0);
                                        _rowIndicatorLine.Tag = new KeyValuePair<DataRow, bool>(row, true);
                                    }
                                    else
                                    {
                                        Point bottomInDataGrid = rowContainer.TranslatePoint(new Point(0, rowContainer.ActualHeight), this);
                                        _rowIndicatorLine.Margin = new Thickness(0, bottomInDataGrid.Y - 0.5, 0, 0);
                                        _rowIndicatorLine.Tag = new KeyValuePair<DataRow, bool>(row, false);
                                    }

                                    _rowIndicatorLine.Visibility = Visibility.Visible;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    _rowIndicatorLine.Margin = new Thickness(0);
                    _rowIndicatorLine.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Turns the indicator's tag into an insertion index within DataSource.Rows: the row's own
        /// index when the line is on its top, index + 1 when on its bottom. A line below row 3
        /// gives 4. Returns -1 while the line is missing or hidden, or its tag is absent or of
        /// another type.
        /// </summary>
        public Int32 GetRowIndexOfRowIndicator()
        {
            if (this._rowIndicatorLine == null)
            {
                return -1;
            }

            if (this._rowIndicatorLine.Visibility != Visibility.Visible)
            {
                return -1;
            }

            if (this._rowIndicatorLine.Tag == null)
            {
                return -1;
            }

            if (!(this._rowIndicatorLine.Tag is KeyValuePair<DataRow, bool>))
            {
                return -1;
            }

            var tag = (KeyValuePair<DataRow, bool>)this._rowIndicatorLine.Tag;
            Int32 rowIndex = this.DataSource.Rows.IndexOf(tag.Key);
            if (tag.Value == false)
            {
                return rowIndex + 1;
            }
            else
            {
                return rowIndex;
            }
        }

        /// <summary>
        /// Only notifies subscribers; nothing here changes how cell updates behave between the
        /// begin and end calls.
        /// </summary>
        public void BeingBatchCellDataUpdate()
        {
            if (BatchCellDataUpdateStarted != null)
            {
                this.BatchCellDataUpdateStarted(this, System.EventArgs.Empty);
            }
        }

        public void EndBatchCellDataUpdate()
        {
            if (BarchCellDataUpdateEnded != null)
            {
                this.BarchCellDataUpdateEnded(this, System.EventArgs.Empty);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Loaded can fire again when the grid is re-shown. The flag is set at once, so later
        /// Loaded events queue nothing. Input priority runs the deferred setup after pending render
        /// and loaded work, when the DataGrid's template and visual children exist.
        /// </summary>
        private void _dataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (this._initializedAfterLoaded == false)
            {
                this.Dispatcher.BeginInvoke(new Action(this.InitializeAfterLoaded), System.Windows.Threading.DispatcherPriority.Input);
                this._initializedAfterLoaded = true;
            }
        }

        /// <summary>
        /// Row values are loaded lazily when a row container is created. Rows lacking data ask the
        /// table for values (fake rows excluded), and if data arrived during that call, an indexer
        /// change is raised so the row's cell bindings re-read.
        /// </summary>
        private void _dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            TimingDebugger.BeingTimingBlock("DataTable._dataGrid_LoadingRow");
            if (e.Row != null)
            {
                var row = e.Row.Item as DataRow;
                if (row != null)
                {
                    if (row.HasData == false)
                    {
                        TimingDebugger.BeingTimingBlock("DataTable.OnRowValuesQueried");
                        if (row.IsFakeRow == false && this.DataSource != null)
                        {
                            this.DataSource.OnRowValuesQueried(row);
                        }
                        TimingDebugger.EndTimingBlock();

                        if (row.HasData)
                        {
                            row.RaiseIndexerPropertyChanged();
                        }
                    }
                }
            }
            TimingDebugger.EndTimingBlock();
        }

        /// <summary>
        /// Column selection flags are cleared first, because any cell-level change in the DataGrid
        /// may no longer match a whole-column selection; then the public selection change is
        /// raised.
        /// </summary>
        private void _dataGrid_SelectedCellsChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            this.InternalSelectionHelper.RemoveColumnSelectionFlagsOnly();

            this.OnSelectionChanged();
        }

        /// <summary>
        /// Only valid cells are mirrored. When the DataGrid clears its current cell, CurrentCell
        /// keeps its last value.
        /// </summary>
        private void _dataGrid_CurrentCellChanged(object sender, System.EventArgs e)
        {
            DataGridCellInfo info = this._dataGrid.CurrentCell;
            if (info.IsValid)
            {
                this.CurrentCell = GridControlHelper.GetDataCellInfo(info);
            }
        }

        #endregion

        #region Virtual Methods

        protected virtual void OnCoverTextChanged(string oldValue, string newValue)
        {
            this.UpdateInnerGirdVisibility();
        }

        /// <summary>
        /// Mirrors the new cell into the DataGrid, moves the IsCurrent flag from the old cell data
        /// to the new one, and makes the new cell's row current. An empty new value clears the old
        /// cell's flag but leaves the DataGrid and CurrentDataRow as they were.
        /// </summary>
        protected virtual void OnCurrentCellChanged(DataCellInfo oldValue, DataCellInfo newValue)
        {
            // Layer1: Update DataGrid's CurrentCell
            // Layer2: Update IDataCellInternal's IsCurrent
            // Layer3: Update CurrentDataRow, the row of the current cell

            if (this.DataGrid != null && !newValue.IsEmpty)
            {
                DataGridCellInfo dataGridCell = new DataGridCellInfo(newValue.Row, newValue.Column.TargetGridColumn);

                // Skipped when the DataGrid already holds this cell, so a change that started in
                // the DataGrid is not written straight back to it.
                if (DataGrid.CurrentCell != dataGridCell)
                {
                    DataGrid.CurrentCell = dataGridCell;
                }
            }

            if (!oldValue.IsEmpty)
            {
                IDataCellInternal oldDataCell = oldValue.Data as IDataCellInternal;
                if (oldDataCell != null)
                {
                    oldDataCell.IsCurrent = false;
                }
            }

            if (!newValue.IsEmpty)
            {
                IDataCellInternal newDataCell = newValue.Data as IDataCellInternal;
                if (newDataCell != null)
                {
                    newDataCell.IsCurrent = true;
                }

                this.CurrentDataRow = newValue.Row;
            }
        }

        /// <summary>
        /// The flag is cleared on the old row before it is set on the new one, so a single row
        /// stays marked; null on either side is skipped.
        /// </summary>
        protected virtual void OnCurrentDataRowChanged(DataRow oldValue, DataRow newValue)
        {
            if (oldValue != null)
            {
                oldValue.IsCurrent = false;
            }

            if (newValue != null)
            {
                newValue.IsCurrent = true;
            }
        }

        /// <summary>
        /// Each column of the current DataSource rebuilds its header template so the filter
        /// controls in the headers can follow the new setting.
        /// </summary>
        protected virtual void OnAllowRecordFilteringChanged(Boolean oldValue, Boolean newValue)
        {
            if (this.DataSource != null)
            {
                foreach (var column in this.DataSource.Columns)
                {
                    column.InvalidateHeaderControlTemplate();
                }
            }
        }

        protected virtual void OnFilterHeaderVisibilityChanged(Visibility oldValue, Visibility newValue)
        {
            this.SyncColumnsFilterVisibility();
        }

        protected virtual void OnZoomFactorChanged(Double oldValue, Double newValue)
        {
            this.ApplyZoomFactor();
        }


        /// <summary>
        /// Runs only when IsAllowDrag is true. The default text goes into the data object before
        /// DataDragging is raised, so handlers can replace it or add further formats.
        /// </summary>
        protected internal virtual void OnDataDragging(IDataObject dataObject)
        {
            if (IsAllowDrag)
            {
                dataObject.SetData(DataFormats.Text, this.InternalDragAndDropHelper.CreateDraggingText());
                GridControlDataDraggingEventArgs args = new GridControlDataDraggingEventArgs(dataObject, this, DataDraggingEvent, this);
                this.RaiseEvent(args);
            }
        }

        /// <summary>
        /// Drops already handled by inner elements, or arriving while dragging is off, skip the
        /// default drop; the base handler always runs.
        /// </summary>
        protected override void OnDrop(System.Windows.DragEventArgs e)
        {
            if (!e.Handled && IsAllowDrag)
            {
                this.InternalDragAndDropHelper.DoDrop(e);
            }

            base.OnDrop(e);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                // The keyboard-and-mouse helper sees every unhandled press, whether or not
                // dragging is enabled; the drag helper comes second.
                KeyboardAndMouseHelper.DoPreviewMouseLeftButtonDown(this, e);

                if (this.IsAllowDrag)
                {
                    this.InternalDragAndDropHelper.DoPreviewMouseLeftButtonDown(e);

                    // To cancel the OriginalSource's DataGridCell's mouse select event if DragAndDrop is enabled first.
                    // In contrast to PreviewMouseLeftButtonUp, here it's OK to mark as hanled.
                    if (this.InternalDragAndDropHelper.MouseDownCellControl != null &&
                        !this.InternalDragAndDropHelper.MouseDownCellControl.IsInEditMode)
                    {
                        e.Handled = true;
                    }
                }
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Both move and release go to the drag helper only while dragging is enabled and nothing
        /// earlier handled the event.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (!e.Handled && this.IsAllowDrag)
            {
                this.InternalDragAndDropHelper.DoPreviewMouseMove(e);
            }

            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!e.Handled && this.IsAllowDrag)
            {
                this.InternalDragAndDropHelper.DoPreviewMouseLeftButtonUp(e);
            }

            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                KeyboardAndMouseHelper.DoPreviewMouseRightButtonDown(this, e);
            }

            base.OnPreviewMouseRightButtonDown(e);
        }

        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                KeyboardAndMouseHelper.DoPreviewMouseDoubleClick(this, e);
            }

            base.OnPreviewMouseDoubleClick(e);
        }


        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                KeyboardAndMouseHelper.DoMouseDoubleClick(this, e);
            }

            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Wheel and key previews reach the helper even when an inner element already marked them
        /// handled.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            KeyboardAndMouseHelper.DoPreviewMouseWheel(this, e);
            base.OnPreviewMouseWheel(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            KeyboardAndMouseHelper.DoPreviewKeyDown(this, e);
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// The default menu is built only when no ContextMenu has been assigned to the grid.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (this.ContextMenu == null)
            {
                ContextMenuHelper.DoDefaultContextMenu(this, e);
            }

            base.OnContextMenuOpening(e);
        }

        protected internal virtual void OnDefaultContextMenuOpening(DefaultContextMenuEventArgs e)
        {
            this.RaiseEvent(e);
        }

        /// <summary>
        /// When the resolved suppression flag is set, neither the row and column selection status
        /// nor the SelectionChanged event is updated. Otherwise status is refreshed before the
        /// event, so handlers read up-to-date SelectedRows and SelectedColumns.
        /// </summary>
        protected internal virtual void OnSelectionChanged()
        {
            if (!this.InternalSelectionHelper.ResolvedSuppressSelectionChangedEvent)
            {
                this.InternalSelectionHelper.UpdateRowAndColumnSelectionStatus();

                this.RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
            }
        }


        protected internal virtual void OnCellControlEditModeChanged(GridControlCell gridControlCell)
        {
            this.RaiseEvent(new GridControlCellEventArgs(gridControlCell, CellControlEditModeChangedEvent, this));
        }


        /// <summary>
        /// OnCanPasteChecking and OnCanCutChecking both raise Direct events; subclasses can
        /// override them to decide without attaching handlers.
        /// </summary>
        protected virtual void OnCanPasteChecking(GridControlCanPasteEventArgs e)
        {
            this.RaiseEvent(e);
        }

        protected virtual void OnCanCutChecking(GridControlCanCutEventArgs e)
        {
            this.RaiseEvent(e);
        }

        protected internal virtual void OnCellPopupOpening(GridControlCellPopupEventArgs e)
        {
            this.RaiseEvent(e);
        }

        /// <summary>
        /// Called after default copy has filled the args and before they go to the clipboard, so an
        /// override can still alter the copied data.
        /// </summary>
        protected virtual void OnDataCopying(GridControlCopyEventArgs e)
        {
            // defautl do nothing
        }

        protected internal virtual void OnScrollChanged(GridControlScrollChangedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        protected internal virtual void OnFilterOperatorsQueried(FilterOperatorsQueriedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        /// <summary>
        /// CanPaste starts true, so the answer is yes unless a handler sets false, or sets null to
        /// defer to GridClipboardHelper.CanPaste on the possibly rewritten PastingData. The
        /// clipboard and selection are read again on each CanExecute query, and no target selection
        /// means false.
        /// </summary>
        protected virtual bool CanPasteData()
        {
            var textlines = GridClipboardHelper.GetPlainTextsFromClipboard();
            var selection = PasteTargetAreaInfo.GetSelectionInfo(this);
            if (selection == null)
                return false;


            GridControlCanPasteEventArgs args = new GridControlCanPasteEventArgs(textlines, this, CanPasteCheckingEvent)
            {
                CanPaste = true,
                StartRowIndex = selection.StartRowIndex,
                StartColumnIndex = selection.StartColumnIndex,
                SelectedColumnsCount = selection.SelectedColumnsCount,
                SelectedRowsCount = selection.SelectedRowsCount,
            };

            OnCanPasteChecking(args);

            // A null CanPaste means a handler explicitly asked for the default check.
            if (args.CanPaste == null)
            {
                return GridClipboardHelper.CanPaste(this, args.PastingData);
            }
            else
            {
                return (Boolean)args.CanPaste;
            }
        }

        protected internal virtual void OnColumnDragging(ColumnDraggingEventArgs e)
        {
            this.RaiseEvent(e);
        }

        protected internal virtual void OnColumnDragCompleted(ColumnDragCompletedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        protected virtual void OnDataPasting(GridControlPastingEventArgs e)
        {
            this.RaiseEvent(e);
        }

        /// <summary>
        /// Unlike paste, CanCut starts null, so the default GridClipboardHelper.CanCut decides
        /// unless a handler sets true or false.
        /// </summary>
        protected virtual Boolean CanCutData()
        {
            GridControlCanCutEventArgs args = new GridControlCanCutEventArgs(this, CanCutCheckingEvent)
            {
                CanCut = null,
            };

            OnCanCutChecking(args);

            if (args.CanCut == null)
            {
                return GridClipboardHelper.CanCut(this);
            }
            else
            {
                return (Boolean)args.CanCut;
            }
        }

        protected virtual void OnDataClearAfterCopyForCut()
        {
            GridClipboardHelper.DefaultClearDataAfterCopyForCut(this);
        }

        /// <summary>
        /// The copy half repeats the Copy command's sequence of event, default copy, virtual hook
        /// and clipboard write. Cut permission is then asked again, raising CanCutChecking a second
        /// time. Delete is executed on this grid, so it passes through the preview handlers,
        /// DataDeleting and the default delete path.
        /// </summary>
        protected virtual void OnDataCutting()
        {
            GridControlCopyEventArgs copyArgs = new GridControlCopyEventArgs(this, DataCopyingEvent, this);

            // Raise DataCopying event to outside.
            this.RaiseEvent(copyArgs);

            // Do default copy action if not handledd
            if (!copyArgs.Handled)
            {
                GridClipboardHelper.DoDefaultCopy(copyArgs);
            }

            // Call virtual method
            OnDataCopying(copyArgs);

            // Send copied data to clipboard
            copyArgs.SendToClipboard();

            // Default cut's delete action is done in OnDataCutting, delete action is done by DefaultDataDeleting
            if (CanCutData())
            {
                ApplicationCommands.Delete.Execute(null, this);
            }
        }

        /// <summary>
        /// Handlers get the first chance; the default clearing runs only when none of them marks
        /// the event handled.
        /// </summary>
        protected virtual void OnDataDeleting()
        {
            GridControlDeleteEventArgs args = new GridControlDeleteEventArgs(this, DataDeletingEvent, this);
            RaiseEvent(args);

            if (!args.Handled)
            {
                DoDefaultDelete(args);
            }
        }

        /// <summary>
        /// Writes null into every selected, non-read-only cell, in three passes: single cells,
        /// every column of each selected row, then the selected columns across the bound rows. Rows
        /// filtered out of view are not touched by the column pass. Read-only cells keep their
        /// values.
        /// </summary>
        private void DoDefaultDelete(GridControlDeleteEventArgs args)
        {
            // Deal with sepcific selected cells case
            foreach (DataCellInfo info in this.SelectedCells)
            {
                if (!info.Data.IsReadOnly)
                {
                    info.Data.Value = null;
                }
            }

            // Deal with row seleciton case
            foreach (DataRow row in this.SelectedRows)
            {
                for (int i = 0; i < row.ColumnCount; i++)
                {
                    if (!row[i].IsReadOnly)
                    {
                        row[i].Value = null;
                    }
                }
            }

            // Deal with column seleciton case
            foreach (DataColumn column in this.SelectedColumns)
            {
                // The null coalescing makes the column pass a no-op when nothing is bound.
                foreach (var row in this.BoundRows ?? Enumerable.Empty<DataRow>())
                {
                    if (!row[column].IsReadOnly)
                    {
                        row[column].Value = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the filter helper's list of rows that pass the current filters.
        /// </summary>
        public IList<DataRow> GetFilteredRows()
        {
            return this.InternalFilterHelper.GetFilteredRows();
        }

        /// <summary>
        /// Horizontal scrolling lets the column virtualization helper update which columns it
        /// realizes.
        /// </summary>
        protected internal virtual void OnHorizontalScrollChanged()
        {
            this.InternalColumnVirtualizationHelper.OnHorizontalScrollChanged();
        }

        #endregion Virtual Methods

        #region Property Changed Callbacks

        /// <summary>
        /// The old table's back-reference is cleared before the new table is linked, so a table
        /// leaves this grid before another takes its place.
        /// </summary>
        private static void OnDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridControl grid = d as GridControl;

            var oldTable = e.OldValue as DataTable;
            if (oldTable != null)
            {
                oldTable.GridControl = null;
            }

            var newTable = e.NewValue as DataTable;
            if (newTable != null)
            {
                newTable.GridControl = grid;
            }

            // Raise DataSource Changed Event
            grid.RaiseDataSourceChanged(new EventArgs.DataSourceChangedEventArgs(DataSourceChangedEvent, grid));

            grid.RefreshData();

            // The {ShowLastRowAsNewlyAdded}'s first implementation should be written in DataTable. But since the updating of 
            // newly added row depended on grid's configuration, namely ShowLastRowAsNewlyAdded, consider a new DataTable f
            // first created and responds for ShowLastRowAsNewlyAdded. Then the table replaces the original datatable after
            // layout restoring, however the newly added row will never be changed back to previous state(black). So we
            // force the newly added datarow's backstyle to recalculate by recalling UpdateLastRow().
            grid.UpdateLastRow();
        }

        /// <summary>
        /// Public so that code outside the property callback can raise DataSourceChanged too.
        /// </summary>
        public void RaiseDataSourceChanged(EventArgs.DataSourceChangedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        /// <summary>
        /// Each callback below only unwraps the old and new values and forwards them to an
        /// overridable instance method, so subclasses hook changes by overriding those methods.
        /// </summary>
        private static void OnCoverTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GridControl).OnCoverTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        private static void OnCurrentCellPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GridControl).OnCurrentCellChanged((DataCellInfo)e.OldValue, (DataCellInfo)e.NewValue);
        }

        private static void OnCurrentDataRowPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GridControl).OnCurrentDataRowChanged((DataRow)e.OldValue, (DataRow)e.NewValue);
        }

        private static void OnAllowRecordFilteringPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GridControl).OnAllowRecordFilteringChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
        }

        private static void OnFilterHeaderVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GridControl).OnFilterHeaderVisibilityChanged((Visibility)e.OldValue, (Visibility)e.NewValue);
        }

        private static void OnZoomFactorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GridControl).OnZoomFactorChanged((Double)e.OldValue, (Double)e.NewValue);
        }

        private static void OnShowLastRowAsNewlyAddedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GridControl).UpdateLastRow();
        }

        private static void OnIsMultilineAllowedInCellPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GridControl).UpdateRowHeight();
        }

        #endregion

        #region Command Executed & CanExecute

        /// <summary>
        /// Toggles: when everything is already selected, the command clears the selection;
        /// otherwise it selects all and moves focus to the top-left cell.
        /// </summary>
        private static void SelectAllCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            if (grid.InternalSelectionHelper.IsAllSelected)
            {
                grid.InternalSelectionHelper.DeselectAll();
            }
            else
            {
                grid.InternalSelectionHelper.SelectAll();

                // DataGrid not focused even after SelectAll()
                grid.InternalSelectionHelper.FocusOnTopFirstCell();
            }
        }

        /// <summary>
        /// Requires the selection helper to be ready; CommandExecuting is raised only after that
        /// check passes.
        /// </summary>
        private static void SelectAllCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            e.CanExecute = grid.InternalSelectionHelper.IsReady && grid.OnCommandExecuting(SelectAllCommand);
        }

        /// <summary>
        /// Toggles a single column. Choosing an unselected column first clears every other
        /// selection, so this command never adds to an existing selection.
        /// </summary>
        private static void SelectColumnCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            if (grid.InternalSelectionHelper.IsColumnSelected(column))
            {
                grid.InternalSelectionHelper.DeselectColumn(column);
            }
            else
            {
                grid.InternalSelectionHelper.DeselectAll();
                grid.InternalSelectionHelper.SelectColumn(column);

                // DataGrid not focused even after SelectAll()
                grid.InternalSelectionHelper.FocusOnTopFirstCell(column);
            }
        }
        private static void SelectColumnCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            e.CanExecute = (column != null) && (grid.InternalSelectionHelper.IsReady) && (grid.OnCommandExecuting(SelectColumnCommand));
        }

        /// <summary>
        /// Row counterpart of the column toggle: a second invocation on the same row deselects it,
        /// otherwise the selection is replaced by that row.
        /// </summary>
        private static void SelectRowCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataRow row = e.Parameter as DataRow;

            if (grid.InternalSelectionHelper.IsRowSelected(row))
            {
                grid.InternalSelectionHelper.DeselectRow(row);
            }
            else
            {
                grid.InternalSelectionHelper.DeselectAll();
                grid.InternalSelectionHelper.SelectRow(row);
            }
        }

        private static void SelectRowCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataRow row = e.Parameter as DataRow;

            e.CanExecute = (row != null) && (grid.InternalSelectionHelper.IsReady) && (grid.OnCommandExecuting(SelectRowCommand));
        }

        /// <summary>
        /// Opens the chooser as a modal dialog owned by the grid's window; the call blocks until it
        /// closes.
        /// </summary>
        private static void DisplayColumnChooserCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            ColumnChooserWindow columnChooser = new ColumnChooserWindow(grid.DataSource);
            columnChooser.Owner = Window.GetWindow(grid);
            columnChooser.ShowDialog();
        }

        private static void DisplayColumnChooserCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;

            e.CanExecute = (grid._dataGrid != null) && (grid.OnCommandExecuting(DisplayColumnChooserCommand));
        }

        /// <summary>
        /// The new sort replaces all others unless Ctrl alone is held and multi-column sorting is
        /// allowed. Ctrl+Shift also clears existing sorts, because Modifiers must equal Control
        /// exactly. For example, sorting A and then Ctrl-sorting B yields A then B.
        /// </summary>
        private static void SortAscendingCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            if (grid.SortingMode == SortingMode.AllowSingleColumnSorting ||
                Keyboard.Modifiers != ModifierKeys.Control)
            {
                grid.SortingInfo.ClearSorts();
            }

            grid.SortingInfo.SetSort(column, ListSortDirection.Ascending);
        }

        /// <summary>
        /// Ascending is offered only for a sortable column not already sorted ascending. If any
        /// check fails, CanExecute keeps its default false and CommandExecuting is not raised. The
        /// descending pair below mirrors this.
        /// </summary>
        private static void SortAscendingCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            if (grid.SortingMode != SortingMode.NotAllowed && column != null && column.CanSorting)
            {
                ListSortDirection? direction = grid.SortingInfo.GetSortDirection(column);
                if (direction == null || direction == ListSortDirection.Descending)
                {
                    e.CanExecute = grid.OnCommandExecuting(SortAscendingCommand);
                }
            }
        }

        private static void SortDescendingCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            if (grid.SortingMode == SortingMode.AllowSingleColumnSorting ||
                Keyboard.Modifiers != ModifierKeys.Control)
            {
                grid.SortingInfo.ClearSorts();
            }

            grid.SortingInfo.SetSort(column, ListSortDirection.Descending);
        }

        private static void SortDescendingCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            if (grid.SortingMode != SortingMode.NotAllowed && column != null && column.CanSorting)
            {
                ListSortDirection? direction = grid.SortingInfo.GetSortDirection(column);
                if (direction == null || direction == ListSortDirection.Ascending)
                {
                    e.CanExecute = grid.OnCommandExecuting(SortDescendingCommand);
                }
            }
        }

        /// <summary>
        /// Remove is offered only for columns that currently have a sort direction.
        /// </summary>
        private static void RemoveSortingCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            grid.SortingInfo.RemoveSort(column);
        }

        private static void RemoveSortingCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            if (grid.SortingMode != SortingMode.NotAllowed && column != null && column.CanSorting)
            {
                e.CanExecute = grid.SortingInfo.GetSortDirection(column) != null &&
                    grid.OnCommandExecuting(RemoveSortingCommand);
            }
        }

        private static void ClearSortingsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;

            grid.SortingInfo.ClearSorts();
        }

        /// <summary>
        /// Clearing needs at least one sorted item and sorting to be allowed.
        /// </summary>
        private static void ClearSortingsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;

            if (grid.SortingMode != SortingMode.NotAllowed)
            {
                e.CanExecute = grid.SortingInfo.SortedItems.Count > 0 && grid.OnCommandExecuting(ClearSortingsCommand);
            }
        }

        /// <summary>
        /// The freeze and unfreeze commands are mutually exclusive: CanExecute offers freeze only
        /// for unfrozen columns and unfreeze only for frozen ones.
        /// </summary>
        private static void FreezeColumnCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            grid.InternalFreezingHelper.FreezeColumn(column);
        }

        private static void FreezeColumnCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            e.CanExecute = column != null &&
                !grid.InternalFreezingHelper.IsColumnFrozen(column) &&
                grid.OnCommandExecuting(FreezeColumnCommand);
        }

        private static void UnfreezeColumnCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            grid.InternalFreezingHelper.UnfreezeColumn(column);
        }

        private static void UnfreezeColumnCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            DataColumn column = e.Parameter as DataColumn;

            e.CanExecute = column != null &&
                grid.InternalFreezingHelper.IsColumnFrozen(column) &&
                grid.OnCommandExecuting(UnfreezeColumnCommand);
        }

        /// <summary>
        /// Hidden counts as not visible, so it toggles to Visible; the change callback then pushes
        /// the value to every column filter.
        /// </summary>
        private static void FilterHeaderCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            if (grid.FilterHeaderVisibility == Visibility.Visible)
            {
                grid.FilterHeaderVisibility = Visibility.Collapsed;
            }
            else
            {
                grid.FilterHeaderVisibility = Visibility.Visible;
            }
        }

        private static void FilterHeaderCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            e.CanExecute = grid.AllowRecordFiltering;
        }

        /// <summary>
        /// Setting the column's selected operand to null removes that column's filter value.
        /// CanExecute below offers it only while the operand holds non-whitespace text.
        /// </summary>
        private static void ClearCellFilterCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DataColumn column = e.Parameter as DataColumn;
            column.Filter.SelectedOperand = null;
        }

        private static void ClearCellFilterCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DataColumn column = e.Parameter as DataColumn;
            if (column != null)
            {
                e.CanExecute = !String.IsNullOrWhiteSpace(column.Filter.SelectedOperand);
            }
        }

        /// <summary>
        /// Offered only while the filter helper reports an active filter.
        /// </summary>
        private static void ClearAllFiltersCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            grid.InternalFilterHelper.ClearFilterings(true, true);
        }

        private static void ClearAllFiltersCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControl grid = sender as GridControl;
            e.CanExecute = grid.InternalFilterHelper.HasFiltering;
        }
        #endregion

        #region Automation peer
        /// <summary>
        /// UI Automation clients see the grid through its own GridControlAutomationPeer.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GridControlAutomationPeer(this);
        }
        #endregion

        public event EventHandler<CellPastingEventArgs> CellPasting;

        /// <summary>
        /// Called when cell pasting validation needed by TargetGridControl
        /// </summary>
        public bool TryCellPaste(IDataCell cell, object val, int row, int col)
        {
            // Result starts true, so pasting proceeds with no subscribers; any CellPasting handler
            // can veto the cell by setting it false. Row and column are positions in the clipboard
            // data, not in the grid.
            CellPastingEventArgs args = new CellPastingEventArgs(CellPastingEvent, this)
            {
                Cell = cell,
                Value = val,
                Result = true,
                ClipboardRowIndex = row,
                ClipboardColumnIndex = col
            };
            if (CellPasting != null)
            {
                CellPasting(this, args);
            }
            return args.Result;
        }
        /// <summary>
        /// Called when validation needed by TargetGridControl
        /// </summary>
        public bool DoOuterValidation(IDataCell cell, object val)
        {
            // Same pattern as TryCellPaste: the value is accepted unless a GridCellValidation
            // handler sets Result false.
            CellValueValidateEventArgs args = new CellValueValidateEventArgs()
            {
                Cell = cell,
                Value = val,
                Result = true
            };
            if (GridCellValidation != null)
            {
                GridCellValidation(this, args);
            }
            return args.Result;
        }



        /// <summary>
        /// Plain auto-property, not a dependency property: it gates drag start, drag moves, drops
        /// and the dragging text, and cannot be bound or styled.
        /// </summary>
        public bool IsAllowDrag { get; set; }

        /// <summary>
        /// Drops the cached filter operand lists for all columns, so they are rebuilt the next time
        /// they are queried.
        /// </summary>
        public void ResetAvailableOperands()
        {
            this.InternalFilterHelper.ClearColumnsFilterOperands();
        }

        /// <summary>
        /// rowindex counts in bound order, so with sorting or filtering it may differ from the
        /// table's order. An index past the end is ignored. Errors from a bad column index are
        /// shown in a message box instead of being thrown. The cell is scrolled into view and then
        /// selected.
        /// </summary>
        public void ScrollToCell(int rowindex, int columnindex)
        {
            if (this._dataGrid == null) return;
            if (this.BoundRows == null) return;
            if (this.BoundRows.Count() <= rowindex) return;

            DataRow dr = this.BoundRows.ElementAt(rowindex);
            try
            {
                IDataCell cell = dr[columnindex];
                DataCellInfo info = new DataCellInfo(dr, cell.Column);
                this.ScrollIntoView(info);
                this.SelectCell(info);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region some private fields
        /// <summary>
        /// The row this grid last flagged as newly added; UpdateLastRow clears its flag before
        /// marking another.
        /// </summary>
        private DataRow _cachedLastRow;
        #endregion
    }
}

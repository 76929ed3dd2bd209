using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BelneLia.TorroRex.GridControls.AutomationPeers
{
    /// <summary>
    /// Automation peer of one cell of the grid, given by its row item and its column, kept whether or
    /// not the cell's control has been generated. Name and value come from the
    /// <see cref="DataRow"/>'s cell for the column's <see cref="DataColumn"/>, so virtualized cells
    /// still give their values; position, focus and visibility come from the realized cell control
    /// when there is one.
    /// </summary>
    public class GridControlDGItemCellAutomationPeer : AutomationPeer, IValueProvider, IGridItemProvider, IScrollItemProvider
    {
        /// <summary>
        /// The data grid that shows the cell.
        /// </summary>
        private readonly DataGrid _dataGrid;

        /// <summary>
        /// The grid column of the cell.
        /// </summary>
        private readonly DataGridColumn _column;

        /// <summary>
        /// The row item of the cell, a <see cref="DataRow"/> in a grid control.
        /// </summary>
        private readonly object _item;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridControlDGItemCellAutomationPeer"/> class.
        /// </summary>
        /// <param name="dataGrid">The data grid that shows the cell.</param>
        /// <param name="column">The grid column of the cell.</param>
        /// <param name="item">The row item of the cell.</param>
        public GridControlDGItemCellAutomationPeer(DataGrid dataGrid, DataGridColumn column, object item)
        {
            if (dataGrid == null)
            {
                throw new ArgumentNullException("dataGrid");
            }

            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            this._dataGrid = dataGrid;
            this._column = column;
            this._item = item;
        }

        #region Properties

        /// <summary>
        /// Gets the grid column of the cell.
        /// </summary>
        public DataGridColumn GridColumn
        {
            get
            {
                return this._column;
            }
        }

        /// <summary>
        /// Gets the row item of the cell.
        /// </summary>
        public object Item
        {
            get
            {
                return this._item;
            }
        }

        /// <summary>
        /// Gets the data of the cell, or null when the item is not a data row, the column is not a
        /// grid control column or the row has no cell for the column.
        /// </summary>
        private IDataCell DataCell
        {
            get
            {
                DataRow row = this._item as DataRow;
                GridControlColumn column = this._column as GridControlColumn;
                if (row == null || column == null || column.DataColumn == null)
                {
                    return null;
                }

                return row[column.DataColumn];
            }
        }

        /// <summary>
        /// Gets the generated cell control, or null while the row or the cell is virtualized.
        /// </summary>
        private DataGridCell OwningCell
        {
            get
            {
                DataGridRow row = this._dataGrid.ItemContainerGenerator.ContainerFromItem(this._item) as DataGridRow;
                if (row == null)
                {
                    return null;
                }

                DataGridCellsPresenter presenter = GridControlDGRowAutomationPeer.GetCellsPresenter(row);
                if (presenter == null)
                {
                    return null;
                }

                // The cells presenter makes one container per grid column, in the order of the
                // grid's Columns collection.
                int index = this._dataGrid.Columns.IndexOf(this._column);
                if (index < 0)
                {
                    return null;
                }

                DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(index) as DataGridCell;
                return (cell != null && cell.Column == this._column) ? cell : null;
            }
        }

        /// <summary>
        /// Gets the peer of the generated cell control, or null while the cell is virtualized. Its
        /// events are raised through this peer, the one the automation tree holds.
        /// </summary>
        private AutomationPeer OwningCellPeer
        {
            get
            {
                DataGridCell cell = this.OwningCell;
                if (cell == null)
                {
                    return null;
                }

                AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(cell);
                if (peer != null)
                {
                    peer.EventsSource = this;
                }

                return peer;
            }
        }

        #endregion

        #region AutomationPeer

        /// <summary>
        /// Returns the providers of the Value, GridItem and ScrollItem patterns, else the pattern of
        /// the generated cell's peer.
        /// </summary>
        /// <param name="patternInterface">The requested pattern.</param>
        /// <returns>The pattern provider, or null.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            switch (patternInterface)
            {
                case PatternInterface.Value:
                case PatternInterface.GridItem:
                case PatternInterface.ScrollItem:
                    return this;
            }

            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) ? cellPeer.GetPattern(patternInterface) : null;
        }

        /// <summary>
        /// Returns the accelerator key of the generated cell, else an empty string.
        /// </summary>
        /// <returns>The accelerator key.</returns>
        protected override string GetAcceleratorKeyCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) ? cellPeer.GetAcceleratorKey() : string.Empty;
        }

        /// <summary>
        /// Returns the access key of the generated cell, else an empty string.
        /// </summary>
        /// <returns>The access key.</returns>
        protected override string GetAccessKeyCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) ? cellPeer.GetAccessKey() : string.Empty;
        }

        /// <summary>
        /// Returns the control type of a grid cell.
        /// </summary>
        /// <returns><see cref="AutomationControlType.DataItem"/>.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.DataItem;
        }

        /// <summary>
        /// Returns the automation id of the generated cell when it has one, else the name of the
        /// data column ("C0", "C1" and so on), which is unique within a row.
        /// </summary>
        /// <returns>The automation id.</returns>
        protected override string GetAutomationIdCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            string id = (cellPeer != null) ? cellPeer.GetAutomationId() : null;
            if (string.IsNullOrEmpty(id))
            {
                GridControlColumn column = this._column as GridControlColumn;
                id = (column != null && column.DataColumn != null) ? column.DataColumn.Name : null;
            }

            return id ?? string.Empty;
        }

        /// <summary>
        /// Returns the screen rectangle of the generated cell, else an empty rectangle.
        /// </summary>
        /// <returns>The bounding rectangle.</returns>
        protected override Rect GetBoundingRectangleCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) ? cellPeer.GetBoundingRectangle() : Rect.Empty;
        }

        /// <summary>
        /// Returns the children of the generated cell, such as its editor in edit mode; a
        /// virtualized cell has none.
        /// </summary>
        /// <returns>The child peers, or null.</returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) ? cellPeer.GetChildren() : null;
        }

        /// <summary>
        /// Returns the class name of the generated cell, else the class name of the grid's cells.
        /// </summary>
        /// <returns>The class name.</returns>
        protected override string GetClassNameCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            string className = (cellPeer != null) ? cellPeer.GetClassName() : null;
            return string.IsNullOrEmpty(className) ? typeof(GridControlCell).Name : className;
        }

        /// <summary>
        /// Returns a clickable point of the generated cell, else a point with no coordinates.
        /// </summary>
        /// <returns>The clickable point.</returns>
        protected override Point GetClickablePointCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) ? cellPeer.GetClickablePoint() : new Point(double.NaN, double.NaN);
        }

        /// <summary>
        /// Returns the help text of the generated cell, else the tooltip of the cell's data.
        /// </summary>
        /// <returns>The help text.</returns>
        protected override string GetHelpTextCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            string helpText = (cellPeer != null) ? cellPeer.GetHelpText() : null;
            if (string.IsNullOrEmpty(helpText))
            {
                IDataCell cell = this.DataCell;
                helpText = (cell != null) ? cell.Tooltip : null;
            }

            return helpText ?? string.Empty;
        }

        /// <summary>
        /// Returns the item status of the generated cell, else an empty string.
        /// </summary>
        /// <returns>The item status.</returns>
        protected override string GetItemStatusCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) ? cellPeer.GetItemStatus() : string.Empty;
        }

        /// <summary>
        /// Returns the item type of the generated cell, else an empty string.
        /// </summary>
        /// <returns>The item type.</returns>
        protected override string GetItemTypeCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) ? cellPeer.GetItemType() : string.Empty;
        }

        /// <summary>
        /// Returns the peer that labels the generated cell, else null.
        /// </summary>
        /// <returns>The labeling peer.</returns>
        protected override AutomationPeer GetLabeledByCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) ? cellPeer.GetLabeledBy() : null;
        }

        /// <summary>
        /// Returns the text the cell shows: its value as a string, or the text for a missing value.
        /// </summary>
        /// <returns>The name.</returns>
        protected override string GetNameCore()
        {
            IDataCell cell = this.DataCell;
            if (cell != null)
            {
                return Internal.GridControlCellHelper.GetDisplayText(cell);
            }

            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) ? cellPeer.GetName() : string.Empty;
        }

        /// <summary>
        /// Returns that a cell has no orientation.
        /// </summary>
        /// <returns><see cref="AutomationOrientation.None"/>.</returns>
        protected override AutomationOrientation GetOrientationCore()
        {
            return AutomationOrientation.None;
        }

        /// <summary>
        /// Returns whether the generated cell has the keyboard focus; a virtualized cell has not.
        /// </summary>
        /// <returns><see langword="true"/> if the cell has the keyboard focus.</returns>
        protected override bool HasKeyboardFocusCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) && cellPeer.HasKeyboardFocus();
        }

        /// <summary>
        /// Returns that a cell is content.
        /// </summary>
        /// <returns><see langword="true"/>.</returns>
        protected override bool IsContentElementCore()
        {
            return true;
        }

        /// <summary>
        /// Returns that a cell is a control.
        /// </summary>
        /// <returns><see langword="true"/>.</returns>
        protected override bool IsControlElementCore()
        {
            return true;
        }

        /// <summary>
        /// Returns whether the generated cell is enabled, else whether the grid is.
        /// </summary>
        /// <returns><see langword="true"/> if the cell is enabled.</returns>
        protected override bool IsEnabledCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer != null) ? cellPeer.IsEnabled() : this._dataGrid.IsEnabled;
        }

        /// <summary>
        /// Returns whether the generated cell can take the keyboard focus, else whether the grid
        /// is enabled and the column shown, since <see cref="SetFocusCore"/> brings the cell into view first.
        /// </summary>
        /// <returns><see langword="true"/> if the cell can take the keyboard focus.</returns>
        protected override bool IsKeyboardFocusableCore()
        {
            AutomationPeer cellPeer = this.OwningCellPeer;
            if (cellPeer != null)
            {
                return cellPeer.IsKeyboardFocusable();
            }

            return this._dataGrid.IsEnabled && this._column.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Returns whether the cell is off the screen: a virtualized cell or one of a hidden column is.
        /// </summary>
        /// <returns><see langword="true"/> if the cell is off the screen.</returns>
        protected override bool IsOffscreenCore()
        {
            if (this._column.Visibility != Visibility.Visible)
            {
                return true;
            }

            AutomationPeer cellPeer = this.OwningCellPeer;
            return (cellPeer == null) || cellPeer.IsOffscreen();
        }

        /// <summary>
        /// Returns that a cell is no password field.
        /// </summary>
        /// <returns><see langword="false"/>.</returns>
        protected override bool IsPasswordCore()
        {
            return false;
        }

        /// <summary>
        /// Returns that a cell is not required in a form.
        /// </summary>
        /// <returns><see langword="false"/>.</returns>
        protected override bool IsRequiredForFormCore()
        {
            return false;
        }

        /// <summary>
        /// Brings the cell into view and gives it the keyboard focus, which also makes it the grid's
        /// current cell.
        /// </summary>
        protected override void SetFocusCore()
        {
            DataGridCell cell = this.OwningCell;
            if (cell == null)
            {
                this.BringIntoView();
                cell = this.OwningCell;
            }

            if (cell == null || !cell.Focus())
            {
                throw new InvalidOperationException("The cell cannot take the keyboard focus.");
            }
        }

        #endregion

        #region IValueProvider

        /// <summary>
        /// Gets a value indicating whether the cell's value can't be changed: true when there is no
        /// cell data or it is read-only.
        /// </summary>
        bool IValueProvider.IsReadOnly
        {
            get
            {
                IDataCell cell = this.DataCell;
                return (cell == null) || cell.IsReadOnly;
            }
        }

        /// <summary>
        /// Gets the cell's value as a string.
        /// </summary>
        string IValueProvider.Value
        {
            get
            {
                IDataCell cell = this.DataCell;
                return (cell != null) ? (cell.ValueAsString ?? string.Empty) : string.Empty;
            }
        }

        /// <summary>
        /// Parses the text into the cell's value.
        /// </summary>
        /// <param name="value">The new value as text.</param>
        void IValueProvider.SetValue(string value)
        {
            if (!this.IsEnabled())
            {
                throw new ElementNotEnabledException();
            }

            AutomationPeerHelpers.SetCellValue(this.DataCell, value);
        }

        #endregion

        #region IGridItemProvider

        /// <summary>
        /// Gets the position of the cell's row among the grid's items.
        /// </summary>
        int IGridItemProvider.Row
        {
            get
            {
                return this._dataGrid.Items.IndexOf(this._item);
            }
        }

        /// <summary>
        /// Gets the display position of the cell's column.
        /// </summary>
        int IGridItemProvider.Column
        {
            get
            {
                return this._column.DisplayIndex;
            }
        }

        /// <summary>
        /// Gets the number of rows the cell spans, always 1.
        /// </summary>
        int IGridItemProvider.RowSpan
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the number of columns the cell spans, always 1.
        /// </summary>
        int IGridItemProvider.ColumnSpan
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the provider of the data grid that holds the cell.
        /// </summary>
        IRawElementProviderSimple IGridItemProvider.ContainingGrid
        {
            get
            {
                AutomationPeer gridPeer = UIElementAutomationPeer.CreatePeerForElement(this._dataGrid);
                return (gridPeer != null) ? this.ProviderFromPeer(gridPeer) : null;
            }
        }

        #endregion

        #region IScrollItemProvider

        /// <summary>
        /// Scrolls the grid so the cell is in view.
        /// </summary>
        void IScrollItemProvider.ScrollIntoView()
        {
            this.BringIntoView();
        }

        #endregion

        /// <summary>
        /// Scrolls the grid to the cell and lays it out, so a virtualized cell gets its control.
        /// </summary>
        private void BringIntoView()
        {
            if (this._item != null && this._dataGrid.Columns.Contains(this._column))
            {
                this._dataGrid.ScrollIntoView(this._item, this._column);
                this._dataGrid.UpdateLayout();
            }
        }
    }
}

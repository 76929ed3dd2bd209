using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BelneLia.TorroRex.GridControls.AutomationPeers
{
    /// <summary>
    /// Automation peer of a <see cref="GridControlDataGrid"/>. Its children are the column headers
    /// and one <see cref="GridControlDGItemAutomationPeer"/> per row item, generated or not, whose
    /// children are the cells. It gives the Grid pattern, so a client can ask for a cell by row and
    /// column, and the Scroll pattern of the grid's scroll viewer.
    /// </summary>
    public class GridControlDataGridAutomationPeer : FrameworkElementAutomationPeer, IGridProvider
    {
        /// <summary>
        /// The row item peers by row item, kept so each item keeps one peer while it is in the grid.
        /// </summary>
        private Dictionary<object, GridControlDGItemAutomationPeer> _itemPeers = new Dictionary<object, GridControlDGItemAutomationPeer>();

        /// <summary>
        /// Initializes a new instance of the <see cref="GridControlDataGridAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The data grid.</param>
        public GridControlDataGridAutomationPeer(GridControlDataGrid owner)
            : base(owner)
        {
            // The children are rebuilt when rows or columns come and go.
            ((INotifyCollectionChanged)owner.Items).CollectionChanged += this.OnItemsOrColumnsChanged;
            owner.Columns.CollectionChanged += this.OnItemsOrColumnsChanged;
        }

        /// <summary>
        /// Gets the data grid this peer stands for.
        /// </summary>
        private DataGrid OwningDataGrid
        {
            get
            {
                return (DataGrid)this.Owner;
            }
        }

        #region AutomationPeer

        /// <summary>
        /// Returns the Grid pattern, the Scroll pattern of the grid's scroll viewer, else the patterns
        /// of the base peer.
        /// </summary>
        /// <param name="patternInterface">The requested pattern.</param>
        /// <returns>The pattern provider, or null.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Grid)
            {
                return this;
            }

            if (patternInterface == PatternInterface.Scroll)
            {
                ScrollViewer scrollViewer = AutomationPeerHelpers.GetVisualChild<ScrollViewer>(this.OwningDataGrid);
                if (scrollViewer != null)
                {
                    AutomationPeer scrollPeer = UIElementAutomationPeer.CreatePeerForElement(scrollViewer);
                    IScrollProvider scrollProvider = scrollPeer as IScrollProvider;
                    if (scrollProvider != null)
                    {
                        scrollPeer.EventsSource = this;
                        return scrollProvider;
                    }
                }
            }

            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Returns the control type of a data grid.
        /// </summary>
        /// <returns><see cref="AutomationControlType.DataGrid"/>.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.DataGrid;
        }

        /// <summary>
        /// Returns the class name of the owner.
        /// </summary>
        /// <returns>The class name.</returns>
        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().Name;
        }

        /// <summary>
        /// Returns the peer of the column headers, when shown, then one peer per row item in display
        /// order.
        /// </summary>
        /// <returns>The child peers.</returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> children = new List<AutomationPeer>();

            DataGridColumnHeadersPresenter headersPresenter = AutomationPeerHelpers.GetVisualChild<DataGridColumnHeadersPresenter>(this.OwningDataGrid);
            if (headersPresenter != null && headersPresenter.IsVisible)
            {
                AutomationPeer headersPeer = UIElementAutomationPeer.CreatePeerForElement(headersPresenter);
                if (headersPeer != null)
                {
                    children.Add(headersPeer);
                }
            }

            // The cache is rebuilt from the current items, so peers of removed items are dropped
            // and items still shown keep their peers.
            Dictionary<object, GridControlDGItemAutomationPeer> itemPeers = new Dictionary<object, GridControlDGItemAutomationPeer>();
            foreach (object item in this.GetRowItems())
            {
                GridControlDGItemAutomationPeer itemPeer;
                if (!this._itemPeers.TryGetValue(item, out itemPeer))
                {
                    itemPeer = new GridControlDGItemAutomationPeer(this, item);
                }

                itemPeers[item] = itemPeer;
                children.Add(itemPeer);
            }

            this._itemPeers = itemPeers;

            return children;
        }

        #endregion

        #region IGridProvider

        /// <summary>
        /// Gets the number of data rows.
        /// </summary>
        int IGridProvider.RowCount
        {
            get
            {
                return this.GetRowItems().Count;
            }
        }

        /// <summary>
        /// Gets the number of grid columns.
        /// </summary>
        int IGridProvider.ColumnCount
        {
            get
            {
                return this.OwningDataGrid.Columns.Count;
            }
        }

        /// <summary>
        /// Returns the provider of the cell at a row position and a column display position.
        /// </summary>
        /// <param name="row">The row position, from zero.</param>
        /// <param name="column">The column display position, from zero.</param>
        /// <returns>The provider of the cell.</returns>
        IRawElementProviderSimple IGridProvider.GetItem(int row, int column)
        {
            IList<object> items = this.GetRowItems();
            if (row < 0 || row >= items.Count)
            {
                throw new ArgumentOutOfRangeException("row");
            }

            if (column < 0 || column >= this.OwningDataGrid.Columns.Count)
            {
                throw new ArgumentOutOfRangeException("column");
            }

            object item = items[row];
            GridControlDGItemAutomationPeer itemPeer = this.GetOrCreateItemPeer(item);

            // Fills the row peer's cache, so the cell peer returned is the one in the tree.
            itemPeer.GetCellItemPeers();
            GridControlDGItemCellAutomationPeer cellPeer = itemPeer.FindOrCreateItemAutomationPeer(this.OwningDataGrid.ColumnFromDisplayIndex(column));
            return this.ProviderFromPeer(cellPeer);
        }

        #endregion

        /// <summary>
        /// Returns the peer of a row item, creating and keeping it when the item has none yet.
        /// </summary>
        /// <param name="item">The row item.</param>
        /// <returns>The row item peer.</returns>
        private GridControlDGItemAutomationPeer GetOrCreateItemPeer(object item)
        {
            GridControlDGItemAutomationPeer itemPeer;
            if (!this._itemPeers.TryGetValue(item, out itemPeer))
            {
                itemPeer = new GridControlDGItemAutomationPeer(this, item);
                this._itemPeers[item] = itemPeer;
            }

            return itemPeer;
        }

        /// <summary>
        /// Returns the grid's items that are data rows, in display order. The placeholder row the grid
        /// control shows while it has no rows, and any new-item placeholder, are left out.
        /// </summary>
        /// <returns>The row items.</returns>
        private IList<object> GetRowItems()
        {
            List<object> items = new List<object>();
            foreach (object item in this.OwningDataGrid.Items)
            {
                DataRow row = item as DataRow;
                if (row != null && !row.IsFakeRow)
                {
                    items.Add(row);
                }
            }

            return items;
        }

        /// <summary>
        /// Makes the automation tree read the children again after rows or columns changed.
        /// </summary>
        /// <param name="sender">The changed collection.</param>
        /// <param name="e">The event data.</param>
        private void OnItemsOrColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.InvalidatePeer();
        }
    }
}

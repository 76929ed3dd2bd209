using System;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Windows;
using BelneLia.TorroRex.GridControls;
using System.Linq;
using System.Windows.Threading;

namespace BelneLia.TorroRex.GridControls.AutomationPeers
{
    /// <summary>
    /// Automation peer for one data item of the grid, kept whether or not its row container has
    /// been generated. When the row exists, most queries are forwarded to the row's own peer; when
    /// it does not, fallback values are returned so virtualized rows still appear in the automation
    /// tree.
    /// </summary>
    public class GridControlDGItemAutomationPeer : AutomationPeer, IVirtualizedItemProvider, IItemContainerProvider
    {
        /// <summary>
        /// DataItem that corresponds to the current row automation peer.
        /// </summary>
        private readonly object _item;

        /// <summary>
        /// The owning data grid automation peer.
        /// </summary>
        private readonly GridControlDataGridAutomationPeer _dataGridPeer;


        /// <summary>
        /// all cell items
        /// </summary>
        private List<GridControlDGItemCellAutomationPeer> _cachedChildren;


        /// <summary>
        /// Initializes an instance of the GridControlDGItemAutomationPeer class.
        /// </summary>
        /// <param name="dataGridPeer">The owning data grid automation peer.</param>
        /// <param name="item">The data item of the row.</param>
        public GridControlDGItemAutomationPeer(GridControlDataGridAutomationPeer dataGridPeer, object item)
        {
            // Every member reaches the grid through this peer's Owner, so a null peer is rejected
            // here and not at first use.
            if (dataGridPeer == null)
            {
                throw new ArgumentNullException("dataGridPeer");
            }

            // The item itself may be null; it is only compared against containers and handed to
            // cell peers.
            _item = item;
            _dataGridPeer = dataGridPeer;
        }

        #region Helper
        /// <summary>
        /// Gets the DataItem for the current row peer.
        /// </summary>
        public object Item
        {
            get
            {
                return _item;
            }
        }

        /// <summary>
        /// Creates a cell item automation peer for a provided supposed DataGridCell.
        /// </summary>
        /// <returns>The cell item automation peer implementation.</returns>
        protected GridControlDGItemCellAutomationPeer CreateItemAutomationPeer(DataGridColumn column)
        {
            return new GridControlDGItemCellAutomationPeer((_dataGridPeer.Owner as DataGrid), column, _item);
        }

        /// <summary>
        /// Find or create cell item automationPeer by a column
        /// </summary>
        /// <param name="column"></param>
        public GridControlDGItemCellAutomationPeer
            FindOrCreateItemAutomationPeer(DataGridColumn column)
        {
            GridControlDGItemCellAutomationPeer peer = null;
            if (_cachedChildren != null)
            {
                // Cells are matched by column reference, so a column removed and re-added as a new
                // instance gets a fresh peer.
                peer = _cachedChildren.FirstOrDefault(p => column == p.GridColumn);


            }

            // A newly created peer is not cached here; only GetCellItemPeers stores peers, so
            // repeated calls for an uncached column each return a new instance.
            if (peer == null)
            {
                peer = CreateItemAutomationPeer(column);

            }

            return peer;
        }

        /// <summary>
        /// Returns the item container for the data source, if the row have been generated.
        /// </summary>
        /// <returns>Item container.</returns>
        public UIElement GetItemContainer()
        {
            // Assumes the owner is a DataGrid; any other owner type makes this null and the next
            // line throws.
            DataGrid dataGrid = (_dataGridPeer.Owner as DataGrid);

            // Null whenever the row is virtualized or not yet generated.
            return dataGrid.ItemContainerGenerator.ContainerFromItem(Item) as UIElement;
        }



        /// <summary>
        /// Returns the corresponding item container peer.
        /// </summary>
        /// <returns>AutomationPeer of tre item container.</returns>
        public virtual AutomationPeer GetItemContainerPeer()
        {
            // If item container is not generated, return null.
            UIElement container = GetItemContainer();
            // No generated row, so callers use their fallback values instead.
            if (container == null)
                return null;

            // Generate the peer instance for the item container.
            AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(container);
            // Some containers provide no peer of their own, so a generic element peer stands in to
            // keep forwarding working.
            if (peer == null)
            {
                if (container is FrameworkElement)
                {
                    peer = new FrameworkElementAutomationPeer((FrameworkElement)container);
                }
                else
                {
                    peer = new UIElementAutomationPeer(container);
                }
            }

            // Events raised by the row peer are redirected to this item peer, and the row peer
            // uses EventsSource to find this peer when it builds its cell children.
            if (peer is GridControlDGRowAutomationPeer)
            {
                peer.EventsSource = this;
            }

            return peer;
        }

        /// <summary>
        /// Called on every path where the row container is missing; its body is empty, so execution
        /// always continues to the fallback return that follows it.
        /// </summary>
        private void ThrowElementNotAvailableException()
        {
        }

        /// <summary>
        /// Returns the AcceleratorKey string provided by the item container peer.
        /// </summary>
        protected override string GetAcceleratorKeyCore()
        {

            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetAcceleratorKey();
            }

            ThrowElementNotAvailableException();
            return string.Empty;
        }

        /// <summary>
        /// Returns the AccessKey string provided by the item container peer.
        /// </summary>
        protected override string GetAccessKeyCore()
        {

            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetAccessKey();
            }

            ThrowElementNotAvailableException();
            return string.Empty;
        }

        /// <summary>
        /// Returns the control type for the specific data item peer.
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.DataItem;
        }

        /// <summary>
        /// Returns the AutomationId string provided by the item container peer.
        /// </summary>
        protected override string GetAutomationIdCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetAutomationId();
            }

            ThrowElementNotAvailableException();
            return string.Empty;
        }

        /// <summary>
        /// Gets the bounding rectangle for the specific data item peer.
        /// </summary>
        protected override Rect GetBoundingRectangleCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetBoundingRectangle();
            }

            ThrowElementNotAvailableException();
            return Rect.Empty;
        }

        /// <summary>
        /// Gets the child peers for a specific data grid item automation peer.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // A realized row supplies its own children, which include the header and details as
            // well as the cells.
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetChildren();
            }

            // For a row that is not realized, cell peers are built from the grid's columns so the
            // cells can still be discovered.
            return GetCellItemPeers();
        }

        /// <summary>
        /// Returns all item peers
        /// </summary>
        internal List<AutomationPeer> GetCellItemPeers()
        {
            // The cache is rebuilt on each call, so peers for columns that have been removed are
            // dropped, and peers for columns that still exist keep their identity.
            List<AutomationPeer> children = new List<AutomationPeer>();
            List<GridControlDGItemCellAutomationPeer> itemCachedPeers = new List<GridControlDGItemCellAutomationPeer>();

            foreach (DataGridColumn column in (_dataGridPeer.Owner as DataGrid).Columns)
            {
                GridControlDGItemCellAutomationPeer itemPeer =
                    FindOrCreateItemAutomationPeer(column);
                if (itemPeer != null)
                {
                    children.Add(itemPeer);
                    itemCachedPeers.Add(itemPeer);
                }
            }

            // Replaced only after the loop finishes, so FindOrCreateItemAutomationPeer keeps
            // reading the previous cache for the whole pass.
            _cachedChildren = itemCachedPeers;

            return children;
        }

        /// <summary>
        /// Gets the control name for the data item peer in UI Automation tree.
        /// </summary>
        protected override string GetClassNameCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetClassName();
            }

            ThrowElementNotAvailableException();
            return string.Empty;
        }

        /// <summary>
        /// Gets the clickable screen coordinates of the data item peer.
        /// </summary>
        protected override Point GetClickablePointCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetClickablePoint();
            }

            ThrowElementNotAvailableException();
            return new Point();
        }

        /// <summary>
        /// Gets the help text of the data grid item peer.
        /// </summary>
        protected override string GetHelpTextCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetHelpText();
            }

            ThrowElementNotAvailableException();
            return string.Empty;
        }

        #region Members for `System.Windows.Automation.Peers.AutomationPeer` class.
        /// <summary>
        /// Gets the item status of the data grid row.
        /// </summary>
        protected override string GetItemStatusCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetItemStatus();
            }

            ThrowElementNotAvailableException();
            return string.Empty;
        }

        /// <summary>
        /// Gets the item type of the data grid row.
        /// </summary>
        protected override string GetItemTypeCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetItemType();
            }

            ThrowElementNotAvailableException();
            return string.Empty;
        }

        /// <summary>
        /// Gets the System.Windows.Automation.Peers.AutomationPeer that labeled the data grid row.
        /// </summary>
        protected override AutomationPeer GetLabeledByCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetLabeledBy();
            }

            ThrowElementNotAvailableException();
            return null;
        }

        /// <summary>
        /// Gets the Name string provided by the item container peer.
        /// </summary>
        protected override string GetNameCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetName();
            }

            ThrowElementNotAvailableException();
            return string.Empty;
        }

        /// <summary>
        /// Gets the orientation value of the data grid row item.
        /// </summary>
        protected override AutomationOrientation GetOrientationCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetOrientation();
            }

            ThrowElementNotAvailableException();
            return AutomationOrientation.None;
        }

        /// <summary>
        /// Returns the automation peer if it supports the specified pattern.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.GetPattern(patternInterface);
            }

            // A row without a container is virtualized; this peer realizes it.
            if (patternInterface == PatternInterface.VirtualizedItem)
            {
                return this;
            }

            ThrowElementNotAvailableException();
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether the System.Windows.Automation.Peers.AutomationPeer
        /// currently has keyboard focus.
        /// </summary>
        protected override bool HasKeyboardFocusCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.HasKeyboardFocus();
            }

            ThrowElementNotAvailableException();
            return false;
        }

        /// <summary>
        /// Indicates whether the System.Windows.Automation.Peers.AutomationPeer is a content element.
        /// </summary>
        protected override bool IsContentElementCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.IsContentElement();
            }

            ThrowElementNotAvailableException();
            // Returns true for unrealized rows so they stay visible in both the content view and
            // the control view of the tree.
            return true;
        }

        /// <summary>
        /// Indicates whether the System.Windows.Automation.Peers.AutomationPeer is a control element.
        /// </summary>
        protected override bool IsControlElementCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.IsControlElement();
            }

            ThrowElementNotAvailableException();
            return true;
        }

        /// <summary>
        /// Gets a value that indicates whether the Automation provider represented by the
        /// System.Windows.Automation.Peers.AutomationPeer object is enabled.
        /// </summary>
        protected override bool IsEnabledCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.IsEnabled();
            }

            ThrowElementNotAvailableException();
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the data grid row can accept keyboard focus.
        /// </summary>
        protected override bool IsKeyboardFocusableCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.IsKeyboardFocusable();
            }

            ThrowElementNotAvailableException();
            return false;
        }

        /// <summary>
        /// Indicates that the System.Windows.Automation.Peers.AutomationPeer is off-screen.
        /// </summary>
        protected override bool IsOffscreenCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.IsOffscreen();
            }

            // A row without a container is virtualized, so it is not on screen.
            ThrowElementNotAvailableException();
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the data grid row is a password control.
        /// </summary>
        protected override bool IsPasswordCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.IsPassword();
            }

            ThrowElementNotAvailableException();
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the data grid row is required to be filled in a form.
        /// </summary>
        protected override bool IsRequiredForFormCore()
        {
            
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                return item.IsRequiredForForm();
            }

            ThrowElementNotAvailableException();
            return false;
           
        }

        /// <summary>
        /// Sets the keyboard input focus on the data grid item.
        /// </summary>
        protected override void SetFocusCore()
        {
            AutomationPeer item = GetItemContainerPeer();
            if (item != null)
            {
                item.SetFocus();
            }

            // Reached even after a successful SetFocus; the call has no effect because its body is
            // empty.
            ThrowElementNotAvailableException();
        }
        #endregion
        #endregion

        /// <summary>
        /// Scrolls the current item into view.
        /// </summary>
        public void Realize()
        {
            DataGrid dataGrid = (_dataGridPeer.Owner as DataGrid);

            // Only when containers are generated can a missing container be trusted to mean the
            // item is not generated; otherwise the lookup is retried after layout.
            if (dataGrid.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                FrameworkElement element = dataGrid.ItemContainerGenerator.ContainerFromItem(Item) as FrameworkElement;

                if (element != null)
                {
                    element.BringIntoView();
                    return;
                }

                // When containers are generated but this item has none, because it is
                // virtualized, the grid scrolls to the item, which generates its row.
                dataGrid.ScrollIntoView(Item);
            }
            else
            {
                // Loaded priority runs after layout, by which time generation may have produced
                // the container.
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(BringItemIntoView));
            }
        }

        /// <summary>
        /// Bring item into view based on the DataItemPeer
        /// </summary>
        private void BringItemIntoView()
        {
            DataGrid dataGrid = (_dataGridPeer.Owner as DataGrid);

            FrameworkElement element = dataGrid.ItemContainerGenerator.ContainerFromItem(Item) as FrameworkElement;
            if (element != null)
            {
                element.BringIntoView();
            }
            else
            {
                dataGrid.ScrollIntoView(Item);
            }

        }

        #region Interface IItemContainerProvider
        /// <summary>
        /// Returns the first item containing the specified propertyId and value.
        /// The property may or may not be visible as a data grid cell presenter.
        /// </summary>
        public IRawElementProviderSimple FindItemByProperty
            (IRawElementProviderSimple startAfter, int propertyId, object value)
        {
            // Always returns null, so lookup by property finds nothing.
            return null;
        }
        #endregion
    }
}

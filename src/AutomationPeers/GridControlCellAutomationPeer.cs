using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace BelneLia.TorroRex.GridControls.AutomationPeers
{
    /// <summary>
    /// Automation peer of a realized <see cref="GridControlCell"/>. It names the cell by its display
    /// text and gives its value through the Value pattern. Within a grid it is reached through the
    /// <see cref="GridControlDGItemCellAutomationPeer"/> of the same cell, which becomes its
    /// events source.
    /// </summary>
    public class GridControlCellAutomationPeer : FrameworkElementAutomationPeer, IValueProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GridControlCellAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The cell control.</param>
        public GridControlCellAutomationPeer(GridControlCell owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the cell control this peer stands for.
        /// </summary>
        private GridControlCell OwningCell
        {
            get
            {
                return (GridControlCell)this.Owner;
            }
        }

        #region IValueProvider

        /// <summary>
        /// Gets a value indicating whether the cell's value can't be changed: true when the cell has
        /// no data or its data is read-only.
        /// </summary>
        bool IValueProvider.IsReadOnly
        {
            get
            {
                IDataCell cell = this.OwningCell.Cell;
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
                IDataCell cell = this.OwningCell.Cell;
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

            AutomationPeerHelpers.SetCellValue(this.OwningCell.Cell, value);
        }

        #endregion

        /// <summary>
        /// Returns the Value pattern when the cell shows data, else the patterns of the base peer.
        /// </summary>
        /// <param name="patternInterface">The requested pattern.</param>
        /// <returns>The pattern provider, or null.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Value && this.OwningCell.Cell != null)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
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
        /// Returns the class name of the owner.
        /// </summary>
        /// <returns>The class name.</returns>
        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().Name;
        }

        /// <summary>
        /// Returns the name set through <c>AutomationProperties.Name</c>, else the text the cell shows.
        /// </summary>
        /// <returns>The name.</returns>
        protected override string GetNameCore()
        {
            string name = base.GetNameCore();
            if (string.IsNullOrEmpty(name))
            {
                name = Internal.GridControlCellHelper.GetDisplayText(this.OwningCell.Cell);
            }

            return name;
        }

        /// <summary>
        /// Returns the help text set through <c>AutomationProperties.HelpText</c>, else the cell's tooltip.
        /// </summary>
        /// <returns>The help text.</returns>
        protected override string GetHelpTextCore()
        {
            string helpText = base.GetHelpTextCore();
            if (string.IsNullOrEmpty(helpText) && this.OwningCell.Cell != null)
            {
                helpText = this.OwningCell.Cell.Tooltip ?? string.Empty;
            }

            return helpText;
        }
    }
}

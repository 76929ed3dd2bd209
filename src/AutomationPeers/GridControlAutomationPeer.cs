using System.Windows.Automation.Peers;

namespace BelneLia.TorroRex.GridControls.AutomationPeers
{
    /// <summary>
    /// Automation peer of a <see cref="GridControl"/>. Its children are the peers of the elements
    /// in its template, among them the data grid, whose peer serves the rows and cells.
    /// </summary>
    public class GridControlAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GridControlAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The grid control.</param>
        public GridControlAutomationPeer(GridControl owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the grid control this peer stands for.
        /// </summary>
        private GridControl OwningGridControl
        {
            get
            {
                return (GridControl)this.Owner;
            }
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
        /// Returns the control type: a pane that holds the data grid.
        /// </summary>
        /// <returns><see cref="AutomationControlType.Pane"/>.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }

        /// <summary>
        /// Returns the name set through <c>AutomationProperties.Name</c>, else the grid's title.
        /// </summary>
        /// <returns>The name.</returns>
        protected override string GetNameCore()
        {
            string name = base.GetNameCore();
            if (string.IsNullOrEmpty(name))
            {
                name = this.OwningGridControl.Title ?? string.Empty;
            }

            return name;
        }
    }
}

/*
 * Carries a query about whether a cut is allowed. The grid is both the owner and the event source.
 * CanCut is nullable and starts null.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Collections.Generic;
    using System.Windows;

    public class GridControlCanCutEventArgs : GridControlEventArgs
    {
        public bool? CanCut { get; set; }

        public IList<IList<string>> PastingData { get; private set; }

        /// <summary>
        /// The grid is passed twice: as the owning GridControl and as the routed event source.
        /// </summary>
        public GridControlCanCutEventArgs(GridControl gc, RoutedEvent routedEvent)
            : base(gc, routedEvent, gc)
        {
        }
    }
}

/*
 * Base event data for events about a single GridControlCell. It requires that cell and exposes it
 * to handlers.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    /// <summary>
    /// Represents the base event argument for GridControlCell.
    /// </summary>
    public class GridControlCellEventArgs : RoutedEventArgs
    {
        public GridControlCell GridControlCell { get; private set; }

        public GridControlCellEventArgs(GridControlCell gridControlCell, RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            // A null cell is rejected here, so derived args and handlers can rely on
            // GridControlCell being set.
            if (gridControlCell == null) throw new System.ArgumentNullException("gridControlCell");
            this.GridControlCell = gridControlCell;
        }
    }
}

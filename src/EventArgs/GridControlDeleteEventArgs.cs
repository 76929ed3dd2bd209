/*
 * Carries routed event data for a delete on a grid, adding nothing beyond the owner grid, routed
 * event and source.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    public class GridControlDeleteEventArgs : GridControlEventArgs
    {
        public GridControlDeleteEventArgs(GridControl gridControl, RoutedEvent routedEvent, object source)
            : base(gridControl, routedEvent, source)
        {
        }
    }
}

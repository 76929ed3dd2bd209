/*
 * Carries routed event data for a finished column drag; it adds nothing beyond the routed event
 * and its source.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    public class ColumnDragCompletedEventArgs : System.Windows.RoutedEventArgs
	{
		public ColumnDragCompletedEventArgs(RoutedEvent routedEvent, object source)
			: base(routedEvent, source)
		{
		}
	}
}

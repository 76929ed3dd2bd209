/*
 * Carries routed event data for a column drag in progress, plus a Cancel flag that handlers can
 * set.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    public class ColumnDraggingEventArgs : System.Windows.RoutedEventArgs
	{
		public ColumnDraggingEventArgs(RoutedEvent routedEvent, object source)
			: base(routedEvent, source)
		{
		}
	    public bool Cancel { get; set; }
	}
}

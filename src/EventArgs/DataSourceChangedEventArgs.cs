/*
 * Carries routed event data for a change of data source; it adds nothing beyond the routed event
 * and its source.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    public class DataSourceChangedEventArgs : System.Windows.RoutedEventArgs
	{
		public DataSourceChangedEventArgs(RoutedEvent routedEvent, object source)
			: base(routedEvent, source)
		{
		}
	}
}

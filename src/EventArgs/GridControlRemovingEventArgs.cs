namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    /// <summary>
    /// Represents the event data for the GridControlRemoving event.
    /// </summary>
    public class GridControlRemovingEventArgs : GridControlEventArgs
    {
        /// <summary>
        /// Gets or sets a value that indicates whether the operation should be canceled.
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Setting Cancel asks for the grid's removal to stop.
        /// </summary>
        public GridControlRemovingEventArgs(GridControl gridControl, RoutedEvent routedEvent, object source)
            : base(gridControl, routedEvent, source)
        {
        }
    }
}

namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    /// <summary>
    /// Lets a handler supply Content for a popup shown on a cell.
    /// </summary>
    public class GridControlCellPopupEventArgs : GridControlCellEventArgs
    {
        /// <summary>
        /// Sets or gets the element should be displayed in the popup window.
        /// </summary>
        public object Content { get; set; }

        public GridControlCellPopupEventArgs(GridControlCell gridControlCell, RoutedEvent routedEvent, object source)
            : base(gridControlCell, routedEvent, source)
        {
        }
    }
}

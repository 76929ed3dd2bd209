namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;
    
    /// <summary>
    /// Represents the base event argument for GridControl.
    /// </summary>
    public class GridControlEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets the owner GridControl.
        /// </summary>
        public GridControl GridControl { get; private set; }

        /// <summary>
        /// Initializes a new instance of the GridControlEventArgs class.
        /// </summary>
        /// <param name="gridControl">The owner GridControl.</param>
        /// <param name="routedEvent">The RoutedEvent.</param>
        /// <param name="source">The source owns the event.</param>
        public GridControlEventArgs(GridControl gridControl, RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            if (gridControl == null) throw new System.ArgumentNullException("gridControl");
            this.GridControl = gridControl;
        }
    }
}

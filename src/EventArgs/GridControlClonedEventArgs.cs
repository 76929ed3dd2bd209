namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    /// <summary>
    /// Represents the event data for the cloned event.
    /// </summary>
    public class GridControlClonedEventArgs : GridControlEventArgs
    {
        /// <summary>
        /// Gets the PageSheet with the GridControl which is cloned from.
        /// </summary>
        public GridControl BasedGridControl { get; private set; }

        /// <summary>
        /// Initializes a new instance of the GridControlClonedEventArgs class.
        /// </summary>
        /// <param name="basedGridControl">The base GridControl which is cloned from.</param>
        /// <param name="clonedPageSheet">The current GridControl which is cloned to.</param>
        /// <param name="routedEvent">The RoutedEvent.</param>
        /// <param name="source">The source owns the event.</param>
        public GridControlClonedEventArgs(GridControl basedGridControl, GridControl clonedPageSheet, RoutedEvent routedEvent, object source)
            : base(clonedPageSheet, routedEvent, source)
        {
            if (basedGridControl == null)
                throw new System.ArgumentNullException("basedGridControl");

            this.BasedGridControl = basedGridControl;
        }
    }
}

namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    /// <summary>
    /// Represents the event data for the HeaderSelectionChanged event.
    /// </summary>
    public class HeaderSelectedItemChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets the owner column.
        /// </summary>
        public DataColumn Column { get; private set; }

        /// <summary>
        /// Gets the old value selected from hearder.
        /// </summary>
        public object OldHeaderSelectedItem { get; private set; }

        /// <summary>
        /// Gets the selected value whichever selected from header.
        /// </summary>
        public object NewHeaderSelectedItem { get; private set; }

        /// <summary>
        /// The column must not be null; the old and new items may be null.
        /// </summary>
        public HeaderSelectedItemChangedEventArgs(DataColumn column, object oldHeaderSelectedItem, object newHeaderSelectedItem,
            RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            if (column == null) throw new System.ArgumentNullException("column");

            this.Column = column;
            this.OldHeaderSelectedItem = oldHeaderSelectedItem;
            this.NewHeaderSelectedItem = newHeaderSelectedItem;
        }
    }
}

namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    /// <summary>
    /// Carries one cell of a paste to the CellPasting handlers. Result starts as true; a handler
    /// vetoes pasting into this cell by setting it to false.
    /// </summary>
    public class CellPastingEventArgs : RoutedEventArgs
    {
        public CellPastingEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            this.Result = true;
        }

        /// <summary>
        /// The target cell of the paste.
        /// </summary>
        public IDataCell Cell { get; set; }

        /// <summary>
        /// The value to paste into the cell.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// True to paste the value, false to skip this cell. With several handlers the last
        /// assignment wins.
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// The row of the value within the pasted clipboard block.
        /// </summary>
        public int ClipboardRowIndex { get; set; }

        /// <summary>
        /// The column of the value within the pasted clipboard block.
        /// </summary>
        public int ClipboardColumnIndex { get; set; }
    }
}

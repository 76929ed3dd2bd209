/*
 * Carries the data about to be pasted and where it would go, so handlers can answer whether a
 * paste can succeed. The grid serves as both owner and event source.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Collections.Generic;
    using System.Windows;

    public class GridControlCanPasteEventArgs : GridControlEventArgs
    {
        /// <summary>
        /// TRUE if paste is expected to success, FALSE if fault.
        /// </summary>
        public bool? CanPaste { get; set; }

        /// <summary>
        /// Holds the paste content. Each inner list is one row of strings, for example two rows of
        /// three cells give a 2 by 3 block.
        /// </summary>
        public IList<IList<string>> PastingData { get; private set; } 

        public GridControlCanPasteEventArgs(IList<IList<string>> data, GridControl gc, RoutedEvent routedEvent)
            : base(gc, routedEvent, gc)
        {
            // Paste data is required. An empty outer list passes this check.
            if (data == null) throw new System.ArgumentNullException("data");
            this.PastingData = data;
        }

        /// <summary>
        /// This and the other position and count properties are not set by the constructor, so they
        /// stay 0 until the raiser fills them.
        /// </summary>
        public int StartRowIndex { get; set; }

        public int StartColumnIndex { get; set; }

        public int SelectedRowsCount { get; set; }

        public int SelectedColumnsCount { get; set; }
    }
}

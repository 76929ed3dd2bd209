/*
 * Carries the pasted block and its position after a paste, along with Cancel and
 * ShouldDelayPasting flags. The grid is both owner and source.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Collections.Generic;
    using System.Windows;

    public class GridControlPasteCompletedEventArgs : GridControlEventArgs
    {
        public bool Cancel { get; set; }

        public bool ShouldDelayPasting { get; set; }

        /// <summary>
        /// Unlike the pasting args, this has a public setter, so handlers may replace the data.
        /// </summary>
        public IList<IList<string>> PastingData { get; set; } 

        public GridControlPasteCompletedEventArgs(IList<IList<string>> data, GridControl gc, RoutedEvent routedEvent)
            : base(gc, routedEvent, gc)
        {
            // Paste data is required at construction. The public setter can still assign null
            // later.
            if (data == null) throw new System.ArgumentNullException("data");
            this.PastingData = data;
        }

        public int StartRowIndex { get; set; }

        public int StartColumnIndex { get; set; }

        public int SelectedRowsCount { get; set; }

        public int SelectedColumnsCount { get; set; }
    }
}

/*
 * Carries the data about to be pasted and its target position, with Cancel and ShouldDelayPasting
 * flags that handlers can set. The grid is both owner and source.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Collections.Generic;
    using System.Windows;

    public class GridControlPastingEventArgs : GridControlEventArgs
    {
        public bool Cancel { get; set; }

        public bool ShouldDelayPasting { get; set; }

        /// <summary>
        /// Handlers cannot replace this list but can change its contents.
        /// </summary>
        public IList<IList<string>> PastingData { get; private set; } 

        public GridControlPastingEventArgs(IList<IList<string>> data, GridControl gc, RoutedEvent routedEvent)
            : base(gc, routedEvent, gc)
        {
            // Paste data is required. An empty outer list is still accepted.
            if (data == null) throw new System.ArgumentNullException("data");
            this.PastingData = data;
        }

        public int StartRowIndex { get; set; }

        public int StartColumnIndex { get; set; }

        public int SelectedRowsCount { get; set; }

        public int SelectedColumnsCount { get; set; }
    }
}

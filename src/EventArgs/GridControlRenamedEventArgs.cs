/*
 * Carries a grid's old and new titles for a rename, plus a Cancel flag that handlers may set.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    public class GridControlRenamedEventArgs : GridControlEventArgs
    {
        public string OldTitle { get; private set; }

        public string NewTitle { get; private set; }

        public bool Cancel { get; set; }

        public GridControlRenamedEventArgs(string oldTitle, string newTitle, GridControl gridControl, RoutedEvent routedEvent, object source)
            : base(gridControl, routedEvent, source)
        {
            // Neither title is checked, so either may be null or empty, and the two may be equal.
            this.OldTitle = oldTitle;
            this.NewTitle = newTitle;
        }
    }
}

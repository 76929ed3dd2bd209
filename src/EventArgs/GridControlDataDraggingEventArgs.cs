/*
 * Carries the data object being dragged over or into a grid, so handlers can inspect it.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;

    public class GridControlDataDraggingEventArgs : GridControlEventArgs
    {
        public IDataObject DataObject { get; private set; }

        public GridControlDataDraggingEventArgs(IDataObject dataObject, GridControl gridControl, RoutedEvent routedEvent, object source)
            : base(gridControl, routedEvent, source)
        {
            // A data object is required, so handlers can read DataObject without a null check.
            if (dataObject == null)
                throw new System.ArgumentNullException("dataObject");

            this.DataObject = dataObject;
        }
    }
}

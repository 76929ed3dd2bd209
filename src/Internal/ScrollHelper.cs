using System;
using System.Windows;
using System.Windows.Controls;
using BelneLia.TorroRex.GridControls.EventArgs;

namespace BelneLia.TorroRex.GridControls.Internal
{
    /// <summary>
    /// Finds the scroll viewer of the grid's inner DataGrid, applies the grid's scroll bar settings
    /// to it and reports its scrolling to the grid.
    /// </summary>
    internal class ScrollHelper
    {
        /// <summary>
        /// Name of the scroll viewer in the stock DataGrid template.
        /// </summary>
        private const string ScrollViewerPartName = "DG_ScrollViewer";

        private readonly GridControl _gc;
        private ScrollViewer _scrollViewer;
        private DataGrid _hookedDataGrid;

        public ScrollHelper(GridControl gc)
        {
            if (gc == null)
            {
                throw new ArgumentNullException("gc");
            }

            _gc = gc;
        }

        /// <summary>
        /// Gets the scroll viewer of the inner DataGrid, or null while its template is not applied.
        /// </summary>
        public ScrollViewer ScrollViewer
        {
            get
            {
                var dataGrid = _gc.DataGrid;
                if (dataGrid == null)
                {
                    return null;
                }

                if (_scrollViewer == null || _hookedDataGrid != dataGrid)
                {
                    dataGrid.ApplyTemplate();
                    _scrollViewer = dataGrid.Template == null ? null : dataGrid.Template.FindName(ScrollViewerPartName, dataGrid) as ScrollViewer;
                }

                return _scrollViewer;
            }
        }

        /// <summary>
        /// Applies the grid's deferred scrolling to the scroll viewer, and starts reporting its
        /// scrolling. Runs again once the DataGrid is loaded when its template is not applied yet.
        /// The scroll bar visibilities are not set here: the scroll viewer takes them from the
        /// DataGrid, which takes them from the grid's template.
        /// </summary>
        public void InitializeScrollBars()
        {
            var dataGrid = _gc.DataGrid;
            if (dataGrid == null)
            {
                return;
            }

            var scrollViewer = this.ScrollViewer;
            if (scrollViewer == null)
            {
                dataGrid.Loaded -= DataGrid_Loaded;
                dataGrid.Loaded += DataGrid_Loaded;
                return;
            }

            // WPF defers the thumb dragging of both scroll bars together.
            scrollViewer.IsDeferredScrollingEnabled = _gc.IsHorizontalScrollDeferred || _gc.IsVerticalScrollDeferred;

            if (_hookedDataGrid != dataGrid)
            {
                if (_hookedDataGrid != null)
                {
                    _hookedDataGrid.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(DataGrid_ScrollChanged));
                }

                dataGrid.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(DataGrid_ScrollChanged));
                _hookedDataGrid = dataGrid;
            }
        }

        /// <summary>
        /// Scrolls the grid by one row.
        /// </summary>
        public void ScrollVertically(bool isUp)
        {
            var scrollViewer = this.ScrollViewer;
            if (scrollViewer == null)
            {
                return;
            }

            if (isUp)
            {
                scrollViewer.LineUp();
            }
            else
            {
                scrollViewer.LineDown();
            }
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            ((DataGrid)sender).Loaded -= DataGrid_Loaded;
            this.InitializeScrollBars();
        }

        private void DataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Editors and other scroll viewers inside the cells report here too.
            if (e.OriginalSource != _scrollViewer)
            {
                return;
            }

            _gc.OnScrollChanged(new GridControlScrollChangedEventArgs(e, GridControl.ScrollChangedEvent, _gc));

            if (e.HorizontalChange != 0 || e.ViewportWidthChange != 0 || e.ExtentWidthChange != 0)
            {
                _gc.OnHorizontalScrollChanged();
            }
        }
    }
}

/*
 * Holds a full copy of scroll measurements for a grid's scroll change as plain values, so the data
 * can travel on a routed event of its own. Extent is the total content size, Viewport is the
 * visible part, and Offset is the current scroll position. Each *Change value is the difference
 * from the previous value of that measurement. For example, VerticalOffset 120 with VerticalChange
 * 20 means the view moved down from offset 100. One constructor takes each value explicitly. The
 * other copies all twelve values from a WPF ScrollChangedEventArgs.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;
    using System.Windows.Controls;

    public class GridControlScrollChangedEventArgs : RoutedEventArgs
    {
        public double ExtentHeight { get; private set; }

        public double ExtentHeightChange { get; private set; }

        public double ExtentWidth { get; private set; }

        public double ExtentWidthChange { get; private set; }

        public double HorizontalChange { get; private set; }

        public double HorizontalOffset { get; private set; }

        public double VerticalChange { get; private set; }

        public double VerticalOffset { get; private set; }

        public double ViewportHeight { get; private set; }

        public double ViewportHeightChange { get; private set; }

        public double ViewportWidth { get; private set; }

        public double ViewportWidthChange { get; private set; }

        /// <summary>
        /// Stores the twelve values unchanged, with no range or sign checks. Negative changes mean
        /// a decrease, such as scrolling up or shrinking the viewport.
        /// </summary>
        public GridControlScrollChangedEventArgs(double extentHeight, double extentHeightChange, double extentWidth, double extentWidthChange, double horizontalChange, double horizontalOffset,
            double verticalChange, double verticalOffset, double viewportHeight, double viewportHeightChange, double viewportWidth, double viewportWidthChange, RoutedEvent routedEvent, object source) 
            : base(routedEvent, source)
        {
            this.ExtentHeight = extentHeight;
            this.ExtentHeightChange = extentHeightChange;
            this.ExtentWidth =extentWidth;
            this.ExtentWidthChange = extentWidthChange;
            this.HorizontalChange = horizontalChange;
            this.HorizontalOffset = horizontalOffset;
            this.VerticalChange = verticalChange;
            this.VerticalOffset = verticalOffset;
            this.ViewportHeight = viewportHeight;
            this.ViewportHeightChange = viewportHeightChange;
            this.ViewportWidth = viewportWidth;
            this.ViewportWidthChange = viewportWidthChange;
        }

        /// <summary>
        /// Copies every measurement from a WPF scroll event. The arguments are read before the
        /// chained constructor runs, so a null originalEventArgs throws NullReferenceException, not
        /// ArgumentNullException.
        /// </summary>
        public GridControlScrollChangedEventArgs(ScrollChangedEventArgs originalEventArgs, RoutedEvent routedEvent, object source)
            : this(originalEventArgs.ExtentHeight, originalEventArgs.ExtentHeightChange, originalEventArgs.ExtentWidth, originalEventArgs.ExtentWidthChange, 
            originalEventArgs.HorizontalChange, originalEventArgs.HorizontalOffset, originalEventArgs.VerticalChange, originalEventArgs.VerticalOffset,
            originalEventArgs.ViewportHeight, originalEventArgs.ViewportHeightChange, originalEventArgs.ViewportWidth, originalEventArgs.ViewportWidthChange, routedEvent, source)
        {
        }
    }
}

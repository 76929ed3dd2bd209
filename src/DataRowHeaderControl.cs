/*
 * Draws a grid row header as layered full-size rectangles. A background brush is chosen by whether
 * the row is current or selected. A shape brush is then chosen from the forced shape, the grouping
 * state, whether the row is newly added, and whether it is hovered or current. Only the six state
 * properties (IsHovered, IsCurrent, HasRowSelection, IsNewlyAdded, GroupingState,
 * ForceHeaderShape) are registered with AffectsRender, so changing one of them re-runs OnRender.
 * Mouse button, mouse move and drag events go to a per-instance RowHeaderControlHelper before the
 * base handler runs.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelneLia.TorroRex.GridControls.Internal;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// DataRowHeaderControl represents the header of a data row
    /// </summary>
    public class DataRowHeaderControl : FrameworkElement
    {
        #region ActiveBackgroundProperty Methods
        /// <summary>
        /// Background fill used when the row is current or has row selection; OnRender draws the
        /// chosen shape brush on top of it.
        /// </summary>
        public Brush ActiveBackground
        {
            get { return (Brush)GetValue(ActiveBackgroundProperty); }
            set { SetValue(ActiveBackgroundProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so it starts as null. DrawBackground skips a null brush,
        /// which leaves that layer empty.
        /// </summary>
        public static readonly DependencyProperty ActiveBackgroundProperty = DependencyProperty.Register("ActiveBackground", typeof(Brush), typeof(DataRowHeaderControl));
        #endregion

        #region InactiveBackgroundProperty Methods
        /// <summary>
        /// Background fill used when the row is neither current nor selected.
        /// </summary>
        public Brush InactiveBackground
        {
            get { return (Brush)GetValue(InactiveBackgroundProperty); }
            set { SetValue(InactiveBackgroundProperty, value); }
        }

        public static readonly DependencyProperty InactiveBackgroundProperty = DependencyProperty.Register("InactiveBackground", typeof(Brush), typeof(DataRowHeaderControl));
        #endregion

        #region TriangleActiveBrushProperty Methods
        /// <summary>
        /// Shape brush for an ordinary row, meaning one with no collapsed or expanded grouping that
        /// is not newly added. The active variant is chosen while the row is hovered or current.
        /// </summary>
        public Brush TriangleActiveBrush
        {
            get { return (Brush)GetValue(TriangleActiveBrushProperty); }
            set { SetValue(TriangleActiveBrushProperty, value); }
        }

        public static readonly DependencyProperty TriangleActiveBrushProperty = DependencyProperty.Register("TriangleActiveBrush", typeof(Brush), typeof(DataRowHeaderControl));
        #endregion

        #region TriangleInactiveBrushProperty Methods
        public Brush TriangleInactiveBrush
        {
            get { return (Brush)GetValue(TriangleInactiveBrushProperty); }
            set { SetValue(TriangleInactiveBrushProperty, value); }
        }

        public static readonly DependencyProperty TriangleInactiveBrushProperty = DependencyProperty.Register("TriangleInactiveBrush", typeof(Brush), typeof(DataRowHeaderControl));
        #endregion

        #region PlusActiveBrushProperty Methods
        /// <summary>
        /// Drawn for a collapsed group and for a newly added row. When the state comes from
        /// GroupingState the active variant is always used. For a newly added row or a forced
        /// Collapsed shape, the hover/current rule picks active or inactive.
        /// </summary>
        public Brush PlusActiveBrush
        {
            get { return (Brush)GetValue(PlusActiveBrushProperty); }
            set { SetValue(PlusActiveBrushProperty, value); }
        }

        public static readonly DependencyProperty PlusActiveBrushProperty = DependencyProperty.Register("PlusActiveBrush", typeof(Brush), typeof(DataRowHeaderControl));
        #endregion

        #region PlusInactiveBrushProperty Methods
        public Brush PlusInactiveBrush
        {
            get { return (Brush)GetValue(PlusInactiveBrushProperty); }
            set { SetValue(PlusInactiveBrushProperty, value); }
        }

        public static readonly DependencyProperty PlusInactiveBrushProperty = DependencyProperty.Register("PlusInactiveBrush", typeof(Brush), typeof(DataRowHeaderControl));
        #endregion

        #region MinusActiveBrushProperty Methods
        /// <summary>
        /// Drawn for an expanded group, whether that comes from GroupingState or ForceHeaderShape,
        /// regardless of hover or current state.
        /// </summary>
        public Brush MinusActiveBrush
        {
            get { return (Brush)GetValue(MinusActiveBrushProperty); }
            set { SetValue(MinusActiveBrushProperty, value); }
        }

        public static readonly DependencyProperty MinusActiveBrushProperty = DependencyProperty.Register("MinusActiveBrush", typeof(Brush), typeof(DataRowHeaderControl));
        #endregion

        #region MinusInactiveBrushProperty Methods
        public Brush MinusInactiveBrush
        {
            get { return (Brush)GetValue(MinusInactiveBrushProperty); }
            set { SetValue(MinusInactiveBrushProperty, value); }
        }

        public static readonly DependencyProperty MinusInactiveBrushProperty = DependencyProperty.Register("MinusInactiveBrush", typeof(Brush), typeof(DataRowHeaderControl));
        #endregion

        #region IsHoveredProperty Property Methods
        /// <summary>
        /// Set from outside this class. AffectsRender makes a change repaint the header, which
        /// switches between the active and inactive shape brushes.
        /// </summary>
        public bool IsHovered
        {
            get { return (bool)GetValue(IsHoveredProperty); }
            set { SetValue(IsHoveredProperty, value); }
        }

        public static readonly DependencyProperty IsHoveredProperty = DependencyProperty.Register("IsHovered", typeof(bool), typeof(DataRowHeaderControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region IsCurrentProperty Property Methods
        /// <summary>
        /// Used twice in OnRender: with HasRowSelection it selects the background, and with
        /// IsHovered it selects the active shape brush.
        /// </summary>
        public bool IsCurrent
        {
            get { return (bool)GetValue(IsCurrentProperty); }
            set { SetValue(IsCurrentProperty, value); }
        }

        public static readonly DependencyProperty IsCurrentProperty = DependencyProperty.Register("IsCurrent", typeof(bool), typeof(DataRowHeaderControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)); 
        #endregion

        #region HasRowSelectionProperty Property Methods
        public bool HasRowSelection
        {
            get { return (bool)GetValue(HasRowSelectionProperty); }
            set { SetValue(HasRowSelectionProperty, value);  }
        }

        public static readonly DependencyProperty HasRowSelectionProperty = DependencyProperty.Register("HasRowSelection", typeof(bool), typeof(DataRowHeaderControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)); 
        #endregion

        #region IsNewlyAddedProperty Property Methods
        /// <summary>
        /// Consulted only when ForceHeaderShape is None and GroupingState is neither Collapsed nor
        /// Expanded. In that case it swaps the triangle brushes for the plus brushes.
        /// </summary>
        public bool IsNewlyAdded
        {
            get { return (bool)GetValue(IsNewlyAddedProperty); }
            set { SetValue(IsNewlyAddedProperty, value);  }
        }

        public static readonly DependencyProperty IsNewlyAddedProperty = DependencyProperty.Register("IsNewlyAdded", typeof(bool), typeof(DataRowHeaderControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)); 
        #endregion

        #region GroupingStateProperty Methods
        public RowGroupingState GroupingState
        {
            get { return (RowGroupingState)GetValue(GroupingStateProperty); }
            set { SetValue(GroupingStateProperty, value); }
        }

        public static readonly DependencyProperty GroupingStateProperty = DependencyProperty.Register("GroupingState", typeof(RowGroupingState), typeof(DataRowHeaderControl), new FrameworkPropertyMetadata(RowGroupingState.None, FrameworkPropertyMetadataOptions.AffectsRender)); 
        #endregion

        #region ForceHeaderShapeProperty Methods
        /// <summary>
        /// Any value other than None replaces GroupingState and IsNewlyAdded in choosing the shape.
        /// The default, None, lets the row's own state decide.
        /// </summary>
        public RowGroupingState ForceHeaderShape
        {
            get { return (RowGroupingState)GetValue(ForceHeaderShapeProperty); }
            set { SetValue(ForceHeaderShapeProperty, value); }
        }

        public static readonly DependencyProperty ForceHeaderShapeProperty = DependencyProperty.Register("ForceHeaderShape", typeof(RowGroupingState), typeof(DataRowHeaderControl), new FrameworkPropertyMetadata(RowGroupingState.None, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        /// <summary>
        /// Shared by every instance; it outlines each drawn rectangle, background and shape alike,
        /// with a 1-unit light gray border.
        /// </summary>
        private static Pen BorderPen { get; set; }

        private RowHeaderControlHelper ControlHelper { get; set; }

        static DataRowHeaderControl()
        {
            // Freezing makes the shared pen unmodifiable, so a single instance can serve all
            // headers on every render pass without change tracking.
            BorderPen = new Pen(Brushes.LightGray, 1.0);
            BorderPen.Freeze();
        }

        public DataRowHeaderControl()
        {
            // Each header owns its own helper, which is given this control when it is created.
            this.ControlHelper = new RowHeaderControlHelper(this);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The helper runs first and the base handler second; every forwarded event below keeps
            // this order.
            this.ControlHelper.OnPreviewMouseLeftButtonDown(e);
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            this.ControlHelper.OnPreviewMouseMove(e);
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this.ControlHelper.OnPreviewMouseLeftButtonUp(e);
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            this.ControlHelper.OnPreviewMouseRightButtonUp(e);
            base.OnPreviewMouseRightButtonUp(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // Drag feedback during drag-over is decided by the helper as well, as are leave and
            // drop handling below.
            this.ControlHelper.OnDragOver(e);
            base.OnDragOver(e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            this.ControlHelper.OnDragLeave(e);
            base.OnDragLeave(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            this.ControlHelper.OnDrop(e);
            base.OnDrop(e);
        }

        /// <summary>
        /// Example: the row is not current, has no selection, ForceHeaderShape is None,
        /// GroupingState is None, IsNewlyAdded is true and it is not hovered. InactiveBackground is
        /// filled first, then PlusInactiveBrush is drawn over it.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Draw the background
            if (this.IsCurrent || this.HasRowSelection)
            {
                // A selected row that is not current gets the same fill as the current row.
                this.DrawBackground(drawingContext, this.ActiveBackground);
            }
            else
            {
                this.DrawBackground(drawingContext, this.InactiveBackground);
            }

            // Draw the shape from the row state unless a shape is forced
            if (this.ForceHeaderShape == RowGroupingState.None)
            {
                // Group rows ignore hover and current state here and always use the active plus or
                // minus brush.
                if (this.GroupingState == RowGroupingState.Collapsed)
                {
                    this.DrawBackground(drawingContext, this.PlusActiveBrush);
                }
                else if (this.GroupingState == RowGroupingState.Expanded)
                {
                    this.DrawBackground(drawingContext, this.MinusActiveBrush);
                }
                else
                {
                    // Ungrouped rows: newly added rows show the plus brushes and other rows the
                    // triangle brushes, each active while hovered or current.
                    if (this.IsNewlyAdded)
                    {
                        if (this.IsHovered || this.IsCurrent)
                        {
                            this.DrawBackground(drawingContext, this.PlusActiveBrush);
                        }
                        else
                        {
                            this.DrawBackground(drawingContext, this.PlusInactiveBrush);
                        }
                    }
                    else
                    {
                        if (this.IsHovered || this.IsCurrent)
                        {
                            this.DrawBackground(drawingContext, this.TriangleActiveBrush);
                        }
                        else
                        {
                            this.DrawBackground(drawingContext, this.TriangleInactiveBrush);
                        }
                    }
                }
            }
            else
            {
                if (this.ForceHeaderShape == RowGroupingState.Collapsed)
                {
                    // Unlike the GroupingState path, a forced Collapsed shape does follow hover
                    // and current state.
                    if (this.IsHovered || this.IsCurrent)
                    {
                        this.DrawBackground(drawingContext, this.PlusActiveBrush);
                    }
                    else
                    {
                        this.DrawBackground(drawingContext, this.PlusInactiveBrush);
                    }
                }
                else if (this.ForceHeaderShape == RowGroupingState.Expanded)
                {
                    this.DrawBackground(drawingContext, this.MinusActiveBrush);
                }
                else if (this.IsHovered || this.IsCurrent)
                {
                    // Any other forced value falls through to the triangle brushes, chosen by
                    // hover and current state.
                    this.DrawBackground(drawingContext, this.TriangleActiveBrush);
                }
                else
                {
                    this.DrawBackground(drawingContext, this.TriangleInactiveBrush);
                }
            }

            base.OnRender(drawingContext);
        }

        void DrawDoubleBackground(DrawingContext dc, Brush background, Brush foreground)
        {
            this.DrawBackground(dc, background);
            this.DrawBackground(dc, foreground);
        }

        /// <summary>
        /// Paints a rectangle covering the whole RenderSize with the given brush and the shared
        /// border pen, so every layer spans the full header.
        /// </summary>
        void DrawBackground(DrawingContext dc, Brush brush)
        {
            // A null brush draws nothing at all, not even the border.
            if (brush != null)
            {
                // DrawBackground will usually get called for the same Brush multiple times so let's make sure it's read-only 
                // so we can avoid any potention perf penalties from freezing it each time
                if (brush.CanFreeze && !brush.IsFrozen)
                {
                    // After this, the brush assigned to the property can no longer be modified by
                    // its owner. A brush that cannot be frozen is drawn as it is.
                    brush.Freeze();
                }

                // Rect(RenderSize) starts at 0,0. For a 20 by 18 header the rectangle is 20 wide
                // and 18 high, with the 1-unit pen centred on its edges.
                dc.DrawRectangle(brush, BorderPen, new Rect(this.RenderSize));
            }
        }
    }
}

/*
 * Automation peer for a grid row that reports itself as a data item. It decides whether it is
 * off-screen by clipping its own size against each clipping ancestor. Its children are the row
 * header, then the cell peers of the GridControlDGItemAutomationPeer that set itself as this
 * peer's EventsSource, then the details presenter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
namespace BelneLia.TorroRex.GridControls.AutomationPeers
{
    public class GridControlDGRowAutomationPeer : FrameworkElementAutomationPeer
    {
        public GridControlDGRowAutomationPeer(GridControlDataGridRow owner) : base(owner)
        {
        }

        /// <summary>
        /// Matches the DataItem type that GridControlDGItemAutomationPeer reports, so the row and
        /// its item peer show the same control type.
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.DataItem;
        }

        private DataGridRow OwningDataGridRow
        {
            get
            {
                return (DataGridRow)Owner;
            }
        }

        private DataGridCellsPresenter CellsPresenter
        {
            get
            {
                return GetCellsPresenter(OwningDataGridRow);
            }
        }

        internal AutomationPeer DetailsPresenterAutomationPeer
        {
            get
            {
                // Returns null when no details presenter is found under the row, and
                // GetChildrenCore then leaves it out.
                DataGridDetailsPresenter detailsPresenter = AutomationPeerHelpers.GetVisualChild<DataGridDetailsPresenter>(OwningDataGridRow);
                if (detailsPresenter != null)
                {
                    return UIElementAutomationPeer.CreatePeerForElement(detailsPresenter);
                }

                return null;
            }
        }

        internal AutomationPeer RowHeaderAutomationPeer
        {
            get
            {
                // Returns null when the row shows no header, and GetChildrenCore then leaves it
                // out.
                DataGridRowHeader rowHeader = AutomationPeerHelpers.GetVisualChild<DataGridRowHeader>(OwningDataGridRow);
                if (rowHeader != null)
                {
                    return UIElementAutomationPeer.CreatePeerForElement(rowHeader);
                }

                return null;
            }
        }

        public static DataGridCellsPresenter GetCellsPresenter(DataGridRow row)
        {
            return AutomationPeerHelpers.GetVisualChild<DataGridCellsPresenter>(row);
        }

        /// <summary>
        /// Uses the owner's runtime type, so a subclass of the row reports its own type name.
        /// </summary>
        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        

        /// <summary>
        /// A hidden row, or a visible row whose clipped rectangle has zero height or width, counts
        /// as off-screen. For example, a row scrolled fully outside its viewport intersects to an
        /// empty rectangle and returns true.
        /// </summary>
        protected override bool IsOffscreenCore()
        {
            if (Owner.IsVisible)
            {
                Rect visibleRect = CalculateVisibleBoundingRect();
                if (!AreClose(visibleRect.Height, 0) &&
                    !AreClose(visibleRect.Width, 0))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The tolerance is Double.Epsilon, the smallest positive double, so in effect only an
        /// exact match counts as close.
        /// </summary>
        private static bool AreClose(double valueA, double valueB)
        {
            return Math.Abs(valueA - valueB) < Double.Epsilon;
        }

        /// <summary>
        /// Starts from the row's render size in its own coordinates and walks up the visual
        /// parents. For each ancestor with a clip, it maps the clip bounds back into row space with
        /// the inverse of the row-to-ancestor transform and intersects. For example, a 200x30 row
        /// under a clip covering rows 20 to 100 in row space gives 200x10.
        /// </summary>
        internal Rect CalculateVisibleBoundingRect()
        {
            Rect ret = new Rect(Owner.RenderSize);

            // The loop stops early once the rectangle is empty or has zero size, because no
            // further clip can enlarge it.
            for (Visual current = VisualTreeHelper.GetParent(Owner) as Visual; current != null && ret != Rect.Empty && ret.Height != 0 && ret.Width != 0; current = VisualTreeHelper.GetParent(current) as Visual)
            {
                Geometry clip = VisualTreeHelper.GetClip(current);
                if (clip != null)
                {
                    GeneralTransform transformer = Owner.TransformToAncestor(current).Inverse;
                    if (transformer != null)
                    {
                        Rect clipBounds = clip.Bounds;
                        clipBounds = transformer.TransformBounds(clipBounds);
                        ret.Intersect(clipBounds);
                    }
                    else
                    {
                        // When the transform cannot be inverted, the clip cannot be mapped, so the
                        // row is treated as not visible at all.
                        ret = Rect.Empty;
                    }
                }
            }

            return ret;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Before the template supplies a cells presenter, it falls back to the base
            // visual-tree children.
            if (CellsPresenter == null)
            {
                return base.GetChildrenCore();
            }

            List<AutomationPeer> ret = new List<AutomationPeer>(3);

            AutomationPeer rowHeader = RowHeaderAutomationPeer;
            if (rowHeader != null)
            {
                ret.Add(rowHeader);
            }

            // EventsSource is set by GridControlDGItemAutomationPeer.GetItemContainerPeer. Without
            // it, no cell peers are added. With it, the item peer's cached cell peers are reused,
            // so repeated calls return the same cell objects.
            GridControlDGItemAutomationPeer owner = this.EventsSource as GridControlDGItemAutomationPeer;
            if (owner != null)
            {
                ret.AddRange(owner.GetCellItemPeers());
            }

            

            AutomationPeer detailsPresenter = DetailsPresenterAutomationPeer;
            if (detailsPresenter != null)
            {
                ret.Add(detailsPresenter);
            }

            return ret;
        }
    }
}

/*
 * Tells handlers which grid context menu is opening and from what part of the grid it was opened.
 * Construction takes either the original routed event or a known cell. On the first read, each
 * Source* property walks up from OriginalEventArgs.OriginalSource to find its element type. The
 * lookups share one resolved flag, so once one of them finds its element, the others stop
 * searching and return their own cached field. The IsOpenFrom* properties are derived from these
 * lookups and from a cached DataGrid ancestor.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using BelneLia.TorroRex.GridControls.Internal;

    public class DefaultContextMenuEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Shared by all three Source* lookups and set once any one of them finds a non-null
        /// element. The cell constructor sets it up front, so no lookup ever touches the null
        /// OriginalEventArgs.
        /// </summary>
        private bool _sourceResolved;
        private DataGridColumnHeader _sourceColumnHeader;
        private DataGridRowHeader _sourceRowHeader;
        private DataGridCell _sourceCell;
        private DataGrid _sourceGrid;

        public GridControl GridControl { get; private set; }

        public ContextMenu DefaultContextMenu { get; private set; }

        public RoutedEventArgs OriginalEventArgs { get; private set; }

        public bool IsOpenFromHeaderPrefixArea
        {
            // True only when none of the other cases match, which means a DataGrid ancestor exists
            // but no column header, row header or cell does. Reading it runs the header and cell
            // lookups in that order.
            get { return !this.IsOpenFromColumnHeader && !this.IsOpenFromRowHeader && !this.IsOpenFromGridCell && !this.IsOpenFromBlankArea; }
        }

        public bool IsOpenFromColumnHeader
        {
            get { return this.SourceColumnHeader != null; }
        }

        public bool IsOpenFromRowHeader
        {
            get { return this.SourceRowHeader != null; }
        }

        public bool IsOpenFromGridCell
        {
            get { return this.SourceCell != null; }
        }

        public bool IsOpenFromBlankArea
        {
            // True when no DataGrid ancestor is found above the click source.
            get { return this.SourceGrid == null; }
        }

        public DataGridColumnHeader SourceColumnHeader
        {
            get { return ResolveSourceElement(ref this._sourceColumnHeader); }
        }

        public DataGridRowHeader SourceRowHeader
        {
            get { return ResolveSourceElement(ref this._sourceRowHeader); }
        }

        public DataGridCell SourceCell
        {
            get { return ResolveSourceElement(ref this._sourceCell); }
        }

        private DataGrid SourceGrid
        {
            get
            {
                // Searches from the original source, or from the fixed cell when there are no
                // original args. A null result is not cached, so each later read searches again.
                if (this._sourceGrid == null)
                    this._sourceGrid = GridControlHelper.GetAncestor<DataGrid>((this.OriginalEventArgs != null ? this.OriginalEventArgs.OriginalSource : this._sourceCell) as DependencyObject, this.GridControl);
                return this._sourceGrid;
            }
        }

        public DefaultContextMenuEventArgs(GridControl gridControl, ContextMenu defaultContextMenu, RoutedEventArgs originalEventArgs, RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            if (gridControl == null)
                throw new System.ArgumentNullException("gridControl");

            if (defaultContextMenu == null)
                throw new System.ArgumentNullException("defaultContextMenu");

            if (originalEventArgs == null)
                throw new System.ArgumentNullException("originalEventArgs");

            this.GridControl = gridControl;
            this.DefaultContextMenu = defaultContextMenu;
            this.OriginalEventArgs = originalEventArgs;
        }

        /// <summary>
        /// This overload fixes the source to a known cell. It leaves OriginalEventArgs null, so
        /// SourceGrid is looked up from the cell.
        /// </summary>
        public DefaultContextMenuEventArgs(GridControl gridControl, ContextMenu defaultContextMenu, DataGridCell gridCell, RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            if (gridControl == null)
                throw new System.ArgumentNullException("gridControl");

            if (defaultContextMenu == null)
                throw new System.ArgumentNullException("defaultContextMenu");

            if (gridCell == null)
                throw new System.ArgumentNullException("gridCell");

            this.GridControl = gridControl;
            this.DefaultContextMenu = defaultContextMenu;
            // Storing the cell directly means SourceCell returns it without any search.
            this._sourceCell = gridCell;
            // Marks the source as resolved, so ResolveSourceElement never reads OriginalEventArgs,
            // which this overload leaves null. SourceColumnHeader and SourceRowHeader then return
            // null.
            this._sourceResolved = true;
        }

        /// <summary>
        /// Searches lazily for the nearest ancestor of type T and writes it into the caller's field
        /// through ref. For example, a right-click on a cell: the column header and row header
        /// searches find nothing and leave the flag false, then the cell search hits and sets it.
        /// Call order therefore matters: if SourceCell is read first and hits, a later
        /// SourceColumnHeader read returns null without searching.
        /// </summary>
        private T ResolveSourceElement<T>(ref T sourceElement) where T : DependencyObject
        {
            if (!this._sourceResolved)
            {
                sourceElement = GridControlHelper.GetAncestor<T>(this.OriginalEventArgs.OriginalSource as DependencyObject, this.GridControl);
                this._sourceResolved = sourceElement != null;
            }

            return sourceElement;
        }
    }
}

/*
 * Adapts a DataColumn to a read-only DataGrid column. The constructor links the two, records the
 * column's original visibility and width, and sets an explicit width only when the column's width
 * differs from the grid's default by at least 1. Cells get no generated element; instead each
 * GridControlCell has its Cell property bound to the row item's indexer, keyed by the column name.
 * VirtualizingWidth can override the width temporarily and restore it afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BelneLia.TorroRex.GridControls
{
    public class GridControlColumn : DataGridColumn
    {
        #region Public Members

        public GridControl GridControlOwner { get; private set; }

        public DataColumn DataColumn { get; private set; }

        public BindingBase Binding
        {
            get
            {
                if (_binding == null)
                {
                    // Created on first use and cached, using the column name at that moment. A
                    // column named Price yields the indexer path [Price], read one way.
                    _binding = new Binding("[" + DataColumn.Name + "]") { Mode = BindingMode.OneWay };
                }

                return _binding;
            }
        }
        
        #region VirtualizingWidth Methods
        /// <summary>
        /// Width applied while virtualizing; null restores the width taken from the data column.
        /// </summary>
        internal double? VirtualizingWidth
        {
            get { return _virtualizingWidth; }
            set
            {
                if (_virtualizingWidth != value) // to avoid circling
                {
                    _virtualizingWidth = value;
                    if (_virtualizingWidth != null)
                    {
                        // A non-null value always wins; for example, 80 gives a fixed width of 80.
                        Width = new DataGridLength(_virtualizingWidth.GetValueOrDefault());
                    }
                    else if (DataColumn.Width != null && !AreClose(DataColumn.Width.Value, GridControlOwner.DataGrid.ColumnWidth.DisplayValue))
                    {
                        // Null restores the constructor's rule: the data column width applies only
                        // when it is at least 1 unit away from the grid's column width.
                        Width = new DataGridLength(DataColumn.Width.Value);
                    }
                    else
                    {
                        // As in the constructor, the column then takes the grid's column width.
                        ClearValue(WidthProperty);
                    }
                }
            }
        } 
        #endregion

        public Visibility OriginalVisibility { get; private set; }

        public double? OriginalWidth { get; private set; }

        #endregion

        #region Private Members

        private BindingBase _binding;

        private double? _virtualizingWidth;

        #endregion

        public GridControlColumn(GridControl owner, DataColumn column)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            if (column == null)
                throw new ArgumentNullException("column");

            // The back-link is set first so the DataColumn can reach this grid column and, through
            // it, the owning GridControl, as the header template selection does.
            column.TargetGridColumn = this;

            GridControlOwner = owner;
            DataColumn = column;
            // The DataColumn object itself is the header content.
            Header = column;
            Visibility = OriginalVisibility = column.Visibility;
            IsReadOnly = true;
            OriginalWidth = column.Width;
            // Example: with a grid column width of 100, a column width of 100.4 leaves Width unset
            // so the grid default applies, while 120 sets an explicit 120.
            if (column.Width != null && !AreClose(column.Width.Value, owner.DataGrid.ColumnWidth.DisplayValue))
            {
                Width = new DataGridLength(column.Width.Value);
            }
        }

        #region GridControlColumn overriding methods

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // Columns are always created with IsReadOnly true, so no editing element is provided.
            throw new NotSupportedException();
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // No element is generated. A GridControlCell gets its Cell property bound instead, and
            // any other cell type is left without bound content.
            var gridCell = cell as GridControlCell;
            if (gridCell != null)
            {
                gridCell.SetBinding(GridControlCell.CellProperty, Binding);
            }

            return null;
        }

        #endregion

        #region Internal methods

        internal void UpdateVisibility(Visibility visibility)
        {
            Visibility = visibility;
            // Recomputed after Visibility is assigned so the frozen line reflects the new state.
            GridControlOwner.InternalFreezingHelper.UpdateColumnFrozenLine();
        }

        #endregion

        /// <summary>
        /// True when the values differ by less than 1: 100 and 100.9 are close, but 100 and 101 are
        /// not.
        /// </summary>
        public static bool AreClose(double x, double y)
        {
            return Math.Abs(x - y) < 1;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace BelneLia.TorroRex.GridControls.Internal
{
    /// <summary>
    /// Provides utility methods for the grid control.
    /// </summary>
    public static class GridControlHelper
    {
        /// <summary>
        /// Return the ancestor recursively.
        /// </summary>
        /// <typeparam name="T">The type of the ancestor.</typeparam>
        /// <param name="descendant">The starting element.</param>
        /// <param name="upperLimit">The ending element.</param>
        /// <returns>The target ancestor.</returns>
        public static T GetAncestor<T>(DependencyObject descendant, DependencyObject upperLimit) where T : DependencyObject
        {
            // A null descendant returns null without walking.
            if (null != descendant)
            {
                // The walk tests the starting element itself first. Visuals move up the visual
                // tree and other nodes up the logical tree, because VisualTreeHelper.GetParent
                // accepts only visuals. The walk stops before upperLimit, so upperLimit itself is
                // never returned even when it is a T.
                for (var pathNode = descendant; null != pathNode && pathNode != upperLimit; pathNode = pathNode is Visual ? VisualTreeHelper.GetParent(pathNode) : LogicalTreeHelper.GetParent(pathNode))
                {
                    var target = pathNode as T;
                    if (null != target)
                    {
                        return target;
                    }
                }
            }

            // Reached when no T lies between descendant and upperLimit, or when the tree runs out
            // before reaching upperLimit.
            return null;
        }

        /// <summary>
        /// Return the ancestor recursively.
        /// </summary>
        /// <typeparam name="T">The type of the ancestor.</typeparam>
        /// <param name="descendant">The starting element.</param>
        /// <returns>The target ancestor.</returns>
        public static T GetAncestor<T>(DependencyObject descendant) where T : DependencyObject
        {
            if (null != descendant)
            {
                // Same walk as the bounded overload, but it can climb up to the root of the tree.
                for (var pathNode = descendant; null != pathNode; pathNode = pathNode is Visual ? VisualTreeHelper.GetParent(pathNode) : LogicalTreeHelper.GetParent(pathNode))
                {
                    var target = pathNode as T;
                    if (null != target)
                    {
                        return target;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Get the grid control cell control.
        /// </summary>
        /// <param name="e">The mouse event arguments.</param>
        /// <param name="gc">The grid control.</param>
        /// <returns>The target grid control cell.</returns>
        public static GridControlCell GetCellControl(this MouseEventArgs e, GridControl gc)
        {
            if (null == e)
            {
                throw new ArgumentNullException("e");
            }

            if (null == gc)
            {
                throw new ArgumentNullException("gc");
            }

            // The walk ends at gc, so elements above the grid are not searched. If OriginalSource
            // is not a DependencyObject, the result is null.
            return GridControlHelper.GetAncestor<GridControlCell>(e.OriginalSource as DependencyObject, gc);
        }

        /// <summary>
        /// Get the grid control cell information.
        /// </summary>
        /// <param name="cellInfo">The cell information.</param>
        /// <returns>The grid control cell information.</returns>
        public static IDataCell GetCellData(this DataGridCellInfo cellInfo)
        {
            // A default or invalid DataGridCellInfo yields null, as does any item that is not a
            // DataRow or any column that is not a GridControlColumn.
            if (cellInfo.IsValid && null != cellInfo.Item && null != cellInfo.Column)
            {
                var row = cellInfo.Item as DataRow;
                var column = cellInfo.Column as GridControlColumn;
                if (null != row && null != column)
                {
                    return row[column.DataColumn];
                }
            }

            return null;
        }

        /// <summary>
        /// Get the grid control cell information.
        /// </summary>
        /// <param name="cellInfo">The cell information.</param>
        /// <returns>The grid control cell information.</returns>
        public static DataCellInfo GetDataCellInfo(this DataGridCellInfo cellInfo)
        {
            if (cellInfo.IsValid && null != cellInfo.Item && null != cellInfo.Column)
            {
                var row = cellInfo.Item as DataRow;
                var column = cellInfo.Column as GridControlColumn;
                if (null != row && null != column)
                {
                    return new DataCellInfo(row, column.DataColumn);
                }
            }

            // On any mismatch this returns a default-constructed DataCellInfo, never null.
            return new DataCellInfo();
        }

        /// <summary>
        /// Get the cell value at the given row and column.
        /// </summary>
        /// <param name="row">The data row.</param>
        /// <param name="column">The data column.</param>
        /// <returns>The cell value.</returns>
        public static object GetDirectValueAt(DataRow row, DataColumn column)
        {
            if (null == row)
            {
                throw new ArgumentNullException("row");
            }

            if (null == column)
            {
                throw new ArgumentNullException("column");
            }

            // The value is read through the owning grid's cell value helper. A column with no grid
            // column or no owner gives null, which looks the same as a cell whose value is null.
            if (null != column.TargetGridColumn && null != column.TargetGridColumn.GridControlOwner)
            {
                return column.TargetGridColumn.GridControlOwner.InternalCellValueHelper.GetCellValue(row, column);
            }

            return null;
        }

        /// <summary>
        /// Finds the DataGridRow that holds a row header, searching no higher than grid. Returns
        /// null if the header is not inside a row below grid.
        /// </summary>
        public static DataGridRow GetDataGridRow(this DataGridRowHeader header, DataGrid grid)
        {
            if (null == header)
            {
                throw new ArgumentNullException("header");
            }

            if (null == grid)
            {
                throw new ArgumentNullException("grid");
            }

            return GridControlHelper.GetAncestor<DataGridRow>(header, grid);
        }
    }
}

/*
 * Generates GridControlCell containers for a row's cells. When the owning grid skips read-only
 * cells during navigation, it binds each new cell's IsTabStop to the inverse of its IDataCell's
 * IsReadOnly. Arrange and container preparation discard any exception thrown by the base
 * DataGridCellsPresenter.
 */
namespace BelneLia.TorroRex.GridControls
{
    using System;
    using System.Windows;

    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using System.Windows.Data;

    /// <summary>
    /// 描述网格单元格呈现器类。
    /// </summary>
    public class GridControlCellsPresenter : DataGridCellsPresenter
    {
        /// <summary>
        /// 定义IsTabStopBinding对象。
        /// </summary>
        private static readonly Binding IsTabStopBinding = new Binding("Cell.IsReadOnly")
        {
            Converter = new BelneLia.TorroRex.GridControls.Converters.BooleanInvertConverter(),
            Mode = BindingMode.OneWay,
            RelativeSource = RelativeSource.Self
        };

        /// <summary>
        /// 当<see cref="T:System.Windows.Controls.DataGridCellsPresenter" />生成一个容器初始化为<see cref="T:System.Windows.Controls.DataGridCell" />时重写<see cref="M:System.Windows.Controls.DataGridCellsPresenter.GetContainerForItemOverride" />的默认行为。
        /// </summary>
        /// <returns>要用作呈现器容器的元素或对象。</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var cell = new GridControlCell();
            // The tab-stop rule is applied once, when the container is created, using the row item
            // the presenter holds at that moment.
            this.SetIsTabStop(cell);

            return cell;
        }

        /// <summary>
        /// 排列数据网格单元，排列失败时保留给定的大小。
        /// </summary>
        /// <param name="finalSize">结束大小</param>
        /// <returns>size对象</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // If the base arrange throws, the exception is dropped and the full finalSize is
            // reported as used.
            Size size = finalSize;
            try
            {
                 size = base.ArrangeOverride(finalSize);
            }
            catch (Exception)
            {
            }

            return size;
        }

        /// <summary>
        /// 当<see cref="T:System.Windows.Controls.DataGridCellsPresenter" />计算子节点所需的大小时重写<see cref="M:System.Windows.Controls.DataGridCellsPresenter.MeasureOverride(System.Windows.Size)" />的默认行为。
        /// </summary>
        /// <param name="availableSize">要提供给子级的可用大小。</param>
        /// <returns>控件所有子级测量之后所需的大小。</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// 准备指定的容器用来显示指定的项。
        /// </summary>
        /// <param name="element">用于显示指定项的容器元素。</param>
        /// <param name="item">指定显示的项。</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            try
            {
                // A failure while preparing a container is dropped, leaving that container as far
                // as the base got.
                base.PrepareContainerForItemOverride(element, item);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 设置容器聚焦焦点顺序属性值。
        /// </summary>
        /// <param name="cell">GridControlCell对象</param>
        private void SetIsTabStop(GridControlCell cell)
        {
            // Only rows whose item is a DataRow linked to a table and a grid are considered; other
            // containers keep their default IsTabStop.
            var dataRow = this.Item as DataRow;
            if (dataRow != null && 
                dataRow.DataTable != null && 
                dataRow.DataTable.GridControl != null && 
                dataRow.DataTable.GridControl.SkipReadonlyCellsWhenNavigation)
            {
                // The shared Binding resolves Cell.IsReadOnly on the cell itself through
                // RelativeSource.Self, and the inverting converter makes a read-only cell not a
                // tab stop.
                cell.SetBinding(Control.IsTabStopProperty, IsTabStopBinding);
            }
        }
    }
}

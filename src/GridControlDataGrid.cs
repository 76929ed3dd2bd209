/*
 * A DataGrid that creates GridControlDataGridRow containers for its items and uses this library's
 * automation peer when the shared UseCustomAutomationPeers switch is on. It also discards any
 * exception thrown by the base mouse-move handling.
 */
namespace BelneLia.TorroRex.GridControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// 描述网格控件数据网格类。
    /// </summary>
    public class GridControlDataGrid : DataGrid
    {
        /// <summary>
        /// 当构造自动化对等项以将行为添加到UI automation中时，重写DataGrid.OnCreateAutomationPeer。
        /// </summary>
        /// <returns>UI 自动化的类特定AutomationPeer子类。</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return !BelneLia.TorroRex.GridControls.AutomationPeers.AutomationPeerHelpers.UseCustomAutomationPeers ?
                base.OnCreateAutomationPeer() : new BelneLia.TorroRex.GridControls.AutomationPeers.GridControlDataGridAutomationPeer(this);
        }

        /// <summary>
        /// 用于<see cref="System.Windows.Controls.ItemContainerGenerator"/>对象，生成函数对对象。
        /// </summary>
        /// <returns>数据网行对象</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridControlDataGridRow();
        }

        /// <summary>
        /// 当光标在datagrid控件内移动时发生。
        /// </summary>
        /// <param name="e">事件数据。</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            try
            {
                // Any exception from the base mouse-move handling is discarded without trace.
                base.OnMouseMove(e);
            }
            catch (Exception)
            {
            }
        }
    }
}

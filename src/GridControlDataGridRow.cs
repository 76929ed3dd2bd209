/*
 * A DataGridRow whose only change is its automation peer: GridControlDGRowAutomationPeer when
 * UseCustomAutomationPeers is on, and the stock row peer otherwise.
 */
namespace BelneLia.TorroRex.GridControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// 描述网格控件数据网格行类。
    /// </summary>
    public class GridControlDataGridRow : DataGridRow
    {
        /// <summary>
        /// 当设置了构造函数的 <see cref="System.Windows.UIElement"/> 元素时重写默认 OnCreateAutomationPeer 行为。
        /// </summary>
        /// <returns>自动化对等项对象。</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return !BelneLia.TorroRex.GridControls.AutomationPeers.AutomationPeerHelpers.UseCustomAutomationPeers ?
                base.OnCreateAutomationPeer() : new BelneLia.TorroRex.GridControls.AutomationPeers.GridControlDGRowAutomationPeer(this);
        }
    }
}

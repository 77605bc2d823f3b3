/*
 * Base for query panels. Subclasses call InvokeStoreSelected to raise SelectedChangedEvent,
 * passing sender and args through unchanged, and nothing happens when no handler is subscribed.
 */
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.Controls.ElectronicMap
{
    /// <summary>
    /// 查询界面基类
    /// </summary>
    public class QueryPanelBase : UserControl
    {
        public event StoreSelectedEventHandler SelectedChangedEvent;

        public void InvokeStoreSelected(object sender, StoreSelectedEventHandlerArgs args)
        {
            if (SelectedChangedEvent != null)
            {
                SelectedChangedEvent(sender, args);
            }
        }
    }
}

namespace RendaDex.Media.PlayerComponent.Controls
{
    /// <summary>
    /// 店铺名称选中事件处理方法
    /// </summary>
    /// <param name="sender">事件发送者</param>
    /// <param name="args">事件参数</param>
    public delegate void StoreSelectedEventHandler(object sender, StoreSelectedEventHandlerArgs args);
}

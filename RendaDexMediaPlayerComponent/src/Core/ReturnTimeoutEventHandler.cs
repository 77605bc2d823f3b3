namespace RendaDex.Media.PlayerComponent.Core
{
    /// <summary>
    /// 返回计时器超时事件处理
    /// </summary>
    /// <param name="sender">事件发送者</param>
    public delegate void ReturnTimeoutEventHandler(object sender);
}

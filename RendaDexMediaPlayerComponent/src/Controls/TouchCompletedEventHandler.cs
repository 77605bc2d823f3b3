namespace RendaDex.Media.PlayerComponent.Controls
{
    /// <summary>
    /// 触控播放完成事件处理方法
    /// </summary>
    public delegate void TouchCompletedEventHandler();
}

namespace RendaDex.Media.PlayerComponent.Controls
{
    /// <summary>
    /// 触控开始事件处理方法
    /// </summary>
    public delegate void TouchStartingEventHandler();
}

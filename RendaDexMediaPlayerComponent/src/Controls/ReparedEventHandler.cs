namespace RendaDex.Media.PlayerComponent.Controls
{
    /// <summary>
    /// 初始化成功事件处理方法
    /// </summary>
    public delegate void ReparedEventHandler();
}

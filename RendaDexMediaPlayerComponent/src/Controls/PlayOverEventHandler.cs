namespace RendaDex.Media.PlayerComponent.Controls
{
    /// <summary>
    /// 打开完成事件
    /// </summary>
    /// <param name="isError">错误标记</param>
    public delegate void PlayOverEventHandler(bool isError);
}

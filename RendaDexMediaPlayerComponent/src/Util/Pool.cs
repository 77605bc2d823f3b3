namespace RendaDex.Media.PlayerComponent.Util
{
    /// <summary>
    /// 资源池类
    /// </summary>
    class Pool
    {
    }
}

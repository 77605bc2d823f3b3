namespace RendaDex.Media.PlayerComponent.Core
{
    /// <summary>
    /// 点击事件操作回调接口
    /// </summary>
    public interface IActionAdpater
    {
        /// <summary>
        /// 点击事件触发后执行函数
        /// </summary>
        /// <param name="obj">参数</param>
        /// <returns>返回是否继续执行剩余的动作</returns>
        bool OnAction(object obj);
    }
}

/*
 * Exposes an element's current ElementStatus through a single query method.
 */
using RendaDex.Media.Model.Other;

namespace RendaDex.Media.PlayerComponent.Core
{
    /// <summary>
    /// 可获取状态的元素接口
    /// </summary>
    public interface IStatusable
    {
        ElementStatus GetStatus();
    }
}

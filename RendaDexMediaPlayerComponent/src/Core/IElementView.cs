using RendaDex.Media.Model.ProgramData;

namespace RendaDex.Media.PlayerComponent.Core
{
    /// <summary>
    /// 元素视图对象接口
    /// </summary>
    public interface IElementView
    {
        /// <summary>
        /// 设置元素
        /// </summary>
        /// <param name="element"></param>
        void SetElement(Element element);

        /// <summary>
        /// 根据事件类型执行响应动作
        /// </summary>
        /// <param name="action">动作对象</param>
        /// <returns>如果不用传递给其他元素返回true;否则返回false</returns>
        bool DoAction(ActionData action);

        void Prepare();

        void Play();

        void Pause();

        void Stop();

        void Release();

        void DoDraw();

        /// <summary>
        /// 判断该元素是否是最顶层元素
        /// </summary>
        /// <returns></returns>
        bool TopMost();

    }
}

/*
 * Animation contract: draw, step forward or back, and report the step direction.
 */
namespace RendaDex.Media.PlayerComponent.Core
{
    public interface IAnimation
    {
        void onDraw();

        void toNext();

        void toPrevious();

        /// <summary>
        /// 当前图标是否为下一张
        /// </summary>
        /// <returns></returns>
        bool isToNext();
    }
}

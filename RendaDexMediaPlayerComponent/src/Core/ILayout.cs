/*
 * Layout contract: Do shows an element's content, and the other methods drive prepare, play,
 * pause, stop and release.
 */
namespace RendaDex.Media.PlayerComponent.Core
{
    public interface ILayout
    {
        /// <summary>
        /// 显示元素内容
        /// </summary>
        /// <param name="element"></param>
        void Do(Element element);

        void Prepare();

        void Play();

        void Pause();

        void Stop();

        void Release();
    }
}

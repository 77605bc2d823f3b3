/*
 * Weather layout contract that mirrors Core's ILayout but uses lower-case lifecycle method names.
 */
using RendaDex.Media.PlayerComponent.Core;

namespace RendaDex.Media.PlayerComponent.Weather.Layout
{
    public interface ILayout
    {
        void Do(Element element);

        void prepare();

        void play();

        void pause();

        void stop();

        void release();
    }
}

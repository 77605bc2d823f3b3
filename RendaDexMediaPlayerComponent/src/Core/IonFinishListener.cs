/*
 * Generic callback that reports either a finished result of type E or an error.
 */
namespace RendaDex.Media.PlayerComponent.Core
{
    public interface IonFinishListener<E>
    {
        void OnFinished(E e);

        void OnError();
    }
}

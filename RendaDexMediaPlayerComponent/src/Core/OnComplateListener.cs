/*
 * Completion callback that takes an id, with isEmpty defaulting to false.
 */
namespace RendaDex.Media.PlayerComponent.Core
{
    public interface OnComplateListener
    {
        bool OnComplate(string id,bool isEmpty=false);
    }
}

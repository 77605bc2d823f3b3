/*
 * Single-method listener that handles an event string and returns a bool result.
 */
namespace RendaDex.Media.PlayerComponent.Core
{
    public interface OnActionlistener
    {
        bool OnAction(string eventString);
    }
}

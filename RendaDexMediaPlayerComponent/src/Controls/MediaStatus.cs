/*
 * Media playback states; None is the zero value, so an unset field holds it.
 */
namespace RendaDex.Media.PlayerComponent.Controls
{
    public enum MediaStatus
    {
        None,
        Stopped,
        Paused,
        Running
    }
}

/*
 * Playback lifecycle states, from NONE through prepared, playing, paused and stopped to ERROR.
 */
namespace RendaDex.Media.PlayerComponent.Implements
{
    public enum PlayState
    {
        NONE,
        PREPARED,
        PLAYING,
        PAUSED,
        STOPED,
        ERROR
    }
}

/*
 * Declares two delegates that take only the sender, for media end and failure notifications.
 */
namespace RendaDex.Media.PlayerComponent.Controls
{
    public delegate void MediaEndEventHandle(object sender);

    public delegate void MediaFailedEventHandle(object sender);
}

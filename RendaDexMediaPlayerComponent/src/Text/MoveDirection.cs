/*
 * Text movement directions: still (value 0), bouncing and four scrolling directions.
 */
namespace RendaDex.Media.PlayerComponent.Text
{
    public enum MoveDirection
    {
        still,
        RightToLeft,
        LeftToRight,
        Bouncing,
        DownToUp,
        UpToDown
    }
}

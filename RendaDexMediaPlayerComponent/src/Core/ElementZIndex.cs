/*
 * Named Z-index constants for overlay layers, StateChange highest and TopMask lowest.
 */
namespace RendaDex.Media.PlayerComponent.Core
{
    public class ElementZIndex
    {
        public const int StateChange=2000;
        public const int InsertText=1111;
        public const int VideoFull = 1010;
        public const int TopMask=1000;
    }
}

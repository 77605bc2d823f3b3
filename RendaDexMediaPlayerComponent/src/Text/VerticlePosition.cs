/*
 * Vertical text positions top, center and bottom, numbered 0 to 2.
 */
namespace RendaDex.Media.PlayerComponent.Text
{
    public enum VerticlePosition
    {
        Top,
        Center,
        Botom
    }
}

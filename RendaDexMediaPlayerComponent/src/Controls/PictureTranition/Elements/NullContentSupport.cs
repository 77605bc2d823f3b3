/*
 * Says whether null content is allowed on neither side, the old side, the new side, or both.
 */
namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Elements
{
    public enum NullContentSupport
    {
        None,
        Old,
        New,
        Both
    }
}

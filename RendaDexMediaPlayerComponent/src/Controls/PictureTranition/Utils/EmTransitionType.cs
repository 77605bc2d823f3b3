/*
 * Distinguishes two transition modes, Walkoff and Transition, with values 0 and 1.
 */
namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Utils
{
    public enum EmTransitionType
    {
        Walkoff,
        Transition
    }
}

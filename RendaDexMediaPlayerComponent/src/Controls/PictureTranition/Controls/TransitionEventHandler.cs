/*
 * Declares the event delegate that carries a sender and TransitionEventArgs from the transition
 * utilities.
 */
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Utils;

namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Controls
{
    public delegate void TransitionEventHandler(object sender, TransitionEventArgs e);
}

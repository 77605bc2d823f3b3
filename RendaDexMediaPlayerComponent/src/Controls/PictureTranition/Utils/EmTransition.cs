/*
 * Transition effect kinds; random is -1, so the concrete effects number from 0 (spread) to 12
 * (blank).
 */
namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Utils
{
    public enum EmTransition
    {
        random = -1,
        spread,
        shutterh,
        shutterv,
        lt2rb,
        lb2rt,
        rb2lt,
        rt2lb,
        t2b,
        l2r,
        b2t,
        r2l,
        fade,
        blank
    }
}

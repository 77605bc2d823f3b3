/*
 * Builds the print-code control for a style name. The match on "styleA" is case-sensitive, and
 * every name, known or not, yields PlayerCodeStyleA.
 */
namespace RendaDex.Media.PlayerComponent.Controls.WeiXin
{
    public class PlayerInfoFactory
    {
        public static BasePlayerCode CreatePlayerCode(string style)
        {
            BasePlayerCode basePlayerCode = null;
            if (style == "styleA")
            {
                basePlayerCode = new PlayerCodeStyleA();
            }
            else
            {
                basePlayerCode = new PlayerCodeStyleA();
            }
            return basePlayerCode;
        }
    }
}

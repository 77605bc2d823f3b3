using System.Drawing;
using System.Windows.Forms;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// The rectangle the player shows on: the configured one (PlayerConfig.R), else the primary screen.
    /// </summary>
    public static class ScreenHelper
    {
        /// <summary>The player's rectangle as <see cref="TryUpdateCfg"/> makes it from the settings file.</summary>
        public static Rectangle ScreenDisplayRectangle
        {
            get
            {
                PlayerConfig cfg = PlayerConfig.Init();
                TryUpdateCfg(ref cfg);
                return cfg.R;
            }
        }

        /// <summary>Gives a config without a rectangle (no width or height) the primary screen's; true when it did.</summary>
        public static bool TryUpdateCfg(ref PlayerConfig cfg)
        {
            if (cfg.R.Width > 0 && cfg.R.Height > 0)
            {
                return false;
            }
            cfg.R = Screen.PrimaryScreen.Bounds;
            return true;
        }
    }
}

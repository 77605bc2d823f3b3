using NLog;
using RendaDex.Media.Constant;

namespace RendaDex.Media.PlayerComponent
{
    /// <summary>
    /// The NLog logger of the player components; it writes to the same "Player" log as NTrace.
    /// </summary>
    public static class LogManger
    {
        public static readonly Logger log = LogManager.GetLogger(NTrace.DefaultTag);
    }
}

using System.Collections.Generic;

namespace RendaDex.Media.PlayerComponent.Core
{
    /// <summary>
    /// The outside applications docked by the players, by key (the element id), so that a player
    /// prepared again gets the application it had before.
    /// </summary>
    public static class ApplicationPool
    {
        private static readonly Dictionary<string, IApplication> applications = new Dictionary<string, IApplication>();

        /// <summary>
        /// The application registered under key, or null.
        /// </summary>
        public static IApplication Get(string key)
        {
            IApplication app;
            return key != null && applications.TryGetValue(key, out app) ? app : null;
        }

        public static void Register(string key, IApplication app)
        {
            applications[key] = app;
        }
    }
}

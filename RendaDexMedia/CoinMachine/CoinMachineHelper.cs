using System;
using RendaDex.Media.Constant;

namespace RendaDex.Media.CoinMachine
{
    /// <summary>
    /// Whether photo printing waits for coins: IsUseCoinMachine in the settings file (PlayerConfig),
    /// read once.
    /// </summary>
    public static class CoinMachineHelper
    {
        private static readonly Lazy<bool> useCoinMachine = new Lazy<bool>(() => PlayerConfig.Init().IsUseCoinMachine);

        public static bool IsUseCoinMachine
        {
            get { return useCoinMachine.Value; }
        }
    }
}

using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace RendaDex.Media.Constant
{
    /// <summary>The engine of the web players.</summary>
    public enum BrowserCore
    {
        IE,
        Chrome,
    }

    /// <summary>
    /// The mode that VideoPlayer.exe is started in. The player passes it on unchanged; the other
    /// modes are that program's and are given as numbers in the settings file.
    /// </summary>
    public enum PlayerMode
    {
        Default = 0,
    }

    /// <summary>
    /// The player's settings. <see cref="Init"/> reads them from <see cref="FileName"/> in the program
    /// folder; a setting missing there (or the whole file) keeps the default written here.
    /// </summary>
    public class PlayerConfig
    {
        public const string FileName = "PlayerConfig.xml";

        /// <summary>The player window (the LED screen) in screen pixels; empty means the whole screen (ScreenHelper).</summary>
        public Rectangle R;

        /// <summary>The most kilobytes that one day's statistic or interaction log grows to (PlayerLog); 0 writes none.</summary>
        public int LogSize = 1024;

        public bool IsDebug;

        public PlayerMode PlayerMode = PlayerMode.Default;

        /// <summary>UDP port of the queue calls for the queue-synthesize screens.</summary>
        public int zxPort = 6106;

        /// <summary>UDP port of the queue calls for the through-screen regions.</summary>
        public int throughScreenPort = 6105;

        /// <summary>Videos are played by VideoPlayer2.exe instead of VideoPlayer.exe.</summary>
        public bool Is4K;

        public BrowserCore Core = BrowserCore.IE;

        /// <summary>A video program continues where VideoPlayer.exe stopped (ProgramVideoPosition).</summary>
        public bool CanPlaycontinue;

        public bool IsVideoMenu;

        public bool IsClearIECache;

        /// <summary>Photo printing waits for coins (CoinMachineHelper).</summary>
        internal bool IsUseCoinMachine;

        /// <summary>The serial port of the coin acceptor (CoinMachineManager).</summary>
        public string CoinMachinePort = "COM1";

        public static PlayerConfig Init()
        {
            var cfg = new PlayerConfig();
            string path = Path.Combine(FileHelper.AssemblyFolder, FileName);
            if (!File.Exists(path))
            {
                return cfg;
            }
            XElement root = XDocument.Load(path).Root;
            XElement r = root.Element("R");
            if (r != null)
            {
                cfg.R = new Rectangle((int?)r.Attribute("X") ?? 0, (int?)r.Attribute("Y") ?? 0,
                    (int?)r.Attribute("Width") ?? 0, (int?)r.Attribute("Height") ?? 0);
            }
            cfg.LogSize = Read(root, "LogSize", cfg.LogSize);
            cfg.IsDebug = Read(root, "IsDebug", cfg.IsDebug);
            cfg.PlayerMode = Read(root, "PlayerMode", cfg.PlayerMode);
            cfg.zxPort = Read(root, "zxPort", cfg.zxPort);
            cfg.throughScreenPort = Read(root, "throughScreenPort", cfg.throughScreenPort);
            cfg.Is4K = Read(root, "Is4K", cfg.Is4K);
            cfg.Core = Read(root, "Core", cfg.Core);
            cfg.CanPlaycontinue = Read(root, "CanPlaycontinue", cfg.CanPlaycontinue);
            cfg.IsVideoMenu = Read(root, "IsVideoMenu", cfg.IsVideoMenu);
            cfg.IsClearIECache = Read(root, "IsClearIECache", cfg.IsClearIECache);
            cfg.IsUseCoinMachine = Read(root, "IsUseCoinMachine", cfg.IsUseCoinMachine);
            cfg.CoinMachinePort = Read(root, "CoinMachinePort", cfg.CoinMachinePort);
            return cfg;
        }

        private static T Read<T>(XElement root, string name, T value)
        {
            string text = (string)root.Element(name);
            if (string.IsNullOrWhiteSpace(text))
            {
                return value;
            }
            text = text.Trim();
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), text, true);
            }
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

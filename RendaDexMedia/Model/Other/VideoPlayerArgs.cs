using System;
using System.Globalization;
using System.Text;

namespace RendaDex.Media.Model.Other
{
    /// <summary>
    /// What a video is played with by the companion program VideoPlayer.exe (a window of its own
    /// placed over the element), written as that program's command line:
    /// <code>-appid "id" -file "path" -volume 50 -mute 0 -left 0 -top 0 -width 1920 -height 1080 -mode 0 -debug 0 -menu 0 -start 0 -continue 1</code>
    /// The part before -start names the playing video; the player finds its process again by it
    /// (<see cref="toBuildCmdArgsWithoutSave"/>). -start and -continue tell where to begin and
    /// whether the program keeps the position it stops at (ProgramVideoPosition, by app id).
    /// </summary>
    public class VideoPlayerArgs
    {
        /// <param name="playerMode">PlayerConfig.PlayerMode, passed on as its number.</param>
        public VideoPlayerArgs(string appid, int volume, bool mute, string videoFile, int startPos, bool canPlayContinue,
            int left, int top, int width, int height, Enum playerMode, bool isDebug, bool isVideoMenu)
        {
            Appid = appid;
            Volume = volume;
            Mute = mute;
            VideoFile = videoFile;
            StartPos = startPos;
            CanPlayContinue = canPlayContinue;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            PlayerMode = playerMode;
            IsDebug = isDebug;
            IsVideoMenu = isVideoMenu;
        }

        public string Appid { get; set; }

        public string VideoFile { get; set; }

        public int Volume { get; set; }

        public bool Mute { get; set; }

        /// <summary>Where to begin, in seconds.</summary>
        public int StartPos { get; set; }

        public bool CanPlayContinue { get; set; }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public Enum PlayerMode { get; set; }

        public bool IsDebug { get; set; }

        public bool IsVideoMenu { get; set; }

        /// <summary>The whole command line of VideoPlayer.exe.</summary>
        public string toBuildCmdArgs()
        {
            return toBuildCmdArgsWithoutSave()
                + string.Format(CultureInfo.InvariantCulture, " -start {0} -continue {1}", StartPos, Flag(CanPlayContinue));
        }

        /// <summary>The command line without the position part: it names the video being played.</summary>
        public string toBuildCmdArgsWithoutSave()
        {
            StringBuilder args = new StringBuilder();
            args.AppendFormat(CultureInfo.InvariantCulture, "-appid \"{0}\" -file \"{1}\"", Appid, VideoFile);
            args.AppendFormat(CultureInfo.InvariantCulture, " -volume {0} -mute {1}", Volume, Flag(Mute));
            args.AppendFormat(CultureInfo.InvariantCulture, " -left {0} -top {1} -width {2} -height {3}", Left, Top, Width, Height);
            args.AppendFormat(CultureInfo.InvariantCulture, " -mode {0} -debug {1} -menu {2}",
                PlayerMode == null ? 0 : Convert.ToInt32(PlayerMode, CultureInfo.InvariantCulture), Flag(IsDebug), Flag(IsVideoMenu));
            return args.ToString();
        }

        private static int Flag(bool value)
        {
            return value ? 1 : 0;
        }
    }
}

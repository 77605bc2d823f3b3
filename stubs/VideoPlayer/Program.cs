/*
 * STAND-IN for VideoPlayer.exe, the external video renderer that the player's video elements start
 * (QuartzVideoElementPlayer, and NYMediaPlayer for the ad areas) with the command line that
 * VideoPlayerArgs builds (the same for VideoPlayer2.exe, started instead when PlayerConfig.Is4K is on,
 * so this stand-in is shipped under that name too):
 *   -appid "id" -file "path" -volume 50 -mute 0 -left 0 -top 0 -width 1920 -height 1080 -mode 0
 *   -debug 0 -menu 0 -start 0 -continue 1
 * It decodes nothing. A borderless window at the given rectangle shows the file name and a clock
 * that runs while "playing"; a video is taken to last PlayLength seconds, and then the program ends,
 * which is how the player sees that a video has finished. The player drives it with WM_COPYDATA
 * (User32.Send), whose dwData is the command: 34970 play, 34971 pause, 34972 stop, 34973 close.
 * With -continue 1 the position is kept when the window closes before the end, in pvp_{appid}.vp
 * (the XML that ProgramVideoPosition reads, one entry per file), and taken up at the next start of
 * the same file; that file is in the program folder. -volume, -mute, -mode, -debug and -menu are
 * accepted and not used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace VideoPlayerStandIn
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            Application.EnableVisualStyles();
            Application.Run(new VideoForm(options));
        }
    }

    internal class VideoForm : Form
    {
        private const int PlayLength = 15;
        private const int WM_COPYDATA = 0x004A;
        private const int MsgPlay = 34970;
        private const int MsgPause = 34971;
        private const int MsgStop = 34972;
        private const int MsgClose = 34973;

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        private readonly string appId;
        private readonly string file;
        private readonly bool keepPosition;
        private readonly Label label = new Label();
        private readonly Timer clock = new Timer { Interval = 1000 };
        private int position;
        private bool playing = true;
        private bool ended;

        public VideoForm(Dictionary<string, string> options)
        {
            appId = Get(options, "appid", "");
            file = Get(options, "file", "");
            keepPosition = Get(options, "continue", "0") == "1";
            int.TryParse(Get(options, "start", "0"), out position);
            if (keepPosition)
            {
                VideoPosition saved = Load().VideoPositions.Find(p => string.Equals(p.ItemID, file, StringComparison.OrdinalIgnoreCase));
                if (saved != null)
                {
                    position = saved.Seconds;
                }
            }

            Text = "VideoPlayer " + Path.GetFileName(file);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            BackColor = Color.Black;
            Bounds = new Rectangle(Number(options, "left"), Number(options, "top"), Number(options, "width"), Number(options, "height"));
            label.Dock = DockStyle.Fill;
            label.ForeColor = Color.White;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Font = new Font(FontFamily.GenericSansSerif, 16);
            Controls.Add(label);
            clock.Tick += (sender, e) => Tick();
            clock.Start();
            ShowState();
        }

        private void Tick()
        {
            if (!playing)
            {
                return;
            }
            position++;
            if (position >= PlayLength)
            {
                // The end of the video: nothing to continue from.
                ended = true;
                if (keepPosition)
                {
                    Save(null);
                }
                Close();
                return;
            }
            ShowState();
        }

        private void ShowState()
        {
            label.Text = string.Format("{0}{1}{2} {3}:{4:00} / {5}:{6:00}", Path.GetFileName(file), Environment.NewLine,
                playing ? "playing" : "paused", position / 60, position % 60, PlayLength / 60, PlayLength % 60);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_COPYDATA)
            {
                var data = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
                switch (data.dwData.ToInt32())
                {
                    case MsgPlay:
                        playing = true;
                        break;
                    case MsgPause:
                        playing = false;
                        break;
                    case MsgStop:
                        playing = false;
                        position = 0;
                        break;
                    case MsgClose:
                        // Kept before the answer: the player kills the process right after it.
                        KeepWhereStopped();
                        BeginInvoke(new Action(Close));
                        break;
                }
                ShowState();
                m.Result = (IntPtr)1;
                return;
            }
            base.WndProc(ref m);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            KeepWhereStopped();
            base.OnFormClosing(e);
        }

        /// <summary>A window closed before the end of its video keeps the position.</summary>
        private void KeepWhereStopped()
        {
            if (ended)
            {
                return;
            }
            ended = true;
            if (keepPosition)
            {
                Save(position);
            }
        }

        /// <summary>Keeps <paramref name="seconds"/> as this file's position, or forgets it (null).</summary>
        private void Save(int? seconds)
        {
            SavedPositions all = Load();
            all.VideoPositions.RemoveAll(p => string.Equals(p.ItemID, file, StringComparison.OrdinalIgnoreCase));
            if (seconds != null)
            {
                all.VideoPositions.Add(new VideoPosition { ItemID = file, Seconds = seconds.Value });
            }
            if (all.VideoPositions.Count == 0)
            {
                File.Delete(PathOf("pvp_{0}.vp"));
                return;
            }
            using (var writer = new StreamWriter(PathOf("pvp_{0}.vp")))
            {
                new XmlSerializer(typeof(SavedPositions)).Serialize(writer, all);
            }
        }

        private SavedPositions Load()
        {
            try
            {
                using (var reader = new StreamReader(PathOf("pvp_{0}.vp")))
                {
                    return (SavedPositions)new XmlSerializer(typeof(SavedPositions)).Deserialize(reader);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                return new SavedPositions();
            }
        }

        private string PathOf(string format)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format(format, appId));
        }

        private static string Get(Dictionary<string, string> options, string name, string value)
        {
            string given;
            return options.TryGetValue(name, out given) ? given : value;
        }

        private static int Number(Dictionary<string, string> options, string name)
        {
            int value;
            int.TryParse(Get(options, name, "0"), out value);
            return value;
        }
    }

    /// <summary>The positions kept for one app id, as ProgramVideoPosition reads them.</summary>
    [XmlRoot("ProgramVideoPosition")]
    public class SavedPositions
    {
        public List<VideoPosition> VideoPositions { get; set; } = new List<VideoPosition>();
    }

    public class VideoPosition
    {
        /// <summary>The video file.</summary>
        public string ItemID { get; set; }

        public int Seconds { get; set; }
    }
}

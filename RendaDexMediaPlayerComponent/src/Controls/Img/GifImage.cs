/*
 * Plays an animated GIF file. Setting Source decodes all frames with GifBitmapDecoder and composes
 * each one onto the logical screen (frame offset, transparency and disposal method from the
 * metadata), so every shown frame is a whole picture. A DispatcherTimer shows the frames, each
 * for its own delay; after the last frame the animation goes back to the first one and
 * GIFPlayEnd is raised. Start plays on from the shown frame, Pause keeps it, Stop goes back to
 * the first frame.
 */
using RendaDex.Media.Constant;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace RendaDex.Media.PlayerComponent.Controls.Img
{
    public class GifImage : UserControl
    {
        /// <summary>
        /// Delay used for frames that give none (or less than 20 ms), as browsers do.
        /// </summary>
        private const int DefaultDelayMs = 100;

        public event gifPlayEndHandler GIFPlayEnd;

        private readonly Image image = new Image();
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private readonly List<BitmapSource> frames = new List<BitmapSource>();
        private readonly List<TimeSpan> delays = new List<TimeSpan>();
        private int frameIndex;
        private string source;

        public GifImage()
        {
            Content = image;
            timer.Tick += Timer_Tick;
        }

        public string Source
        {
            get { return source; }
            set
            {
                Stop();
                source = value;
                frames.Clear();
                delays.Clear();
                try
                {
                    LoadFrames(value);
                }
                catch (Exception e)
                {
                    NTrace.LogAppError("Player", e);
                    frames.Clear();
                    delays.Clear();
                }
                ShowFrame(0);
            }
        }

        public Stretch Stretch
        {
            get { return image.Stretch; }
            set { image.Stretch = value; }
        }

        public void Start()
        {
            // A file that gave no frame still ends its "loop", so that a playlist moves on.
            timer.Interval = frames.Count > 0 ? delays[frameIndex] : TimeSpan.FromMilliseconds(DefaultDelayMs);
            timer.Start();
        }

        public void Pause()
        {
            timer.Stop();
        }

        public void Stop()
        {
            timer.Stop();
            ShowFrame(0);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (frames.Count == 0)
            {
                GIFPlayEnd?.Invoke();
                return;
            }
            int next = frameIndex + 1;
            bool loopEnded = next >= frames.Count;
            ShowFrame(loopEnded ? 0 : next);
            timer.Interval = delays[frameIndex];
            if (loopEnded)
            {
                GIFPlayEnd?.Invoke();
            }
        }

        private void ShowFrame(int index)
        {
            frameIndex = index;
            image.Source = index < frames.Count ? frames[index] : null;
        }

        private void LoadFrames(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            // The frames and their metadata are read while the file is open.
            using (FileStream stream = File.OpenRead(path))
            {
                ComposeFrames(new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad));
            }
        }

        private void ComposeFrames(GifBitmapDecoder decoder)
        {
            if (decoder.Frames.Count == 0)
            {
                return;
            }
            BitmapMetadata screen = null;
            try
            {
                screen = decoder.Metadata;
            }
            catch (NotSupportedException)
            {
            }
            int width = Query(screen, "/logscrdesc/Width", decoder.Frames[0].PixelWidth);
            int height = Query(screen, "/logscrdesc/Height", decoder.Frames[0].PixelHeight);
            int[] canvas = new int[width * height];

            foreach (BitmapFrame frame in decoder.Frames)
            {
                BitmapMetadata meta = frame.Metadata as BitmapMetadata;
                int left = Query(meta, "/imgdesc/Left", 0);
                int top = Query(meta, "/imgdesc/Top", 0);
                int delay = Query(meta, "/grctlext/Delay", 0) * 10;
                int disposal = Query(meta, "/grctlext/Disposal", 0);

                int fw = frame.PixelWidth;
                int fh = frame.PixelHeight;
                int[] pixels = new int[fw * fh];
                new FormatConvertedBitmap(frame, PixelFormats.Bgra32, null, 0).CopyPixels(pixels, fw * 4, 0);

                int[] before = disposal == 3 ? (int[])canvas.Clone() : null;
                for (int y = 0; y < fh && top + y < height; y++)
                {
                    for (int x = 0; x < fw && left + x < width; x++)
                    {
                        int p = pixels[y * fw + x];
                        if ((p >> 24) != 0)
                        {
                            canvas[(top + y) * width + left + x] = p;
                        }
                    }
                }
                BitmapSource composed = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, canvas, width * 4);
                composed.Freeze();
                frames.Add(composed);
                delays.Add(TimeSpan.FromMilliseconds(delay < 20 ? DefaultDelayMs : delay));

                if (disposal == 2)
                {
                    // Restore to background: the frame's area becomes clear.
                    for (int y = top; y < top + fh && y < height; y++)
                    {
                        for (int x = left; x < left + fw && x < width; x++)
                        {
                            canvas[y * width + x] = 0;
                        }
                    }
                }
                else if (disposal == 3)
                {
                    // Restore to previous: the next frame is drawn on what was there before.
                    canvas = before;
                }
            }
        }

        private static int Query(BitmapMetadata meta, string query, int defaultValue)
        {
            try
            {
                if (meta != null && meta.ContainsQuery(query))
                {
                    return Convert.ToInt32(meta.GetQuery(query));
                }
            }
            catch (NotSupportedException)
            {
            }
            return defaultValue;
        }
    }
}

/*
 * Plays a list of GIF files one after another inside a single grid, and reports the end of a round
 * to the parent element when the last item finishes. Prepare turns the element's items into full
 * paths and keeps only files that exist. InitSrc then creates one hidden, stopped GifImage per
 * path, tagged with its bare file name. Play, Pause and Stop pick the image for the current item
 * by comparing bare file names. The GIFPlayEnd handler writes a play statistic, moves index on and
 * starts the next image. The index field is shared by all of these and goes back to 0 only in Stop
 * or in the restart after an error.
 */
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Implements;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RendaDex.Media.PlayerComponent.Controls.Img;
using RendaDex.Media.Constant;

namespace RendaDex.Media.PlayerComponent.Picture
{
    [Description("gif")]
    public class GifPlayer : BaseElementView, RendaDex.Media.PlayerComponent.Core.IStatusable
    {
        private RendaDex.Media.Model.Other.ElementStatus CurrentStatus;
        private ElementData data;
        private Grid GifPanel;
        /// <summary>
        /// Full paths of item files that exist, in item order; missing files are left out, so this
        /// list can be shorter than data.Items.
        /// </summary>
        private List<string> srcList = new List<string>();
        private string CurrentPlayItem;
        private bool topmost;
        private string mFilePrefix;
        private List<GifImage> Images = new List<GifImage>();
        /// <summary>
        /// Position in data.Items, not in srcList or Images.
        /// </summary>
        private int index;

        private void InitSrc()
        {
            // Clearing first makes a repeated Prepare replace the images instead of adding more.
            GifPanel.Children.Clear();
            Images.Clear();
            foreach (var src in srcList)
            {
                var gifImage = new GifImage();
                gifImage.GIFPlayEnd += gifImage_GIFPlayEnd;
                GifPanel.Children.Add(gifImage);
                Images.Add(gifImage);

                gifImage.Source = src;
                // The tag is the only link between an image and an item, so items whose files
                // share a bare name match the same images.
                gifImage.Tag = Path.GetFileNameWithoutExtension(src);
                gifImage.Stretch = Stretch.Fill;
                gifImage.Visibility = Visibility.Hidden;
                gifImage.Stop();
            }
        }

        private void Start(string src)
        {
            // Every image is stopped and hidden, then only those whose tag equals the item's bare
            // file name are shown and started; the item src may be raw or prefixed, because only
            // the file name is compared.
            for (int i = 0; i < Images.Count; i++)
            {
                Images[i].Stop();
                Images[i].Visibility = Visibility.Hidden;
                var tag = Images[i].Tag as string;
                if (Path.GetFileNameWithoutExtension(src) == tag)
                {
                    Images[i].Visibility = Visibility.Visible;
                    Images[i].Start();
                }
            }
        }

        private void Stop(string src)
        {
            for (int i = 0; i < Images.Count; i++)
            {
                Images[i].Stop();
                Images[i].Visibility = Visibility.Hidden;
                var tag = Images[i].Tag as string;
                if (Path.GetFileNameWithoutExtension(src) == tag)
                {
                    // Unlike Start, the matching image stays visible but stopped; the public Stop
                    // then hides the whole view.
                    Images[i].Visibility = Visibility.Visible;
                    Images[i].Stop();
                }
            }
        }

        private void Pause(string src)
        {
            for (int i = 0; i < Images.Count; i++)
            {
                Images[i].Stop();
                Images[i].Visibility = Visibility.Hidden;
                var tag = Images[i].Tag as string;
                if (Path.GetFileNameWithoutExtension(src) == tag)
                {
                    // The matching image stays visible and paused, while every other image is
                    // stopped and hidden.
                    Images[i].Visibility = Visibility.Visible;
                    Images[i].Pause();
                }
            }
        }

        public GifPlayer()
        {
            GifPanel = new Grid();
            Children.Add(GifPanel);
            GifPanel.VerticalAlignment = VerticalAlignment.Stretch;
            GifPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            GifPanel.Background = System.Windows.Media.Brushes.Transparent;
            GifPanel.Visibility = Visibility.Visible;
        }

        public override void Prepare()
        {
            data = element.ElementData;
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            srcList.Clear();
            foreach (ItemData item in data.Items)
            {
                // Forward slashes become backslashes before the prefix is added, and only paths
                // that exist on disk join srcList; every item still gets a WAITING status entry.
                var filepath = element.DataProvider.FilePrefix + item["src"].Replace("/", "\\");
                if (!string.IsNullOrEmpty(filepath) && System.IO.File.Exists(filepath))
                {
                    srcList.Add(filepath);
                }
                var itemStatus = new ElementItemStatus();
                itemStatus.ID = item["id"];
                itemStatus.Src = item["src"];
                itemStatus.Status = "WAITING";
                CurrentStatus.ProgramChildNodeAttrs.Add(itemStatus);
            }

            CurrentPlayItem = "";
            mFilePrefix = element.DataProvider.FilePrefix;
            // TryParse leaves topmost false for a missing or unparsable value; TopMost returns
            // this flag.
            bool.TryParse(data["topmost"], out topmost);
            if (topmost)
            {
                Panel.SetZIndex(this, Core.ElementZIndex.TopMask);
            }

            InitSrc();
        }

        public override void Play()
        {
            // With no items, the empty completion is queued through the dispatcher instead of
            // being raised inside Play, and the view is never shown.
            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    element.EmptyComplate();
                }));
                return;
            }
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            // From a pause, only the current item's image goes through Start again; any other
            // state shows the current item through ShowPicture.
            if (CurrentState == PlayState.PAUSED)
            {
                Start(data.Items[index]["src"]);
            }
            else
            {
                ShowPicture();
            }

            Visibility = Visibility.Visible;

            CurrentState = PlayState.PLAYING;

            base.Play();
        }

        private void ShowPicture()
        {
            var child = data.Items[index];
            CurrentPlayItem = child["id"];
            // Only entries whose id equals the current item's id are marked PLAYING; all others go
            // back to WAITING.
            foreach (ElementItemStatus itemStatus in CurrentStatus.ProgramChildNodeAttrs)
            {
                if (itemStatus.ID == CurrentPlayItem)
                {
                    itemStatus.Status = "PLAYING";
                }
                else
                {
                    itemStatus.Status = "WAITING";
                }
            }
            var src = child["src"];

            if (!string.IsNullOrEmpty(src))
            {
                src = src.Replace("/", "\\");
                src = mFilePrefix + src;
                // When the file does not exist, Start is not called and the images are left as
                // they were.
                if (System.IO.File.Exists(src))
                {

                    system_clear.FlushMemory();

                    Start(src);
                }
            }
        }

        public override void Pause()
        {
            if (CurrentState == PlayState.PLAYING)
            {
                Pause(data.Items[index]["src"]);
                base.Pause();
            }
        }

        public override void Stop()
        {
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                Stop(data.Items[index]["src"]);
                base.Stop();
                Visibility = Visibility.Hidden;
                // Stop rewinds to the first item, so the next Play starts there through
                // ShowPicture.
                index = 0;
            }
        }

        public override void Release()
        {
            // The images are stopped and index is reset only when the player was playing or
            // paused.
            Stop();
            base.Release();
        }

        public override void DoDraw()
        {
        }

        public override bool TopMost()
        {
            return topmost;
        }

        public int IntParse(string s)
        {
            // Any parse failure, including null input, returns 0.
            try
            {
                return int.Parse(s);
            }
            catch
            {
                return 0;
            }
        }

        private void tryWriteLog()
        {
            try
            {
                // The modulo keeps the position within the item count; len in seconds is logged as
                // milliseconds, so 5 becomes 5000, and an unparsable len becomes 0.
                var current = index % data.Items.Count;
                var item = data.Items[current];
                this.CurrentPlayItem = item["id"];
                var len = IntParse(item["len"]);
                var src = item["src"];
                PlayerLog.Statistic_WriteLog(cfg.LogSize, "gif", this.element.DataProvider.ProgramID, src, len * 1000);
            }
            catch (Exception e)
            {
                RendaDex.Media.Constant.NTrace.LogAppError("Player", e);
            }
        }

        private void gifImage_GIFPlayEnd()
        {
            // The statistic is written before index moves on, so it records the item that just
            // ended.
            tryWriteLog();
            try
            {
                index++;
                index %= data.Items.Count;
                var completed = false;
                // Wrapping to the first item ends a round; if the parent reports that it switched
                // content, no next image is started.
                if (index == 0)
                {
                    completed = element.OnComplate();
                }
                if (!completed)
                {
                    // When the next item's file was left out in Prepare, no image matches its name
                    // and every image ends up hidden.
                    Start(data.Items[index]["src"]);
                }
            }
            catch (Exception e)
            {
                RendaDex.Media.Constant.NTrace.LogAppError("Player", e);
                // On failure, the handler waits one second on its own thread, rewinds to the first
                // item and sets the state to STOPED, so Play goes through ShowPicture instead of
                // returning early.
                Thread.Sleep(1000);
                RendaDex.Media.Constant.NTrace.LogAppMessage("Player", "Restart");
                index = 0;
                CurrentState = PlayState.STOPED;
                Play();
            }
        }

        public RendaDex.Media.Model.Other.ElementStatus GetStatus()
        {
            // Returns the same record that ShowPicture updates, not a copy.
            return CurrentStatus;
        }
    }
}

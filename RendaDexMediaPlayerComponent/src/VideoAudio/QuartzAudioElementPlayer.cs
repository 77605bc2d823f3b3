/*
 * Plays the audio items of the element's data in a loop through a hidden MediaElement and keeps an
 * ElementStatus that marks the item now playing. Prepare must run first: it stores the item list
 * and builds one WAITING entry per item. Play starts PlayFile. Each MediaEnded or MediaFailed
 * event then goes through NextVudio, which logs the item just finished, advances the shared index
 * and asks the element whether a round is complete before playing on.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using RendaDex.Media.Constant;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;

namespace RendaDex.Media.PlayerComponent.VideoAudio
{
    [Description("audio")]
    public class QuartzAudioElementPlayer : BaseElementView, IStatusable
    {
        private MediaElement media;
        private int index;
        private ElementStatus CurrentStatus;
        private ElementData data;
        private string CurrentPlayItem;
        /// <summary>
        /// Counts consecutive items skipped for an empty or missing file. A successful play and
        /// Stop both reset it, and it is capped at the item count so an all-missing list stops
        /// instead of cycling.
        /// </summary>
        private int missingCount;

        public QuartzAudioElementPlayer()
        {
            media = new MediaElement();
            media.Stretch = Stretch.Fill;
            // Manual lets the Play, Pause and Stop calls below drive playback.
            media.LoadedBehavior = MediaState.Manual;
            this.Children.Add(media);
            media.MediaEnded += media_MediaEnded;
            media.MediaFailed += media_MediaFailed;
            CurrentState = PlayState.NONE;
            this.Visibility = Visibility.Hidden;
        }

        private void media_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            NextVudio();
        }

        private void media_MediaEnded(object sender, RoutedEventArgs e)
        {
            NextVudio();
        }

        /// <summary>
        /// Any parse failure, including null, non-numeric or out-of-range text, yields 0.
        /// </summary>
        public int IntParse(string s)
        {
            try
            {
                return int.Parse(s);
            }
            catch
            {
                return 0;
            }
        }

        private void NextVudio()
        {
            // index still points at the item that just ended, so the statistic describes that
            // item; len is in seconds, e.g. "15" is logged as 15000.
            int current = index % data.Items.Count;
            ItemData item = data.Items[current];
            CurrentPlayItem = item["id"];
            int length = IntParse(item["len"]);
            string src = item["src"];
            PlayerLog.Statistic_WriteLog(cfg.LogSize, "audio", element.DataProvider.ProgramID, src, length * 1000);

            // Wraps after the last item: with three items, index 2 becomes 3 % 3 = 0, which calls
            // OnComplate, and a true result stops playback here.
            index++;
            index %= element.ElementData.Items.Count;
            bool completed = false;
            if (index == 0)
            {
                completed = element.OnComplate();
            }
            if (!completed)
            {
                PlayFile();
            }
        }

        private void PlayFile()
        {
            if (data.Items.Count == 0)
                return;

            ItemData item = data.Items[index];
            // The previous item is set back to WAITING before the new one is set PLAYING, so with
            // a single item that entry ends up PLAYING.
            foreach (ElementItemStatus itemStatus in CurrentStatus.ProgramChildNodeAttrs)
            {
                if (itemStatus.ID == CurrentPlayItem)
                {
                    itemStatus.Status = "WAITING";
                }
                if (itemStatus.ID == item["id"])
                {
                    itemStatus.Status = "PLAYING";
                }
            }
            CurrentPlayItem = item["id"];

            // Volume is a percentage that defaults to 100 when absent or unparsable; "50" becomes
            // 0.5.
            double volume;
            if (!double.TryParse(item["volume"], out volume))
            {
                volume = 100d;
            }
            string src = item["src"];
            if (!string.IsNullOrEmpty(src))
            {
                // Paths use forward slashes and are relative to FilePrefix, e.g. "a/b.mp3" becomes
                // FilePrefix + "a\b.mp3".
                src = src.Replace("/", "\\");
                src = element.DataProvider.FilePrefix + src;
                if (File.Exists(src))
                {
                    missingCount = 0;
                    Uri uri = new Uri(src);
                    media.Source = uri;
                    media.Volume = volume / 100d;
                    media.Play();
                    return;
                }
            }
            //素材为空或文件不存在时跳到下一个，整轮都没有文件时停下
            if (++missingCount <= data.Items.Count)
            {
                // Deferred so skipping does not recurse inside PlayFile. The PLAYING check lets a
                // Stop or Pause made in the meantime cancel it, and on the first Play it passes
                // because Play sets PLAYING after PlayFile returns. With three missing files,
                // three skips are scheduled and the fourth failure stops.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (CurrentState == PlayState.PLAYING) NextVudio();
                }));
            }
        }

        public override void Prepare()
        {
            data = element.ElementData;
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            foreach (ItemData item in data.Items)
            {
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus() { ID = item["id"], Src = item["src"], Status = "WAITING" });
            }
        }

        public override void Play()
        {
            // An element with no items reports completion on the dispatcher and never enters
            // PLAYING.
            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    element.EmptyComplate();
                }));
                return;
            }
            if (CurrentState == PlayState.PLAYING)
                return;

            // Paused resumes the current source; NONE or STOPED loads the item at index.
            if (CurrentState == PlayState.PAUSED)
            {
                media.Play();
            }
            else
            {
                PlayFile();
            }
            CurrentState = PlayState.PLAYING;
        }

        public override void Pause()
        {
            if (CurrentState == PlayState.PLAYING)
            {
                media.Pause();
                CurrentState = PlayState.PAUSED;
            }
        }

        public override void Stop()
        {
            // Status entries are reset on every call, but index and missingCount are cleared only
            // when something was playing or paused.
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                index = 0;
                missingCount = 0;
                media.Stop();
                CurrentState = PlayState.STOPED;
            }
        }

        public override void Release()
        {
            Stop();
            base.Release();
        }

        public override void DoDraw()
        {
        }

        public override bool TopMost()
        {
            return false;
        }

        /// <summary>
        /// Returns the same object that PlayFile keeps updating, not a snapshot.
        /// </summary>
        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}

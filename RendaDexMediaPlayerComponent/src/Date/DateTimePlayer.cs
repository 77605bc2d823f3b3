/*
 * Renders the current time as text using the element's "format" setting, and tells the surrounding
 * element it has completed on a repeating five-second cycle. Prepare captures the element's
 * settings, builds the status object exposed by GetStatus, and applies colours, then font and
 * layout. Play shows the element, fills the text at once and starts both dispatcher timers: one
 * refreshes the text each second, the other calls OnComplate. Pause and Stop turn both timers off,
 * and Stop also resets status and hides the element. Release stops the timers and then defers to
 * the base class.
 */
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace RendaDex.Media.PlayerComponent.Date
{
    [Description("time")]
    public class DateTimePlayer : BaseElementView, IStatusable
    {
        /// <summary>
        /// Fires every second to redraw the text from the current clock.
        /// </summary>
        DispatcherTimer timer;
        TextBlock txtTime;
        ElementStatus CurrentStatus;
        ElementData data = null;
        /// <summary>
        /// Five-second repeating timer. Each tick signals completion again until it is disabled.
        /// </summary>
        DispatcherTimer complateTimer;
        public DateTimePlayer()
        {
            txtTime = new TextBlock();
            // Overwritten in LoadTextStyle by the configured vertical position, which defaults to
            // Center.
            txtTime.VerticalAlignment = VerticalAlignment.Top;
            this.Children.Add(txtTime);
            timer = new DispatcherTimer();

            timer.Tick += timer_Tick;
            timer.Interval = TimeSpan.FromSeconds(1);

            complateTimer = new DispatcherTimer();
            complateTimer.Tick += complateTimer_Tick;
            complateTimer.Interval = TimeSpan.FromSeconds(5);
        }

        void complateTimer_Tick(object sender, EventArgs e)
        {
            element.OnComplate();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // The format string comes from data on every tick, so Prepare must have run before the
            // timer is started.
            txtTime.Text = DateTime.Now.ToString(data["format"]);
        }
        public override void Prepare()
        {
            // Both timer handlers and the style loaders depend on this captured settings object.
            this.data = this.element.ElementData;
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            // Every child item is listed with status "PLAYING" from the start, independent of the
            // play state.
            foreach (ItemData item in data.Items)
            {
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus()
                {
                    ID = item["id"],
                    Src = item["src"],
                    Status = "PLAYING"
                });
            }
            // Places the element at the TopMask z-order level in its parent panel.
            Panel.SetZIndex(this, ElementZIndex.TopMask);
            LoadColor();
            LoadTextStyle();
            base.Prepare();
        }

        private void LoadTextStyle()
        {
            string fontName = "";
            string font = "";
            // A throwing lookup leaves the name empty, so the fixed default family below stays in
            // effect.
            try
            {
                fontName = data["fontName"];
            }
            catch
            {
                fontName = "";
            }
            try
            {
                font = data["font"];
            }
            catch
            {
                font = "";
            }
            // Default family. "fontName" overrides it when non-empty, and "font" overrides both
            // because it is checked last.
            txtTime.FontFamily = new FontFamily("宋体");
            if (!string.IsNullOrEmpty(fontName))
            {
                txtTime.FontFamily = new FontFamily(fontName);
            }
            if (!string.IsNullOrEmpty(font))
            {
                txtTime.FontFamily = new FontFamily(font);
            }
            double size = 0;
            // A missing or invalid value makes TryParse output 0, so the font size is set to 0.
            double.TryParse(data["fontsize"], out size);
            txtTime.FontSize = size;

            bool bold = false;
            bool.TryParse(data["bold"], out bold);


            bool underline = false;
            bool.TryParse(data["underline"], out underline);

            bool strikeout = false;
            bool.TryParse(data["strikeout"], out strikeout);

            bool italic = false;
            bool.TryParse(data["italic"], out italic);
            txtTime.FontStyle = italic ? FontStyles.Italic : FontStyles.Normal;
            // A true "bold" value selects UltraBlack, the heaviest available weight.
            txtTime.FontWeight = bold ? FontWeights.UltraBlack : FontWeights.Normal;
            HorizontalAlignment hor = HorizontalAlignment.Center;
            VerticalAlignment ver = VerticalAlignment.Center;

            string horizontalposition = "";
            string verticalposition = "";
            try
            {
                horizontalposition = data["horizontalposition"];

                verticalposition = data["verticalposition"];
            }
            catch { }
            // Matching is exact and case-sensitive; unrecognised or empty positions leave the text
            // centred on that axis.
            switch (horizontalposition)
            {
                case "left":
                    hor = HorizontalAlignment.Left;
                    break;
                case "right":
                    hor = HorizontalAlignment.Right;
                    break;
                default:
                    break;
            }
            switch (verticalposition)
            {
                case "top":
                    ver = VerticalAlignment.Top;
                    break;
                case "bottom":
                    ver = VerticalAlignment.Bottom;
                    break;
                default:
                    break;
            }
            txtTime.HorizontalAlignment = hor;
            txtTime.VerticalAlignment = ver;
            // Both decorations can be combined in one collection; when neither flag is set, the
            // empty collection removes any decoration.
            List<TextDecoration> decorations = new List<TextDecoration>();
            if (strikeout)
            {
                foreach (var item in System.Windows.TextDecorations.Strikethrough)
                {
                    decorations.Add(item);
                }
            }
            if (underline)
            {
                foreach (var item in System.Windows.TextDecorations.Underline)
                {
                    decorations.Add(item);
                }
            }
            txtTime.TextDecorations = new TextDecorationCollection(decorations);
        }

        private void LoadColor()
        {
            int foreColor = 0xFF0000;
            // The decimal value is read as packed 0xRRGGBB, with red as the fallback when parsing
            // fails. For example, "65280" is 0x00FF00, which gives R=0, G=0xFF, B=0, which is
            // green.
            if (!int.TryParse(data["forecolor"], out foreColor)) foreColor = 0xFF0000;
            Color fore = Color.FromRgb((byte)(foreColor >> 16), (byte)((foreColor & 0x00FF00) >>
8), (byte)foreColor);
            txtTime.Foreground = new SolidColorBrush(fore);

            bool transparent = false;
            bool.TryParse(data["transparent"], out transparent);
            // When transparent, the method returns before reading "backcolor".
            if (transparent)
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
                return;
            }
            int backColor = 0x000000;
            // A failed parse leaves backColor at 0, which produces a black background.
            int.TryParse(data["backcolor"], out backColor);
            Color back = Color.FromRgb((byte)(backColor >> 16), (byte)((backColor & 0x00FF00) >>
8), (byte)backColor);
            this.Background = new SolidColorBrush(back);
        }

        public override void Play()
        {
            this.Visibility = Visibility.Visible;
            // Fills the text immediately instead of waiting a full second for the first tick.
            txtTime.Text = DateTime.Now.ToString(data["format"]);
            timer.Start();

            complateTimer.Start();
        }
        public override void Pause()
        {
            // Disabling the completion timer has the same effect as stopping it.
            complateTimer.IsEnabled = false;
            timer.Stop();
        }
        public override void Stop()
        {
            // The status is reset via the base class before the timers are halted and the element
            // hidden.
            ResetPlayStatus(ref CurrentStatus);
            complateTimer.IsEnabled = false;
            timer.Stop();
            this.Visibility = Visibility.Hidden;
        }
        public override void Release()
        {
            complateTimer.Stop();
            timer.Stop();
            // Runs after both timers are stopped so no tick fires during base cleanup.
            base.Release();
        }
        /// <summary>
        /// Returns the status built in Prepare, or null if Prepare has not run.
        /// </summary>
        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}

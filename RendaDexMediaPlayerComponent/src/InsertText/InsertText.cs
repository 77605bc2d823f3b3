/*
 * Shows one line of text that scrolls sideways across the element's area without end, with font
 * flags, colours and vertical placement read from the element data and its first item. Prepare
 * builds the status record, then sets position, colour and text, and builds the storyboard last,
 * because the storyboard measures the text and font size already set on the text block. Play
 * starts or resumes that one storyboard and shows the view. Pause and Stop pause or stop it, and
 * Release stops it, removes it and hides the view.
 */
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Implements;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RendaDex.Media.PlayerComponent.InsertText
{
    /// <summary>
    /// Every item of the element data gets a WAITING entry in the status record, but only the first
    /// item supplies the text, style and motion that are shown.
    /// </summary>
    [Description("inserttext")]
    public class InsertText : BaseElementView, RendaDex.Media.PlayerComponent.Core.IStatusable
    {
        /// <summary>
        /// Status record returned by GetStatus; it is rebuilt on each Prepare and reset by Stop
        /// before Stop checks the play state.
        /// </summary>
        private RendaDex.Media.Model.Other.ElementStatus CurrentStatus;
        private ElementData data;
        private TextBlock txtBlock;
        /// <summary>
        /// Hosts the text block with both scroll bars disabled or hidden, so a line wider than the
        /// element is laid out at full width and clipped, with no visible bar.
        /// </summary>
        private ScrollViewer scroll;
        private Storyboard storyboard;

        public InsertText()
        {
            txtBlock = new TextBlock();
            scroll = new ScrollViewer();
            scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scroll.Content = txtBlock;
            // The overlay never takes mouse input, so clicks reach whatever lies beneath it.
            IsHitTestVisible = false;
            Children.Add(scroll);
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
            // The loaders below read Items[0], so the element data needs at least one item here.
            LoadPosition();
            LoadColor();
            LoadText();
            LoadStoryboard();
            // Stays hidden until Play, so the prepared text does not show before its animation
            // starts.
            Visibility = Visibility.Hidden;
            base.Prepare();
        }

        private void LoadText()
        {
            var item = this.data.Items[0];
            //设置字体大小
            double fontsize = 0;
            double.TryParse(item["fontsize"], out fontsize);
            txtBlock.FontSize = fontsize;
            //设置粗体
            var bold = false;
            // bool.TryParse accepts only "true" or "false" in any letter case, with surrounding
            // whitespace allowed; any other value, including "1" or a missing one, leaves the flag
            // false.
            bool.TryParse(item["bold"], out bold);
            //设置下划线
            var underline = false;
            bool.TryParse(item["underline"], out underline);
            //设置删除线
            var strikeout = false;
            bool.TryParse(item["strikeout"], out strikeout);
            //设置斜体
            var italic = false;
            bool.TryParse(item["italic"], out italic);
            // Both decorations go into one collection, so strikethrough and underline can apply
            // together; with neither set, the collection is empty and the text has no decoration.
            List<TextDecoration> textDecorations = new List<TextDecoration>();
            if (strikeout)
            {
                foreach (var decoration in TextDecorations.Strikethrough)
                {
                    textDecorations.Add(decoration);
                }
            }
            if (underline)
            {
                foreach (var decoration in TextDecorations.Underline)
                {
                    textDecorations.Add(decoration);
                }
            }
            txtBlock.TextDecorations = new TextDecorationCollection(textDecorations);
            txtBlock.FontStyle = italic ? FontStyles.Italic : FontStyles.Normal;
            txtBlock.FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;
            txtBlock.Text = item["content"];
        }

        private void LoadPosition()
        {
            // Only vertical placement can be set; any other value, including a missing one, falls
            // back to top.
            switch (data["position"])
            {
                case "bottom":
                    txtBlock.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "top":
                    txtBlock.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case "center":
                    txtBlock.VerticalAlignment = VerticalAlignment.Center;
                    break;
                default:
                    txtBlock.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }
        }

        private void LoadColor()
        {
            var item = this.data.Items[0];
            //设置字体颜色
            var forcolor = 0xff0000;
            // TryParse writes 0 when it fails, so the default has to be assigned again to survive.
            if (!int.TryParse(item["forecolor"], out forcolor)) forcolor = 0xff0000;
            // The integer is read as 0xRRGGBB; for example 1193046 (0x123456) gives red 0x12,
            // green 0x34 and blue 0x56, and the byte casts drop any bits above the low 24.
            System.Windows.Media.Color fcolor = System.Windows.Media.Color.FromRgb((byte)(forcolor >> 16),
                (byte)((forcolor & 0xff00) >> 8),
                (byte)(forcolor));
            txtBlock.Foreground = new SolidColorBrush(fcolor);
            //设置背景颜色
            var transparent = false;
            bool.TryParse(item["transparent"], out transparent);
            // A transparent background wins over any backcolor, which is then not read at all.
            if (transparent)
            {
                Background = new SolidColorBrush(Colors.Transparent);
                return;
            }
            var backcolor = 0;
            // Unlike the foreground, an unparsable backcolor stays 0, which gives black.
            int.TryParse(item["backcolor"], out backcolor);
            System.Windows.Media.Color bcolor = System.Windows.Media.Color.FromRgb((byte)(backcolor >> 16),
                (byte)((backcolor & 0xff00) >> 8),
                (byte)(backcolor));
            Background = new SolidColorBrush(bcolor);
        }

        private void LoadStoryboard()
        {
            // A fresh TranslateTransform gives the animation an X value to drive; the property
            // path below reaches it through RenderTransform.
            txtBlock.RenderTransform = new TranslateTransform();
            storyboard = new Storyboard();
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            var txtWidth = MeasureTextWidth(txtBlock.Text, txtBlock.FontSize, txtBlock.FontFamily.Source);
            // "lr" moves the text from fully off the left edge to the element's right edge; any
            // other value moves it from the right edge until it is fully off the left.
            if (data.Items[0]["movedirection"] == "lr")
            {
                doubleAnimation.From = -txtWidth;
                doubleAnimation.To = element.width;
            }
            else
            {
                doubleAnimation.From = element.width;
                doubleAnimation.To = -txtWidth;
            }
            var speed = 0;
            int.TryParse(data.Items[0]["speed"], out speed);
            // The speed is 30 × speed + 100 pixels per second over the whole travel distance. For
            // example, width 800, text width 200 and speed 10 give 1000 / 400 = 2.5 s. An
            // unparsable speed gives 0, which means 100 px/s.
            double seconds = (element.width + txtWidth) / (speed * 30 + 100);
            doubleAnimation.Duration = TimeSpan.FromSeconds(seconds);
            Storyboard.SetTarget(doubleAnimation, txtBlock);
            Storyboard.SetTargetProperty(
                doubleAnimation, new PropertyPath("(0).(1)",
                UIElement.RenderTransformProperty, TranslateTransform.XProperty));
            storyboard.Children.Add(doubleAnimation);
            // The scroll loops without end, so only Pause, Stop or Release halt it.
            storyboard.RepeatBehavior = RepeatBehavior.Forever;
        }

        /// 测量文本占用的长度
        private double MeasureTextWidth(string text, double fontSize, string fontFamily)
        {
            // Trailing spaces count toward the width, so they lengthen the travel distance instead
            // of being ignored.
            var formattedText = new FormattedText(text,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface(fontFamily.ToString()),
                fontSize,
                Brushes.Black);
            return formattedText.WidthIncludingTrailingWhitespace;
        }

        public override void Play()
        {
            // Returns early when already playing, so the storyboard is not restarted from its
            // start.
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            // Resume continues from the paused offset, while Begin starts again from the From
            // value.
            if (CurrentState == PlayState.PAUSED)
            {
                storyboard.Resume();
            }
            else
            {
                storyboard.Begin();
            }
            // Set to the insert-text layer each time the view is shown, so it stacks above
            // siblings with lower indexes.
            Panel.SetZIndex(this, Core.ElementZIndex.InsertText);
            Visibility = Visibility.Visible;
            base.Play();
        }

        public override void Pause()
        {
            if (CurrentState == PlayState.PLAYING)
            {
                if (storyboard != null)
                {
                    storyboard.Pause();
                }
                base.Pause();
            }
        }

        public override void Stop()
        {
            // The status is reset even when nothing is playing, while the storyboard and
            // visibility change only from a playing or paused state.
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                if (storyboard != null)
                {
                    storyboard.Stop();
                }
                Visibility = Visibility.Hidden;
                base.Stop();
            }
        }

        public override void Release()
        {
            if (storyboard != null)
            {
                storyboard.Stop();
                // Remove after Stop detaches the storyboard from the text block, so the animated
                // offset no longer applies.
                storyboard.Remove();
            }
            Visibility = Visibility.Hidden;
            base.Release();
        }

        public ElementStatus GetStatus()
        {
            // Returns the same record this view updates, not a copy.
            return CurrentStatus;
        }
    }
}

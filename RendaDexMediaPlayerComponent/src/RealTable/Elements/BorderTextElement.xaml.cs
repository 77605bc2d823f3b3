/*
 * Shows one string inside a bordered box and, when the measured text is wider than the control,
 * scrolls it right to left forever by animating its Canvas.Left along a path. Setting Text and the
 * control's Loaded event both run SetSizeAndAnimation. That method stops any running storyboard,
 * measures the text with TextFontSize and TextFontName, centres it vertically, and then either
 * stretches it to the full width or starts the scroll. It does nothing until TextFontName is
 * non-empty, because it returns early otherwise. computeFontSize and GetLineNum derive a font size
 * from the box size, the line count and the text length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RendaDex.Media.PlayerComponent.RealTable.Elements
{
    /// <summary>
    /// BorderTextElement.xaml 的交互逻辑
    /// </summary>
    public partial class BorderTextElement : UserControl
    {
        private bool isWrapping = false;
        /// <summary>
        /// The scroll animation now running, if any. SetSizeAndAnimation stops and removes it
        /// before building a new one, so only one scroll drives Canvas.Left at a time.
        /// </summary>
        private Storyboard storyboard;

        private const int DEFAULT_FONT_SIZE = 14;
        /// <summary>
        /// Starts at -1 until TextFontSize is assigned, and the getter returns this raw value.
        /// </summary>
        private double fontSize = -1;
        /// <summary>
        /// Number of lines the box height is split into in computeFontSize; each line gets the box
        /// height divided by this count.
        /// </summary>
        private int lineCount = 1;

        #region Public Member
        /// <summary>
        /// 获取或设置 Label 的字体大小
        /// </summary>
        public double TextFontSize
        {
            get { return fontSize; }
            set
            {
                fontSize = value;
                // Applied to the TextBlock at once, but layout and scrolling are not recomputed
                // until Text is set again or the control loads.
                this.txt.FontSize = fontSize;

            }
        }

        /// <summary>
        /// 获取或设置 Label 的字体名称
        /// </summary>
        public String TextFontName
        {
            // Font family name used only for measuring; a null or empty name makes
            // SetSizeAndAnimation skip layout entirely.
            get; set;
        }

        /// <summary>
        /// 获取或设置 Label 的边线宽度
        /// </summary>
        public Thickness Border
        {
            get
            {
                return this.border.BorderThickness;
            }
            set
            {
                this.border.BorderThickness = value;
            }
        }

        public Brush ItemBrush
        {
            get
            {
                return this.border.BorderBrush;
            }
            set
            {
                this.border.BorderBrush = value;
            }
        }

        /// <summary>
        /// 获取或设置 Label 的文本值
        /// </summary>
        public String Text
        {
            get
            {
                return txt.Text;
            }
            set
            {
                // Goes through SetText, so changing the text also re-measures it and restarts or
                // drops the scroll.
                SetText(value);
            }
        }

        /// <summary>
        /// 设置标签是否换行
        /// </summary>
        public bool IsWrapping
        {
            set
            {
                // Only switches the TextBlock's wrapping here; computeFontSize reads IsWrapping to
                // scale its size by an estimated line count.
                if (value)
                {
                    txt.TextWrapping = TextWrapping.Wrap;
                }
                else
                {
                    txt.TextWrapping = TextWrapping.NoWrap;
                }
                this.isWrapping = value;
            }
            get
            {
                return this.isWrapping;
            }
        }

        /// <summary>
        /// 获取或设置 Label 的外边线大小
        /// </summary>
        public Size BorderSize
        {
            // Explicit box size for computeFontSize; when either side is zero, the control's
            // RenderSize is used instead.
            get;
            set;
        }

        public int LineCount
        {
            set
            {
                this.lineCount = value;
            }
            get
            {
                return this.lineCount;
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// 设置标签的显示的文本，并更新字体大小
        /// </summary>
        /// <param name="text"> </param>
        private void SetText(string text)
        {
            txt.Text = text;
            // Blank text is still written to the TextBlock, but layout is skipped, so the previous
            // position and any running storyboard stay as they were.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            SetSizeAndAnimation();
        }

        /// <summary>
        /// 得到文本框
        /// </summary>
        /// <returns></returns>
        public TextBlock getTextBlock()
        {
            return txt;
        }

        /// <summary>
        /// 根据文本长度和外线大小计算字体大小
        /// 计算的大小影响直接显示效果
        /// </summary>
        /// <param name="text"> </param>
        /// <returns></returns>
        private double computeFontSize(string text)
        {
            // Half the byte count under the default encoding: a character stored in two bytes
            // counts 1, and a one-byte character counts 0.5.
            double textLen = Encoding.Default.GetBytes(text).Length / 2.0;   //文本单双字节不影响的话就用2.0来确定倍数关系
            double fontSize = DEFAULT_FONT_SIZE;

            double borderWidth = 0;
            double borderHeight = 0;



            borderWidth = BorderSize.Width;
            borderHeight = BorderSize.Height;

            // Zero in either dimension means there is no explicit size, so the rendered size is
            // tried; if that is also empty, the default size 14 is returned.
            if (borderWidth == 0 || borderHeight == 0)
            {
                borderWidth = this.RenderSize.Width;
                borderHeight = this.RenderSize.Height;
            }

            if (borderWidth > 0 && borderHeight > 0)
            {
                // Per-line height, then the width-to-height ratio, which is roughly how many
                // square glyphs fit across one line.
                borderHeight = borderHeight / lineCount;
                double maxFontSize = Math.Floor(borderHeight * 0.5);
                double radio = borderWidth / borderHeight;
                // Example: a 200x40 box with one line gives maxFontSize 20 and radio 5. Text of
                // length 10 exceeds 5, so the size is 200/10*0.9 = 18, which is kept. Text of
                // length 4 gives 40*0.8 = 32, which is clamped to 20.
                if (textLen > radio)
                {
                    fontSize = (borderWidth / textLen) * 0.9;
                }
                else
                {
                    fontSize = borderHeight * 0.8;
                }

                // When wrapping, a size at most two-thirds of the line height is multiplied by the
                // estimated number of lines, then still clamped to maxFontSize below.
                if (IsWrapping && fontSize <= borderHeight / 1.5)
                {
                    int lineNum = GetLineNum(radio, textLen);
                    fontSize = fontSize * lineNum;
                }

                if (fontSize > maxFontSize)
                {
                    fontSize = maxFontSize;
                }
                else if (fontSize < 9)
                {
                    fontSize = Math.Ceiling(fontSize);
                }
            }

            return fontSize;
        }

        private int GetLineNum(double radio, double txtLen)
        {
            if (radio < 0)
            {
                radio = 1 / radio;
            }
            int lineNum = 1;
            // One line is added for each step in which the length, quartered every time, still
            // exceeds the ratio. With radio 5 and length 30, both 30 and 7.5 exceed 5, giving 3
            // lines; 1.875 ends the loop.
            for (double tmpTxtLen = txtLen; tmpTxtLen > radio; tmpTxtLen /= 4)
            {
                lineNum++;
            }
            return lineNum;
        }
        #endregion

        #region Constructor

        public BorderTextElement()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Repeats layout once ActualWidth and ActualHeight hold real values, covering text
        /// assigned before the control was measured.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetSizeAndAnimation();
        }

        private void SetSizeAndAnimation()
        {
            // Removing the old storyboard releases Canvas.Left, so the new width or scroll applies
            // cleanly.
            if (storyboard != null)
            {
                storyboard.Stop();
                storyboard.Remove();
            }
            // NaN restores automatic width, so a width set by an earlier run does not carry over.
            txt.Width = double.NaN;
            double borderActualWidth = this.ActualWidth;
            double borderActualHeight = this.ActualHeight;
            double top = 0;
            if (double.IsNaN(borderActualWidth) || double.IsNaN(this.TextFontSize) || string.IsNullOrEmpty(this.TextFontName))
            {
                return;
            }
            double textWidth = MeasureTextWidth(txt.Text, this.TextFontSize, this.TextFontName);
            double textHeight = MeasureTextHeight(txt.Text, this.TextFontSize, this.TextFontName);
            // Vertical centring happens only when the text fits with a 3-pixel margin; taller text
            // keeps its current Canvas.Top.
            if (!double.IsNaN(textHeight) && textHeight <= borderActualHeight - 3)
            {
                top = (borderActualHeight / 2) - (textHeight / 2);
                Canvas.SetTop(txt, top);
            }
            if (double.IsNaN(textWidth))
            {
                txt.Width = borderActualWidth;
            }
            else
            {

                // Text narrower than the width minus 3 pixels is stretched to the full control
                // width and not animated.
                if (textWidth < borderActualWidth - 3)
                {
                    txt.Width = borderActualWidth;
                }
                else
                {
                    //滚动效果开始
                    double speed = 30;
                    // The divisor 40 gives roughly 40 pixels per second over the combined width: a
                    // 300-pixel box with 500-pixel text takes 20 seconds per pass.
                    double duration = (borderActualWidth + textWidth) / (speed + 10);
                    //滚动方法
                    storyboard = new Storyboard();
                    DoubleAnimationUsingPath doubleAni = new DoubleAnimationUsingPath();
                    doubleAni.Source = PathAnimationSource.X;
                    PathGeometry path = new PathGeometry();
                    PathFigure figure = new PathFigure();
                    figure.IsClosed = false;
                    // The text starts 5 pixels past the right edge and ends with its right edge 5
                    // pixels past the left edge, so each loop shows it fully enter and leave.
                    Point from = new Point(borderActualWidth + 5, 0);
                    Point to = new Point(-(textWidth + 5), 0);

                    doubleAni.Duration = new Duration(TimeSpan.FromSeconds(duration));
                    figure.StartPoint = from;
                    // A zero-size arc is drawn as a straight segment, so X moves linearly between
                    // the two points.
                    ArcSegment arc = new ArcSegment();
                    arc.Point = to;
                    arc.Size = new Size(0, 0);
                    arc.IsSmoothJoin = true;
                    arc.SweepDirection = SweepDirection.Counterclockwise;
                    figure.Segments.Add(arc);
                    path.Figures.Add(figure);
                    doubleAni.PathGeometry = path;
                    Storyboard.SetTarget(doubleAni, txt);
                    // PathAnimationSource.X feeds only the path's X coordinate into Canvas.Left,
                    // leaving the vertical position untouched.
                    Storyboard.SetTargetProperty(doubleAni, new PropertyPath(Canvas.LeftProperty));
                    storyboard.Children.Add(doubleAni);
                    storyboard.RepeatBehavior = RepeatBehavior.Forever;
                    storyboard.Begin();
                }
            }
        }

        /// <summary>
        /// Measures with the invariant culture, left-to-right flow and the named family's default
        /// typeface; trailing spaces count toward the width.
        /// </summary>
        double MeasureTextWidth(string text, double fontSize, string fontFamily)     // this is a helper routine required to find the measurement of the text.
        {
            FormattedText formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily.ToString()),
                fontSize,
                Brushes.Black);
            return formattedText.WidthIncludingTrailingWhitespace;
        }
        double MeasureTextHeight(string text, double fontSize, string fontFamily)     // this is a helper routine required to find the measurement of the text.
        {
            FormattedText formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily.ToString()),
                fontSize,
                Brushes.Black);
            // Height of the formatted text's layout box, used above for vertical centring.
            return formattedText.Height;
        }
        #endregion
    }
}

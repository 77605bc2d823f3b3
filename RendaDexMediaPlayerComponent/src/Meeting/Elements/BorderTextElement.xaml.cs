/*
 * A bordered text line that centres its text vertically, places it by TextAlign when it fits, and
 * otherwise scrolls it from right to left without end. Setting Text and loading the control take
 * the same path: when IsFixFontSize is on, ComputeFontSize picks a size, capped at TextFontSize;
 * then SetSizeAndAnimation measures the text and chooses between placing it and scrolling it. Each
 * pass stops and removes the scroll storyboard of the previous pass before deciding again. The
 * italic, bold and underline setters only switch their style on; setting them to false leaves the
 * current style in place.
 */
using RendaDex.Media.PlayerComponent.Component.Meeting;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RendaDex.Media.PlayerComponent.Meeting.Elements
{
    /// <summary>
    /// BorderTextElement.xaml 的交互逻辑
    /// </summary>
    public partial class BorderTextElement : UserControl
    {
        #region 常量
        private const int DEFAULT_FONT_SIZE = 14;
        /// <summary>
        /// The running scroll animation, or null; it is kept so that the next pass can stop it
        /// before starting another.
        /// </summary>
        private Storyboard storyboard;
        #endregion
        #region 变量

        /// <summary>
        /// Stays -1 until TextFontSize is set, and SetSizeAndAnimation returns early while it is
        /// negative, so nothing is measured or scrolled before a size is given.
        /// </summary>
        double fontSize = -1;
        /// <summary>
        /// The number of lines that ComputeFontSize divides the available height into.
        /// </summary>
        int lineCount = 1;
        #endregion
        #region 属性
        /// <summary>
        /// 字体大小
        /// </summary>
        public double TextFontSize
        {
            get { return fontSize; }
            set
            {
                // Writes txt.FontSize directly; when IsFixFontSize is on, this value is also the
                // upper bound for the computed size.
                fontSize = value;
                txt.FontSize = fontSize;
            }
        }
        /// <summary>
        /// 字体名称
        /// </summary>
        public string TextFontName
        {
            get
            {
                return txt.FontFamily.Source;
            }
            set
            {
                txt.FontFamily = new FontFamily(value);
            }
        }
        /// <summary>
        /// 字体位置
        /// </summary>
        public MeetingTableHelper.ETextAlign TextAlign { get; set; }
        /// <summary>
        /// 斜体
        /// </summary>
        public Boolean IsItalic
        {
            get
            {
                return txt.FontStyle == FontStyles.Italic;
            }
            set
            {
                if (value == true)
                {
                    txt.FontStyle = FontStyles.Italic;
                }
            }
        }
        /// <summary>
        /// 粗体
        /// </summary>
        public Boolean IsBold
        {
            get
            {
                return txt.FontWeight == FontWeights.Bold;
            }
            set
            {
                if (value == true)
                {
                    txt.FontWeight = FontWeights.Bold;
                }
            }
        }
        /// <summary>
        /// 下划线
        /// </summary>
        public Boolean IsUnderline
        {
            get
            {
                return txt.TextDecorations == TextDecorations.Underline;
            }
            set
            {
                if (value == true)
                {
                    txt.TextDecorations = TextDecorations.Underline;
                }
            }
        }
        /// <summary>
        /// 是否滚动
        /// </summary>
        public Boolean IsScroll { get; set; }
        /// <summary>
        /// 是否按控件尺寸计算字体大小
        /// </summary>
        public Boolean IsFixFontSize { get; set; }
        /// <summary>
        /// 边框线条粗细
        /// </summary>
        public Thickness Border
        {
            get
            {
                return border.BorderThickness;
            }
            set
            {
                border.BorderThickness = value;
            }
        }
        /// <summary>
        /// 边框颜色
        /// </summary>
        public Brush ItemBrush
        {
            get
            {
                return border.BorderBrush;
            }
            set
            {
                border.BorderBrush = value;
            }
        }
        /// <summary>
        /// 显示文字
        /// </summary>
        public string Text
        {
            get
            {
                return txt.Text;
            }
            set
            {
                SetText(value);
            }
        }
        /// <summary>
        /// 文字是否自动换行
        /// </summary>
        public Boolean IsWrapping
        {
            get
            {
                return txt.TextWrapping == TextWrapping.Wrap;
            }
            set
            {
                if (value)
                {
                    txt.TextWrapping = TextWrapping.Wrap;
                }
                else
                {
                    txt.TextWrapping = TextWrapping.NoWrap;
                }
            }
        }
        /// <summary>
        /// 控件尺寸
        /// </summary>
        public Size BorderSize { get; set; }
        /// <summary>
        /// 单行文字数量
        /// </summary>
        public int LineCount
        {
            get
            {
                return lineCount;
            }
            set
            {
                lineCount = value;
            }
        }

        #endregion

        public BorderTextElement()
        {
            InitializeComponent();
            IsScroll = true;
            IsFixFontSize = false;
            TextAlign = MeetingTableHelper.ETextAlign.Center;
            // TextFontName must be non-empty, or SetSizeAndAnimation does nothing.
            TextFontName = "黑体";
        }

        /// <summary>
        /// 加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsFixFontSize)
            {
                // This runs at load because only then is RenderSize known, which ComputeFontSize
                // falls back to when BorderSize is unset.
                double size = ComputeFontSize(txt.Text);
                txt.FontSize = Math.Min(size, TextFontSize);
            }
            SetSizeAndAnimation();
        }


        /// <summary>
        /// 自适应大小且执行动画
        /// </summary>
        private void SetSizeAndAnimation()
        {
            if (storyboard != null)
            {
                storyboard.Stop();
                storyboard.Remove();
            }
            // Returns txt to automatic width, so a width set by a Left or Right alignment in an
            // earlier pass does not remain.
            txt.Width = double.NaN;
            double txtWidth, txtHeight;
            double width = ActualWidth;
            double height = ActualHeight;
            double fromy = 0;
            if (double.IsNaN(width) || double.IsNaN(TextFontSize) || TextFontSize < 0 || string.IsNullOrEmpty(TextFontName))
            {
                return;
            }
            // Measures with txt.FontSize, which may be the computed size, and with the family
            // named by TextFontName.
            txtWidth = MeasureTextWidth(txt.Text, txt.FontSize, TextFontName);
            txtHeight = MeasureTextHeight(txt.Text, txt.FontSize, TextFontName);
            // The text is centred only when it fits with a 3 px margin: height 40 and text height
            // 20 give Canvas.Top 10.
            if (!double.IsNaN(txtHeight) && txtHeight <= height - 3)
            {
                fromy = height / 2 - txtHeight / 2;
                Canvas.SetTop(txt, fromy);
            }


            // The text fits when its width is under the control width minus 3. For Left, txt takes
            // the control width. For Right, width 200 and text width 150 give 200 + 50 - 20 = 230.
            // Center keeps the automatic width.
            if (double.IsNaN(txtWidth) || txtWidth < width - 3)
            {
                if (TextAlign == MeetingTableHelper.ETextAlign.Left)
                {
                    txt.Width = width;
                }
                else if (TextAlign == MeetingTableHelper.ETextAlign.Right)
                {
                    txt.Width = width + (width - txtWidth) - 20;
                }
                return;
            }

            // Text that is too wide keeps its position and gets no animation when scrolling is
            // off.
            if (!IsScroll)
            {
                return;
            }
            #region 滚动字体
            int speed = 30;
            // The duration is (width + text width) / 40 seconds: width 200 and text width 600 give
            // 20 s. The path runs about width + text width + 10 px, so the text moves at roughly
            // 40 px per second.
            double time = (width + txtWidth) / (speed + 10);
            storyboard = new Storyboard();
            DoubleAnimationUsingPath pathAnimation = new DoubleAnimationUsingPath();
            pathAnimation.Source = PathAnimationSource.X;
            PathGeometry pathG = new PathGeometry();
            PathFigure path = new PathFigure();
            path.IsClosed = false;
            // The path starts 5 px right of the right edge and ends 5 px past the text's full
            // width to the left, so the text enters completely from the right and leaves
            // completely on the left.
            Point arcStartPoint = new Point(width + 5, 0);
            Point arcEndPoint = new Point(-(txtWidth + 5), 0);
            pathAnimation.Duration = new Duration(TimeSpan.FromSeconds(time));
            path.StartPoint = arcStartPoint;
            // An arc of zero size is drawn as a straight line, and with Source X only the
            // horizontal coordinate drives Canvas.Left.
            path.Segments.Add(new ArcSegment()
            {
                Point = arcEndPoint,
                Size = new Size(0, 0),
                IsSmoothJoin = true,
                SweepDirection = SweepDirection.Counterclockwise
            });
            pathG.Figures.Add(path);
            pathAnimation.PathGeometry = pathG;

            //将动画附加到元素属性之上
            Storyboard.SetTarget(pathAnimation, txt);
            Storyboard.SetTargetProperty(pathAnimation, new PropertyPath(Canvas.LeftProperty));

            storyboard.Children.Add(pathAnimation);
            // Each repeat starts again from the right edge; the animation runs until the next pass
            // stops it.
            storyboard.RepeatBehavior = RepeatBehavior.Forever;
            storyboard.Begin();
            #endregion
        }
        /// <summary>
        /// 测量文字宽度
        /// </summary>
        private double MeasureTextWidth(string text, double fontSize, string fontFamily)
        {
            FormattedText formattedText = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily.ToString()), fontSize, Brushes.Black);
            // Trailing whitespace counts, so trailing spaces make the text scroll sooner and
            // longer.
            return formattedText.WidthIncludingTrailingWhitespace;
        }
        /// <summary>
        /// 测量文字高度
        /// </summary>
        private double MeasureTextHeight(string text, double fontSize, string fontFamily)
        {
            FormattedText formattedText = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily.ToString()), fontSize, Brushes.Black);
            // This is the height of the whole text, including every wrapped or explicit line.
            return formattedText.Height;
        }
        /// <summary>
        /// 设置文字
        /// </summary>
        /// <param name="text"></param>
        private void SetText(string text)
        {
            txt.Text = text;
            // Blank text is stored but skips sizing and animation.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            if (IsFixFontSize)
            {
                double size = ComputeFontSize(text);
                txt.FontSize = Math.Min(size, TextFontSize);
            }
            SetSizeAndAnimation();
        }
        public TextBlock GetTextBlock()
        {
            return txt;
        }
        #region 计算字体大小
        /// <summary>
        /// 按照指定空间计算字体大小
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private double ComputeFontSize(string text)
        {
            // textLen is half the byte count in the system default encoding. In a double-byte code
            // page, a CJK character counts 1 and an ASCII character 0.5.
            double textLen = System.Text.Encoding.Default.GetBytes(text).Length / 2d, fontSize = DEFAULT_FONT_SIZE
                , width = 0, height = 0, maxHeight, radio;
            width = this.BorderSize.Width;
            height = this.BorderSize.Height;
            // Falls back to the rendered size when either side of BorderSize is zero; if both are
            // still zero, the default of 14 is returned.
            if (width == 0 || height == 0)
            {
                width = this.RenderSize.Width;
                height = this.RenderSize.Height;
            }

            if (width > 0 && height > 0)
            {
                // The height is taken per line. maxHeight is half of that per-line height. The
                // ratio radio says how many square character cells fit across one line.
                height = height / lineCount;
                maxHeight = Math.Floor(height * 0.5);
                radio = width / height;
                // Example: width 300, height 60, one line. maxHeight is 30 and radio is 5. textLen
                // 10 exceeds 5, so the size is 300 / 10 × 0.9 = 27.
                if (textLen > radio)
                {   //说明一行显示不了，则按宽度求字体大小
                    fontSize = width / textLen * 0.9;
                }
                else
                {   //一行能显示完则取空间高度的80%
                    fontSize = height * 0.8;
                }
                // Continuing the example with wrapping on: 27 is at most 40, so GetLineNum(5, 10)
                // returns 2. The size becomes 54, and the cap below brings it to 30.
                if (IsWrapping && fontSize <= height / 1.5)
                {
                    int lineNum = GetLineNum(radio, textLen);
                    fontSize = fontSize * lineNum;
                }

                // Sizes above half the line height are capped. Sizes under 9 are rounded up, so
                // 7.2 becomes 8.
                if (fontSize > maxHeight)
                {
                    fontSize = maxHeight;
                }
                else if (fontSize < 9)
                {
                    fontSize = Math.Ceiling(fontSize);
                }
            }
            return fontSize;
        }
        /// <summary>
        /// 按比例按1:4的方式计算行数
        /// </summary>
        /// <param name="radio">宽高比</param>
        /// <param name="txtLen">文本长度</param>
        /// <returns></returns>
        private int GetLineNum(double radio, double txtLen)
        {
            if (radio < 0)
            {
                radio = 1 / radio;
            }
            int lineNum = 1;
            // Each further line divides the remaining length by 4, and counting stops once it no
            // longer exceeds the ratio. With length 10 and ratio 5, lengths 10 and then 2.5 give 2
            // lines.
            for (double i = txtLen; i > radio; i = i / 4)
            {
                lineNum++;
            }
            return lineNum;
        }
        #endregion
    }

}

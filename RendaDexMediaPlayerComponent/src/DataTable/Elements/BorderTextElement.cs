/*
 * A user control shows text inside a border and sizes the font to fit when no explicit size is
 * set. Assigning Text goes through SetText, which calls computeFontSize only when TextFontSize is
 * not positive and the text is not blank. BorderSize, LineCount and IsWrapping only take effect at
 * that moment, so they must be set before Text.
 */
using System;

namespace RendaDex.Media.PlayerComponent.DataTable.Elements
{
    /// <summary>
    /// Interaction logic for BorderTextElement.xaml
    /// </summary>
    public partial class BorderTextElement : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// -1 means automatic sizing; setting a positive TextFontSize stops SetText from computing
        /// a size.
        /// </summary>
        private double fontSize = -1;
        private bool isWrapping = false;
        private int lineCount = 1;
        private const int DEFAULT_FONT_SIZE = 14;
        public double TextFontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                fontSize = value;
                txt.FontSize = fontSize;
            }
        }
        public System.Windows.Thickness Border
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
        public bool IsWrapping
        {
            get
            {
                return isWrapping;
            }
            set
            {
                if (value)
                {
                    txt.TextWrapping = System.Windows.TextWrapping.Wrap;
                }
                else
                {
                    txt.TextWrapping = System.Windows.TextWrapping.NoWrap;
                }
                isWrapping = value;
            }
        }
        public System.Windows.Size BorderSize { get; set; }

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
        public BorderTextElement()
        {
            InitializeComponent();
        }
        private void SetText(string text)
        {
            txt.Text = text;
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            if (fontSize <= 0)
            {
                txt.FontSize = computeFontSize(text);
            }
        }

        /// <summary>
        /// 计算字体大小
        /// </summary>
        private double computeFontSize(string text)
        {
            // The text length is estimated as the byte count in the default encoding divided by
            // two, so the result depends on that encoding.
            double txtLen = System.Text.Encoding.Default.GetBytes(text).Length / 2.0;


            double fontSize = DEFAULT_FONT_SIZE;
            double width = 0;
            double height = 0;
            // An unset BorderSize falls back to the rendered size, and so does a BorderSize with
            // either side zero.
            if (BorderSize == default(System.Windows.Size))
            {
                width = this.RenderSize.Width;
                height = this.RenderSize.Height;
            }
            else
            {
                width = BorderSize.Width;
                height = BorderSize.Height;
            }

            if (width == 0 || height == 0)
            {
                width = this.RenderSize.Width;
                height = this.RenderSize.Height;
            }


            // Before layout both sizes can be zero, and then DEFAULT_FONT_SIZE (14) is returned.
            if (width > 0 && height > 0)
            {
                // Sizing works on the height of one line.
                height /= lineCount;
                double maxFont = Math.Floor(height * 0.5);
                double radio = width / height; //长宽比

                // Example: width 200, line height 40, ratio 5. With txtLen 10 the size is
                // 200/10*0.9 = 18. With txtLen 4 it is 40*0.8 = 32, which the cap below cuts to
                // 20.
                if (txtLen > radio)
                {
                    fontSize = width / txtLen * 0.9;
                }
                else
                {
                    fontSize = height * 0.8;
                }

                if (IsWrapping)
                {
                    // Example: 18 <= 26.7, and GetLineNum(5, 10) returns 2, giving 36, which is
                    // then capped at 20.
                    if (fontSize <= height / 1.5)
                    {
                        int line = GetLineNum(radio, txtLen);
                        fontSize = fontSize * line;
                    }
                }


                // The size is capped at half the line height; sizes under 9 are rounded up to a
                // whole number.
                if (fontSize > maxFont)
                {
                    fontSize = maxFont;
                }
                else if (fontSize < 9)
                {
                    fontSize = Math.Ceiling(fontSize);
                }

            }
            return fontSize;
        }
        /// <summary>
        /// 获取行数
        /// </summary>
        /// <param name="radio">长宽比</param>
        /// <param name="txtLen">文本长度</param>
        /// <returns></returns>
        private int GetLineNum(double radio, double txtLen)
        {
            if (radio < 0.0)
            {
                radio = 1 / radio;
            }
            int count = 1;

            if (txtLen > radio)
            {
                // Each pass adds one line and divides the remaining length by four, until it is no
                // longer above the ratio.
                for (double length = txtLen; length > radio; length = length / 4)
                {
                    count++;
                }
            }

            return count;

        }
    }
}

/*
 * Lays out one piece of text for a ticket image. Font name, pixel size, colour, alpha and style
 * flags are held as properties, and the text is measured and drawn with GDI+ into a bitmap.
 * ResetWH only measures: it sets W and H and returns the extra height that wrapping adds.
 * GetPixelImage draws the text and returns the bitmap together with a running vertical position.
 * Both wrap text wider than 590 minus X pixels into rows with GetStringRows, and convert FontSize
 * from pixels to points at 96 dpi with a floor of MIN_FONT_SIZE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;


namespace ixneNor
{
    /// <summary>
    /// 用于绘制需要打印图片上的字或数字。
    /// </summary>
    public class PrintField
    {
        /// <returns>返回值为多行时的高度差值</returns>
        public int ResetWH(int X, int guidHeight)
        {

            // The incoming guidHeight is overwritten here, so the argument has no effect.
            // Single-line text returns 0.
            guidHeight = 0;
            Bitmap bmp = null;
            using (var brush = this.FontBrush)
            {
                // FontSize is in pixels and becomes points at 96 dpi, so the default 40 px gives
                // 30 pt. Anything up to 8 px ends at MIN_FONT_SIZE; for example, 7 px gives 5 pt,
                // which is raised to 6.
                int fontsize = ToPtFontSize(FontSize);
                if (fontsize <= MIN_FONT_SIZE) fontsize = MIN_FONT_SIZE;  //本来不应该超出图片。
                using (var font = new Font(FontName, fontsize, this.FontStyle))
                {
                    using (var stringFormat = new StringFormat(StringFormatFlags.LineLimit))
                    {
                        // A 1-pixel-wide bitmap exists only to supply a Graphics for
                        // MeasureString, set to the same rendering hint that the drawing uses.
                        using (var tmp = new Bitmap(1, font.Height + 2))
                        {
                            using (var tmpsrc = Graphics.FromImage(tmp))
                            {
                                tmpsrc.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                                SizeF size = tmpsrc.MeasureString(Watermark, font);
                                // Two pixels of margin are added to each measured dimension.
                                Rectangle rect = new Rectangle(0, 0, (int)size.Width + 2, (int)size.Height + 2);
                                bmp = new Bitmap(rect.Width, rect.Height);

                                // 如果超出纸张范围则分行打印。
                                List<String> rows = GetStringRows(tmpsrc, font, Watermark, 590 - X);
                                // Wrapped text gets a width equal to the padded single-line width
                                // divided by the row count, and a height of one padded row per
                                // row. Example: a measured 900×40 in 3 rows gives a width of 300
                                // (902 / 3), a height of 126, and a return value of 84 (42 × 2).
                                if (rows.Count > 1)
                                {
                                    rect = new Rectangle(0, 0, ((int)size.Width + 2) / rows.Count, ((int)size.Height + 2) * rows.Count);
                                    bmp = new Bitmap(rect.Width, rect.Height);
                                    guidHeight = ((int)size.Height + 2) * (rows.Count - 1);   //当多行时要减去多加的高度差值。
                                    using (var src = Graphics.FromImage(bmp))
                                    {
                                        stringFormat.Alignment = StringAlignment.Near;
                                        stringFormat.LineAlignment = StringAlignment.Near;
                                        for (int i = 0; i < rows.Count; i++)  //分行打印字符。
                                        {
                                            src.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                                            src.FillRectangle(Brushes.Transparent, rect);
                                            // Rows are drawn size.Height apart, without the
                                            // 2-pixel padding counted in the bitmap height.
                                            src.DrawString(rows[i], font, this.FontBrush, 0, (int)size.Height * i, stringFormat);
                                        }
                                    }
                                }
                                else
                                {
                                    using (var src = Graphics.FromImage(bmp))
                                    {
                                        src.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                                        src.FillRectangle(Brushes.Transparent, rect);
                                        src.DrawString(Watermark, font, this.FontBrush, 0, 0, stringFormat);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // W and H are the only lasting result; the measured bitmap is discarded.
            this.W = bmp.Width;
            this.H = bmp.Height;
            if (bmp != null)
            {
                bmp.Dispose();
                bmp = null;
            }

            return guidHeight;
        }

        /// <summary>
        /// Draws the text into a new transparent bitmap that the caller must dispose, and sets W
        /// and H to its size. Wrapped rows start at y. The bitmap gets 100 extra pixels of width,
        /// and y plus 100 extra pixels of height. Single-line text is drawn at the origin, and
        /// sumheight returns the incoming y unchanged. Example: y = 10, row height 20 and 3 rows
        /// draw at 10, 30 and 50 in a bitmap 176 pixels tall, with sumheight 69.
        /// </summary>
        public Bitmap GetPixelImage(int X, int y, out int sumheight)
        {
            Bitmap bmp = null;
            using (var brush = this.FontBrush)
            {
                int fontsize = ToPtFontSize(FontSize);
                if (fontsize <= MIN_FONT_SIZE) fontsize = MIN_FONT_SIZE;  //本来不应该超出图片。
                using (var font = new Font(FontName, fontsize, this.FontStyle))
                {
                    using (var stringFormat = new StringFormat(StringFormatFlags.LineLimit))
                    {
                        using (var tmp = new Bitmap(1, font.Height + 2))
                        {
                            using (var tmpsrc = Graphics.FromImage(tmp))
                            {
                                tmpsrc.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                                SizeF size = tmpsrc.MeasureString(Watermark, font);
                                Rectangle rect = new Rectangle(0, 0, (int)size.Width + 2, (int)size.Height + 2);
                                bmp = new Bitmap(rect.Width, rect.Height);

                                // 如果超出纸张范围则分行打印。
                                List<String> rows = GetStringRows(tmpsrc, font, Watermark, 590 - X);
                                if (rows.Count > 1)
                                {
                                    rect = new Rectangle(0, 0, ((int)size.Width + 2) / rows.Count + 100, ((int)size.Height + 2) * rows.Count + y + 100);
                                    bmp = new Bitmap(rect.Width, rect.Height);
                                    using (var src = Graphics.FromImage(bmp))
                                    {
                                        stringFormat.Alignment = StringAlignment.Near;
                                        stringFormat.LineAlignment = StringAlignment.Near;
                                        for (int i = 0; i < rows.Count; i++)  //分行打印字符。
                                        {
                                            src.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                                            src.FillRectangle(Brushes.Transparent, rect);
                                            src.DrawString(rows[i], font, this.FontBrush, 0, y + (int)size.Height * i, stringFormat);
                                        }
                                        // By operator precedence this is y + (height × rows) − 1,
                                        // so the 1 is subtracted once, not per row.
                                        y = y + (int)size.Height * rows.Count - 1;
                                    }
                                }
                                else
                                {
                                    using (var src = Graphics.FromImage(bmp))
                                    {
                                        src.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                                        src.FillRectangle(Brushes.Transparent, rect);
                                        src.DrawString(Watermark, font, this.FontBrush, 0, 0, stringFormat);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            sumheight = y;
            this.W = bmp.Width;
            this.H = bmp.Height;

            return bmp;
        }

        /// <summary>
        /// 用于将超出纸张的文字换行（根据纸张宽度）
        /// </summary>
        /// <param name="font">打印的字体</param>
        /// <param name="text">打印的文本</param>
        /// <param name="width">纸张宽度</param>
        /// <returns></returns>
        private List<string> GetStringRows(Graphics graphic, Font font, string text, int width)
        {
            // Grows the current row one character at a time and measures it. When adding character
            // i makes the row wider than width, the row up to i − 1 is closed and i starts the
            // next one. The final row is taken from the last character's position without being
            // measured. An empty string returns an empty list, which callers draw as one line. A
            // lone character wider than width yields an empty row before it.
            int init = 0;
            int textLength = text.Length;
            List<string> result = new List<string>();
            for (int i = 0; i < textLength; i++)
            {
                if (i == textLength - 1)    //最后一行      
                {
                    result.Add(text.Substring(init));
                }
                else if (graphic.MeasureString(text.Substring(init, i - init + 1), font).Width > width)
                {
                    result.Add(text.Substring(init, i - init));
                    init = i;
                }
            }
            return result;
        }

        /// <summary>
        /// Truncates to whole points at 96 dpi: 40 → 30, 13 → 9.
        /// </summary>
        public static int ToPtFontSize(int pxFontSize)
        {
            return ToPt(pxFontSize, 96);
        }


        public string Watermark { get; set; }  //水印文字
        public int X { get; set; }
        public int Y { get; set; }
        /// <summary>
        /// W and H are set only by ResetWH and GetPixelImage, and stay 0 until one of them runs;
        /// Clone does not copy them.
        /// </summary>
        public int W { get; private set; }
        public int H { get; private set; }
        public string FontName { get; set; }  //文字字体
        public int FontSize { get; set; }  //文字大小
        /// <summary>
        /// 自定义颜色 16radix.
        /// </summary>
        public string FontColor { get; set; }  //文字颜色
        /// <summary>
        /// The alpha from 0 to 255 that FontBrush applies over the colour parsed from FontColor,
        /// replacing any alpha that colour carried.
        /// </summary>
        public int FontAlpha { get; set; }  //文字透明度
        /// <summary>
        /// 粗体
        /// </summary>
        public bool Bold { get; set; }  //粗体
        /// <summary>
        /// 斜体
        /// </summary>
        public bool Italic { get; set; }  //斜体
        /// <summary>
        /// 带下划线
        /// </summary>
        public bool Underline { get; set; }  //是否带下划线
        /// <summary>
        /// 穿过文字的横线
        /// </summary>
        public bool Strikeout { get; set; }  //是否带横线穿过文字

        /// <summary>
        /// Built from the current W and H, so its size is zero until ResetWH or GetPixelImage has
        /// run.
        /// </summary>
        public Rectangle R
        {
            get { return new Rectangle(X, Y, W, H); }
        }

        public PrintField()
        {
            // Defaults are empty text at the origin, a 40 px (30 pt) font, no style flags, and
            // opaque black stored as an HTML colour string.
            this.Watermark = "";
            this.X = 0;
            this.Y = 0;
            this.FontName = "微软雅黑";
            this.FontSize = 40;
            this.Bold = false;
            this.Italic = false;
            this.Underline = false;
            this.Strikeout = false;
            this.FontColor = ColorTranslator.ToHtml(Color.Black);
            this.FontAlpha = 255;
        }

        public PrintField Clone()
        {
            // Copies text, font, style, colour and position into a fresh instance; the copy's W
            // and H start at 0.
            PrintField clone = new PrintField();
            clone.Watermark = this.Watermark;
            clone.FontName = this.FontName;
            clone.FontSize = this.FontSize;
            clone.Bold = this.Bold;
            clone.Italic = this.Italic;
            clone.Underline = this.Underline;
            clone.Strikeout = this.Strikeout;
            clone.FontColor = this.FontColor;
            clone.FontAlpha = this.FontAlpha;
            clone.X = this.X;
            clone.Y = this.Y;

            return clone;
        }

        public Brush FontBrush
        {
            get
            {
                // Each read builds a new SolidBrush that the reader owns. ResetWH and
                // GetPixelImage dispose the brush they take in their using blocks.
                var clr = ColorTranslator.FromHtml(this.FontColor);
                return new SolidBrush(Color.FromArgb(FontAlpha, clr));
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                // Regular is 0 and each flag is a distinct bit, so XOR sets bits just as OR would;
                // Bold plus Underline gives Bold | Underline.
                FontStyle style = FontStyle.Regular;
                if (Bold) style ^= FontStyle.Bold;
                if (Italic) style ^= FontStyle.Italic;
                if (Underline) style ^= FontStyle.Underline;
                if (Strikeout) style ^= FontStyle.Strikeout;

                return style;
            }
        }

        /// <summary>
        /// The lowest point size that ResetWH and GetPixelImage will use. It is public and static,
        /// so changing it affects every field.
        /// </summary>
        public static int MIN_FONT_SIZE = 6;

        public static int ToPt(int px, int dpi)
        {
            // Truncates toward zero, unlike the float overload below, which keeps fractions.
            return (int)(px * 72.0f / dpi);
        }
        public static float ToPt(float px, float dpi)
        {
            return px * 72.0f / dpi;
        }
        /// <summary>
        /// The Size and Rectangle overloads widen to float and convert each axis with its own dpi;
        /// for example, a width of 96 px at 96 dpi becomes 72 pt.
        /// </summary>
        public static SizeF ToPtSize(Size pxSize, int xDpi, int yDpi)
        {
            return ToPtSize(new SizeF(pxSize.Width, pxSize.Height), xDpi, yDpi);
        }
        public static SizeF ToPtSize(SizeF pxSize, float xDpi, float yDpi)
        {
            return new SizeF(ToPt(pxSize.Width, xDpi), ToPt(pxSize.Height, yDpi));
        }
        public static RectangleF ToPtRect(Rectangle pxRect, int xDpi, int yDpi)
        {
            return ToPtRect(new RectangleF(pxRect.X, pxRect.Y, pxRect.Width, pxRect.Height), xDpi, yDpi);
        }
        public static RectangleF ToPtRect(RectangleF pxRect, float xDpi, float yDpi)
        {
            return new RectangleF(ToPt(pxRect.X, xDpi), ToPt(pxRect.Y, yDpi),
                ToPt(pxRect.Width, xDpi), ToPt(pxRect.Height, yDpi));
        }

    }
}

/*
 * Loads weather pictures and icon mappings for each style once at class load, then picks a day or
 * night icon or background for a weather name and renders layout items into bitmaps. The static
 * constructor fills a map of file names to bitmaps from each style's WEATHERRES subfolder, plus a
 * WeatherIcon list from that style's weathericons.json. getWeatherBitmapByName finds the matching
 * WeatherIcon entry and looks up its file name in the map for the same style. createFragment asks
 * an IFragemntlayout for DrawItems and paints them in list order onto a new bitmap. DrawItem
 * rectangles hold left, top, right and bottom in X, Y, Width and Height, and ChangeRe converts
 * them for drawing.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Text;

namespace RendaDex.Media.PlayerComponent.Weather.Components
{
    class FragmentFactory
    {
        //绘制图片 
        public const int DRAWTYPE_BITMAP = 1;
        //绘制文本
        public const int DRAWTYPE_TEXT = 2;
        //绘制线段
        public const int DRAWTYPE_LINE = 3;
        //绘制点集
        public const int DRAWTYPE_POINT = 4;

        /// <summary>
        /// Style names, also used as resource subfolder names; incoming style strings are
        /// lowercased before being compared with them.
        /// </summary>
        public static string DEFAULT = "default";

        public static string FLAT = "flat";

        /// <summary>
        /// Returns the items to paint, in painting order, for a model on a canvas of the given
        /// width and height.
        /// </summary>
        public interface IFragemntlayout<E>
        {
            List<DrawItem> dolayout(E model, int width, int height);
        }

        public static List<WeatherIcon> weatherdefultIcons = new List<WeatherIcon>();
        public static List<WeatherIcon> weatherflatIcons = new List<WeatherIcon>();


        /// <summary>
        /// Field initializers run before this body, including those for the two bitmap maps
        /// declared further down, so the dictionaries exist when this body fills them.
        /// </summary>
        static FragmentFactory()
        {
            loadWeatherImage(defultBitmapMap, DEFAULT);
            loadWeatherImage(flatBitmapMap, FLAT);
            loadWeatherIcon(weatherdefultIcons, DEFAULT);
            loadWeatherIcon(weatherflatIcons, FLAT);
        }

        static void loadWeatherImage(Dictionary<string, Bitmap> dict, string style)
        {
            DirectoryInfo directory = new DirectoryInfo(Path.Combine(WeatherIcon.WEATHERRES, style));
            if (directory.Exists)
            {
                foreach (FileInfo fileInfo in directory.GetFiles())
                {
                    // Only .jpg and .png files are loaded, in any letter case. Each is keyed by
                    // its file name with extension, e.g. "sunny.png", and a missing folder leaves
                    // the map empty.
                    if (fileInfo.Extension.ToLower().Equals(".jpg") ||
                        fileInfo.Extension.ToLower().Equals(".png"))
                    {
                        Bitmap bitmap = new Bitmap(fileInfo.FullName);
                        dict.Add(fileInfo.Name, bitmap);                       
                    }
                }
            }
        }

        static void loadWeatherIcon(List<WeatherIcon> list, string style)
        {
            // Built by plain concatenation, unlike the Path.Combine in loadWeatherImage; a missing
            // file leaves the list empty.
            string filepath = WeatherIcon.WEATHERRES + style + "/weathericons.json";
            if (!File.Exists(filepath))
                return;

            using (FileStream fileStream = File.Open(filepath, FileMode.Open))
            {
                StringBuilder readjson = new StringBuilder();
                using (StreamReader reader = new StreamReader(fileStream))
                {
                    Char[] buffer = new Char[20];
                    int count = reader.Read(buffer, 0, buffer.Length);
                    while (count != 0)
                    {
                        readjson.Append(new string(buffer, 0, count));
                        count = reader.Read(buffer, 0, count);
                    }
                }

                List<WeatherIcon> readlist = JsonHelper.DeserializeObject<List<WeatherIcon>>(readjson.ToString());
                for (int i = 0; i < readlist.Count; i++)
                {
                    WeatherIcon weathericon = readlist[i];
                    weathericon.Style = style;
                    list.Add(weathericon);
                }
            }
        }


        /// <summary>
        /// 通过天气信息获取对应的天气图片
        /// </summary>
        /// <param name="weatherName"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Bitmap getWeatherBitmapByName(string weatherName, string type,string style)
        {
            Bitmap bitmap = null;
            try
            {
                List<WeatherIcon> weatherIcons = null;
                if (style.ToLower() == DEFAULT)
                    weatherIcons = weatherdefultIcons;
                else if (style.ToLower() == FLAT)
                    weatherIcons = weatherflatIcons;

                if (weatherIcons != null)
                {
                    // The loop does not stop at the first match, so when several entries contain
                    // the name the last one decides the result, even if its picture file is
                    // absent.
                    foreach (WeatherIcon weatherIcon in weatherIcons)
                    {
                        if (weatherIcon.IsContains(weatherName))
                        {
                            int currentHour = Convert.ToInt32(System.DateTime.Now.ToString("HH"));
                            // Hours 6 through 18 inclusive count as day, so 18:59 still gets the
                            // day picture and 19:00 the night one.
                            if (currentHour >= 6 && currentHour <= 18)
                            {
                                // A type other than TYPE_ICON or TYPE_BG leaves the result null.
                                if (type.ToLower() == WeatherIcon.TYPE_ICON)
                                    bitmap = GetBitmapByStyleAndName(style, weatherIcon.Icon_day);
                                else if (type.ToLower() == WeatherIcon.TYPE_BG)
                                    bitmap = GetBitmapByStyleAndName(style, weatherIcon.Bg_day);
                            }
                            else
                            {
                                if (type.ToLower() == WeatherIcon.TYPE_ICON)
                                    bitmap = GetBitmapByStyleAndName(style, weatherIcon.Icon_night);
                                else if (type.ToLower() == WeatherIcon.TYPE_BG)
                                    bitmap = GetBitmapByStyleAndName(style, weatherIcon.Bg_night);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the method returns the bitmap found so far, or
                // null.
                LogManger.log.Error(ex);
            }

            return bitmap;
        }

        private static Dictionary<string, Bitmap> defultBitmapMap = new Dictionary<string, Bitmap>();
        private static Dictionary<string, Bitmap> flatBitmapMap = new Dictionary<string, Bitmap>();
        private static Bitmap bgroad = null;

        /// <summary>
        /// An unknown style or file name gives null.
        /// </summary>
        private static Bitmap GetBitmapByStyleAndName(string style,string name)
        {
            Bitmap bitmap = null;
            if (style == DEFAULT)
            {
                defultBitmapMap.TryGetValue(name, out bitmap);
            }
            else if(style == FLAT)
            {
                flatBitmapMap.TryGetValue(name, out bitmap);
            }
            return bitmap;
        }

        public static Bitmap getRoadinfoBGBitmap()
        {
            // Loaded once from a path relative to the working directory, then cached for every
            // later call.
            if (bgroad == null)
            {
                using (FileStream fs = File.Open("roadinfo/bgroadicon.png", FileMode.Open))
                {
                    bgroad = new Bitmap(fs);
                }
            }
            return bgroad;
        }

        /// <summary>
        /// Steps down from trySize one point at a time: first until the measured height plus a 2
        /// pixel margin fits, then until the width fits, never going below 1. For a height of 36,
        /// the text must measure at most 34 high. The scratch bitmap exists only to provide a
        /// Graphics for measuring.
        /// </summary>
        public static int fixTextSize(int trySize, string content, int height, int width)
        {
            int fontSize = trySize;

            Bitmap bmp = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(bmp);
            SizeF size = new SizeF();
            Font font = new Font(SystemFonts.DefaultFont.Name, trySize);
            size = g.MeasureString(content, font);

            while (size.Height + 2 > height && fontSize > 1)
            {
                fontSize--;
                font.Dispose();
                font = new Font(SystemFonts.DefaultFont.Name, fontSize);
                size = g.MeasureString(content, font);
            }

            while (size.Width > width && fontSize > 1)
            {
                fontSize--;
                font.Dispose();
                font = new Font(SystemFonts.DefaultFont.Name, fontSize);
                size = g.MeasureString(content, font);
            }
            font.Dispose();
            g.Dispose();
            bmp.Dispose();

            return fontSize;
        }

        /// <summary>
        /// The caller owns the returned bitmap. Items are painted in list order, so later items
        /// cover earlier ones.
        /// </summary>
        public static Bitmap createFragment<E>(int width, int height, E model, IFragemntlayout<E> layout)
        {
            List<DrawItem> items = layout.dolayout(model, width, height);
            Bitmap bitmap = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(bitmap);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            foreach (DrawItem item in items)
            {
                switch (item.type)
                {
                    case DRAWTYPE_BITMAP:
                        if (item.bitmap != null)
                            g.DrawImage(item.bitmap, ChangeRe(item.rect), new Rectangle(0, 0, item.bitmap.Width, item.bitmap.Height), GraphicsUnit.Pixel);
                        break;

                    case DRAWTYPE_TEXT:
                        if (!string.IsNullOrWhiteSpace(item.text))
                        {
                            // The fitted size replaces item.size. Width and height are right minus
                            // left and bottom minus top, so a rect of (0, 10, 200, 50) gives a 200
                            // by 40 box.
                            item.size = fixTextSize(item.size, item.text, item.rect.Height - item.rect.Y, item.rect.Width - item.rect.X);
                            Font font = new Font("黑体", item.size, System.Drawing.FontStyle.Bold);
                            float x = item.rect.X;
                            // A negative top is clamped to 0 so the text starts inside the canvas.
                            float y = item.rect.Y < 0 ? 0 : item.rect.Y;
                            // Four black copies offset one pixel left, right, up and down form an
                            // outline, and the coloured text is then drawn over them.
                            Brush outlineBrush = new SolidBrush(Color.Black);
                            g.DrawString(item.text, font, outlineBrush, x - 1, y);
                            g.DrawString(item.text, font, outlineBrush, x + 1, y);
                            g.DrawString(item.text, font, outlineBrush, x, y - 1);
                            g.DrawString(item.text, font, outlineBrush, x, y + 1);
                            using (Brush brush = new SolidBrush(item.color))
                                g.DrawString(item.text, font, brush, x, y);
                            outlineBrush.Dispose();
                            font.Dispose();
                        }
                        break;
                    case DRAWTYPE_LINE:
                        using (Pen pen = new Pen(item.color, item.size))
                            g.DrawLine(pen, item.rect.X, item.rect.Y, item.rect.Width, item.rect.Height);
                        break;
                    case DRAWTYPE_POINT:
                        using (Pen pen2 = new Pen(item.color))
                            g.DrawEllipse(pen2, ChangeRe(item.rect));
                        break;
                }
            }
            g.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Turns a right/bottom rectangle into a width/height one, e.g. (10, 20, 110, 70) becomes
        /// (10, 20, 100, 50).
        /// </summary>
        private static Rectangle ChangeRe(Rectangle re)
        {
            return new Rectangle(re.X, re.Y, re.Width - re.X, re.Height - re.Y);
        }
    }
}

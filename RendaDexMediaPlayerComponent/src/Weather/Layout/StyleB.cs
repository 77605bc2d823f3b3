/*
 * Produces the DrawItem list for a weather panel laid out in a 5:3 box, using the flat icon style.
 * dolayout fits the box to the target: it fills the full height when the target is wider than 5:3
 * and the full width otherwise, then offsets every item by half the spare space. dolay places a
 * square condition icon on the left and stacks the current temperature above the current model's
 * display name on the right.
 */
using System.Collections.Generic;
using System.Drawing;
using RendaDex.Media.PlayerComponent.Weather.Components;
using System;

namespace RendaDex.Media.PlayerComponent.Weather.Layout
{
    /// <summary>
    /// 气象组件样式B
    /// </summary>
    class StyleB : FragmentFactory.IFragemntlayout<WeatherComponentsModel>
    {
        int boxwidth;
        int boxheight;

        /// <summary>
        /// 开始白天时间 24小时制时间
        /// </summary>
        private int dayBeginHour = 6;

        /// <summary>
        /// 结束阿田时间 24小时制时间
        /// </summary>
        private int dayEndHour = 18;

        /// <summary>
        /// 天气图标style
        /// </summary>
        private string style = FragmentFactory.FLAT;

        public StyleB() { }


        /// <summary>
        /// 依据宽度和高度布局
        /// 1、计算出整体布局的宽度和高度 以比例形式确定
        /// 2、计算具体的显示方式
        /// </summary>
        /// <param name="weatherComObeject"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public List<DrawItem> dolayout(WeatherComponentsModel weatherComObeject, int width, int height)
        {
            List<DrawItem> items = new List<DrawItem>();
            // Example: width 900 and height 300 give a ratio of 3, which exceeds 5/3, so the box
            // is 500 by 300 and items shift right by 200. Width 500 and height 500 give a 500 by
            // 300 box (500 / 5 * 3) and a downward shift of 100.
            if (((float)width / height) > (5.0f / 3.0f))
            {
                boxwidth = height * 5 / 3;
                boxheight = height;
                dolay(boxwidth, boxheight, weatherComObeject, items);
                foreach (DrawItem item in items)
                {
                    // Only the horizontal axis is offset in this branch; Y values stay as dolay
                    // produced them.
                    item.rect.Width += (width - boxwidth) / 2;
                    item.rect.X += (width - boxwidth) / 2;
                }
            }

            else
            {
                boxheight = width / 5 * 3;
                boxwidth = width;
                dolay(boxwidth, boxheight, weatherComObeject, items);
                foreach (DrawItem item in items)
                {
                    item.rect.Y += (height - boxheight) / 2;
                    item.rect.Height += (height - boxheight) / 2;
                }
            }

            return items;
        }

        private void dolay(int width, int height, WeatherComponentsModel weatherComObeject, List<DrawItem> items)
        {
            int gap = height / 10;
            // The same inclusive 6-to-18 hour window as the 5:2 layout decides between the day and
            // night condition.
            int hour = Convert.ToInt32(DateTime.Now.ToString("HH"));

            System.Drawing.Bitmap iconbitmap;
            if (hour >= dayBeginHour && hour <= dayEndHour)
            {
                iconbitmap = FragmentFactory.getWeatherBitmapByName( weatherComObeject.GetWeatherList()[0].DayWeather,WeatherIcon.TYPE_ICON, style);
            }
            else
            {
                iconbitmap = FragmentFactory.getWeatherBitmapByName(weatherComObeject.GetWeatherList()[0].NightWeather, WeatherIcon.TYPE_ICON, style);
            }

            // If the "na" fallback also returns null, no exception is raised, so the bitmap item
            // carries null onward.
            if (iconbitmap == null)
            {
                iconbitmap = FragmentFactory.getWeatherBitmapByName("na", WeatherIcon.TYPE_ICON, style);
            }

            DrawItem itempicweather = new DrawItem();
            itempicweather.type = FragmentFactory.DRAWTYPE_BITMAP;
            itempicweather.bitmap = iconbitmap;
            // The icon square fills the box height from the left edge; for a 500 by 300 box it is
            // 300 by 300.
            itempicweather.rect = new System.Drawing.Rectangle(0, 0, height, height);
            items.Add(itempicweather);

            String temperature = weatherComObeject.GetCurrentWeatherModel().Temperature + "℃";

            DrawItem itemtemeprature = new DrawItem();
            itemtemeprature.type = FragmentFactory.DRAWTYPE_TEXT;
            itemtemeprature.text = temperature;
            itemtemeprature.size = (int)(height * 0.2);
            // The right column starts at X = width / 9 * 5, which is 275 for width 500. The
            // temperature text is one fifth of the height (60 for height 300) and starts at height
            // / 5.
            itemtemeprature.rect = new System.Drawing.Rectangle(width/9*5, height / 5, width, height / 2);
            items.Add(itemtemeprature);

            string dayweather = weatherComObeject.GetCurrentWeatherModel().DisplayName;
            DrawItem itempicweatherdesc = new DrawItem();
            itempicweatherdesc.type = FragmentFactory.DRAWTYPE_TEXT;
            itempicweatherdesc.text = dayweather;
            itempicweatherdesc.size = (int)(height * 0.2);
            // The second label starts at three fifths of the height, which is 180 for height 300.
            itempicweatherdesc.rect = new System.Drawing.Rectangle(width / 9 * 5, height / 5*3, width, height);
            items.Add(itempicweatherdesc);
        }
    }
}

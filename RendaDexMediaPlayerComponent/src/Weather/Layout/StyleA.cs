/*
 * Lays out a weather panel as a list of DrawItem entries inside a 5:2 box. The box fills the
 * target area along one axis and is centred along the other. dolayout picks the box size from the
 * aspect ratio and has dolay fill the list with a large current temperature, a day or night
 * condition icon, the condition text, the day's minimum-to-maximum range and the city name. It
 * then shifts every item by half the leftover space. All sizes and positions are integer fractions
 * of the box, and each call overwrites the boxwidth and boxheight fields.
 */
using System.Collections.Generic;
using System.Drawing;
using RendaDex.Media.PlayerComponent.Weather.Components;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Constant;
using System;

namespace RendaDex.Media.PlayerComponent.Weather.Layout
{
    /// <summary>
    /// 气象组件样式A
    /// </summary>
    class StyleA : FragmentFactory.IFragemntlayout<WeatherComponentsModel>
    {
        /// <summary>
        /// Box size chosen by the latest dolayout call; dolay receives it as parameters rather than
        /// reading these fields.
        /// </summary>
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
        private string style = FragmentFactory.DEFAULT;

        public StyleA() { }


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
            //如果最终宽高 
            if (((float)width / height) > (5.0f / 2.0f))
            {
                // When the target is wider than 5:2, the box takes the full height. Example: width
                // 1000 and height 200 give a ratio of 5, which exceeds 2.5, so the box is 500 by
                // 200 and each item later moves right by (1000 - 500) / 2 = 250.
                boxwidth = height * 5 / 2;
                boxheight = height;
                //根据可绘制布局区域重布局
                dolay(boxwidth, boxheight, weatherComObeject, items);
                foreach (DrawItem item in items)
                {
                    // X and Width both grow by the offset, so each item's right edge moves by
                    // twice the offset.
                    item.rect.Width += (width - boxwidth) / 2;
                    item.rect.X += (width - boxwidth) / 2;
                }
            }

            else
            {
                // Otherwise the box takes the full width, and its height is width / 5 * 2 with the
                // division done first, so the result is truncated. Example: width 400 and height
                // 400 give a 400 by 160 box and a vertical offset of (400 - 160) / 2 = 120.
                boxheight = width / 5 * 2;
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
            // gap is one tenth of the box height and spaces the icon from the temperature and the
            // bottom text row from the icon. For a 500 by 200 box, gap is 20, and the temperature
            // text is 140 high in the rectangle (62, 28, 250, 150).
            int gap = height / 10;
            //****绘制温度***//
            String temperature = weatherComObeject.GetCurrentWeatherModel().Temperature + "℃";

            DrawItem itemTemperature = new DrawItem();
            itemTemperature.type = FragmentFactory.DRAWTYPE_TEXT;
            itemTemperature.text = temperature;
            itemTemperature.size = (int)(height * 0.7);
            itemTemperature.rect = new System.Drawing.Rectangle(width / 8, height / 7, width / 2, height / 4 * 3);
            items.Add(itemTemperature);
            //****绘制温度***//


            int hour = Convert.ToInt32(DateTime.Now.ToString("HH"));

            System.Drawing.Bitmap iconbitmap;

            //获取气象状态
            string displayName;
            if (hour >= dayBeginHour && hour <= dayEndHour)
            {
                // Index 0 exists whenever the model came from the WeatherComponentsModel
                // constructor, which pads the list to at least six entries.
                displayName = weatherComObeject.GetWeatherList()[0].DayWeather;
                iconbitmap = FragmentFactory.getWeatherBitmapByName(displayName, WeatherIcon.TYPE_ICON, style);
            }
            else
            {
                displayName = weatherComObeject.GetWeatherList()[0].NightWeather;
                iconbitmap = FragmentFactory.getWeatherBitmapByName(displayName, WeatherIcon.TYPE_ICON, style);
            }

            //如果没获取到天气情况的图标 则获取未知天气图标
            if (iconbitmap == null)
            {
                // When the condition has no icon in this style, the lookup is retried with the
                // fallback name "na".
                iconbitmap = FragmentFactory.getWeatherBitmapByName("na", WeatherIcon.TYPE_ICON, style);
            }
            //如果图片对象为空 说明当前图标集为空
            if (iconbitmap == null) throw new ExSys("weather={0}, style={1}", displayName, style);

            //****绘制气象状态图标***//
            DrawItem itempicweather = new DrawItem();
            itempicweather.type = FragmentFactory.DRAWTYPE_BITMAP;
            itempicweather.bitmap = iconbitmap; //图片
            // The icon box starts gap to the right of the box middle. For a 500 by 200 box, that
            // gives X 270, width 40 + 250 + 132 = 422 and height 132.
            itempicweather.rect = new System.Drawing.Rectangle(gap + width / 2, 0, 2 * gap + width / 2 + height / 3 * 2, height / 3 * 2);
            //画气象状态图片
            items.Add(itempicweather);
            //****绘制气象状态图标***//

            //****绘制气象状态文字***//
            DrawItem itempicweatherdesc = new DrawItem();
            itempicweatherdesc.type = FragmentFactory.DRAWTYPE_TEXT;
            itempicweatherdesc.text = displayName;
            itempicweatherdesc.size = (int)(height * 0.1);
            // All three text labels share one row at gap plus two thirds of the height, which is
            // 152 in the example. The condition text starts at X 332, the range at 62 and the city
            // at 217.
            itempicweatherdesc.rect = new System.Drawing.Rectangle(width / 3 * 2, gap + height / 3 * 2, width, height);
            //绘制气象状态文字
            items.Add(itempicweatherdesc);
            //****绘制气象状态文字***//

            //获取当天气象
            WeatherModel weatherModel = weatherComObeject.GetWeatherList()[0];
            //当天温度描述
            string temDesc = weatherModel.MinTemperature + "℃~" + weatherModel.MaxTemperature + "℃";
            //****当天温度描述***//
            DrawItem itemtemeprature = new DrawItem();
            itemtemeprature.type = FragmentFactory.DRAWTYPE_TEXT;
            itemtemeprature.text = temDesc;
            itemtemeprature.size = (int)(height * 0.1);
            itemtemeprature.rect = new System.Drawing.Rectangle(width / 8, gap + height / 3 * 2, width / 3, height);
            items.Add(itemtemeprature);
            //****天温度描述***//

            //城市
            string cityName = weatherComObeject.GetCurrentWeatherModel().DisplayName;
            //****城市描述***//
            DrawItem itemCtiy= new DrawItem();
            itemCtiy.type = FragmentFactory.DRAWTYPE_TEXT;
            itemCtiy.text = cityName;
            itemCtiy.size = (int)(height * 0.1);
            itemCtiy.rect = new System.Drawing.Rectangle( width / 16 * 7, gap + height / 3 * 2, width, height);
            items.Add(itemCtiy);
            //****城市描述***//
        }
    }
}

/*
 * Lays out a weather card as DrawItems for FragmentFactory.createFragment. The current
 * temperature, weekday and date run down the left, today's icon sits in the middle, the city is at
 * the top right and a three-day forecast fills the bottom. dolayout fits a 5:3 box inside the
 * requested size and centres it, and dolay places every item inside that box. All rectangles use
 * Width and Height as the right and bottom edges, and text sizes are only starting points that
 * createFragment shrinks to fit.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.PlayerComponent.Weather.Components;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace RendaDex.Media.PlayerComponent.Weather.Layout
{
    /// <summary>
    /// 天气预报布局
    /// </summary>
    class StyleD : FragmentFactory.IFragemntlayout<WeatherComponentsModel>
    {
        /// <summary>
        /// Size of the 5:3 box from the latest dolayout call; each call overwrites it.
        /// </summary>
        private int boxwidth;
        private int boxheight;
        /// <summary>
        /// Inclusive day window that chooses between today's day and night weather, the same 6 to
        /// 18 range FragmentFactory uses.
        /// </summary>
        private int dayBeginHour = 6;
        private int dayEndHour = 18;
        private string style = FragmentFactory.DEFAULT;

        public StyleD()
        {
        }

        /// <summary>
        /// 开始布局
        /// </summary>
        /// <param name="weatherComObeject"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public List<DrawItem> dolayout(WeatherComponentsModel weatherComObeject, int width, int height)
        {
            List<DrawItem> list = new List<DrawItem>();
            // Wider than 5:3, so the box takes the full height and is centred horizontally. For
            // 1000 by 300 the box is 500 wide and shifted right by 250, an amount added to both X
            // and Width because Width is the right edge.
            if (((float)width) / height > (5.0f / 3.0f))
            {
                boxwidth = (height * 5) / 3;
                boxheight = height;
                dolay(boxwidth, boxheight, weatherComObeject, list);
                foreach (DrawItem item in list)
                {
                    item.rect.Width += (width - boxwidth) / 2;
                    item.rect.X += (width - boxwidth) / 2;
                }
            }
            else
            {
                // Otherwise the box takes the full width and is centred vertically. width / 5
                // truncates first, so 503 by 600 gives a 300 high box moved down by 150.
                boxheight = (width / 5) * 3;
                boxwidth = width;
                dolay(boxwidth, boxheight, weatherComObeject, list);
                foreach (DrawItem item in list)
                {
                    item.rect.Y += (height - boxheight) / 2;
                    item.rect.Height += (height - boxheight) / 2;
                }
            }
            return list;
        }

        private string GetWeek(string week)
        {
            // Takes English DayOfWeek names, which DayOfWeek.ToString gives whatever the culture;
            // any other text falls back to the Sunday label.
            switch (week)
            {
                case "Monday":
                    return "Mon 星期一";
                case "Tuesday":
                    return "Tue 星期二";
                case "Wednesday":
                    return "Wed 星期三";
                case "Thursday":
                    return "Thu 星期四";
                case "Friday":
                    return "Fri 星期五";
                case "Saturday":
                    return "Sat 星期六";
                case "Sunday":
                    return "Sun 星期日";
                default:
                    return "Sun 星期日";
            }
        }

        private void dolay(int width, int height, WeatherComponentsModel weatherComObeject, List<DrawItem> items)
        {
            //**************Topbar*******************
            int barheight = height / 10;
            //当前温度
            string temp = weatherComObeject.GetCurrentWeatherModel().Temperature + "℃";
            // In a 500 by 300 box, barheight is 30. The temperature then spans (0, 30) to (200,
            // 100), the weekday (0, 90) to (200, 132) and the date (0, 150) to (200, 200).
            DrawItem temObject = new DrawItem();
            temObject.type = FragmentFactory.DRAWTYPE_TEXT;
            temObject.text = temp;
            temObject.size = (int)(height * 0.3);
            temObject.rect = new Rectangle(0, barheight, width / 5 * 2, height / 3);
            items.Add(temObject);

            //当前星期
            string _week = System.DateTime.Now.DayOfWeek.ToString();
            DrawItem timeObject = new DrawItem();
            timeObject.type = FragmentFactory.DRAWTYPE_TEXT;
            timeObject.text = GetWeek(_week);
            timeObject.size = (int)(height * 0.3);
            timeObject.rect = new Rectangle(0, (height / 5) + barheight, width / 5 * 2, height / 9 * 4);
            items.Add(timeObject);

            //当前的日期
            string date = System.DateTime.Now.ToString("yyyy/MM/dd");
            DrawItem dateObject = new DrawItem();
            dateObject.type = FragmentFactory.DRAWTYPE_TEXT;
            dateObject.text = date;
            dateObject.size = (int)(height * 0.3);
            dateObject.rect = new Rectangle(0, (height / 10 * 4) + barheight, width / 5 * 2, height / 3 * 2);
            items.Add(dateObject);


            //*************** content **********************
            int currentHour = Convert.ToInt32(System.DateTime.Now.ToString("HH"));
            // Entry 0 of the weather list is treated as today. If the "na" fallback is also
            // missing, the bitmap stays null and createFragment skips it.
            Bitmap contentImgb;
            if (currentHour >= dayBeginHour && currentHour <= dayEndHour)
            {
                contentImgb = FragmentFactory.getWeatherBitmapByName(weatherComObeject.GetWeatherList()[0].DayWeather, WeatherIcon.TYPE_ICON, style);
            }
            else
            {
                contentImgb = FragmentFactory.getWeatherBitmapByName(weatherComObeject.GetWeatherList()[0].NightWeather, WeatherIcon.TYPE_ICON, style);
            }
            //如果为空，加载默认的图片
            if (contentImgb == null)
            {
                contentImgb = FragmentFactory.getWeatherBitmapByName("na", WeatherIcon.TYPE_ICON, style);
            }

            DrawItem contentObject = new DrawItem();
            contentObject.type = FragmentFactory.DRAWTYPE_BITMAP;
            contentObject.bitmap = contentImgb;
            // The icon's bottom edge comes from the width, not the height: in a 500 by 300 box it
            // spans (200, 0) to (400, 200).
            contentObject.rect = new Rectangle(width / 5 * 2, 0, width / 5 * 4, width / 5 * 2);
            items.Add(contentObject);

            //*************** foot *********************
            //当前的位置
            string city = weatherComObeject.GetCurrentWeatherModel().DisplayName;
            DrawItem cityObject = new DrawItem();
            cityObject.type = FragmentFactory.DRAWTYPE_TEXT;
            cityObject.text = city;
            cityObject.size = (int)(height * 0.3);
            // In the same box the city spans (400, 30) to (500, 60), the top-right corner.
            cityObject.rect = new Rectangle(width / 5 * 4, barheight, width, height / 5);
            items.Add(cityObject);



            // dx takes 1, 3 and 5, so each forecast icon starts halfway across its third of the
            // box. For width 500 the icons span 83–166, 250–333 and 416–500, from 70% of the
            // height down to the bottom.
            int dx = 1;
            for (int i = 1; i < 4; i++)
            {
                DrawItem footIcon = new DrawItem();
                footIcon.type = FragmentFactory.DRAWTYPE_BITMAP;

                // Entries 1 to 3 are the next three days and always use their day weather,
                // whatever the hour, so the list must hold at least four entries.
                Bitmap footImgb = FragmentFactory.getWeatherBitmapByName(weatherComObeject.GetWeatherList()[i].DayWeather, WeatherIcon.TYPE_ICON, style);
                if (footImgb == null)
                {
                    footImgb = FragmentFactory.getWeatherBitmapByName("na", WeatherIcon.TYPE_ICON, style);
                }
                footIcon.bitmap = footImgb;
                footIcon.rect = new Rectangle(width * dx / 6, height * 7 / 10, ((width * i) / 3), height);
                items.Add(footIcon);

                //*******第一行***************************
                string _date = DateTime.Now.AddDays(i).ToString("MM/dd");
                // The label comes from today's date plus i, not from the list, so entry i is taken
                // to be i days ahead.
                DrawItem footDate = new DrawItem();
                footDate.type = FragmentFactory.DRAWTYPE_TEXT;
                footDate.text = _date;
                footDate.size = (int)(height * 0.1);
                // The three text rows of each column are date at 70–80%, temperature at 80–90% and
                // weekday at 90–100% of the height, each spanning the full third.
                footDate.rect = new Rectangle(width * (i - 1) / 3, height * 7 / 10, (width * i) / 3, height * 8 / 10);
                items.Add(footDate);

                DrawItem footTem = new DrawItem();
                footTem.type = FragmentFactory.DRAWTYPE_TEXT;
                // If the temperatures are integers, the average truncates, e.g. 25 and 18 give 21.
                footTem.text = ((weatherComObeject.GetWeatherList()[i].MaxTemperature + weatherComObeject.GetWeatherList()[i].MinTemperature) / 2).ToString() + "℃";
                footTem.size = (int)(height * 0.1);
                footTem.rect = new Rectangle(width * (i - 1) / 3, height * 8 / 10, (width * i) / 3, height * 9 / 10);
                items.Add(footTem);

                //*******第二行***************************

                string Week = DateTime.Now.AddDays(i).DayOfWeek.ToString();
                DrawItem footweek = new DrawItem();
                footweek.type = FragmentFactory.DRAWTYPE_TEXT;
                footweek.text = GetWeek(Week);
                footweek.size = (int)(height * 0.05);
                footweek.rect = new Rectangle(width * (i - 1) / 3, height * 9 / 10, (width * i) / 3, height);
                items.Add(footweek);

                dx += 2;
            }
        }
    }
}

/*
 * Describes one weather icon entry: a comma-separated set of condition names mapped to day and
 * night icon files and day and night background files within a style folder. IsContains tests a
 * condition name against that set. The Get methods turn the stored file names into paths under the
 * application's weathericon directory.
 */
using System;

namespace RendaDex.Media.PlayerComponent.Weather
{
    /// <summary>
    /// 天气图标对象
    /// </summary>
    [Serializable]
    public class WeatherIcon
    {
        // 资源目录
        public static string   WEATHERRES = AppDomain.CurrentDomain.BaseDirectory + "weathericon/";

        /// <summary>
        /// Resource kind markers; the layouts pass TYPE_ICON when requesting a condition icon.
        /// </summary>
        public static string TYPE_BG = "bg";
        public static string TYPE_ICON = "icon";

        private string name;
        private string icon_day;
        private string icon_night;
        private string bg_day;
        private string bg_night;
        private string style;

        public WeatherIcon(string name, string icon_day, string icon_night, string bg_day, string bg_night, string style)
        {
            this.name = name;
            this.icon_day = icon_day;
            this.icon_night = icon_night;
            this.bg_day = bg_day;
            this.bg_night = bg_night;
            this.style = style;
        }

        public string Style
        {
            set
            {
                this.style = value;
            }

            get
            {
                return this.style;
            }
        }


        public string Name
        {
            set
            {
                this.name = value;
            }

            get
            {
                return this.name;
            }
        }

        public string Icon_day
        {
            set
            {
                this.icon_day = value;
            }

            get
            {
                return this.icon_day;
            }
        }

        public string Icon_night
        {
            set
            {
                this.icon_night = value;
            }

            get
            {
                return this.icon_night;
            }
        }

        public string Bg_day
        {
            set
            {
                this.bg_day = value;
            }

            get
            {
                return this.bg_day;
            }
        }

        public string Bg_night
        {
            set
            {
                this.bg_night = value;
            }

            get
            {
                return this.bg_night;
            }
        }

        /// <summary>
        /// 判断天气名称是否在当前列表中
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsContains(String name)
        {
            // Each comma-separated part is compared whole, with a case-sensitive, culture-aware
            // comparison and no trimming. For example, the name "a,b" matches "b", but the name
            // "a, b" would not, because its part " b" keeps the space.
            string[] eqs = this.name.Split(',');
            foreach (string str in eqs)
            {
                if (0 == string.Compare(str, name)) {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// 获取白天图标资源路径
        /// </summary>
        /// <returns></returns>
        public string GetIcon_day()
        {
            // Example: style "s" and icon_day "x.png" give the base directory followed by
            // weathericon/s/x.png.
            return WEATHERRES + this.style + "/" + this.icon_day;
        }

        /// <summary>
        /// 获取黑夜图标资源路径
        /// </summary>
        /// <returns></returns>
        public string GetIcon_night()
        {
            return WEATHERRES + this.style + "/" + this.icon_night;
        }

        /// <summary>
        /// 获取白天背景图标资源路径
        /// </summary>
        /// <returns></returns>
        public string GetBg_day()
        {
            return WEATHERRES + this.style + "/" + this.bg_day;
        }

        /// <summary>
        /// 获取黑夜背景图标资源路径
        /// </summary>
        /// <returns></returns>
        public string GetBg_night()
        {
            return WEATHERRES + this.style + "/" + this.bg_night;
        }

    }
}

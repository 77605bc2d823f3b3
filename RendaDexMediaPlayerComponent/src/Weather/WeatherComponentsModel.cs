/*
 * Bundles current conditions with a forecast list for the weather layouts, and compares two
 * bundles by issue time to decide whether a redraw is needed. The constructor never leaves either
 * part null and ensures the forecast has at least six entries. The layouts depend on this because
 * they read index 0, and Equals reads indices 0 to 5.
 */
using RendaDex.Media.Model.SecondaryDB;
using System.Collections.Generic;

namespace RendaDex.Media.PlayerComponent.Weather
{
    /// <summary>
    /// 气象组件使用的model类
    /// </summary>
    class WeatherComponentsModel
    {
        /// <summary>
        /// 当前天气
        /// </summary>
        private CurrentWeatherModel currentWeatherModel = null;
        /// <summary>
        /// 气象预测
        /// </summary>
        private List<WeatherModel> weatherList = new List<WeatherModel>();

        public WeatherComponentsModel(CurrentWeatherModel currentWeatherModel, List<WeatherModel> weatherLis)
        {
            // Null current weather is replaced by a blank model, so callers can read its
            // properties without a null check.
            if (currentWeatherModel != null)
            {
                this.currentWeatherModel = currentWeatherModel;
            }
            else
            {
                this.currentWeatherModel = new CurrentWeatherModel();
            }

            if (weatherLis != null)
            {
                // The caller's own list is kept and padded, so the caller sees the added blank
                // entries; for example, a list of 2 gains 4.
                this.weatherList = weatherLis;
                while (weatherList.Count < 6)
                {
                    WeatherModel weatherModel = new WeatherModel();
                    weatherList.Add(weatherModel);
                }
            }
            else
            {
                // Null input yields exactly six blank forecast entries.
                for (var i = 0; i < 6; i++)
                {
                    WeatherModel weatherModel = new WeatherModel();
                    weatherList.Add(weatherModel);
                }
            }

        }

        /// <summary>
        /// 设置当前气象
        /// </summary>
        /// <param name="currentWeatherModel"></param>
        public void SetCurrentWeatherModel(CurrentWeatherModel currentWeatherModel)
        {
            // Stored as given, with no null replacement.
            this.currentWeatherModel = currentWeatherModel;
        }

        /// <summary>
        /// 获得当前气象
        /// </summary>
        /// <returns></returns>
        public CurrentWeatherModel GetCurrentWeatherModel()
        {
            return this.currentWeatherModel;
        }

        /// <summary>
        /// 获得气象列表
        /// </summary>
        /// <returns></returns>
        public List<WeatherModel> GetWeatherList()
        {
            return this.weatherList;
        }

        /// <summary>
        /// 修改气象列表
        /// </summary>
        /// <param name="weatherList"></param>
        public void SetWeatherLis(List<WeatherModel> weatherList)
        {
            // Stored as given without padding, so Equals and the layouts need a list of at least
            // six entries passed here.
            this.weatherList = weatherList;
        }


        /// <summary>
        /// 内容对比方法，用于确定时候需要重绘
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public bool Equals(object o)
        {
            // Returns false for null and for any object of another type.
            if (o == null)
            {
                return false;
            }
            if (!(o is WeatherComponentsModel))
            {
                return false;
            }

            WeatherComponentsModel w = (WeatherComponentsModel)o;
            // IssueTime values are compared as strings with case ignored. Only issue times are
            // checked, never temperatures or conditions.
            bool weatherTimeIsEqula = 0==(string.Compare(
                                          this.GetCurrentWeatherModel().IssueTime.ToString(),
                                          w.GetCurrentWeatherModel().IssueTime.ToString(),
                                          true));


            // The first six forecast entries must also match, and later entries are ignored. The
            // && stops further comparisons once any pair differs.
            for (int i = 0; i < 6; i++)
            {
                weatherTimeIsEqula = weatherTimeIsEqula && 0==(string.Compare(
                                               this.GetWeatherList()[i].IssueTime.ToString(),
                                               w.GetWeatherList()[i].IssueTime.ToString(),
                                               true));
            }


            return weatherTimeIsEqula;
        }

    }
}

using System;

namespace RendaDex.Media.Model.SecondaryDB
{
    /// <summary>The forecast of one day for a city.</summary>
    public class WeatherModel
    {
        /// <summary>The day's weather name (it selects the weather icon).</summary>
        public string DayWeather { get; set; }

        /// <summary>The night's weather name.</summary>
        public string NightWeather { get; set; }

        /// <summary>Lowest temperature, °C.</summary>
        public int MinTemperature { get; set; }

        /// <summary>Highest temperature, °C.</summary>
        public int MaxTemperature { get; set; }

        /// <summary>When the forecast was issued; a changed time means new data to draw.</summary>
        public DateTime IssueTime { get; set; }
    }
}

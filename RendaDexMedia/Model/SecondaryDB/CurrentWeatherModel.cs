using System;

namespace RendaDex.Media.Model.SecondaryDB
{
    /// <summary>The weather of a city now.</summary>
    public class CurrentWeatherModel
    {
        /// <summary>The city's name.</summary>
        public string DisplayName { get; set; }

        /// <summary>Temperature now, °C.</summary>
        public int Temperature { get; set; }

        /// <summary>When the observation was issued; a changed time means new data to draw.</summary>
        public DateTime IssueTime { get; set; }
    }
}

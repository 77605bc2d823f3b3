using System;

namespace RendaDex.Media.PlayerComponent.Data
{
    /// <summary>
    /// One window of the day in which tickets may be taken (a "timeLimit" item of taketicketbutton).
    /// </summary>
    public class TimeLimit
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}

using System;

namespace RendaDex.Media.Model.AdData
{
    /// <summary>
    /// One advertisement of a list. A timed ad plays inside its daily slot (BeginTime for Length
    /// seconds) between BeginDate and EndDate; the others play between BeginDate and EndDate, the
    /// one played least often first. The play count is kept here and is not sent.
    /// </summary>
    public class AdSendModel
    {
        private int times;

        public string Id { get; set; }

        /// <summary>The file, relative to the ad resource folder.</summary>
        public string Path { get; set; }

        /// <summary>"picture", "video" or "flash".</summary>
        public string Type { get; set; }

        /// <summary>Seconds shown (a picture) or the slot length (a timed ad).</summary>
        public int Length { get; set; }

        public int Volume { get; set; }

        public bool IsTiming { get; set; }

        public int Priority { get; set; }

        /// <summary>When the ad was approved; the later one wins a tie.</summary>
        public DateTime CheckTime { get; set; }

        /// <summary>Start of the daily slot (only the time of day counts).</summary>
        public DateTime BeginTime { get; set; }

        public DateTime BeginDate { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>How often the ad has been played.</summary>
        public int GetTimes()
        {
            return times;
        }

        /// <summary>Counts one play; false when the count can go no higher.</summary>
        public bool AddTimes()
        {
            if (times == int.MaxValue)
            {
                return false;
            }
            times++;
            return true;
        }

        public void ClearTimes()
        {
            times = 0;
        }
    }
}

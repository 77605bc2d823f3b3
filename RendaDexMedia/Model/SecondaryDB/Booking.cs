using System;

namespace RendaDex.Media.Model.SecondaryDB
{
    /// <summary>
    /// One meeting-room booking, as the booking service sends it. A meeting table shows the
    /// properties that its cells name (case-insensitive); DateTime values are formatted.
    /// </summary>
    public class Booking
    {
        public string ID { get; set; }

        public string Subject { get; set; }

        public string RoomName { get; set; }

        public string Booker { get; set; }

        private DateTime startTime;
        private DateTime endTime;

        // The meeting players parse the reply before they read a Booking, so a "\/Date(ms)\/" time
        // comes here as UTC; it is kept as the local time it stands for, which the tables show.
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value; }
        }

        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value; }
        }
    }
}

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

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}

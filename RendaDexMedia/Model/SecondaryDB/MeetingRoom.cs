namespace RendaDex.Media.Model.SecondaryDB
{
    /// <summary>The meeting room a device stands at.</summary>
    public class MeetingRoom
    {
        public string RoomName { get; set; }
    }
}

namespace RendaDex.Media.PlayerComponent.Controls.Models
{
    /// <summary>
    /// The target NavigationMap leads to: area, floor, the kind of point and its mark code.
    /// </summary>
    public class MapPointInfo
    {
        public string Area { get; set; }

        public string Floor { get; set; }

        public MapUnit Unit { get; set; }

        public string MarkCode { get; set; }
    }
}

namespace RendaDex.Media.PlayerComponent.Controls.Models
{
    /// <summary>
    /// A point of the mall map, one line Mark|Floor|X|Y|PathIndex|PathLength of location.i; the
    /// route to it is PathLength characters at PathIndex in route.i.
    /// </summary>
    public class MapUnitInfo
    {
        public string Mark { get; set; }

        public string Floor { get; set; }

        public int LocationX { get; set; }

        public int LocationY { get; set; }

        public int PathIndex { get; set; }

        public int PathLength { get; set; }
    }
}

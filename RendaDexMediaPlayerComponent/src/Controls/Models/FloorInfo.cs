namespace RendaDex.Media.PlayerComponent.Controls.Models
{
    /// <summary>
    /// A floor of the mall map, one entry of the JSON array in floor.d: its key, its map image and
    /// the image size in pixels.
    /// </summary>
    public class FloorInfo
    {
        public string Num { get; set; }

        public string Image { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}

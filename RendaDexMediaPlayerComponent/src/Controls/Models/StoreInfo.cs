namespace RendaDex.Media.PlayerComponent.Controls.Models
{
    /// <summary>
    /// A shop of the mall map, one entry of the JSON array in store.d.
    /// </summary>
    public class StoreInfo
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string Pinyin { get; set; }

        public string Floor { get; set; }

        public string Type { get; set; }

        public string Area { get; set; }

        public string Logo { get; set; }

        public string Room { get; set; }

        public string Describe { get; set; }
    }
}

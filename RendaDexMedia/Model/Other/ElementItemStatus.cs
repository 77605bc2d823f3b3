namespace RendaDex.Media.Model.Other
{
    /// <summary>The play state of one item of an element.</summary>
    public class ElementItemStatus
    {
        public string ID { get; set; }

        /// <summary>The item's source (file, text or address).</summary>
        public string Src { get; set; }

        /// <summary>"WAITING" or "PLAYING".</summary>
        public string Status { get; set; }
    }
}

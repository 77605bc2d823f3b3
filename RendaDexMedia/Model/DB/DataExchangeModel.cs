namespace RendaDex.Media.Model.DB
{
    /// <summary>Data pushed to the player for a real-time table: the table's text.</summary>
    public class DataExchangeModel
    {
        public string Content { get; set; }
    }
}

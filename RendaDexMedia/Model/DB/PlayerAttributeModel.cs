namespace RendaDex.Media.Model.DB
{
    /// <summary>One named attribute of the player reported to the terminal service.</summary>
    public class PlayerAttributeModel
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}

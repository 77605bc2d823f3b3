namespace RendaDex.Media.Model.SecondaryDB
{
    /// <summary>One call of the queue: the ticket number called and the window to go to.</summary>
    public class QueueModel
    {
        public string Number { get; set; }

        public string Window { get; set; }
    }
}

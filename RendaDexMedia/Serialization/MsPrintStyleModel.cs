namespace RendaDex.Media.Serialization
{
    /// <summary>
    /// One line of a text-mode ticket (the JSON list in a template's printcustomtext "styleData").
    /// </summary>
    public class MsPrintStyleModel
    {
        /// <summary>"text" or "feedline".</summary>
        public string LineType { get; set; }
        /// <summary>0 left, 1 centre, 2 right.</summary>
        public int LineAlign { get; set; }
        public int LineSpace { get; set; }
        public int LineFontScale { get; set; }
        /// <summary>The text, with the placeholders {T} {S} {P} {W} {I} {N} {Time} {AVGWAIT}.</summary>
        public string LineContent { get; set; }
    }
}

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// The tags (log names) that NTrace calls are made under.
    /// </summary>
    public static class LogFileTag
    {
        public const string Player = NTrace.DefaultTag;
    }
}

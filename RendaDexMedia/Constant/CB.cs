namespace RendaDex.Media.Constant
{
    /// <summary>A callback without arguments (events, Dispatcher.Invoke targets).</summary>
    public delegate void CB();

    /// <summary>A callback with one text argument.</summary>
    public delegate void CB_STR(string msg);
}

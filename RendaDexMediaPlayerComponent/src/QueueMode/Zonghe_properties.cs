/*
 * Holds a set of queue display settings and loads them from JSON. The constructor sets defaults,
 * and ParseJson deserializes into a fresh instance, copies each property onto this one and returns
 * that instance.
 */
namespace QueueMode
{
    /// <summary>
    /// 综合排队的属性类
    /// </summary>
    public class Zonghe_properties
    {
        /// <summary>
        /// Defaults: counts and intervals 1, all placeholder lengths 0, an empty blink colour,
        /// InsertStart on and flip-over off. Synthesize is left at its type's default.
        /// </summary>
        public Zonghe_properties()
        {
            MaxCallShowCount = 1;
            PageInterval = 1;
            BlinkCount = 1;
            BlinkInterval = 1;
            BlinkColor = "";
            InsertStart = true;
            WinNamePlaceholderLength = 0;
            WindowPlaceholderLength = 0;
            TicketPlaceholderLength = 0;
            NamePlaceholderLength = 0;
            isFlipOver = false;

        }
        public int MaxCallShowCount { get; set; }
        public int PageInterval { get; set; }

        public int BlinkCount { get; set; }
        public int BlinkInterval { get; set; }
        public bool InsertStart { get; set; }
        public string BlinkColor { get; set; }
        public int TicketPlaceholderLength { get; set; }
        public int WindowPlaceholderLength { get; set; }
        public int WinNamePlaceholderLength { get; set; }
        public int NamePlaceholderLength { get; set; }
        public qBlock Synthesize { get; set; }
        /// <summary>
        /// 是否启用轮播,默认不启用
        /// </summary>
        public bool isFlipOver { get; set; }

        /// <summary>
        /// After the call, this object and the returned one hold the same values, so callers may
        /// use either. The constructor defaults are overwritten with whatever the deserialized
        /// instance holds.
        /// </summary>
        public Zonghe_properties ParseJson(string json)
        {
            Zonghe_properties properties = RendaDex.Media.Serialization.JsonHelper.DeserializeObject1<Zonghe_properties>(json, false);
            this.MaxCallShowCount = properties.MaxCallShowCount;
            this.PageInterval = properties.PageInterval;
            this.BlinkCount = properties.BlinkCount;
            this.BlinkInterval = properties.BlinkInterval;
            this.BlinkColor = properties.BlinkColor;
            this.InsertStart = properties.InsertStart;
            this.Synthesize = properties.Synthesize;
            this.WindowPlaceholderLength = properties.WindowPlaceholderLength;
            this.WinNamePlaceholderLength = properties.WinNamePlaceholderLength;
            this.TicketPlaceholderLength = properties.TicketPlaceholderLength;
            this.NamePlaceholderLength = properties.NamePlaceholderLength;
            this.isFlipOver = properties.isFlipOver;
            return properties;
        }
    }
}

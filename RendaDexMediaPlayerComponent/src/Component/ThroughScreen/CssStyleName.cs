/*
 * Names CSS style properties as string constants so code can refer to them by identifier; each
 * constant holds the property name text, such as font-size for fontsize.
 */
namespace RendaDex.Media.PlayerComponent.Component.ThroughScreen
{
    public static class CssStyleName
    {
        public const string width = "width";
        public const string height = "height";
        public const string textalign = "text-align";
        public const string color = "color";
        public const string backgroundcolor = "background-color";
        public const string bordercolor = "bordercolor";
        public const string fontsize = "font-size";
        public const string fontstyle = "font-style";
        public const string fontweight = "font-weight";
    }
}

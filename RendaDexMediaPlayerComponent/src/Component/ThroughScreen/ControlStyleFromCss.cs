/*
 * Maps CSS declarations already parsed by the base class onto WPF control property names. Unlike
 * the base mapping, it drops text-align and adds a border colour. Each CSS key is unique in the
 * base dictionary and maps to a distinct WPF name, so the Add calls cannot collide.
 */
namespace RendaDex.Media.PlayerComponent.Component.ThroughScreen
{
    public class ControlStyleFromCss : WpfStylesFromCss
    {
        protected override void ConvertToWpfStyle()
        {
            foreach (var item in css)
            {
                switch (item.Key)
                {
                    case "background-color":
                        WpfStyleValues.Add("Background", item.Value);
                        break;

                    // The key is matched exactly, so the hyphenated "border-color" falls through
                    // to the default case and is ignored.
                    case "bordercolor":
                        WpfStyleValues.Add("BorderBrush", item.Value);
                        break;

                    case "color":
                        WpfStyleValues.Add("Foreground", item.Value);
                        break;

                    case "font-size":
                        WpfStyleValues.Add("FontSize", item.Value);
                        break;

                    case "font-style":
                        WpfStyleValues.Add("FontStyle", item.Value);
                        break;

                    case "font-weight":
                        WpfStyleValues.Add("FontWeight", item.Value);
                        break;

                    default: break;
                }
            }
        }
    }
}

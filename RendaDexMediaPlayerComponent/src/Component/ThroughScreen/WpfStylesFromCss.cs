/*
 * Parses an inline CSS declaration string into a key/value dictionary and maps known properties
 * onto WPF property names. ParseCssStyle fills css, then calls the virtual ConvertToWpfStyle,
 * which subclasses override to change the mapping. ToXamlString renders the mapped values as
 * single-quoted XAML attributes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RendaDex.Media.PlayerComponent.Component.ThroughScreen
{
    public class WpfStylesFromCss
    {
        public Dictionary<string, string> WpfStyleValues { get; set; }

        protected Dictionary<string, string> css = new Dictionary<string, string>();

        public WpfStylesFromCss()
        {
            WpfStyleValues = new Dictionary<string, string>();
        }

        public virtual bool ParseCssStyle(string style)
        {
            if (string.IsNullOrWhiteSpace(style))
            {
                throw new ArgumentNullException("style");
            }

            // Both dictionaries are cleared, so each parse replaces the previous result and an
            // instance can be reused.
            css.Clear();
            WpfStyleValues.Clear();
            string[] declarations = style.Split(';');
            foreach (var item in declarations)
            {
                for (int i = 0; i < item.Length; i++)
                {
                    // Example: "color: red; font-family: a:b" gives css["color"]="red" and
                    // css["font-family"]="a:b". A declaration with no colon, or ending in one,
                    // adds nothing; a repeated property keeps its last value.
                    if (item[i] == ':')//第一个":"分隔css属性与值，值中可再有":"
                    {
                        if (i >= 0 && i < item.Length - 1)
                        {
                            //添加css的 属性 及值
                            css[item.Substring(0, i).Trim()] = item.Substring(i + 1, item.Length - i - 1).Trim();
                        }
                        break;
                    }
                }
            }

            // Virtual call, so a subclass's mapping runs instead of the one below.
            ConvertToWpfStyle();

            // Returns true for any non-blank input; blank input throws instead.
            return true;
        }

        protected virtual void ConvertToWpfStyle()
        {
            foreach (var item in css)
            {
                // Keys match exactly and case-sensitively; unknown properties are dropped.
                switch (item.Key)
                {
                    case "text-align":
                        WpfStyleValues.Add("TextAlignment", item.Value);
                        break;

                    case "background-color":
                        WpfStyleValues.Add("Background", item.Value);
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

        /// <summary>
        /// Empty values are skipped. For example Foreground=red and FontSize=12 render as
        /// "Foreground='red' FontSize='12' " with a trailing space. Null comes back only if
        /// WpfStyleValues was set to null.
        /// </summary>
        public virtual string ToXamlString()
        {
            var s = new StringBuilder();
            if (WpfStyleValues != null)
            {
                foreach (var keyvalue in WpfStyleValues)
                {
                    if (!string.IsNullOrEmpty(keyvalue.Value))
                        s.AppendFormat("{0}='{1}' ", keyvalue.Key, keyvalue.Value);
                }
                return s.ToString();
            }
            return null;
        }
    }
}

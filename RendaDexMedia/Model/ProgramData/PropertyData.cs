using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RendaDex.Media.Model.ProgramData
{
    /// <summary>
    /// A node of a program: its attributes, read as text through the indexer (null when absent).
    /// In JSON the attributes are the node's own properties, so the wire form and the
    /// template form of a node are one and the same.
    /// </summary>
    public abstract class PropertyData
    {
        [JsonExtensionData]
        private IDictionary<string, JToken> attributes = new Dictionary<string, JToken>();

        public string this[string key]
        {
            get
            {
                JToken token;
                if (key == null || !attributes.TryGetValue(key, out token) || token == null || token.Type == JTokenType.Null)
                {
                    return null;
                }
                JValue value = token as JValue;
                if (value == null)
                {
                    return token.ToString(Formatting.None);
                }
                return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            }
            set
            {
                attributes[key] = value;
            }
        }
    }

    /// <summary>One element of a program: a view of some type, its children, items and events.</summary>
    public class ElementData : PropertyData
    {
        public List<ElementData> Elements { get; set; } = new List<ElementData>();
        public List<ItemData> Items { get; set; } = new List<ItemData>();
        public List<EventData> Events { get; set; } = new List<EventData>();
        /// <summary>The element's text content: its "content" key (in XML also the element's own text).</summary>
        [JsonIgnore]
        public string Content
        {
            get { return this["content"]; }
        }
    }

    /// <summary>One content item of an element (a picture, a video, a text ...).</summary>
    public class ItemData : PropertyData
    {
    }

    /// <summary>An event of an element ("type": click, down, up, fling) and the actions it sends.</summary>
    public class EventData : PropertyData
    {
        public List<ActionData> Actions { get; set; } = new List<ActionData>();
    }

    /// <summary>An action ("action": change, next, previous, setState ... with its parameters).</summary>
    public class ActionData : PropertyData
    {
    }
}

using System.Xml;
using Newtonsoft.Json;

namespace RendaDex.Media.Model.ProgramData
{
    /// <summary>
    /// Reads a program (or a print template) into its ElementData tree. The text is either XML:
    /// <code>
    /// &lt;element type="container" layout="absolute" width="1920" height="1080"&gt;
    ///   &lt;element type="picture" left="0" top="0" width="960" height="540"&gt;
    ///     &lt;item src="a.jpg" len="10"/&gt;
    ///     &lt;event type="click"&gt;&lt;action action="next" contentId="2"/&gt;&lt;/event&gt;
    ///   &lt;/element&gt;
    /// &lt;/element&gt;
    /// </code>
    /// (attributes of a node are its keys; child nodes element, item, event, action; the element's own text is its "content" key),
    /// or the same tree as JSON: {"type":"container", ..., "elements":[...], "items":[...],
    /// "events":[{"type":"click","actions":[{...}]}], "content":"..."}.
    /// </summary>
    public static class ElementDataHelper
    {
        public static ElementData Parse(string config)
        {
            string text = config.TrimStart();
            if (text.StartsWith("{"))
            {
                return JsonConvert.DeserializeObject<ElementData>(text);
            }
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(text);
            return ReadElement(doc.DocumentElement);
        }

        private static ElementData ReadElement(XmlElement node)
        {
            var data = new ElementData();
            ReadAttributes(node, data);
            string content = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                XmlElement e = child as XmlElement;
                if (e == null)
                {
                    if (child is XmlText || child is XmlCDataSection)
                    {
                        content += child.Value;
                    }
                    continue;
                }
                switch (e.LocalName)
                {
                    case "element":
                        data.Elements.Add(ReadElement(e));
                        break;
                    case "item":
                        data.Items.Add(ReadAttributes(e, new ItemData()));
                        break;
                    case "event":
                        var ev = ReadAttributes(e, new EventData());
                        foreach (XmlNode a in e.SelectNodes("action"))
                        {
                            ev.Actions.Add(ReadAttributes((XmlElement)a, new ActionData()));
                        }
                        data.Events.Add(ev);
                        break;
                    case "content":
                        content += e.InnerText;
                        break;
                }
            }
            if (content != null && data["content"] == null)
            {
                data["content"] = content;
            }
            return data;
        }

        private static T ReadAttributes<T>(XmlElement node, T data) where T : PropertyData
        {
            foreach (XmlAttribute attribute in node.Attributes)
            {
                data[attribute.Name] = attribute.Value;
            }
            return data;
        }
    }
}

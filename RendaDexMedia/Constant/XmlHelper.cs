/*
 * Turns objects into XmlSerializer text and back through in-memory strings; ProgramVideoPosition
 * reads its saved positions with FromOuterXml.
 */
using System.IO;
using System.Xml.Serialization;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// Objects to and from their XmlSerializer text.
    /// </summary>
    public static class XmlHelper
    {
        public static string GetOuterXml(object o)
        {
            using (var writer = new StringWriter())
            {
                // Serializes by the runtime type, so a derived object keeps its own members; a
                // null object fails here.
                new XmlSerializer(o.GetType()).Serialize(writer, o);
                return writer.ToString();
            }
        }

        public static T FromOuterXml<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                // Malformed text throws InvalidOperationException, which ProgramVideoPosition
                // catches.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}

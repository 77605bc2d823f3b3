/*
 * Reads a localization XML file beside the executing assembly once, in the static constructor. It
 * picks one language and caches each item's text in that language by item id. It also builds the
 * language list as "id|name" strings, with "|default" added to the default one. Get and GetIf only
 * read that cache, and SetDefaultLanguage rewrites the file's default flags without touching the
 * cache or list, so a new choice shows only after the type is initialized again, as in a new
 * process. If the file or a default language is missing, the static constructor throws and the
 * class cannot be used.
 */
using System.Reflection;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Globalization;
namespace RendaDex.Media.Localization
{
    /// <summary>
    /// Title:资源语言管理类
    /// </summary>
    public static class LocalizationManager
    {
        static Hashtable texts = Hashtable.Synchronized(new Hashtable());
        static List<string> languages = new List<string>();
        static string xmlFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Media.Localization.xml";
        /// <summary>
        /// Holds the default element's id as written, so it stays "system" even when the system
        /// match below picks another language.
        /// </summary>
        private static string _LoclLanguage;

        public static string LocalLanguage
        {
            get
            {
                return _LoclLanguage;
            }
        }
        static LocalizationManager()
        {
            XmlDocument doc = new XmlDocument();
            using (FileStream stream = File.OpenRead(xmlFile))
            {
                doc.Load(stream);
            }
            // The XPath compares the text exactly, so only default="true" counts; with no such
            // element SelectSingleNode gives null and this line throws.
            string language = doc.SelectSingleNode("/resources/languages/language[@default='true']").Attributes["id"].Value;
            _LoclLanguage = language;
            if (language == "system")
            {
                string systemLanguage = CultureInfo.InstalledUICulture.Name;
                XmlNodeList nodes = doc.SelectNodes("/resources/languages/language");
                for (int i = 0; i < nodes.Count; i++)
                {
                    XmlNode node = nodes[i];
                    string id = node.Attributes["id"].Value;
                    string like = node.Attributes["like"].Value;
                    // This is a substring match: with system culture "de-DE", a like of
                    // "de-DE,de-AT" matches. The first match in document order wins, "any" catches
                    // the rest, and with no match language stays "system".
                    if (like.Contains(systemLanguage) || like == "any")
                    {
                        language = id;
                        break;
                    }
                }
            }
            XmlNodeList itemNodes = doc.SelectNodes("/resources/items/item");
            foreach (XmlNode itemNode in itemNodes)
            {
                string key = itemNode.Attributes["id"].Value;
                // An item without the chosen language's attribute stores null, and a repeated id
                // overwrites the earlier one.
                string value = itemNode.Attributes[language]?.Value;
                texts[key] = value;
            }

            languages.Clear();
            int defaultIndex = 0;
            XmlNodeList languageNodes = doc.SelectNodes("/resources/languages/language");
            for (int i = 0; i < languageNodes.Count; i++)
            {
                XmlNode languageNode = languageNodes[i];
                string entry = languageNode.Attributes["id"].Value;
                entry += "|";
                entry += languageNode.Attributes["name"].Value;
                // Convert.ToBoolean accepts "true"/"false" in any case and throws on other text;
                // if several languages are marked, the last one gets "|default" here.
                if (languageNode.Attributes["default"] != null && Convert.ToBoolean(languageNode.Attributes["default"].Value))
                {
                    defaultIndex = i;
                }
                languages.Add(entry);
            }
            if (languages.Count > 0)
            {
                languages[defaultIndex] += "|default";
            }
        }
        /// <summary>
        /// 根据Key获取值
        /// </summary>
        /// <param name="id">Key</param>
        /// <returns>默认值为String.Emply</returns>
        public static string Get(string id)
        {
            // A missing key and a null text both give an empty string, whereas GetIf below returns
            // null for them.
            string text = texts[id] as string;
            if (string.IsNullOrEmpty(text))
            {
                text = string.Empty;
            }
            return text;
        }
        /// <summary>
        /// 根据某种条件从词典中取值
        /// </summary>
        /// <param name="condition">某种条件</param>
        /// <param name="id1">若符合某种条件取相应prop</param>
        /// <param name="id2">其它情况取相应prop</param>
        /// <returns>取得的值</returns>
        public static string GetIf(bool condition, string id1, string id2)
        {
            string id = id2;
            if (condition)
            {
                id = id1;
            }
            return texts[id] as string;
        }
        public static List<string> Languages
        {
            get { return languages; }
        }
        /// <summary>
        /// 设置默认是语言
        /// </summary>
        public static void SetDefaultLanguage(string lan)
        {
            XmlDocument doc = new XmlDocument();
            FileStream fs = File.OpenRead(xmlFile);
            doc.Load(fs);
            fs.Close();
            fs.Dispose();
            XmlNodeList languageNodes = doc.SelectNodes("/resources/languages/language");
            foreach (XmlNode languageNode in languageNodes)
            {
                string id = languageNode.Attributes["id"].Value;
                if (languageNode.Attributes["default"] == null)
                {
                    XmlAttribute def = doc.CreateAttribute("default");
                    languageNode.Attributes.Append(def);
                }
                // The id match is case-sensitive; if lan matches no id, every flag becomes "false"
                // and the next load fails at the default lookup.
                languageNode.Attributes["default"].Value = (id == lan).ToString().ToLower();
            }
            doc.Save(xmlFile);
        }
    }
}

/*
 * Loads localized texts once, in the static constructor, from Media.Localization.xml next to the
 * executing assembly, and throws if the file or a default language is missing. The language is
 * resolved, and each item's text in that language goes into a synchronized Hashtable that Get and
 * GetIf read. Languages lists entries as "id|name", with "|default" on one of them.
 * SetDefaultLanguage only rewrites the file, so the loaded texts keep the language chosen at
 * startup until the next process start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Reflection;

namespace RendaDex.Media.Localization
{
    public static class LocalizationManager
    {
        static Hashtable texts;
        static List<string> languages;
        static string xmlFile;

        /// <summary>
        /// This holds the raw default attribute, which can stay "system" even after the language is
        /// resolved to a real id below.
        /// </summary>
        private static string _LoclLanguage;

        //default
        public static string LocalLanguage
        {
            get
            {
                return _LoclLanguage;
            }
        }

        static LocalizationManager()
        {
            texts = new Hashtable();
            texts = Hashtable.Synchronized(texts);
            languages = new List<string>();
            // 因为 DLL 设置 AppDomainSetup.ShadowCopyFiles = "true"，会导致 Assembly.CodeBase/Assembly.GetExecutingAssembly().CodeBase 是临时复制的
            xmlFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Media.Localization.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            using (FileStream fs = File.OpenRead(xmlFile))
            {
                doc.Load(fs);
            }
            string defaultLanguage = doc.SelectSingleNode("/resources/languages/language[@default='true']").Attributes["id"].Value;
            _LoclLanguage = defaultLanguage;
            // With "system", the first language in document order whose like attribute contains
            // the installed UI culture name, or equals "any", is used.
            if (defaultLanguage == "system")
            {
                string systemName = System.Globalization.CultureInfo.InstalledUICulture.Name;
                XmlNodeList list = doc.SelectNodes("/resources/languages/language");
                for (int i = 0; i < list.Count; i++)
                {
                    XmlNode node = list[i];
                    string id = node.Attributes["id"].Value;
                    string like = node.Attributes["like"].Value;
                    if (like.Contains(systemName) || like == "any")
                    {
                        defaultLanguage = id;
                        break;
                    }
                }
            }
            XmlNodeList items = doc.SelectNodes("/resources/items/item");
            foreach (XmlNode node in items)
            {
                string id = node.Attributes["id"].Value;
                // An item with no attribute for the chosen language is stored as null; Get turns
                // that into an empty string.
                string text = node.Attributes[defaultLanguage]?.Value;
                texts[id] = text;//Hashtable线程安全
            }
            languages.Clear();
            int defaultIndex = 0;
            XmlNodeList locales = doc.SelectNodes("/resources/languages/language");
            for (int j = 0; j < locales.Count; j++)
            {
                XmlNode node = locales[j];
                string id = node.Attributes["id"].Value;
                id += "|";
                id += node.Attributes["name"].Value;
                // If several languages are flagged default, the last one gets "|default"; if none
                // is flagged, index 0 gets it.
                if (node.Attributes["default"] != null && Convert.ToBoolean(node.Attributes["default"].Value))
                {
                    defaultIndex = j;
                }
                languages.Add(id);
            }
            if (languages.Count > 0)
            {
                languages[defaultIndex] += "|default";
            }
        }

        public static string Get(string id)
        {
            string text = texts[id] as string;
            if (String.IsNullOrEmpty(text))
            {
                text = string.Empty;
            }
            return text;
        }

        public static string GetIf(bool condition, string id1, string id2)
        {
            string id = id2;
            if (condition)
            {
                id = id1;
            }
            // Unlike Get, a missing id or text returns null here, not an empty string.
            return texts[id] as string;
        }

        public static List<string> Languages
        {
            get
            {
                return languages;
            }
        }

        public static void SetDefaultLanguage(string lan)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            FileStream fs = File.OpenRead(xmlFile);
            doc.Load(fs); fs.Close(); fs.Dispose();
            XmlNodeList nodes = doc.SelectNodes("/resources/languages/language");
            foreach (XmlNode node in nodes)
            {
                string id = node.Attributes["id"].Value;
                if (node.Attributes["default"] == null)
                {
                    XmlAttribute attr = doc.CreateAttribute("default");
                    node.Attributes.Append(attr);
                }
                // Every language gets a default attribute, "true" for the given id and "false" for
                // all others, and the attribute is created where it is absent.
                node.Attributes["default"].Value = (id == lan).ToString().ToLower();
            }
            doc.Save(xmlFile);
        }
    }
}

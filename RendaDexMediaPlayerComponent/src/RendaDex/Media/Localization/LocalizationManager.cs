/*
 * Loads a table of UI strings from Media.Localization.xml beside the assembly once, in the static
 * constructor, and serves them by id. The constructor resolves the active language from the
 * language flagged default, expanding "system" by matching the installed UI culture against each
 * language's like attribute. It then copies that language's attribute from every item into a
 * synchronized hashtable. Finally it builds an "id|name" list with "|default" added to the flagged
 * entry. SetDefaultLanguage rewrites only the file's default flags, so strings already loaded keep
 * their language for the life of the process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml;

namespace RendaDex.Media.Localization
{
    public static class LocalizationManager
    {
        /// <summary>
        /// Maps item id to text in the chosen language; the value is null when an item lacks an
        /// attribute for that language.
        /// </summary>
        static Hashtable texts = Hashtable.Synchronized(new Hashtable());
        static List<string> languages = new List<string>();
        /// <summary>
        /// A fixed path; a missing or unreadable file makes the static constructor throw, which
        /// appears as TypeInitializationException on first use of the class.
        /// </summary>
        static string xmlFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Media.Localization.xml";
        static string _LoclLanguage;
        public static string LocalLanguage { get { return _LoclLanguage; } }
        static LocalizationManager()
        {
            XmlDocument doc = new XmlDocument();
            using (FileStream file = File.OpenRead(xmlFile))
            {
                doc.Load(file);
            }
            string currentCulture = doc.SelectSingleNode("/resources/languages/language[@default='true']").Attributes["id"].Value;
            // Keeps the raw default id, so in system mode LocalLanguage reads "system" rather than
            // the resolved language.
            _LoclLanguage = currentCulture;
            if (currentCulture == "system")
            {
                string lang = CultureInfo.InstalledUICulture.Name;
                XmlNodeList langlist = doc.SelectNodes("/resources/languages/language");
                for (int i = 0; i < langlist.Count; i++)
                {
                    XmlNode node = langlist[i];
                    string id = node.Attributes["id"].Value;
                    string like = node.Attributes["like"].Value;
                    // The first language in document order whose like attribute contains the
                    // culture name, or equals "any", wins. Every language node needs a like
                    // attribute here. If none match, currentCulture stays "system" and every item
                    // text comes out null.
                    if (like.Contains(lang) || like == "any")
                    {
                        currentCulture = id;
                        break;
                    }
                }
            }

            foreach (XmlNode node in doc.SelectNodes("/resources/items/item"))
            {
                string id = node.Attributes["id"].Value;
                string content = node.Attributes[currentCulture]?.Value;
                texts[id] = content;
            }

            languages.Clear();
            int defaultIndex = 0;
            XmlNodeList languagelist = doc.SelectNodes("/resources/languages/language");
            for (int i = 0; i < languagelist.Count; i++)
            {
                XmlNode node = languagelist[i];
                string language = node.Attributes["id"].Value;
                language += "|";
                language += node.Attributes["name"].Value;
                // If several languages are flagged default, the last one gets the marker; if none
                // are flagged, the first entry gets it.
                if (node.Attributes["default"] != null && Convert.ToBoolean(node.Attributes["default"].Value))
                {
                    defaultIndex = i;
                }

                languages.Add(language);
            }
            if (languages.Count > 0)
            {
                languages[defaultIndex] += "|default";
            }
        }

        public static string Get(string id)
        {
            // Missing ids and null texts both come back as empty strings.
            string text = texts[id] as string;
            if (string.IsNullOrEmpty(text))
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
            // Unlike Get, this returns null for a missing id or text.
            return texts[id] as string;
        }

        public static List<string> Languages
        {
            get { return languages; }
        }
        /// <summary>
        /// lan is compared to each id exactly. Every other language is written as default="false",
        /// and an unmatched lan leaves none set to true.
        /// </summary>
        public static void SetDefaultLanguage(string lan)
        {
            XmlDocument doc = new XmlDocument();
            FileStream file = File.OpenRead(xmlFile);
            doc.Load(file);
            file.Close();
            file.Dispose();

            XmlNodeList langlist = doc.SelectNodes("/resources/languages/language");
            foreach (XmlNode node in langlist)
            {
                string id = node.Attributes["id"].Value;
                if (node.Attributes["default"] == null)
                {
                    XmlAttribute att = doc.CreateAttribute("default");
                    node.Attributes.Append(att);
                }
                node.Attributes["default"].Value = (id == lan).ToString().ToLower();
            }

            // Saves back to the same path, so the process needs write access to the assembly
            // directory.
            doc.Save(xmlFile);
        }
    }
}

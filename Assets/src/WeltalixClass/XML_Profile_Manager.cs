/*
 * Keeps key-value settings as <Item Key="..."> elements under a Profile root in one XML file.
 * Every call reloads the whole file, and every Save rewrites it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WeltalixClass
{
    // ユーザー設定(キーと値)をXMLファイルに保存する
    public static class XML_Profile_Manager
    {
        private const string XML_PATH = "./YOUR_RESOURCES/XML/Profile.xml";

        public static void Save<T>(string key, T value)
        {
            var doc = File.Exists(XML_PATH) ? XDocument.Load(XML_PATH) : new XDocument(new XElement("Profile"));
            var item = Find(doc, key);
            if (item == null) doc.Root.Add(item = new XElement("Item", new XAttribute("Key", key)));
            // InvariantCulture on both Save and Load keeps a value like 1.5 readable whatever the
            // system's decimal separator.
            item.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(XML_PATH));
            doc.Save(XML_PATH);
        }

        public static T Load<T>(string key, T defaultValue)
        {
            var item = File.Exists(XML_PATH) ? Find(XDocument.Load(XML_PATH), key) : null;
            // A stored value that cannot convert to T throws; the default is used only when the
            // key is missing.
            return item == null ? defaultValue : (T)Convert.ChangeType(item.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// If a key appears twice, the first matching Item is used.
        /// </summary>
        static XElement Find(XDocument doc, string key) => doc.Root.Elements("Item").FirstOrDefault(e => (string)e.Attribute("Key") == key);
    }
}

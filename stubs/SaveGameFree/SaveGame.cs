// BayatGames.SaveGameFree.SaveGame の代役: キーごとに Application.persistentDataPath の下の XML ファイルへ保存する
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace BayatGames.SaveGameFree
{
    public static class SaveGame
    {
        static string PathOf(string identifier) => Path.Combine(UnityEngine.Application.persistentDataPath, identifier);

        static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        static object Parse(string text, Type type) => Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        // 値型・文字列は値そのもの、クラスは公開プロパティごとの要素で書く
        public static void Save<T>(string identifier, T obj)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(identifier)));
            // Only IConvertible values, or the public properties of other types, are kept, each as
            // invariant text; SaveGameFree serializes the whole object with its chosen serializer,
            // fields included.
            new XElement("SaveGame", obj is IConvertible || obj == null ? Text(obj)
                : (object)typeof(T).GetProperties().Select(p => new XElement(p.Name, Text(p.GetValue(obj))))).Save(PathOf(identifier));
        }

        public static T Load<T>(string identifier) => Load(identifier, default(T));

        public static T Load<T>(string identifier, T defaultValue)
        {
            if (!File.Exists(PathOf(identifier))) return defaultValue;
            var x = XElement.Load(PathOf(identifier));
            if (typeof(IConvertible).IsAssignableFrom(typeof(T))) return (T)Parse(x.Value, typeof(T));
            if (!x.HasElements) return defaultValue;
            var o = FormatterServices.GetUninitializedObject(typeof(T));
            foreach (var p in typeof(T).GetProperties().Where(p => x.Element(p.Name) != null)) p.SetValue(o, Parse(x.Element(p.Name).Value, p.PropertyType));
            return (T)o;
        }
    }
}

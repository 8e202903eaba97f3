using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Unity のローダーの代わり: 非アクティブで作ってシリアライズされるフィールドを入れ、アクティブにする (そこで Awake)
static class Scene
{
    public static string Dir;
    public static void Reset()
    {
        StandIn.Reset();
        Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "eyemot-" + Guid.NewGuid().ToString("N"))).FullName;
        StandIn.persistentDataPath = StandIn.dataPath = Dir;
    }
    public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        bool on = go.activeSelf;
        go.SetActive(false);
        var c = go.AddComponent<T>();
        foreach (var (f, v) in fields) Set(c, f, v);
        go.SetActive(on);
        return c;
    }
    public static T Make<T>(params (string field, object value)[] fields) where T : Component => Add<T>(new GameObject(typeof(T).Name), fields);
    public static void Set(object o, string f, object v) => o.GetType().GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(o, v);
    public static T Ui<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
}

// Stand-in for the engine's Resources: text assets are read from the Resources/ folder beside the program;
// any other asset (a prefab, a texture, a sound) is not here and comes back as a blank placeholder:
// a GameObject named after it, outside the scene, carrying the component type asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public byte[] bytes { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        static string FindFile(string path)
        {
            var full = Path.Combine(Root, path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((path, type), out var cached) && cached) return cached;
            var file = FindFile(path);
            var name = Path.GetFileName(path);
            Object asset;
            if (file != null && (type == typeof(Object) || type == typeof(TextAsset)))
                asset = new TextAsset { name = name, text = File.ReadAllText(file), bytes = File.ReadAllBytes(file) };
            else if (type == typeof(TextAsset)) return null;
            else if (type == typeof(Object) || type == typeof(GameObject)) asset = new GameObject(name, false);
            else if (typeof(Component).IsAssignableFrom(type))
                asset = type == typeof(Transform) ? new GameObject(name, false).transform : new GameObject(name, false).AddComponent(type);
            else
            {
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = name;
            }
            return loaded[(path, type)] = asset;
        }

        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type); }

        public static void UnloadUnusedAssets() { }
    }
}

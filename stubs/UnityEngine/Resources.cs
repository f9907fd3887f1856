// Stand-in for the engine's Resources: text assets are read from the Resources/ folder beside the program;
// any other asset (a prefab, a texture, a sound) is not here and comes back as a blank placeholder:
// a GameObject named after it, outside the scene, carrying the component type asked for.
// A prefab whose parts a job needs is described in a "<name>.prefab" text file: one GameObject a line,
// "name: Component, Component(field=value; field=value)", children indented by two spaces under their parent
// (a component's public fields or properties of a plain type take the values given in brackets, a vector
// written "x y z", a curve as its keys "time value time value ..."; "GameObject(layer=10)" and
// "Transform(localPosition=0 1 0)" give the object's own values);
// a script's empty field of an object type is pointed at the descendant of the same name, as the prefab's
// saved references would be.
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

        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((path, type), out var cached) && cached) return cached;
            var file = FindFile(path);
            var name = Path.GetFileName(path);
            Object asset;
            if (file != null && file.EndsWith(".prefab") && type != typeof(TextAsset))
            {
                var go = Prefab(name, File.ReadAllLines(file));
                asset = type == typeof(Object) || type == typeof(GameObject) ? go
                    : (Object)(go.GetComponent(type) ?? go.AddComponent(type));
            }
            else if (file != null && (type == typeof(Object) || type == typeof(TextAsset)))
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

        static GameObject Prefab(string name, string[] lines)
        {
            var chain = new List<GameObject>();
            foreach (var line in lines.Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")))
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                var parts = line.Trim().Split(new[] { ':' }, 2);
                var go = new GameObject(chain.Count == 0 ? name : parts[0].Trim(), false);
                if (depth > 0) go.transform.SetParent(chain[depth - 1].transform, false);
                chain.RemoveRange(depth, chain.Count - depth);
                chain.Add(go);
                if (parts.Length > 1)
                    foreach (var entry in parts[1].Split(',').Select(t => t.Trim()).Where(t => t.Length > 0))
                        AddSaved(go, entry);
            }
            var all = chain[0].GetComponentsInChildren<Transform>(true);
            foreach (var c in chain[0].GetComponentsInChildren<MonoBehaviour>(true))
                foreach (var f in c.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                {
                    var part = all.FirstOrDefault(t => t.name == f.Name);
                    if (part == null || f.GetValue(c) as Object != null || !typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(c, f.FieldType == typeof(GameObject) ? part.gameObject : (object)part.GetComponent(f.FieldType));
                }
            return chain[0];
        }

        // "Type" or "Type(field=value; field=value)": the component with the values its prefab saved.
        static void AddSaved(GameObject go, string entry)
        {
            int open = entry.IndexOf('(');
            string typeName = open < 0 ? entry : entry.Substring(0, open).Trim();
            object c = typeName == "GameObject" ? go : typeName == "Transform" ? go.transform : (object)go.AddComponent(TypeNamed(typeName));
            if (open < 0) return;
            foreach (var pair in entry.Substring(open + 1).TrimEnd(')').Split(';').Where(p => p.Contains('=')))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                var f = c.GetType().GetField(kv[0].Trim());
                var p = f == null ? c.GetType().GetProperty(kv[0].Trim()) : null;
                var type = f?.FieldType ?? p?.PropertyType ?? throw new ArgumentException("No field " + kv[0] + " in " + entry);
                var v = kv[1].Trim();
                object value = type.IsEnum ? Enum.Parse(type, v) : type == typeof(Vector3) ? Vector(v)
                    : type == typeof(AnimationCurve) ? Curve(v) : Convert.ChangeType(v, type, System.Globalization.CultureInfo.InvariantCulture);
                if (f != null) f.SetValue(c, value); else p.SetValue(c, value);
            }
        }

        static float[] Numbers(string text)
        {
            return text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        static Vector3 Vector(string text)
        {
            var n = Numbers(text);
            return new Vector3(n[0], n[1], n[2]);
        }

        static AnimationCurve Curve(string text)
        {
            var n = Numbers(text);
            return new AnimationCurve(Enumerable.Range(0, n.Length / 2).Select(i => new Keyframe(n[2 * i], n[2 * i + 1])).ToArray());
        }

        static Type TypeNamed(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name) ?? a.GetType("UnityEngine." + name))
                .FirstOrDefault(t => t != null) ?? throw new ArgumentException("No component type " + name);
        }

        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type); }

    }
}

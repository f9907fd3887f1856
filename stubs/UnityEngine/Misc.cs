// Stand-in for the rest of the engine the game touches: particle systems (their settings and a count of particles
// emitted, nothing shown), navigation paths, the download cache, asset bundles (a bundle file lists the paths of
// the assets it holds, one a line, and each loads as the Resources placeholder of its path), and the script
// attributes.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public int particleCount { get; private set; }

        public void Clear() { particleCount = 0; }
        public void Emit(int count) { particleCount += count; }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    // The game's characters only switch their agent on and off; no navigation mesh is baked headless.
    public class NavMeshAgent : Behaviour { }

    public static class Caching
    {
        public static bool CleanCache() { return true; }
    }

    public class AssetBundle : Object
    {
        string[] assetPaths;

        public static AssetBundle CreateFromFile(string path)
        {
            return new AssetBundle { name = System.IO.Path.GetFileNameWithoutExtension(path), assetPaths = System.IO.File.ReadAllLines(path) };
        }

        // Null for an asset the bundle does not hold.
        public Object Load(string name, Type type) { return Array.IndexOf(assetPaths, name) >= 0 ? Resources.Load(name, type) : null; }
        public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest(Load(name, type)); }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) { this.asset = asset; isDone = true; }

        public Object asset { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    // GameObject.AddComponent adds the required components first, as the engine does.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}

// The game imports this namespace (MissionOption.cs) without using a name from it; the type lets the namespace exist.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
}

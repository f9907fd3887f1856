// Stand-in for the engine's rendering: renderers, materials, shaders, textures, cameras, lights, flares, projectors,
// light probes, quality settings, gizmos and GUI. They hold their state only; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly HashSet<string> keywords = new HashSet<string>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        Shader() { }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        /// <summary>
        /// Any name gives a shader here, created once and cached; Unity returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }

        public static void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
        public static void SetGlobalTexture(string name, Texture value) { globals[name] = value; }
    }

    public class Material : Object
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        internal Renderer owner;

        Material() : this(Shader.Find("Diffuse")) { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Shader shader { get; set; }
        public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { SetTexture("_MainTex", value); } }

        T Get<T>(string name, T fallback) { return values.TryGetValue(name, out var v) && v is T t ? t : fallback; }

        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { values[name + "_ST.offset"] = value; }
        public void SetTextureScale(string name, Vector2 value) { values[name + "_ST.scale"] = value; }

        // An instantiated material gets its own property table.
        internal override object ShallowCopy()
        {
            var copy = (Material)base.ShallowCopy();
            copy.values = new Dictionary<string, object>(values);
            copy.owner = null;
            return copy;
        }
    }

    public enum TextureFormat { ARGB32 = 5 }

    public class Texture : Object
    {
        protected Texture() { }

        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels = new Color[0];

        Texture2D() { }
        /// <summary>
        /// The format and mipmap arguments are ignored here; Unity uses them to pick the pixel
        /// storage and whether to build a mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        /// <summary>
        /// Does nothing here; in Unity it uploads the pixels set so far to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Renderer : Component
    {
        static readonly Material defaultMaterial = new Material(Shader.Find("Diffuse")) { name = "Default-Diffuse" };
        Material[] shared = { defaultMaterial };

        public bool enabled { get; set; } = true;
        public bool useLightProbes { get; set; }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }

        public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = (Material[])value.Clone(); } }

        // As in the engine, reading material(s) gives this renderer its own copies, made once.
        Material Own(int i)
        {
            var m = shared[i];
            if (m == null || m.owner == this) return m;
            var copy = Instantiate(m);
            copy.name = m.name + " (Instance)";
            copy.owner = this;
            return shared[i] = copy;
        }

        public Material material
        {
            get { return shared.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < shared.Length; i++) Own(i); return (Material[])shared.Clone(); }
            set { sharedMaterials = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public class Camera : Behaviour
    {
        float? aspectSet;

        public float fieldOfView { get; set; } = 60f;
        public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float far { get { return farClipPlane; } set { farClipPlane = value; } }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float[] layerCullDistances { get; set; } = new float[32];
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } }
        public int pixelWidth { get { return (int)(rect.width * Screen.width); } }
        public int pixelHeight { get { return (int)(rect.height * Screen.height); } }
        public float aspect { get { return aspectSet ?? (float)pixelWidth / pixelHeight; } set { aspectSet = value; } }

        public static Camera main
        {
            get { return Engine.FindAll(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        public float GetScreenWidth() { return Screen.width; }
        public void DoClear() { }

        // Half the view's height at distance z.
        float HalfHeight(float z) { return orthographic ? orthographicSize : MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(p.z);
            if (h == 0f) return new Vector3(0.5f, 0.5f, p.z);
            return new Vector3(0.5f + p.x / (2f * h * aspect), 0.5f + p.y / (2f * h), p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            var p = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * p;
        }

        public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(pixelRect.x + p.x * pixelWidth, pixelRect.y + p.y * pixelHeight, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3((p.x - pixelRect.x) / pixelWidth, (p.y - pixelRect.y) / pixelHeight, p.z); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 position)
        {
            var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(origin, transform.forward);
            return new Ray(origin, origin - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
        public float orthographicSize { get; set; } = 10f;
    }

    public class LightProbes : Object
    {
        internal LightProbes() { }

        // No probes are baked headless: every coefficient is zero.
        public void GetInterpolatedLightProbe(Vector3 position, Renderer renderer, float[] coefficients) { Array.Clear(coefficients, 0, coefficients.Length); }
    }

    public static class LightmapSettings
    {
        public static LightProbes lightProbes { get; set; } = new LightProbes();
    }

    public static class QualitySettings
    {
        // The project's quality levels, by the names the game looks for.
        static int level = Array.IndexOf(names, "AndroidHigh");

        public static string[] names
        {
            get { return new[] { "iPod4", "iPhone4", "iPad2", "iPhone4S", "iPad3", "iPhone5", "AndroidLow", "AndroidMedium", "AndroidHigh", "AndroidHigh_NoVr", "PC&Mac" }; }
        }

        public static int GetQualityLevel() { return level; }
        /// <summary>
        /// Clamps the index and ignores applyExpensiveChanges; in Unity that flag decides whether
        /// costly changes such as anti-aliasing are applied at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, names.Length - 1); }
        public static int antiAliasing { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// deviceModel and systemMemorySize are fixed values here; Unity reports the running
        /// device's model and its memory in megabytes.
        /// </summary>
        public static string deviceModel { get { return "Headless"; } }
        public static int systemMemorySize { get { return 2048; } }
        public static int processorCount { get { return System.Environment.ProcessorCount; } }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class GUI
    {
        /// <summary>
        /// Button never reports a click here; Unity returns true when the user clicks it.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
        public static void Label(Rect position, string text) { }
    }
}

// Stand-in for the engine's LayerMask: layer names to numbers, for the engine's built-in layers (no project layers are set up headless).
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] _builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < _builtIn.Length; i++)
                if (_builtIn[i] != null && _builtIn[i] == layerName) return i;
            return -1;
        }
    }
}

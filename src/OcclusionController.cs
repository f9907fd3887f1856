using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Feeds a character's shadow the bones that darken it: each occluder's position and radius go to
/// the shadow's material every frame, as _Occluder0, _Occluder1, ..., and the adaptive mode as
/// _Adaptive.
/// </summary>
public class OcclusionController : MonoBehaviour
{
    class Occluder
    {
        public Transform transform;
        public float radius;
    }

    List<Occluder> _occluders = new List<Occluder>();
    bool _adaptive;

    public void AddOccluder(Transform occluder, float radius)
    {
        _occluders.Add(new Occluder { transform = occluder, radius = radius });
    }

    public void SetAdaptiveMode(bool adaptive)
    {
        _adaptive = adaptive;
    }

    void LateUpdate()
    {
        Renderer shadow = GetComponent<Renderer>();
        if (!shadow)
            return;

        for (int i = 0; i < _occluders.Count; i++)
        {
            if (!_occluders[i].transform)
                continue;
            Vector3 p = _occluders[i].transform.position;
            shadow.material.SetVector("_Occluder" + i, new Vector4(p.x, p.y, p.z, _occluders[i].radius));
        }
        shadow.material.SetFloat("_Adaptive", _adaptive ? 1f : 0f);
    }
}

// Stand-in for the UI library's UIPanel: holds the alpha and clipping of the widgets below it; nothing is drawn.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    public Vector4 clipRange = Vector4.zero;
    public Vector2 clipSoftness = new Vector2(40f, 40f);

    // Nothing is drawn, so there are no draw calls to rebuild.
    public void Refresh() { }

    // How far a rectangle (min, max; panel space) must move to lie inside the clipped area, or, when it is
    // larger than the area, to cover it.
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector2 half = new Vector2(clipRange.z, clipRange.w) * 0.5f;
        Vector2 areaMin = new Vector2(clipRange.x, clipRange.y) - half, areaMax = new Vector2(clipRange.x, clipRange.y) + half;
        if (clipping == UIDrawCall.Clipping.SoftClip) { areaMin += clipSoftness; areaMax -= clipSoftness; }
        return new Vector3(Constrain(min.x, max.x, areaMin.x, areaMax.x), Constrain(min.y, max.y, areaMin.y, areaMax.y), 0f);
    }

    static float Constrain(float min, float max, float areaMin, float areaMax)
    {
        float excess = (max - min) - (areaMax - areaMin);
        if (excess > 0f) { areaMin -= excess; areaMax += excess; }
        float offset = 0f;
        if (min < areaMin) offset += areaMin - min;
        if (max > areaMax) offset -= max - areaMax;
        return offset;
    }
}

// Stand-in for the UI library's UIDraggablePanel: scrolls a clipped panel's contents by moving the panel and
// its clip window against each other. No touch drags it here, so it keeps no momentum.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
    public Vector3 scale = Vector3.one;
    public Vector3 currentMomentum = Vector3.zero;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    // The bounds of the contents, in the panel's space.
    public Bounds bounds { get { return UIWidget.RelativeBounds(transform); } }

    // The library requires a panel beside it.
    void Awake() { if (GetComponent<UIPanel>() == null) gameObject.AddComponent<UIPanel>(); }

    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        Vector4 cr = panel.clipRange;
        cr.x -= relative.x;
        cr.y -= relative.y;
        panel.clipRange = cr;
    }

    // Scrolls back to the start: the contents' left and top edges at the clip window's.
    public void ResetPosition()
    {
        Bounds b = bounds;
        if (b.min.x == b.max.x || b.min.y == b.max.y) return;
        UIPanel p = panel;
        Vector4 cr = p.clipRange;
        Vector2 soft = p.clipping == UIDrawCall.Clipping.SoftClip ? p.clipSoftness : Vector2.zero;
        float ox = b.min.x + cr.z * 0.5f - soft.x, oy = b.max.y - cr.w * 0.5f + soft.y;
        Vector3 pos = transform.localPosition;
        if (scale.x != 0f) { pos.x += cr.x - ox; cr.x = ox; }
        if (scale.y != 0f) { pos.y += cr.y - oy; cr.y = oy; }
        transform.localPosition = pos;
        p.clipRange = cr;
    }

    // Stops the spring that eases the contents back into view; with no dragging there is none.
    public void DisableSpring() { currentMomentum = Vector3.zero; }
}

// Stand-in for the UI library's UIWidget: the base of labels, sprites and textures, holding colour and
// pivot; its size is the transform's scale times relativeSize, as in the library's 2.x line. Nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour, IMGUILayoutElement
{
    public enum Pivot { Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public virtual Material material { get; set; }

    Color mColor = Color.white;
    Pivot mPivot = Pivot.Center;

    public Color color { get { return mColor; } set { mColor = value; } }
    public float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
    public Transform cachedTransform { get { return transform; } }

    // Size in units of the transform's scale; one for sprites and textures, the text's extent for labels.
    public virtual Vector2 relativeSize { get { return Vector2.one; } }

    // Where the widget's top-left corner lies from its pivot, in units of its size (y points up).
    public Vector2 pivotOffset
    {
        get
        {
            Vector2 v = Vector2.zero;
            if (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) v.x = -0.5f;
            else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) v.x = -1f;
            if (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) v.y = 0.5f;
            else if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) v.y = 1f;
            return v;
        }
    }

    // The bounds of the active widgets under root, in root's local space.
    internal static Bounds RelativeBounds(Transform root)
    {
        bool any = false;
        Bounds b = new Bounds(Vector3.zero, Vector3.zero);
        foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            Vector2 size = w.relativeSize, o = Vector2.Scale(w.pivotOffset, size);
            foreach (Vector2 corner in new[] { o, o + new Vector2(size.x, 0f), o - new Vector2(0f, size.y), o + new Vector2(size.x, -size.y) })
            {
                Vector3 p = root.InverseTransformPoint(w.cachedTransform.TransformPoint(corner));
                if (any) b.Encapsulate(p);
                else { b = new Bounds(p, Vector3.zero); any = true; }
            }
        }
        return b;
    }
}

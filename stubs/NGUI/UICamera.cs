// Stand-in for the UI library's UICamera: the UI's event source, with the generic handler that sees every event and
// the touch being handled.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public Camera cachedCamera { get { return GetComponent<Camera>(); } }

    public class MouseOrTouch
    {
        public Vector2 pos;
    }

    public static GameObject genericEventHandler;
    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public bool useTouch = true;
}

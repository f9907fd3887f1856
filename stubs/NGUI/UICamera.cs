// Stand-in for the UI library's UICamera: the UI's event source. Notify delivers an event message as the library
// does, to the object and to the generic handler that sees every event; currentTouch is the touch being handled.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public Camera cachedCamera { get { return GetComponent<Camera>(); } }

    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
    }

    public static GameObject genericEventHandler;
    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public bool useTouch = true;

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (genericEventHandler != null && genericEventHandler != go)
            genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        if (go != null) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}

// Stand-in for the engine's Component and Behaviour: a part of a GameObject, reaching its siblings and messages.
using System;

namespace UnityEngine
{
    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        /// <summary>
        /// Compares the strings only; Unity reports a tag that is not defined as an error.
        /// </summary>
        public bool CompareTag(string t) { return gameObject.tag == t; }

        public void SendMessage(string method) { gameObject.SendMessage(method); }
        public void SendMessageUpwards(string method) { gameObject.SendMessageUpwards(method); }
        public void SendMessageUpwards(string method, object value) { gameObject.SendMessageUpwards(method, value); }
        public void SendMessageUpwards(string method, object value, SendMessageOptions options) { gameObject.SendMessageUpwards(method, value, options); }
        public void BroadcastMessage(string method) { gameObject.BroadcastMessage(method); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}

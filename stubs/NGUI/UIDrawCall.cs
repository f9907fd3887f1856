// Stand-in for the UI library's UIDrawCall: only its clipping modes are used, by UIPanel.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None, SoftClip }
}

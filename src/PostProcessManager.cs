using UnityEngine;

/// <summary>
/// The camera's post effects, switched on and off with the component (the quality settings decide).
/// </summary>
public class PostProcessManager : MonoBehaviour
{
}

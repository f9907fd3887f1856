using UnityEngine;

/// <summary>
/// The camera's post effects, switched on and off with the component (the quality settings decide);
/// nothing is drawn.
/// </summary>
public class PostProcessManager : MonoBehaviour
{
}

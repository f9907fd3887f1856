using UnityEngine;

// The camera's post effects, switched on and off with the component (the quality settings decide);
// nothing is drawn here.
public class PostProcessManager : MonoBehaviour
{
}

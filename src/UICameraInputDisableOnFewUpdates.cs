/*
 * Turns off NGUI touch input on this UICamera at Awake, turns it back on after three Update calls,
 * then removes itself.
 */
using UnityEngine;

public class UICameraInputDisableOnFewUpdates : MonoBehaviour
{
  UICamera _camera;
  int updates = 3;

  void Awake()
  {
    _camera = GetComponent<UICamera>();
    _camera.useTouch = false;
  }

  void Update()
  {
    updates--;
    if(updates <= 0)
    {
      _camera.useTouch = true;
      Destroy(this);
    }
  }
}

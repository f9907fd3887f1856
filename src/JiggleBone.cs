/*
 * Each late frame, copies syncWith's rotation and pushes its rigidbody against its parent's
 * movement since the previous frame, scaled by 30.
 */
using UnityEngine;

public class JiggleBone : MonoBehaviour {

 public Transform syncWith;
 private Vector3 parentPosLastFrame = Vector3.zero;	

 void LateUpdate () {
  transform.rotation = syncWith.rotation; 
  syncWith.rigidbody.AddForce((parentPosLastFrame - syncWith.transform.parent.position) * 30);
  parentPosLastFrame = syncWith.transform.parent.position;
 }
}

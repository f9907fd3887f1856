/*
 * Marks a spot in the scene: Awake routes its logging to "Mission.Cover" and passes its object to
 * Util.PlaceOnNavMesh, and in the editor it draws a cyan sphere, with lines to every ChickenPlace
 * while it is selected.
 */
using UnityEngine;
using Zenmetor.Shortcuts;
using CommonData = Singleton; // Can't use it directly because of name conflicts
using Zenmetor.UnityUtils;

public class ChickenPlace : MonoBehaviourExt {
	
////////////////////////////////////////////////////////////////////////////////
	
	void Awake () {
		LogTo("Mission.Cover");

		Util.PlaceOnNavMesh(gameObject);
     }

	void OnDrawGizmos() {
		Gizmos.color = Color.cyan;
		Gizmos.DrawSphere(transform.position, 0.15f);
		if(Util.IsSelectedInEditor(gameObject)) {
			foreach(var other in Util.FindObjectsOfType<ChickenPlace>()) {
				Gizmos.color = Color.cyan;
				Gizmos.DrawLine(transform.position, other.transform.position);
			}		
		}
    }
}

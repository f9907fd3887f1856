/*
 * When a Character enters the trigger, plays the elevator clip backwards. Three seconds later it
 * carries the elevator, this object and the character into a level loaded in the background. The
 * loading flag blocks a second load. Afterwards, other Players are removed, the elevator is placed
 * at the arrival marker and plays forward, and the character is released and turned round.
 */
using UnityEngine;
using System.Collections;

public class PartLoader : MonoBehaviour {

 CountdownTimer timer;

 public GameObject Elevator;
 private GameObject movingCharacter;
 private bool loading;

 private IEnumerator LoadPart () {
  yield return new WaitForSeconds(3);
  Elevator.transform.parent = null;
  gameObject.transform.parent = Elevator.transform;
  movingCharacter.transform.parent = Elevator.transform;
  // The elevator is unparented first, because DontDestroyOnLoad keeps only root objects alive.
  DontDestroyOnLoad(Elevator);
  Application.backgroundLoadingPriority = ThreadPriority.Low;
  yield return Application.LoadLevelAsync("GasStation2");
  Debug.Log("part loaded");
  Destroy(this);
  foreach (var player in FindObjectsOfType(typeof(Player)) as Player[]) {
   if (player.gameObject != movingCharacter) {
    DestroyImmediate(player.gameObject);
   }
  }
  Elevator.animation["Take 001"].speed = .5f;
  Elevator.animation.Play("Take 001");
  Elevator.transform.position = Util.Find("/ElevatorArrivesHere").transform.position;
  Elevator.transform.rotation = Util.Find("/ElevatorArrivesHere").transform.rotation;
  DestroyImmediate(Util.Find("WeightPan"));
  DestroyImmediate(Util.Find("WeightPan"));
  movingCharacter.transform.parent = null;
  movingCharacter.transform.Rotate(0, 180, 0);
 }

 void OnTriggerEnter(Collider collider) {
  Character character = collider.gameObject.GetComponent<Character>();
  if (!character || loading)
   return;

  movingCharacter = character.gameObject;
  
  // A clip sitting at time zero is moved to its end, so the negative speed has something to play
  // backwards.
  if (Elevator.animation["Take 001"].time == 0f) {
   Elevator.animation["Take 001"].time = Elevator.animation["Take 001"].length;
  }
  Elevator.animation["Take 001"].speed = -.5f;
  Elevator.animation.Play("Take 001");
  loading = true;
  StartCoroutine(LoadPart());
 }
}

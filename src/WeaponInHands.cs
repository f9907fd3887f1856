/*
 * On Awake, instantiates WeaponPrefab and moves its weapon1/magazine1 and weapon2/magazine2
 * children onto the mount points of the same names under this object. Each part is snapped to the
 * mount's world position and rotation, then parented to it. A mount missing from this object
 * leaves that part on the spawned copy. Nothing happens when no prefab is set.
 */
using UnityEngine;

public class WeaponInHands : MonoBehaviour {

 public GameObject WeaponPrefab = null;

 private void Awake ()
 {
  if (WeaponPrefab)
  {
   GameObject Weapon = Instantiate(WeaponPrefab) as GameObject;
   GameObject fromWeapon = null;
   GameObject fromMagazine = null;
   GameObject to = null;

   {
    fromWeapon = Util.FindChildInHierarchy(Weapon, "weapon1");
    fromMagazine = Util.FindChildInHierarchy(Weapon, "magazine1");
    // When this object has a mount, the prefab is expected to contain the matching part, because
    // the part is used without a check.
    to = Util.FindChildInHierarchy(gameObject, "weapon1");
    if (to)
    {
     // The pose is set before reparenting. Assigning parent keeps world position and rotation, so
     // the part stays exactly on the mount.
     fromWeapon.transform.position = to.transform.position;
     fromWeapon.transform.eulerAngles = to.transform.eulerAngles;
     fromWeapon.transform.parent = to.transform;
    }

    to = Util.FindChildInHierarchy(gameObject, "magazine1");
    if (to)
    {
     fromMagazine.transform.position = to.transform.position;
     fromMagazine.transform.eulerAngles = to.transform.eulerAngles;
     fromMagazine.transform.parent = to.transform;
    }
   }

   {
    fromWeapon = Util.FindChildInHierarchy(Weapon, "weapon2");
    fromMagazine = Util.FindChildInHierarchy(Weapon, "magazine2");
    to = Util.FindChildInHierarchy(gameObject, "weapon2");
    if (to)
    {
     fromWeapon.transform.position = to.transform.position;
     fromWeapon.transform.eulerAngles = to.transform.eulerAngles;
     fromWeapon.transform.parent = to.transform;
    }

    to = Util.FindChildInHierarchy(gameObject, "magazine2");
    if (to)
    {
     fromMagazine.transform.position = to.transform.position;
     fromMagazine.transform.eulerAngles = to.transform.eulerAngles;
     fromMagazine.transform.parent = to.transform;
    }
   }
  }
 }

 // Update is called once per frame
 void Update () {
	
 }
}

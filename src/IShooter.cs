/*
 * Contract for a weapon user: it reports shots and gives the aim point, the muzzle for each barrel
 * and its cover state.
 */
using UnityEngine;

public interface IShooter
{
    void OnWeaponShot();
    bool IsActuallyShooting( Weapon weapon );
    Vector3 ShootingTo();
    Transform GetMuzzle( Weapon weapon, int barrel );
    bool IsInCover();
}

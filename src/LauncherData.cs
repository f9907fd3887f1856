/*
 * Launcher weapon row with projectile speed, damage, radii and explosion assets. Create makes a
 * GameObject named by id that carries an initialized Launcher.
 */
using UnityEngine;

public class LauncherData : WeaponData
{
    public float speed = 5f;
    public float damage = 100;
    public float radius = 1f;
    public float innerRadius = 1f;
    public string explosionEffect = string.Empty;
    public string explosionSound = string.Empty;

    public override Weapon Create()
    {
        return new GameObject(id).AddComponent<Launcher>().Init(this);
    }
}

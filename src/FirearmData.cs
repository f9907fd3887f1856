/*
 * Firearm weapon row with tracer and bullet-mass settings. Create makes a GameObject named by id
 * that carries an initialized Firearm.
 */
using UnityEngine;

public class FirearmData : WeaponData
{
    public float tracerWidth = 1f;
    public float tracerLengthScale = 1f;
    public float tracerProgressiveWidth = 2f;
    public float tracerProgressiveDistance = 100f;
    public float bulletMass = 0.02f;

    public override Weapon Create()
    {
        return new GameObject(id).AddComponent<Firearm>().Init(this);
    }
}

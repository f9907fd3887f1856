/*
 * Scales all three damage targets by one value and accuracy by another until the duration runs
 * out. Time is counted with TimeControl.realTimeDelta, and Init supplies all three values.
 */
using UnityEngine;

public class ScanModifier : WeaponModifier {

    private float _damageModidifer;
    private float _accuracy;
    private float _duration;

    public void Init(float damageModidifer, float accuracy, float duration) {
        _damageModidifer = damageModidifer;
        _accuracy = accuracy;
        _duration = duration;
    }

    public override float GetDamageToHumansModifier() {
        return _damageModidifer;
    }

    public override float GetDamageToCoversModifier() {
        return _damageModidifer;
    }

    public override float GetDamageToRobotsModifier() {
        return _damageModidifer;
    }

    public override float GetAccuracyModifier() {
        return _accuracy;
    }

    void Update() {
        _duration -= TimeControl.realTimeDelta;
        // Removal happens once the remaining time drops below zero.
        if (_duration < 0.0f) {
            Destroy(this);
        }
    }
}

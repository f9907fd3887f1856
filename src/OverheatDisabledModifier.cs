/*
 * Reports zero heat per shot and a huge heat reduce speed.
 */
using UnityEngine;

public class OverheatDisabledModifier : WeaponModifier {

	public override float GetHeatPerShotModifier() {
		return 0.0f;
	}

	public override float GetHeatReduceSpeedModifier() {
		return 1000000.0f;
	}
}

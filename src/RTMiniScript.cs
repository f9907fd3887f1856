using UnityEngine;

/// <summary>
/// A MiniScript on real time, for scripts that must run at their pace during slow motion or pause.
/// </summary>
public class RTMiniScript : MiniScript
{
	protected override float DeltaTime() { return Time.unscaledDeltaTime; }
}

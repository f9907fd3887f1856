/*
 * Shows a two-label "MISSION COMPLETE" or "MISSION FAILED" banner, coloured with the positive or
 * negative stats colour. Each label fades in with a glow and a distortion effect, slides off at
 * 1.8 s and fades out from 2 s. Callers can poll IsAnimationPlaying to wait for the banner to
 * finish.
 */
using UnityEngine;

public class MissionResultPopup : NUIPopup
{
	public UILabel label1;
	public UILabel label2;

	UIAnimationList _anims = new UIAnimationList(16);
	
	public static MissionResultPopup Open()
	{
		return NUIWindow.Open<MissionResultPopup>();
	}
	
	public override bool IsCached()
	{
		return false;
	}

	public override float GetFadeAlpha()
	{
		return Scene.Player.missionFinalFade;
	}

	public void Init(bool fail)
	{
		label1.text = Zenmetor.Localization.Strings.GetParticularString("Result screen", "MISSION");
		label2.text = fail ? Zenmetor.Localization.Strings.GetString("FAILED") : Zenmetor.Localization.Strings.GetString("COMPLETE");

		label1.color = fail ? Singleton.nui.colors.statsNegative : Singleton.nui.colors.statsPositive;
		label2.color = label1.color;

		SetupAnim(label1.gameObject, true);
		SetupAnim(label2.gameObject, false);

		_anims.Play();
	}

	/// <summary>
	/// The left label slides off to -1600 and the right label to +1600.
	/// </summary>
	void SetupAnim(GameObject go, bool left)
	{
		_anims.Add(go.AddComponent<UIAnimationAlpha>().Setup(0f, 1f, 0.2f, 0.3f, Interpolators.EasingType.Linear));
		
		var rfx = go.AddComponent<UIAnimationRewardFx>();
		rfx.shift = new Vector3(0, 0, 0);
		rfx.scale.y = 2.4f;
		rfx.delayBeforeStart = 0f;
		_anims.Add(rfx);
		
		var distortion = AnimationPresets.SetupPresetForText(go.AddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(0f, 0.2f, Interpolators.EasingType.Linear);
		distortion.delayBeforeStart = 0.35f;
		_anims.Add(distortion);
		var anim = go.AddComponent<UIAnimationMoveDelta>().Setup((left ? -1600 : 1600), 0f, 0f, 0.5f, Interpolators.EasingType.ExponentialIn);
		anim.delayBeforeStart = 1.8f;
		_anims.Add(anim);
		
		var anim2 = go.AddComponent<UIAnimationAlpha>().Setup(1f, 0f, 0f, 0.3f, Interpolators.EasingType.Linear);
		anim2.delayBeforeStart = 2f;
		anim2.multiplyOriginal = false;
		anim2.animateChildren = false;
		_anims.Add(anim2);

		// Keeps every animation in the shared list on its object after it finishes.
		_anims.ForEach(delegate(UIAnimation a)
		{
			a.destroyOnFinish = false;
		});
	}

	public bool IsAnimationPlaying()
	{
		return _anims.IsPlaying();
	}
}

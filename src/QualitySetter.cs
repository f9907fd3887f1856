/*
 * Picks a Unity quality level from the Android quality category, then turns the active level's
 * name into feature flags and a pair of shader LOD limits. Awake caps the frame rate at 60 and
 * must select the level before UpdateQualitySetup runs, since every flag is matched against the
 * current level name. Most flags are on unless the name is in a list of low levels. The game and
 * home LOD values stay in fields and are applied to Shader.globalMaximumLOD at once and again on
 * each level load once Init has hooked the loader.
 */
using UnityEngine;
using System;
using static AStats;

using Zenmetor.Personalization;

public class QualitySetter : MonoBehaviourExt
{
	public static bool PlayHavenEnabled = true;
	public static bool BurstlyEnabled = true;
	public static bool TapjoyVideoEnabled = true;
	public static bool FacebookEnabled = true;
	
	public bool PostEffects { get; set; }
	public bool VREffect { get; set; }
	public bool EyeCandyOnScene { get; set; }
	public bool DecalsOnScene { get; set; }
	public bool HitEffectsOnScene { get; set; }
	public bool ShellEffectsOnScene { get; set; }
	public bool ComplexShadows { get; set; }
	public bool HitSoundsOnScene { get; set; }
	public bool PrecacheSoundEffects { get; set; }
	public bool MuzzleFireLightEnabled { get; set; }
	public bool MuzzleFireFlaresEnabled { get; set; }
	/// <summary>
	/// Both cull distances are set to 30 by UpdateQualitySetup whatever the quality level, and only
	/// this class can change them.
	/// </summary>
	public float DecalLayerCullDistance { get; private set; }
	public float EyeCandyLayerCullDistance { get; private set; }
	public bool ElectroShockLightEnabled { get; set; }
	public bool ProjectedTexturesEnabled { get; set; }
	public bool AdvancedUIAnimations { get; set; }
	public bool ClearUICacheOnLoading { get; set; }
	
	public bool simplifiedHudUI { get; set; }
	public bool smokeInMainMenu { get; set; }
	
	public bool isTablet { get; private set; }
	public bool canSetMaxAntiAliasingOnMenu { get; private set; }
	public bool canCreateTutorialDarkEffect { get; private set; }

	public bool tempFlag1 = true;
	
	/// <summary>
	/// These defaults of 600 hold only until UpdateQualitySetup runs its switch; the game value is
	/// used in game scenes and the home value everywhere else.
	/// </summary>
	private int _shaderLODGame = 600;
	private int _shaderLODHome = 600;
	
	void Awake()
	{
		LogTo("Other.Quality");
		Application.targetFrameRate = 60;
		// Order matters: UpdateQualitySetup reads the level name that SetupQualitySettings has
		// just selected.
		SetupQualitySettings();
		UpdateQualitySetup();
	}
	
	public void Init(Loader loader)
	{
		// Without this subscription the LOD is applied only once, and scene changes keep whichever
		// of the two values was last set.
		loader.onLevelLoaded += OnLevelLoaded;
	}
	
	void OnLevelLoaded(string l)
	{
		UpdateShaderLOD();
	}
	
	void UpdateShaderLOD()
	{
		Shader.globalMaximumLOD = Loader.IsGameScene() ? _shaderLODGame : _shaderLODHome;
	}
	
	private void SetupQualitySettings()
	{
		SetupQualitySettingsAndroid();
	}
	
	private bool ContainsQuality(params string[] list)
	{
		// The match is on the exact, case-sensitive name of the active level.
		string name = QualitySettings.names[QualitySettings.GetQualityLevel()];
		foreach (string s in list)
		{
			if (s == name) return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns true when the active name is absent from the list, so with "AndroidMedium" a call
	/// listing only low levels gives true and the feature stays on.
	/// </summary>
	private bool OffForQualities(params string[] list)
	{
		return !ContainsQuality(list);
	}
	
	private bool OnForQualities(params string[] list)
	{
		return ContainsQuality(list);
	}
	
	public void UpdateQualitySetup()
	{
		// Post effects are on only for the listed names; "AndroidHigh_NoVr" is not among them, so
		// that level loses both post effects and the VR effect.
		PostEffects = OnForQualities("iPhone4S", "iPad2", "iPad3", "iPhone5", "AndroidHigh", "PC&Mac");
		VREffect = PostEffects;
		EyeCandyOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		DecalsOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		HitEffectsOnScene = OffForQualities("iPod4", "AndroidLow");
		ShellEffectsOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		ComplexShadows = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		HitSoundsOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		AdvancedUIAnimations = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		PrecacheSoundEffects = OffForQualities("iPod4");
		// This list is longer than the others, so the light is also off on "AndroidMedium".
		ElectroShockLightEnabled = OffForQualities("iPod4", "iPhone4", "AndroidLow", "iPad2", "iPhone4S", "AndroidMedium");
		MuzzleFireLightEnabled = OffForQualities("iPod4", "AndroidLow", "iPhone4");
		MuzzleFireFlaresEnabled = OffForQualities("iPod4", "AndroidLow", "iPhone4");
		ProjectedTexturesEnabled = OffForQualities("iPod4", "AndroidLow", "iPhone4");
		ClearUICacheOnLoading = false;
		// The simplified HUD and main-menu smoke use the same list through OnForQualities and
		// OffForQualities, so one is always the opposite of the other.
		simplifiedHudUI = OnForQualities("iPod4", "iPhone4", "AndroidLow");
		smokeInMainMenu = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		
		// The fixed physics step of 0.025 seconds, 40 steps per second, does not depend on
		// quality.
		TimeControl.PhysicsFixedTimestep = 0.025f;
		
		DecalLayerCullDistance = 30;
		EyeCandyLayerCullDistance = 30;
		
		// additional setups
		canCreateTutorialDarkEffect = true;
		
		// The tutorial flag is reset to true before this switch, so only the
		// "iPhone4"/"AndroidLow" case turns it off. For "AndroidMedium" the result is 400 in game
		// and 600 at home; a name with no case falls back to 600 for both.
		switch (QualitySettings.names[QualitySettings.GetQualityLevel()])
		{
		case "iPod4": case "iPad":
			_shaderLODGame = 200;
			_shaderLODHome = 200;
			break;
		case "iPhone4": case "AndroidLow":
			_shaderLODGame = 200;
			_shaderLODHome = 200;
			canCreateTutorialDarkEffect = false;
			break;
		case "iPad2": case "iPhone4S": case "AndroidMedium":
			_shaderLODGame = 400;
			_shaderLODHome = 600;
			break;
		case "iPad3": case "iPhone5": case "AndroidHigh": case "AndroidHigh_NoVr": case "PC&Mac":
			_shaderLODGame = 500;
			_shaderLODHome = 600;
			break;
		default:
			_shaderLODGame = 600;
			_shaderLODHome = 600;
			break;
		}
		
		// Any device whose model string contains this value gets 500 for both scenes, overriding
		// the switch.
		if (SystemInfo.deviceModel.Contains("SGH-I337"))
		{
			_shaderLODGame = 500;
			_shaderLODHome = 500;
		}
		
		// Applies the new pair to the current scene right away instead of waiting for the next
		// level load.
		UpdateShaderLOD();
	}
	
	private void SetupQualitySettingsEditor()
	{
		SetQualitySettingByName("PC&Mac");
		isTablet = false;
		canSetMaxAntiAliasingOnMenu = true;
	}
	
	private void SetupQualitySettingsAndroid()
	{
		// "HighNo4Performance" and any value without a case map to "AndroidLow".
		switch (AndroidQualitySettings.Quality)
		{
		case AndroidQuality.HighNo4Performance:
			SetQualitySettingByName("AndroidLow");
			break;
		case AndroidQuality.Low:
			SetQualitySettingByName("AndroidLow");
			break;
		case AndroidQuality.Medium:
			SetQualitySettingByName("AndroidMedium");
			break;
		case AndroidQuality.HighNoVR:
			SetQualitySettingByName("AndroidHigh_NoVr");
			break;
		case AndroidQuality.High:
			SetQualitySettingByName("AndroidHigh");
			break;
		default:
			SetQualitySettingByName("AndroidLow");
			break;
		}
		isTablet = false;
		canSetMaxAntiAliasingOnMenu = false;
	}
	
	/// <summary>
	/// Searches the names in order. If none matches, the index ends equal to the array length and
	/// falls back to level 0. The true argument allows the expensive changes that the new level
	/// requires.
	/// </summary>
	void SetQualitySettingByName(string qualitySettingName)
	{
		int index = 0;
		for (; index < QualitySettings.names.Length; index++)
		{
			if (QualitySettings.names[index].Equals(qualitySettingName))
				break;
		}
		if (index >= QualitySettings.names.Length)
			index = 0;
		QualitySettings.SetQualityLevel(index, true);
	}
}

/*
 * Breakthrough variant of the upgrade plate, drawn as a lock that either fills on success or fails
 * part-way. A change to Available plays the outline animation, and completion plays a lock fill
 * with blinks and colour fades. PlayUpgradeFail runs a randomly timed partial fill that then turns
 * the plate to the failure colour. Each sequence is collected in _anims, and the onFinish of its
 * longest member restores the visuals and re-enables back navigation. Both sequences start a
 * looping sound kept in _iLoopSoundInstance, which is stopped when a sequence finishes, when the
 * plate is deactivated, or released when it is destroyed.
 */
using System;
using Zenmetor.SoundManager;
using Zenmetor.Localization;
using UnityEngine;
using System.Collections.Generic;
using UpgradesSaveController = UpgradesSave.Controller;

public class UpgradeTreeNodePlateBreakthrough : UpgradeTreeNodePlate
{
	private UITexture _lock;
	public Material lockEmpty;
	public Material lockFull;
	private UITexture _lockFx;
	private UISprite _blob;
	private UIPanel _flyDeltaPanel;
	private UILabelCustom _flyDeltaLabel;
	private UIAnimationList _flyDeltaAnimations;
	
	public static UpgradeTreeNodePlateBreakthrough Create()
	{
		return Create<UpgradeTreeNodePlateBreakthrough>();
	}
	
	protected override void Awake()
	{
		// Child references and the lock's "fail" animation are gathered before base.Awake runs.
		GetComponent<UITexture>(ref _lock, "Lock");
		GetComponent<UITexture>(ref _lockFx, "LockFx");
		GetComponent<UISprite>(ref _blob, "Blob");
		GetComponent<UILabelCustom>(ref _flyDeltaLabel, "Label");
		
		// The fly-delta label's animations are collected into a list with an initial capacity of
		// 2.
		_flyDeltaAnimations = new UIAnimationList(2);
		_flyDeltaAnimations.AddRange(_flyDeltaLabel.GetComponents<UIAnimation>());
		_lockFailAnim = _lock.GetUIAnimationById("fail") as UIAnimationShaderBTFill;
		
		base.Awake();
	}
	
	private UIAnimationShaderBTFill _lockFailAnim;
	
	public override void Init(UpgradeTreeData.NodeData node_, string entity, UpgradeNodesSettings settings)
	{
		base.Init(node_, entity, settings);
		// The fly-delta label is cleared and hidden after base Init has already computed the state
		// and drawn the plate.
		_flyDeltaLabel.text = string.Empty;
		_flyDeltaLabel.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// This holds whichever lock sequence is currently running and is cleared before each new one
	/// starts.
	/// </summary>
	private UIAnimationList _anims = new UIAnimationList(8);
	
	protected override void UpdateVisual()
	{
		bool is_upgraded = state == State.Upgraded;
		bool is_available = state == State.Available;
		
		// Available and Upgrading plates share the locked back colour, and only Upgraded gets the
		// upgraded colour.
		_back.color = is_upgraded ? _settings.btUpgradedColor : _settings.btLockedColor;
		_outline.color = is_upgraded ? _settings.btUpgradedOutlineColor : _settings.btAvailableOutlineColor;
		// The outline is visible only for Upgraded or Available plates.
		_outline.alpha = is_upgraded || is_available ? 1 : 0;
		
		// While a sequence runs, the lock material and glow are left alone so they do not override
		// the animation mid-run.
		if (!_anims.IsPlaying())
		{
			_lock.material = is_upgraded ? lockFull : lockEmpty;
			_lockFx.alpha = is_upgraded ? 1 : 0;
		}
		
		base.UpdateVisual();
	}
	
	public override bool IsBreakthroughNode()
	{
		return true;
	}
	
	public override string GetDescription()
	{
		return Strings.GetString("Breakthrough Node");
	}

	/// <summary>
	/// One of five presets is picked at random, since Range with int arguments excludes the upper
	/// bound and so gives 0 to 4. For preset 2 the lock fills to 0.35 over 1.125 s, and
	/// startTimeOffset is 1.125 × 0.75 + 0.5 = 1.34375 s, which is when the 0.1 s failure colour
	/// fades begin.
	/// </summary>
	public override void PlayUpgradeFail()
	{
		_anims.StopAndClear();

		float[] durations		= { 0.565f, 0.845f, 1.125f, 1.405f, 1.685f };
		float[] thresholdsTo	= { 0.75f,  0.56f,  0.35f,  0.16f,  0.03f  };
		int		rPreset	= UnityEngine.Random.Range(0, durations.Length);
		float	dur		= durations[rPreset];
		
		_lockFailAnim.duration		= dur;
		_lockFailAnim.thresholdTo	= thresholdsTo[rPreset];
		_anims.Add(_lockFailAnim);
		
		float startTimeOffset 	= dur * 0.75f + 0.5f;

		// Blink animations join _anims, so they count toward the longest member that ends the
		// sequence.
		_lock.GetAllUIAnimationsById("blink", (a) => _anims.Add(a));
        // These two fades start the plate toward the success colours but are not added to _anims,
        // so they run on their own timing.
        _outline.gameObject.AddComponent<UIAnimationColor>()
                    .Setup(_settings.btAvailableOutlineColor, _settings.btUpgradedOutlineColor, 0, 0.5f, Interpolators.EasingType.Linear)
                    .Play();
		_back.gameObject.AddComponent<UIAnimationColor>()
					.Setup(_settings.btLockedColor, _settings.btUpgradedColor, 
                                                                0, 0.5f, Interpolators.EasingType.Linear)
							.Play();

		// switch to failed color and blob anim on plate outline
        var outlineFail = _outline.gameObject.AddComponent<UIAnimationColor>()
									.Setup(_settings.btUpgradedOutlineColor, _settings.btFailedColor, 
																		        0, 0.10f, Interpolators.EasingType.Linear);
        outlineFail.delayBeforeStart = startTimeOffset;
        // When the outline reaches the failure colour, the blob flashes red-tinted by the failed
        // colour, the loop sound is stopped and released, and a one-shot failure sound plays if
        // one is found.
        outlineFail.onFinish = () =>
        {
                    justFailed = true;
                    _blob.color = _settings.btFailedColor;
                    _blob.PlayAllUIAnimations();
            
                    if (_iLoopSoundInstance != null)
                    {
                        _iLoopSoundInstance.Stop();
                        _iLoopSoundInstance.Dispose();
                        _iLoopSoundInstance = null;
                    }

					 
        			using (var failInstance = SoundManager.Instance.GetEffect("upgrade_break_failure"))
        			{
						if(failInstance != null)
						{
							failInstance.Play();
						}
        			}
        };
		
		var lockFailColor = _back.gameObject
			.AddComponent<UIAnimationColor>()
				.Setup(_settings.btUpgradedColor, _settings.btFailedColor, 
			                                    0, 0.1f, Interpolators.EasingType.Linear);
		lockFailColor.delayBeforeStart = startTimeOffset;
		
		_anims.Add(outlineFail);
		_anims.Add(lockFailColor);
		// The longest member's finish ends the sequence: it clears the list, sets stateChanged,
		// redraws, and re-enables back navigation.
		_anims.GetLongest().onFinish = () =>
		{
			_anims.StopAndClear();
			stateChanged = true;
			UpdateVisual();
			EnableBackButton();
		};
		_anims.Play();
        // Back navigation stays disabled until the onFinish above runs.
        DisableBackButton();

		// The effect handle is disposed by using, while the spawned instance is kept in the field
		// so it can be stopped later.
		using (var loop = SoundManager.Instance.GetEffect("upgrade_break_loop"))
		{
            _iLoopSoundInstance = loop.SpawnInstance();
            _iLoopSoundInstance.Play();
        }
	}
	
	private ISoundEffectInstance _iLoopSoundInstance = null;
	
	
	/// <summary>
	/// On destroy the instance is disposed without an explicit Stop.
	/// </summary>
	protected void OnDestroy()
	{
		if (_iLoopSoundInstance != null)
		{
			_iLoopSoundInstance.Dispose();
		}
	}
	
	protected override void OnStateChanged(bool fromInit)
	{
		if(state == State.Available)
		{
			PlayBecomeAvailable();
		}
		else if(state == State.Upgraded)
		{
			// On a runtime change the completion sequence always plays, but during Init it plays
			// only if it has not been marked as played yet.
			if ((fromInit == false) || ShouldPlayComplete())
			{
				PlayUpgradeComplete();
			}
		}
	}
	
	/// <summary>
	/// The lock's "complete" and "blink" animations form the sequence, and the outline and back
	/// colour fades run alongside it untracked. When the sequence ends it flashes the blob, stops
	/// the loop, shows an HP award popup if the record has one, and plays the success sound.
	/// </summary>
	void PlayUpgradeComplete()
	{
		_anims.StopAndClear();
		_lockFx.PlayAllUIAnimations();
		_lock.GetAllUIAnimationsById("complete", (a) => _anims.Add(a));
		_lock.GetAllUIAnimationsById("blink", (a) => _anims.Add(a));
		_outline.gameObject.AddComponent<UIAnimationColor>()
					.Setup(_settings.btAvailableOutlineColor, _settings.btUpgradedOutlineColor, 
                                                        0, 0.5f, Interpolators.EasingType.Linear)
							.Play();
		_back.gameObject.AddComponent<UIAnimationColor>()
					.Setup(_settings.btLockedColor, _settings.btUpgradedColor, 
                                                        0, 0.5f, Interpolators.EasingType.Linear)
							.Play();
		_anims.GetLongest().onFinish = () =>
		{
            _blob.color = _settings.btUpgradedColor;
            _blob.PlayAllUIAnimations();
			
			_anims.StopAndClear();
			stateChanged = true;
			UpdateVisual();
			justCompleted = true;

            if (_iLoopSoundInstance != null)
            {
                _iLoopSoundInstance.Stop();
                _iLoopSoundInstance.Dispose();
                _iLoopSoundInstance = null;
            }
            if (_upgrade.hasAwardedHP) {
                var popup = InfoPopup.Open();
                popup.Init(Strings.GetString("Hooray!"), 
                           Strings.GetStringFormat("You've been awarded +{0} HP.", UpgradeTreeData.BreakThroughHPBonus));
                popup.closeButtonEnabled = true;
                popup.AddButton(Strings.GetString("OK"), UIMainButton.Style.Positive, null);
            }

			using (var success = SoundManager.Instance.GetEffect("upgrade_break_success"))
			{
				if(success != null)
				{
					success.Play();
				}
			}

            EnableBackButton();
		};
		_anims.Play();

        DisableBackButton();

		if (_upgrade != null)
		{
			// This is marked as played as soon as the sequence starts, so a later Init will not
			// replay it.
			_upgrade.completePlayed = true;
		}

        using (var loop = SoundManager.Instance.GetEffect("upgrade_break_loop"))
        {
            _iLoopSoundInstance = loop.SpawnInstance();
            _iLoopSoundInstance.Play();
        }
    }

    /// <summary>
    /// The back button of an active HomeOverlay, if there is one, is disabled along with the
    /// app-wide back key; EnableBackButton reverses both.
    /// </summary>
    void DisableBackButton()
    {
        var overlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
        if (overlay != null)
        {
            overlay.BackButtonDisabled(true);
        }
        App.DisableBackKey(true);
    }

    void EnableBackButton()
    {
        var overlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
        if (overlay != null)
        {
            overlay.BackButtonDisabled(false);
        }

        App.DisableBackKey(false);
    }
	
	/// <summary>
	/// This replaces any running sequence with the outline's "available" animation and redraws when
	/// it finishes.
	/// </summary>
	public void PlayBecomeAvailable()
	{
		_anims.StopAndClear();
		_anims.Add(_outline.GetUIAnimationById("available"));
		_anims.GetLongest().onFinish = () =>
		{
			UpdateVisual();
		};
		_anims.Play();
	}

    /// <summary>
    /// Deactivation stops and releases the loop sound so it cannot keep playing off-screen.
    /// </summary>
    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        
        if (_iLoopSoundInstance != null)
        {
            _iLoopSoundInstance.Stop();
            _iLoopSoundInstance.Dispose();
            _iLoopSoundInstance = null;
        }
    }

	
	/// <summary>
	/// The running sequence, the glow animations, and the UIAnimationColor found on the back and
	/// outline are stopped before the base removal.
	/// </summary>
	public override void Remove()
	{
		// stop!
		_anims.StopAndClear();
		_lockFx.StopAllUIAnimations();

		UIAnimationColor _back_anim = _back.gameObject.GetComponent<UIAnimationColor>();
		if(_back_anim)
		{
			_back_anim.Stop();
		}
		UIAnimationColor _outline_anim = _outline.gameObject.GetComponent<UIAnimationColor>();
		if(_outline_anim)
		{
			_outline_anim.Stop();
		}

		base.Remove();
	}
}

/*
 * Level-up reward popup that plays its intro animation, reveals a claim button when that animation
 * stops, then flies the hard-currency reward label to the home overlay's currency label before
 * resolving the level-up. OnActivate hides the button and the reward label, starts a coroutine
 * that waits for the Animation component to stop, and plays a stinger. Pressing the button starts
 * DelayedClose, which runs the fly-away animations, calls ResolveLevelUp and closes the popup.
 */
using Zenmetor.SoundManager;
using Zenmetor.Localization;
using System;
using System.Collections;
using UnityEngine;

public class LevelUpPopup : NUIPopup
{
    private UIMainButton _okButton;
    private UILabel _titleText;
    private UILabel _rewardLabel;
    private LogoOCP _logoOCP;
    public AnimationCurve logoRotationSpeed;
    public AnimationCurve goldRotationY;

    [Compact]
    public Vector3 fxPosition = new Vector3(0.0f, 0.0f, 6.73f);
    [Compact]
    public Vector3 rotationAxis = Vector3.up;

    public GameObject logo;
    public GameObject levelUpFx;

    private Animation _animation;
    private StopwatchTimer _animTime = new StopwatchTimer();

    public LevelUpPopup()
    {
    }

    public static LevelUpPopup Open()
    {
        return NUIWindow.Open<LevelUpPopup>();
    }

    public override bool IsCached()
    {
        return false;
    }

    public UIBaseButton okButton
    {
        get
        {
            return this._okButton;
        }
    }

    private void Awake()
    {
        this.GetComponent<UIMainButton>(ref this._okButton, "OkButton");
        this.GetComponent<UILabel>(ref this._titleText, "TitleLabel");
        this.GetComponent<UILabel>(ref this._rewardLabel, "RewardLabel");
        this._animation = this.GetComponent<Animation>();
    }

    private void Start()
    {
        this._okButton.SetText(Zenmetor.Localization.Strings.GetString("CLAIM REWARD"));
        // Clicking starts DelayedClose as a coroutine on this popup rather than closing at once.
        this._okButton.onClick = () => this.StartCoroutine(this.DelayedClose());
    }

    protected override void OnActivate()
    {
        this.StartCoroutine(this.LevelUpAnimation());
        // The button stays hidden until LevelUpAnimation sees the Animation stop playing.
        this._okButton.gameObject.SetActive(false);
        this._rewardLabel.gameObject.SetActive(false);
        App.Instance.PlayStinger("STING_levelup", 4f, 0.5f, 0.5f);
        base.OnActivate();
    }

    private IEnumerator LevelUpAnimation()
    {
        // This polls once per frame at end of frame; while the animation keeps playing, the button
        // does not appear.
        while (this._animation.isPlaying)
            yield return new WaitForEndOfFrame();
        this._okButton.gameObject.SetActive(true);
    }

    public void ShowGold()
    {

    }

    public void ShowLevelUpFx()
    {
        logo.SetActive(false);
        levelUpFx.SetActive(true);
    }

    private IEnumerator DelayedClose()
    {
        this._animTime.Start();
        // Hiding the button keeps further presses from starting a second DelayedClose.
        this._okButton.gameObject.SetActive(false);
        this._rewardLabel.gameObject.SetActive(true);
        // The reward shown is the hard-currency reward of the current level's data.
        this._rewardLabel.text = UIUtil.FormatHcCurrencyString(Singleton.data.GetCurrentLevelData().rewardHard, true);
        float flyAwayDelay = 1f;
        UILabel hcLabelSource = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>().hcLabel;
        // The label moves from its own local position to the overlay label's world position,
        // converted into the reward label's parent space, starting after 1 second and taking 0.6
        // seconds.
        UIAnimationMoveAbsolute moveAnim = this._rewardLabel.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup((Vector2)this._rewardLabel.cachedTransform.localPosition, (Vector2)this._rewardLabel.cachedTransform.parent.InverseTransformPoint(hcLabelSource.cachedTransform.position), flyAwayDelay, 0.6f, Interpolators.EasingType.ExponentialOut);
        // The loop below polls moveAnim.isPlaying, so this component is not set to destroy itself
        // on finish.
        moveAnim.destroyOnFinish = false;
        // Alpha goes from 1 to 0.3, and scale goes to the overlay label's scale, both over 0.6
        // seconds after the same 1-second delay as the move.
        this._rewardLabel.gameObject.AddComponent<UIAnimationAlpha>().Setup(1f, 0.3f, 0.0f, 0.6f, Interpolators.EasingType.Linear).delayBeforeStart = flyAwayDelay;
        this._rewardLabel.gameObject.AddComponent<UIAnimationScaleAbsolute>().Setup((Vector2)this._rewardLabel.cachedTransform.localScale, (Vector2)hcLabelSource.cachedTransform.localScale, 0.0f, 0.6f, Interpolators.EasingType.Linear).delayBeforeStart = flyAwayDelay;
        UIAnimationUtil.PlayAllUIAnimations(this._rewardLabel);
        while (moveAnim.isPlaying)
            yield return new WaitForEndOfFrame();
        // The level-up is resolved only after the move animation ends, just before closing.
        Singleton.playerInfo.stats.ResolveLevelUp();
        this.Close();
    }
}

/*
 * Base for tutorial step components that share one GameObject. Each step hands over with Next,
 * which adds its successor and destroys itself. HUD tips are shown or cleared together with the
 * aiming tip flag.
 */
using UnityEngine;
using System;

public abstract class TutorialScript : MonoBehaviour
{
    public const float MinTutorialScriptDuration = 1.5f;
    /// <summary>
    /// Polling interval of one fifteenth of a second, used by steps that scan for screens.
    /// </summary>
    public const float ScreenScanTimeout = 1f / 15;

    bool _isFinished;

    /// <summary>
    /// Starts with an empty handler so OnDestroy can invoke it without a null check; subclasses add
    /// their unsubscribes here.
    /// </summary>
    public event Action onDestroyDelegate = delegate {};
    static Action bef;

    void OnDestroy()
    {
        onDestroyDelegate();
    }

    /// <summary>
    /// The _isFinished guard means only the first call adds a successor; any later call returns
    /// null.
    /// </summary>
    protected T Next<T>() where T : TutorialScript
    {
        T script = null;
        if (!_isFinished) {
            Tutorial.aimingTipEnabled = true;
            script = gameObject.AddComponent<T>();
        }
        Finish();
        return script;
    }

    protected void Finish()
    {
        if (!_isFinished) {
            _isFinished = true;
            Destroy(this);
        }
    }

    protected void HideTips()
    {
        Tutorial.aimingTipEnabled = true;
        Singleton.nui.hud.ShowLeftTip(string.Empty);
        Singleton.nui.hud.ShowRightTip(string.Empty);
        Singleton.nui.hud.ShowCenterTip(string.Empty);
    }

    protected void ShowTips(string leftTip, string rightTip, string centralTip)
    {
        Tutorial.aimingTipEnabled = false;
        Singleton.nui.hud.ShowLeftTip(leftTip);
        Singleton.nui.hud.ShowRightTip(rightTip);
        Singleton.nui.hud.ShowCenterTip(centralTip);
    }

    protected static bool IsReadyAfterLoading() {
        return !Singleton.loader.IsLoading() && Singleton.nui.fader.fadeProgress > 0.7f;
    }
}

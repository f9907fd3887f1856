/*
 * Shows a speaker's text in the tip below the health bar, arrow hidden, for a set real-time
 * duration. It then restores the arrow, calls the subclass's OnTimeout and removes itself.
 */
using UnityEngine;

public abstract class TutorialScript_ShowUnblockingMessage : TutorialScript
{
    StopwatchTimer _scriptTimer = new StopwatchTimer(StopwatchTimer.TimeType.RealTime);

    float _duration;
    string _text;
    Tutorial.Speakers _speaker;

    /// <summary>
    /// Must be called before Start runs, because Start reads these values.
    /// </summary>
    public void Init(float duration, string text, Tutorial.Speakers speaker)
    {
        _duration = duration;
        _text = text;
        _speaker = speaker;
    }

    protected virtual void Start()
    {
        Singleton.tutorial.tip.SetTarget(_text, Singleton.nui.hud.healthBar.transform, TutorialTip.Side.Bottom, 0f, 0, 60, _speaker);
        Singleton.tutorial.tip.isArrowVisible = false;
        _scriptTimer.Start();
    }

    protected virtual void Update()
    {
        if (_scriptTimer.time >= _duration) {
            Singleton.tutorial.tip.isArrowVisible = true;
            OnTimeout();
            Finish();
        }
    }

    protected abstract void OnTimeout();
}

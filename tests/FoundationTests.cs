/*
 * Uses a one-second trigger once and checks that its recharge stands still while a dialog pause
 * holds the time scale at zero, then finishes only during unpaused frames.
 */
using UnityEngine;
using Xunit;

public class FoundationTests
{
    [Fact]
    public void ATriggerRechargesAfterItsTimeAndTheTimerHoldsWhileTheGameIsPaused()
    {
        TestGame.StartPastTutorial();
        var trigger = new GameObject("trigger").AddComponent<Trigger_>();
        trigger.rechargeDuration = 1f;
        trigger.gameObject.SendMessage("OnUse", trigger.gameObject);
        Assert.False(trigger.Charged);

        TimeControl.Pause(true, TimeControl.PauseTypes.Dialog);
        Engine.Frames(60);
        Assert.False(trigger.Charged);
        Assert.Equal(0f, Time.timeScale);

        TimeControl.Pause(false, TimeControl.PauseTypes.Dialog);
        // Fifteen unpaused frames fall short of the second, and twenty more pass it.
        Engine.Frames(15);
        Assert.False(trigger.Charged);
        Engine.Frames(20);
        Assert.True(trigger.Charged);
    }
}

/*
 * Checks what a first start produces: the singletons and services exist, a session start is
 * logged, and a new player lands in the tutorial mission's scene. A save past the tutorial opens
 * the home level with its home screen instead.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void ANewPlayerStartsTheServicesAndTheTutorialsMission()
    {
        var log = new List<string>();
        // The handler is removed in finally, so a failing start leaves no handler behind to
        // collect log lines in the next test.
        Application.LogCallback grab = (text, trace, type) => log.Add(text);
        Application.logMessageReceived += grab;
        try { TestGame.Start(); }
        finally { Application.logMessageReceived -= grab; }

        Assert.True(Singleton.Exists() && App.Exists());
        Assert.NotNull(Singleton.playerInfo);
        Assert.NotNull(Singleton.shopData);
        Assert.NotNull(Singleton.nui);
        Assert.Contains(log, l => l.StartsWith("Kontagent.StartSession"));
        Assert.Equal(Tutorial.FirstStateName, Singleton.tutorial.state.name);
        Assert.True(Loader.IsGameScene());
        Assert.Equal(Singleton.game.TutorialMission().scene, Application.loadedLevelName);
    }

    [Fact]
    public void ASaveWithTheTutorialDoneOpensTheHomeLevel()
    {
        TestGame.StartPastTutorial();
        Assert.False(Loader.IsGameScene());
        Assert.Equal(Loader.HomeLevel, Application.loadedLevelName);
        HomeScreen home = Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>();
        Assert.NotNull(home);
        // Its activation ran to the end, on a build without gifting: the bottom menu is attached.
        Assert.NotNull(home.GetComponentInChildren<HomeBottomMenu>());
    }
}

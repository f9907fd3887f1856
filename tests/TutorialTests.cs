/*
 * Walks the tutorial's states through the first missions and home menus, checking which tutorial
 * script and tip are up at each step and that the reached state survives a restart. Levels are not
 * loaded from scenes: BuildLevel puts TestLevel's one-task mission in place once the game has gone
 * to a level, and EndMission exits it. StartAt saves a chosen state on a first run and restarts on
 * that folder, so a test can begin partway through the tutorial. Tips are checked by moving their
 * target and measuring where the tip then stands.
 */
using UnityEngine;
using Xunit;
using static TestGame;

public class TutorialTests
{
    static string State()
    {
        return Singleton.tutorial.state.name;
    }

    static Mission BuildLevel()
    {
        Mission mission = TestLevel.Build();
        Engine.Frames(5);
        return mission;
    }

    // The level loads at the end of the frame; its objects are there before they start.
    static Mission PlayMission()
    {
        // Going to the level must succeed, so a refused start fails the test here rather than
        // later.
        Assert.True(Singleton.game.TryGoToGameLevel(Singleton.game.TutorialMission(), Mission.Difficulty.Normal));
        Engine.Frame();
        return BuildLevel();
    }

    static void EndMission(Mission mission)
    {
        mission.ExitMission();
        Engine.Frames(5);
    }

    static string StartAt(string state)
    {
        // The state is saved on a first run and read back by a second start on the same folder, as
        // a player resuming would.
        string folder = TestGame.Start();
        Singleton.tutorial.SetState(state);
        Singleton.playerInfo.Save();
        TestGame.Start(folder);
        Engine.Frames(10);
        return folder;
    }

    // The tip follows its target (moved here to a place of its own) and stands above it, the arrow
    // shifted at most 20 along the side.
    static void AssertTipAbove(Component target)
    {
        // The odd offset moves the target to a spot no tip would occupy by chance, so a tip left
        // at its old place fails the check.
        target.transform.localPosition += new Vector3(137f, -71f, 0f);
        Engine.Frames(3);
        TutorialTip tip = Window<TutorialTip>();
        Assert.NotNull(tip);
        // The target's world position is brought into the tip's parent space, so both positions
        // are compared in the same local units.
        Vector3 offset = tip.transform.localPosition - tip.transform.parent.InverseTransformPoint(target.transform.position);
        Assert.InRange(offset.x, -20f, 20f);
        Assert.InRange(offset.y, 60f, 80f);
    }

    [Fact]
    public void TheStatesFollowTheMissionsAndMenusInOrderAndANewRunResumesTheSavedOne()
    {
        string folder = TestGame.Start();
        // A new save starts in HowToPlay, and its first mission is built without going through the
        // menus.
        Assert.Equal("HowToPlay", State());
        Mission mission = BuildLevel();
        Engine.Frames(40);
        Tap(Window<TutorialInfoPopup>().Button1);
        Assert.NotNull(Object.FindObjectOfType<TutorialScript_HowToPlay_HowToLookAround>());
        EndMission(mission);
        Assert.Equal("HowToUseMenu", State());
        // Ending the first mission leaves a level-up pending, which the home menu step then leads
        // to.
        Assert.True(Singleton.playerInfo.stats.levelUpState > 0);

        // A restart resumes the saved menu state on the home level, not in the mission.
        TestGame.Start(folder);
        Assert.Equal("HowToUseMenu", State());
        Assert.Equal(Loader.HomeLevel, Application.loadedLevelName);

        mission = PlayMission();
        Assert.Equal("HowToPlayPart2", State());
        Assert.NotNull(Object.FindObjectOfType<TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart0>());
        EndMission(mission);
        Assert.Equal("HowToUseMenuPart2", State());

        mission = PlayMission();
        Assert.Equal("HowToPlayPart3", State());
        Assert.NotNull(Object.FindObjectOfType<TutorialScript_HowToPlayPart3_HowToAvoidSnipersPart0>());
        EndMission(mission);
        Assert.Equal("HowToUseMenuPart3", State());
    }

    [Fact]
    public void AfterTheFirstMissionTheTipLeadsToTheLevelUpClaimThenToMissionsAndTheNextMissionMovesOn()
    {
        TestGame.Start();
        EndMission(BuildLevel());
        Engine.Frames(40);
        LevelUpPopup levelUp = Window<LevelUpPopup>();
        AssertTipAbove(levelUp.okButton);

        // Sixty frames give the popup time to close and the home screen time to open.
        Tap(levelUp.okButton, 60);
        Assert.Null(Window<LevelUpPopup>());
        HomeScreen home = Window<HomeScreen>();
        AssertTipAbove(home.missionsButton);

        Tap(home.missionsButton);
        MissionsScreen missions = Window<MissionsScreen>();
        Assert.NotNull(missions);
        // Once the missions screen is open no tip remains, and story1's Play then moves the
        // tutorial on to its second mission.
        Assert.Null(Window<TutorialTip>());
        Tap(missions.transform.Find("Missions/story1/Play"));
        BuildLevel();
        Assert.Equal("HowToPlayPart2", State());
    }

    [Fact]
    public void TheSecondMenuStepPointsAtTheWeaponUpgradeAndEndsWhenItOpens()
    {
        StartAt("HowToUseMenuPart2");
        HomeScreen home = Window<HomeScreen>();
        AssertTipAbove(home.weaponUpgradeButton);

        Tap(home.weaponUpgradeButton);
        Assert.NotNull(Window<UpgradeScreen>());
        Assert.Null(Window<TutorialTip>());
        Assert.Null(Object.FindObjectOfType<TutorialScript_HowToUseMenuPart2_UpgradeWeaponPart1>());
    }

    [Fact]
    public void CompletingTheTutorialPaysItsRewardOnlyOnce()
    {
        string folder = StartAt("HowToUseMenuPart3");
        var stats = Singleton.playerInfo.stats;
        int soft = stats.softCurrency, reward = Singleton.data.common.tutorialSCReward;
        Tap(Window<TutorialInfoPopup>().Button1);
        Assert.Equal(soft + reward, stats.softCurrency);
        Assert.Equal(Tutorial.FinalStateName, stats.tutorialState);
        Assert.False(Tutorial.IsRunning());

        // A save sent back to the last step finishes again without paying twice.
        stats.tutorialState = "HowToUseMenuPart3";
        Engine.Frame();
        TestGame.Start(folder);
        Engine.Frames(10);
        stats = Singleton.playerInfo.stats;
        Tap(Window<TutorialInfoPopup>().Button1);
        // The balance is still one reward above its start, so the second finish pays nothing.
        Assert.Equal(soft + reward, stats.softCurrency);
        Assert.False(Tutorial.IsRunning());
    }

    [Fact]
    public void ANewGameFeaturesSideTutorialIsShownOnce()
    {
        TestGame.StartPastTutorial();
        Singleton.game.TutorialMission().Complete();
        Tap(Window<HomeScreen>().missionsButton);
        TutorialInfoPopup popup = Window<TutorialInfoPopup>();
        Assert.Equal("CHALLENGE - EASY", popup.Title.GetComponentInChildren<UILabel>().text);
        Tap(popup.Button1);
        Assert.True(Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.EasyChallengeMission));

        Singleton.nui.OpenHomeScreen();
        Tap(Window<HomeScreen>().missionsButton);
        popup = Window<TutorialInfoPopup>();
        // On a second visit the popup is either absent or a different one.
        Assert.True(popup == null || popup.Title.GetComponentInChildren<UILabel>().text != "CHALLENGE - EASY");
    }
}

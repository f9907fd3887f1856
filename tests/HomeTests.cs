/*
 * Drives the home level's windows after a game start: the overlay's currency, energy and level
 * labels, a level-up claim, the pause popup's sound slider and the promo code popup. Each test
 * starts through TestGame, changes the save or sends OnClick to a button, then runs frames before
 * it reads the state. StartHomeWithSave changes the stats on a first run, saves them and starts
 * again on the same folder, so the home level reads the changed save.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

public class HomeTests
{
    /// <summary>
    /// Collects the text of every UILabel under the root, nested ones included, so a test can look
    /// for a value without knowing which label holds it.
    /// </summary>
    static List<string> Labels(Component root)
    {
        return root.GetComponentsInChildren<UILabel>().Select(l => l.text).ToList();
    }

    static void Click(Component root, string path)
    {
        // The path is relative to root, and a missing child makes Find return null, so the test
        // fails here. One frame follows so the click's effects show.
        root.transform.Find(path).gameObject.SendMessage("OnClick");
        Engine.Frame();
    }

    // A save past the tutorial whose values differ from a new player's.
    static void StartHomeWithSave(System.Action<StatsSave.Controller> change)
    {
        string folder = TestGame.Start();
        // The final tutorial state is set before the change, so the restart opens the home level
        // rather than the tutorial mission.
        Singleton.tutorial.SetState(Tutorial.FinalStateName);
        change(Singleton.playerInfo.stats);
        Singleton.playerInfo.Save();
        TestGame.Start(folder);
    }

    [Fact]
    public void TheHomeLevelShowsTheSavesCurrenciesEnergyAndLevel()
    {
        StartHomeWithSave(stats =>
        {
            stats.EarnMoney("soft", 1234, "Test", "Test", "Test");
            stats.EarnMoney("hard", 56, "Test", "Test", "Test");
            stats.EarnRP(78, "Test", "Test");
        });
        Engine.Frames(60);

        Assert.True(Home.Exists());
        Assert.NotNull(Window<HomeScreen>());
        var stats = Singleton.playerInfo.stats;
        List<string> labels = Labels(Window<HomeOverlay>());
        Assert.Contains(UIUtil.FormatScCurrencyString(stats.softCurrency, true), labels);
        Assert.Contains(UIUtil.FormatHcCurrencyString(stats.hardCurrency, true), labels);
        Assert.Contains(UIUtil.FormatRpCurrencyString(stats.rp, true), labels);
        Assert.Contains("lvl " + stats.level, labels);
        Assert.Contains(labels, l => l.EndsWith(Mathf.FloorToInt(stats.energy) + "/" + Mathf.FloorToInt(stats.maxEnergy)));
    }

    [Fact]
    public void ALevelUpClaimedFromItsPopupPaysTheLevelsReward()
    {
        // Adding one more than the current level's nextLevelXP puts the XP past it and forces a
        // level-up. Starting from zero energy makes the claim's refill to the maximum visible.
        StartHomeWithSave(stats => { stats.energy = 0f; stats.xp += Singleton.data.GetCurrentLevelData().nextLevelXP + 1; });
        Engine.Frames(5);
        LevelUpPopup popup = Window<LevelUpPopup>();
        Assert.NotNull(popup);
        var stats = Singleton.playerInfo.stats;
        LevelData reward = Singleton.data.GetCurrentLevelData();
        int soft = stats.softCurrency, hard = stats.hardCurrency;

        popup.okButton.onClick();
        Engine.Frames(90);

        Assert.Null(Window<LevelUpPopup>());
        Assert.Equal(0, stats.levelUpState);
        Assert.Equal(soft + reward.rewardSoft, stats.softCurrency);
        Assert.Equal(hard + reward.rewardHard, stats.hardCurrency);
        Assert.Equal(stats.maxEnergy, stats.energy);
    }

    [Fact]
    public void AVolumeChangedInThePausePopupIsKeptForTheNextRun()
    {
        string folder = TestGame.StartPastTutorial();
        Click(Window<HomeScreen>(), "Left/Objects/SettingsButton");
        PausePopup popup = Window<PausePopup>();
        Assert.NotNull(popup);
        float volume = Singleton.settings.SoundVolume;

        // A finger drags the slider to the left, a tenth of its track (in screen pixels).
        UISimpleSlider slider = popup.transform.Find("Settings/SoundSlider").GetComponent<UISimpleSlider>();
        slider.gameObject.SendMessage("OnDrag", new Vector2(-36f / UIUtil.PixelsToLocal(), 0f));
        Engine.Frame();
        float dragged = slider.progressValue;
        // A tenth of the track lowers the volume by 0.1, compared to three decimal places. The
        // settings take the slider's value exactly.
        Assert.Equal(volume - 0.1f, dragged, 3);
        Assert.Equal(dragged, Singleton.settings.SoundVolume);

        // Restarting on the same folder shows that the volume was written to the save and not only
        // held in memory.
        TestGame.Start(folder);
        Assert.Equal(dragged, Singleton.settings.SoundVolume, 3);
    }

    [Fact]
    public void AKnownPromoCodePaysOnceAndAnUnknownOrEmptyOneIsRefused()
    {
        TestGame.StartPastTutorial();
        var stats = Singleton.playerInfo.stats;
        MGMCode code = Singleton.data.mgmCodes.codes[0];
        int soft = stats.softCurrency, hard = stats.hardCurrency, rp = stats.rp;
        Singleton.nui.ShowPausePopup();
        Click(Window<PausePopup>(), "Settings/PromoCodeButton");
        MGMCodePopup popup = Window<MGMCodePopup>();
        Assert.NotNull(popup);

        System.Func<string, string> enter = text =>
        {
            popup.GetComponentInChildren<UIInput>().Type(text);
            Click(popup, "PopupButton(Clone)");
            InfoPopup info = Window<InfoPopup>();
            string shown = string.Join(" ", Labels(info));
            info.Close();
            return shown;
        };

        // The lowered id is accepted, so the code matches without regard to case.
        Assert.Contains("CONGRATULATIONS!", enter(code.id.ToLower()));
        Assert.Equal(soft + code.sc, stats.softCurrency);
        Assert.Equal(hard + code.hc, stats.hardCurrency);
        Assert.Equal(rp + code.rp, stats.rp);

        // The same code entered again is refused once it has paid, as are an unknown and an empty
        // one, and the balances below stay at a single payment.
        Assert.Contains("THE CODE IS WRONG!", enter(code.id));
        Assert.Contains("THE CODE IS WRONG!", enter("NOSUCHCODE"));
        Assert.Contains("THE CODE IS WRONG!", enter(string.Empty));
        Assert.Equal(soft + code.sc, stats.softCurrency);
        Assert.Equal(hard + code.hc, stats.hardCurrency);
        Assert.Equal(rp + code.rp, stats.rp);
    }
}

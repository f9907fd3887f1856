/*
 * Drives weapon upgrades the way a player would, by tapping the home screen, a tree node plate and
 * the screen's price buttons, then checks the result in the player's saved stats, the upgrade save
 * and the weapon's power. The helpers find plates and upgrade records anew on each call, so every
 * check reads current state. The save folder returned at start lets a test restart the game on the
 * same save to check what persists. Covered cases are a timed purchase, a hard-currency purchase,
 * finishing a running upgrade, refusing a second upgrade, and breakthrough chance.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>
/// Upgrade trees, reached as a player does: home's weapon plate "UPGRADE", a node tapped, its price button tapped.
/// The hornet's tree (Upgrades_Weapons): dmg1 800 SC or 8 HC, 300 s, instant 4 HC, power +2; bt1 a breakthrough
/// after dmg1, 1600 SC, chance 40% to 90% with up to 50 RP.
/// </summary>
public class UpgradeTests
{
    const string Weapon = "smg_hornet";

    static UpgradeScreen OpenWeaponTree()
    {
        // The button is found by its hierarchy path under the home screen, so renaming any object
        // on that path breaks every test here.
        Tap(Window<HomeScreen>().transform.Find("Right/Objects/WeaponShopItemPlate/button1"));
        return Window<UpgradeScreen>();
    }

    static UpgradeTreeNodePlate Plate(UpgradeScreen screen, string nodeId)
    {
        // First throws if no plate has this node id, so a wrong id fails at the lookup rather than
        // in a later assert.
        return screen.GetComponentsInChildren<UpgradeTreeNodePlate>().First(p => p.node.nodeId == nodeId);
    }

    static UpgradesSave.Upgrade Upgrade(string nodeId)
    {
        // Reads the upgrade save rather than the UI, and a node that was never started gives null.
        return Singleton.playerInfo.upgrades.GetUpgrade(Weapon, Singleton.data.upgradeTrees["tree_smg_hornet"].GetNode(nodeId));
    }

    static int Power { get { return Singleton.data.weapons[Weapon].power; } }

    static StatsSave.Controller Stats { get { return Singleton.playerInfo.stats; } }

    [Fact]
    public void ATimedUpgradeIsKeptByANewRunWhileItsTimeRunsThenCompletesAndIsSaved()
    {
        // The returned folder is passed to Start(folder) later to reload this same save as a new
        // run.
        string folder = TestGame.StartPastTutorial();
        int soft = Stats.softCurrency, power = Power;
        UpgradeScreen screen = OpenWeaponTree();
        Tap(Plate(screen, "dmg1"));
        Tap(screen.button1);
        Engine.Frames(60);

        Assert.Equal(soft - 800, Stats.softCurrency);
        Assert.Equal(UpgradeTreeNodePlate.State.Upgrading, Plate(screen, "dmg1").state);
        Assert.True(Upgrade("dmg1").IsUpgrading());

        // After the restart the upgrade is still running and power is unchanged, so the timer
        // survives a reload but its effect waits for completion.
        TestGame.Start(folder);
        Engine.Frames(60);
        Assert.True(Upgrade("dmg1").IsUpgrading());
        Assert.Equal(power, Power);

        // The time passes: the save's finish time is moved to now, as a person would edit it.
        string file = Path.Combine(folder, "UpgradesSave.xml");
        XDocument save = XDocument.Load(file);
        // Single() throws unless the save has exactly one finishTime, so this relies on dmg1 being
        // the only upgrade saved; UtcNow ticks make it due at the next load.
        save.Descendants("finishTime").Single().Value = DateTime.UtcNow.Ticks.ToString();
        save.Save(file);
        TestGame.Start(folder);
        Engine.Frames(40);

        Assert.True(Upgrade("dmg1").completed);
        Assert.Equal(power + 2, Power);
        // Completion on load is also written back, so the file now holds "true".
        Assert.Equal("true", XDocument.Load(file).Descendants("completed").Single().Value);
    }

    [Fact]
    public void AHardCurrencyPriceCompletesTheUpgradeAtOnce()
    {
        TestGame.StartPastTutorial();
        int soft = Stats.softCurrency, hard = Stats.hardCurrency, power = Power;
        UpgradeScreen screen = OpenWeaponTree();
        Tap(Plate(screen, "dmg1"));
        // Per the tree described above, button2 pays the 8 HC price, so soft currency must not
        // change.
        Tap(screen.button2);

        Assert.Equal(hard - 8, Stats.hardCurrency);
        Assert.Equal(soft, Stats.softCurrency);
        Assert.True(Upgrade("dmg1").completed);
        Assert.Equal(power + 2, Power);
    }

    [Fact]
    public void HardCurrencyCompletesARunningUpgradeNow()
    {
        TestGame.StartPastTutorial();
        int hard = Stats.hardCurrency, power = Power;
        UpgradeScreen screen = OpenWeaponTree();
        Tap(Plate(screen, "dmg1"));
        Tap(screen.button1);
        Assert.True(Upgrade("dmg1").IsUpgrading());

        // On a running node button2 becomes the instant finish, priced at 4 HC.
        Tap(screen.button2);

        Assert.Equal(hard - 4, Stats.hardCurrency);
        Assert.True(Upgrade("dmg1").completed);
        Assert.Equal(power + 2, Power);
    }

    [Fact]
    public void ASecondUpgradeOfTheSameItemIsRefusedWhileOneRuns()
    {
        TestGame.StartPastTutorial();
        UpgradeScreen screen = OpenWeaponTree();
        Tap(Plate(screen, "dmg1"));
        Tap(screen.button1);
        // Taken after the dmg1 purchase, so any later change could only come from the acc1
        // attempt.
        int soft = Stats.softCurrency;

        Tap(Plate(screen, "acc1"));
        Tap(screen.button1);

        Assert.NotNull(Window<InfoPopup>());
        Assert.Equal(soft, Stats.softCurrency);
        Assert.Null(Upgrade("acc1"));
        Assert.True(Upgrade("dmg1").IsUpgrading());
    }

    // The same roll (seed 5 gives 52.6) fails at the least chance and succeeds with every RP spent.
    [Fact]
    public void ABreakthroughsChanceGrowsWithTheRPSpentAndItsPriceIsSpentOnAFailureToo()
    {
        // The save is built by hand: tutorial finished, 5000 SC and 100 RP earned, then saved and
        // reloaded so the screen starts from it.
        string folder = TestGame.Start();
        Singleton.tutorial.SetState(Tutorial.FinalStateName);
        Stats.EarnMoney("soft", 5000, "Test", "Test", "Test");
        Stats.EarnRP(100, "Test", "Test");
        // Past the side tutorial whose first attempt always succeeds.
        Stats.CompleteSideTutorial(Events.GameFeature.BreakthroughPopup);
        Singleton.playerInfo.Save();
        TestGame.Start(folder);
        UpgradeScreen screen = OpenWeaponTree();
        Tap(Plate(screen, "dmg1"));
        // bt1 comes after dmg1, so dmg1 is completed first with hard currency.
        Tap(screen.button2);
        Engine.Frames(90);
        int soft = Stats.softCurrency, rp = Stats.rp;

        Tap(Plate(screen, "bt1"));
        Tap(screen.button1);
        // Reseeded right before each attempt so both attempts get the same roll.
        UnityEngine.Random.seed = 5;
        Tap(Window<ChanceUpgradePopup>().transform.Find("AttemptButton"));
        Engine.Frames(120);

        Assert.Equal(soft - 1600, Stats.softCurrency);
        // At the lowest chance no RP is spent, and the failed node goes back to Available for
        // another try.
        Assert.Equal(rp, Stats.rp);
        Assert.False(Upgrade("bt1").completed);
        Assert.Equal(UpgradeTreeNodePlate.State.Available, Plate(screen, "bt1").state);

        Tap(Plate(screen, "bt1"));
        Tap(screen.button1);
        ChanceUpgradePopup popup = Window<ChanceUpgradePopup>();
        // Forcing full progress spends 50 RP, the most the tree allows, so the chance rises to
        // 90%.
        popup.SetProgressForce(1f);
        UnityEngine.Random.seed = 5;
        Tap(popup.transform.Find("AttemptButton"));

        Assert.Equal(soft - 3200, Stats.softCurrency);
        Assert.Equal(rp - 50, Stats.rp);
        Assert.True(Upgrade("bt1").completed);
        // Both attempts are counted, and each cost 1600 SC, 3200 in all.
        Assert.Equal(2, Upgrade("bt1").numAttempts);
    }
}

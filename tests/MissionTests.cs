using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>
/// A mission's level is a scene, which is not written: each test chooses the mission on the missions
/// screen, then builds what its level would hold (TestLevel: story1's two stages, a task each) and
/// runs frames. Hits reach the characters as the weapons deliver them, through OnDamage.
/// </summary>
public class MissionTests
{
    static Player player { get { return Scene.Player; } }

    // A player past the tutorial (prepared by before) taps the mission's Play, and its level starts.
    static string Play(string missionId, Action before = null)
    {
        string save = TestGame.StartPastTutorial();
        before?.Invoke();
        Singleton.nui.OpenMissionsScreen();
        Engine.Frame();
        Tap("MissionsScreen(Clone)/Missions/" + missionId + "/Play");
        Engine.Frames(2);
        if (Application.loadedLevelName == Loader.HomeLevel)
            return save;

        TestLevel.Build(2);
        Engine.Frames(2);
        return save;
    }

    // The intro is over: the player sits in the start cover and the HUD shows it.
    static void InCover()
    {
        Run(() => player.IsCoveredIn());
        Engine.Frame();
    }

    static void Run(Func<bool> until)
    {
        for (int i = 0; i < 30 * 60 && !until(); i++)
            Engine.Frame();
        Assert.True(until());
    }

    static void Tap(string path)
    {
        GameObject.Find("Singleton/UI/" + path).SendMessage("OnClick");
        Engine.Frame();
    }

    static HitInfo Shot(float damage, Character from, Character to)
    {
        return new HitInfo(damage, DamageInfo.Type.Bullet, WeaponData.AmmoType.Jacketed, from, Vector3.forward, 0, 0, 0, 1,
            to.transform.position, to.gameObject, 0, 0.09f);
    }

    static int[] Earned()
    {
        var stats = Singleton.playerInfo.stats;
        return new[] { stats.xp, stats.softCurrency, stats.rp };
    }

    [Fact]
    public void StoryMissionRunsFromItsChoiceToItsRewardPaidAndSaved()
    {
        float energy = 0;
        int[] before = null;
        MissionData started = null;
        string save = Play("story1", () =>
        {
            energy = Singleton.playerInfo.stats.energy;
            before = Earned();
            Singleton.events.onMissionStarted += m => started = m;
        });
        var story1 = Singleton.data.missions["story1"];
        Assert.Equal(story1.scene, Application.loadedLevelName);
        Assert.Equal(energy - story1.energy, Singleton.playerInfo.stats.energy, 2);
        Assert.Same(story1, started);

        // The level has a task a stage: the hive spawns the waves of both, the razor among them.
        var spawned = new List<string>();
        Run(() =>
        {
            foreach (var enemy in Scene.Enemies)
            {
                spawned.Add(enemy.data.id);
                enemy.OnDamage(Shot(10000, player, enemy));
            }
            return Window<MissionResultPopup>();
        });
        var waves = Scene.Mission.waves.SelectMany(w => w.SpawnWhom()).SelectMany(p => Enumerable.Repeat(p.Key, p.Value));
        Assert.Equal(waves.OrderBy(id => id), spawned.OrderBy(id => id));
        Assert.Contains("razor1", spawned);
        Assert.Equal("COMPLETE", Window<MissionResultPopup>().label2.text);
        int[] paid = { before[0] + 150, before[1] + 600, before[2] + 10 };
        Assert.Equal(paid, Earned());

        // The summary counts its rows up to their scores (the XP gained last) and brings its rewards
        // on; OK leads home.
        Run(() => Window<MissionFinalPopup>());
        var block = GameObject.Find("Singleton/UI/MissionFinalPopup(Clone)/All/StatsBlock");
        Func<List<string>> rows = () => block.GetComponentsInChildren<UILabel>().Select(l => l.text).ToList();
        Run(() => rows().Last() == "150");
        string total = rows()[rows().IndexOf("TOTAL SCORE") + 1];
        var reward = GameObject.Find("Singleton/UI/MissionFinalPopup(Clone)/All/RewardsBlock/Reward1Label").GetComponent<UILabel>();
        Run(() => reward.text == UIUtil.FormatScCurrencyString(600));
        Tap("MissionFinalPopup(Clone)/All/OkButton");
        Run(() => Application.loadedLevelName == Loader.HomeLevel);
        TestGame.Start(save);
        Assert.Equal(paid, Earned());
        Assert.Equal(total, Singleton.playerInfo.statistics.globalStatistics.totalScore.ToString());
        Assert.True(Singleton.playerInfo.missions.IsMissionCompleted("story1"));
    }

    // MissionReward pays a failure a third of the tier's cheapest training soft
    // currency reward (training1: 300), and no XP nor research points. The player who does not
    // fight back falls to the enemies' shots; a first wave of five seconds runs out of time.
    [Theory]
    [InlineData(Mission.ExitReason.FailurePlayerKilled)]
    [InlineData(Mission.ExitReason.FailureOutOfTime)]
    public void FailedMissionPaysOnlyTheConsolation(Mission.ExitReason reason)
    {
        int[] before = null;
        Play("story1", () =>
        {
            before = Earned();
            if (reason == Mission.ExitReason.FailureOutOfTime)
                Singleton.data.waves["story1-1-1"].timeLimit = 5;
        });

        Run(() => Window<MissionResultPopup>());

        Assert.Equal(reason, Singleton.game.lastMissionResult);
        if (reason == Mission.ExitReason.FailurePlayerKilled)
            Assert.IsType<Bot>(player.lastDamageInfo.source);
        Assert.Equal("FAILED", Window<MissionResultPopup>().label2.text);
        Assert.Equal(new[] { before[0], before[1] + 100, before[2] }, Earned());
        Assert.False(Singleton.playerInfo.missions.IsMissionCompleted("story1"));
    }

    [Fact]
    public void ReviveBringsTheFallenPlayerBack()
    {
        Play("story1", () => Singleton.playerInfo.consumables.SetConsumableCount("revive", 1));
        InCover();

        player.OnDamage(Shot(10000, null, player));
        Engine.Frame();
        Assert.False(player.IsAlive());
        Run(() => player.IsAlive());

        Assert.Equal(player.healthTotal, player.health);
        Assert.Equal(0, Singleton.playerInfo.consumables.GetConsumableCount("revive"));
        Assert.False(Scene.Mission.IsFinished());
    }

    [Fact]
    public void MedkitHealsOverTime()
    {
        Play("story1");
        InCover();
        int medkits = Singleton.playerInfo.consumables.GetConsumableCount("medkit");
        player.OnDamage(Shot(100, null, player));
        float hurt = player.health;
        Engine.Frame();

        // The enemies fall as they come, so that only the medkit changes the player's health.
        Action frames = () => { foreach (var e in Scene.Enemies) e.OnDamage(Shot(10000, player, e)); Engine.Frame(); };
        Tap("HudScreen(Clone)/Buttons/Repair");
        for (int i = 0; i < 45; i++) frames();
        Assert.InRange(player.health, hurt + 1, hurt + 59);
        for (int i = 0; i < 60; i++) frames();
        Assert.Equal(hurt + 60, player.health, 1);
        Assert.Equal(medkits - 1, Singleton.playerInfo.consumables.GetConsumableCount("medkit"));
    }

    [Fact]
    public void DroneConsumableBringsDronesThatShootTheEnemies()
    {
        Play("story1", () => Singleton.playerInfo.consumables.SetConsumableCount("drone", 1));
        InCover();
        Run(() => Scene.Enemies.Count > 0);

        Tap("HudScreen(Clone)/Buttons/Drone");
        Run(() => Scene.Enemies.Any(e => e.lastDamageInfo != null && e.lastDamageInfo.source is Drone));
        Assert.Equal(2, Scene.Friends.OfType<Drone>().Count());
        Assert.Equal(0, Singleton.playerInfo.consumables.GetConsumableCount("drone"));
    }

    // The white suit's defense field node gives a field of 200 hit points.
    [Fact]
    public void DefenseFieldHoldsDamageOffInCover()
    {
        Play("story1", () =>
        {
            var field = Singleton.data.upgradeTrees["costume1_tree"].GetAllNodes().First(n => n.nodeId == "field1");
            Singleton.playerInfo.upgrades.InitUpgrade("suit_white", field, false).Complete();
            Singleton.playerInfo.upgrades.Update(true);
            Singleton.playerInfo.costumes.GetEquippedCostumeData().RefreshUpgrades();
        });
        InCover();

        Tap("HudScreen(Clone)/Buttons/Ability");
        Assert.True(player.IsDefenseFieldActive());
        float health = player.health;
        player.OnDamage(Shot(150, null, player));
        Assert.Equal(health, player.health);
        player.OnDamage(Shot(100, null, player));
        Assert.Equal(health - 50, player.health);
    }

    // The black suit's hostile response node, used from the HUD's ability button: for six seconds the
    // player's shots do a quarter more damage to the enemies.
    [Fact]
    public void HostileResponseBoostsTheDamageUntilItsDurationEnds()
    {
        Play("story1", () =>
        {
            var costumes = Singleton.playerInfo.costumes;
            costumes.AddCostume("suit_black");
            costumes.EquipCostume("suit_black");
            var response = Singleton.data.upgradeTrees["costume2_tree"].GetAllNodes().First(n => n.nodeId == "response1");
            Singleton.playerInfo.upgrades.InitUpgrade("suit_black", response, false).Complete();
            Singleton.playerInfo.upgrades.Update(true);
            costumes.GetEquippedCostumeData().RefreshUpgrades();
        });
        InCover();

        // The HUD's ability button is the equipped suit's own.
        Tap("HudScreen(Clone)/Buttons/Ability");
        float start = Time.time;
        Assert.Equal(125f, player.ModifyDamageToEnemies(100f), 3);
        Run(() => !player.IsHostileResponseActive());
        Assert.Equal(6f, Time.time - start, 1);
        Assert.Equal(100f, player.ModifyDamageToEnemies(100f));
    }

    [Fact]
    public void ScanSlowsTimeAndMarksTheEnemies()
    {
        Play("story1");
        InCover();
        Run(() => Scene.Enemies.Count >= 2);
        var enemies = Scene.Enemies;

        Tap("HudScreen(Clone)/Buttons/Scan");
        Run(() => enemies.All(e => e.IsScanned()));
        Assert.Equal(0.3f, Time.timeScale, 2);
        Run(() => Time.timeScale == 1f);
    }

    [Fact]
    public void NotEnoughEnergyKeepsTheMissionFromStarting()
    {
        Play("story1", () => Singleton.playerInfo.stats.energy = 1);

        Assert.NotNull(Window<NotEnoughEnergyPopup>());
        Assert.Equal(Loader.HomeLevel, Application.loadedLevelName);
        Assert.Equal(1f, Singleton.playerInfo.stats.energy, 2);
        Assert.Null(Singleton.game.lastMission);
    }
}

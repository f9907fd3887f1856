using UnityEngine;
using Xunit;

public class SaveTests
{
    [Fact]
    public void CurrencyIsEarnedAndSpentAndASpendPastTheBalanceIsRefused()
    {
        TestGame.Start();
        var stats = Singleton.playerInfo.stats;
        int soft = stats.softCurrency;
        stats.EarnMoney("soft", 100, "test", "test");
        Assert.True(stats.SpendMoney("soft", 30, "item", "test"));
        Assert.Equal(soft + 70, stats.softCurrency);
        Assert.False(stats.SpendMoney("hard", stats.hardCurrency + 1, "item", "test"));
        Assert.True(stats.SpendMoney("rp", stats.rp, "item", "test"));
        Assert.Equal(0, stats.rp);
    }

    [Fact]
    public void ANewPlayerStartsWithCommonsValuesAndProgressSurvivesARestart()
    {
        string folder = TestGame.Start();
        var common = Singleton.data.common;
        var info = Singleton.playerInfo;
        Assert.Equal(common.startHard, info.stats.hardCurrency);
        Assert.Equal(common.startWeapon, info.weapons.GetEquippedWeapon());
        info.stats.EarnMoney("hard", 7, "test", "test");
        info.weapons.AddWeapon("shotgun_mauler");
        info.weapons.EquipWeapon("shotgun_mauler");
        Engine.Frame();

        TestGame.Start(folder);
        info = Singleton.playerInfo;
        Assert.Equal(common.startHard + 7, info.stats.hardCurrency);
        Assert.Equal("shotgun_mauler", info.weapons.GetEquippedWeapon());
    }

    [Fact]
    public void CheckPersistenceGivesBackTheStartWeapon()
    {
        TestGame.Start();
        var weapons = Singleton.playerInfo.weapons;
        weapons.save.weapons.Clear();
        weapons.save.equippedWeapon = "no_such_weapon";
        weapons.CheckPersistence();
        Assert.True(weapons.HasWeapon(Singleton.data.common.startWeapon));
        Assert.Equal(Singleton.data.common.startWeapon, weapons.GetEquippedWeapon());
    }

    [Fact]
    public void EnergyGrowsPerMinuteUpToTheMaximum()
    {
        TestGame.StartPastTutorial();
        var stats = Singleton.playerInfo.stats;
        stats.energy = 0f;
        // Ten minutes ago, as if the game had been closed since.
        stats.save.lastEnergyUpdateTime -= System.TimeSpan.FromMinutes(10).Ticks;
        Engine.Frames(70);
        Assert.Equal(10 * stats.energyIncreasePerMin, stats.energy, 2);
        stats.save.lastEnergyUpdateTime -= System.TimeSpan.FromDays(1).Ticks;
        Engine.Frames(70);
        Assert.Equal(stats.maxEnergy, stats.energy);
    }

    // Rewrites the streak's file as it would stand after a last visit `lastSeen` days ago, rewarded `lastRewarded` days ago.
    static void LastVisit(int days, int lastSeen, int lastRewarded)
    {
        var now = ServerTime.GetCurrentLocalTime();
        StorageManager.WriteXml("dailybonusdata.dat", new DailyBonus.DailyBonusData
        {
            ConsequtiveDays = days,
            LastSavedLocalTime = now.AddDays(-lastSeen),
            LastRewardedLocalTime = now.Date.AddDays(-lastRewarded)
        });
    }

    [Fact]
    public void TheDailyStreakMovesOnANewDayAndRestartsAfterAMissedOne()
    {
        string folder = TestGame.StartPastTutorial();
        LastVisit(3, 1, 1);
        TestGame.Start(folder);
        Engine.Frames(160);
        Assert.Equal(4, DailyBonus.GetTotalConsecutiveDays());

        LastVisit(3, 1, 3);
        TestGame.Start(folder);
        Engine.Frames(160);
        Assert.Equal(1, DailyBonus.GetTotalConsecutiveDays());
    }
}

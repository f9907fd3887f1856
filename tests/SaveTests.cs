/*
 * Checks the player's stats and weapons across restarts on one save folder: earning and spending
 * currency, starting values, an emptied weapon list, energy growth over time and the daily streak.
 * Some tests rewrite a save file between two starts, through EditSave or LastVisit, to set a past
 * timestamp that one run could not reach.
 */
using System;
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
        // 100 earned and then 30 spent leaves the balance 70 above where it began.
        Assert.True(stats.SpendMoney("soft", 30, "item", "test"));
        Assert.Equal(soft + 70, stats.softCurrency);
        // A spend one above the balance returns false. Spending exactly the balance, as with rp
        // below, succeeds and leaves zero.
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

    // Edits a part of the saved progress in its file between two runs, as a person would.
    static void EditSave<T>(Action<T> edit)
    {
        // The file is named after the save type, so WeaponsSave reads and writes WeaponsSave.xml.
        // The edit works on the deserialized object, which is then written back whole.
        string file = typeof(T).Name + ".xml";
        var save = (T)StorageManager.ReadXml(file, typeof(T));
        edit(save);
        StorageManager.WriteXml(file, save);
    }

    [Fact]
    public void CheckPersistenceGivesBackTheStartWeapon()
    {
        string folder = TestGame.Start();
        // With no weapons and an unknown equipped weapon, the next start must give back the start
        // weapon and equip it.
        EditSave<WeaponsSave>(save => { save.weapons.Clear(); save.equippedWeapon = "no_such_weapon"; });
        TestGame.Start(folder);
        var weapons = Singleton.playerInfo.weapons;
        Assert.True(weapons.HasWeapon(Singleton.data.common.startWeapon));
        Assert.Equal(Singleton.data.common.startWeapon, weapons.GetEquippedWeapon());
    }

    [Fact]
    public void EnergyGrowsPerMinuteUpToTheMaximum()
    {
        string folder = TestGame.StartPastTutorial();
        // Empty ten minutes ago, as if the game had been closed since.
        EditSave<StatsSave>(save => { save.energy = 0f; save.lastEnergyUpdateTime = DateTime.UtcNow.AddMinutes(-10).Ticks; });
        TestGame.Start(folder);
        var stats = Singleton.playerInfo.stats;
        Engine.Frames(70);
        // Ten minutes at the per-minute rate starting from zero; for example, a rate of 1 gives
        // 10. The comparison uses two decimal places.
        Assert.Equal(10 * stats.energyIncreasePerMin, stats.energy, 2);
        // With a day gone, the energy must stop at maxEnergy rather than grow past it.
        EditSave<StatsSave>(save => save.lastEnergyUpdateTime = DateTime.UtcNow.AddDays(-1).Ticks);
        TestGame.Start(folder);
        Engine.Frames(70);
        Assert.Equal(stats.maxEnergy, Singleton.playerInfo.stats.energy);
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
        // Seen and rewarded yesterday, a streak of 3 moves on to 4.
        LastVisit(3, 1, 1);
        TestGame.Start(folder);
        Engine.Frames(160);
        Assert.Equal(4, DailyBonus.GetTotalConsecutiveDays());

        // Rewarded three days ago means a day was missed, so the streak starts again at 1.
        LastVisit(3, 1, 3);
        TestGame.Start(folder);
        Engine.Frames(160);
        Assert.Equal(1, DailyBonus.GetTotalConsecutiveDays());
    }
}

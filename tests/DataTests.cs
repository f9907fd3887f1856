/*
 * Tests that the game's data tables load and are read correctly: every shipped file loads with no
 * warning and fills its tables, ConfigsToData builds each row's id as the table's options line
 * says, missions are found by class and tier, a box picks its items in proportion to their
 * weights, and looked-up text keys show English. Table and Append write a temporary table file
 * into Resources' Converted folder, load it through ConfigsToData.Load and delete it in a finally
 * block. The tests start the game through TestGame first, which fills Singleton.data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DataTests
{
    [Fact]
    public void TheGameLoadsEveryShippedFileWithItsRowsAndNoWarning()
    {
        // The first start gets the player past the tutorial; only the second start, on the folder
        // it left, is watched for log messages.
        string folder = TestGame.StartPastTutorial();
        var problems = new List<string>();
        // Any message whose type is not LogType.Log counts as a problem, such as a warning or an
        // error. The handler is removed in the finally block, so a start that throws does not
        // leave it attached for later tests.
        Application.LogCallback grab = (text, trace, type) => { if (type != LogType.Log) problems.Add(text); };
        Application.logMessageReceived += grab;
        try { TestGame.Start(folder); }
        finally { Application.logMessageReceived -= grab; }
        Assert.Empty(problems);

        var data = Singleton.data;
        Assert.Contains(data.common.startWeapon, data.weapons.Keys);
        Assert.Contains(data.weapons.Values, w => w is LauncherData);
        Assert.Contains(data.common.startCostume, data.costumes.Keys);
        // Each of these tables must hold at least one row after a full load.
        foreach (var table in new System.Collections.ICollection[] {
            data.colors, data.intensity, data.enemiesOptions, data.enemies, data.missionOptions, data.missions, data.waves,
            data.boxes, data.bosses, data.bossDialogs, data.ftbPacks, data.achievements, data.loadingTips, data.covers,
            data.dlcPacks, data.breakthroughText, data.dailyDiscounts, data.customModifiers, data.upgradeTrees, data.consumables })
            Assert.NotEmpty(table);
        Assert.True(data.maxLevel > 1);
        Assert.NotEmpty(data.mgmCodes.codes);
        Assert.NotEmpty(Singleton.shopData.shopConfig.items);
    }

    static Dictionary<string, LevelData> Table(string options, string header, params string[] rows)
    {
        return Append(null, options, header, rows);
    }

    // Writes a table where ConfigsToData reads them and loads it, appending to the given rows when there are any.
    static Dictionary<string, LevelData> Append(Dictionary<string, LevelData> into, string options, string header, params string[] rows)
    {
        // A fresh GUID in "N" format gives each table file its own name, so tests cannot load each
        // other's files.
        string name = "Test" + Guid.NewGuid().ToString("N");
        string file = Path.Combine(Resources.Root, "Converted", name + ".yaml.txt");
        File.WriteAllLines(file, new[] { options, header }.Concat(rows));
        try
        {
            var result = into;
            // The flag is true only when rows are passed in. The result goes back through ref, so
            // a null start still returns the table that was loaded.
            ConfigsToData.Load(ref result, name, into != null);
            return result;
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void ConfigsToDataMakesIdsAsItsOptionsSay()
    {
        TestGame.Start();
        var auto = Table("[id=auto!]", "[level, nextLevelXP]", "[5, 100]", "[6, 200]");
        // With "auto" the ids count rows from "0". The appended row below gets "2", so numbering
        // goes on from the rows already in the table.
        Assert.Equal(new[] { "0", "1" }, auto.Keys);
        Assert.Equal(200, auto["1"].nextLevelXP);

        auto = Append(auto, "[id=auto!]", "[level, nextLevelXP]", "[7, 300]");
        Assert.Equal(new[] { "0", "1", "2" }, auto.Keys);

        var joined = Table("[id=level+rewardSoft!]", "[level, rewardSoft]", "[5, 2]", "[6, 0]");
        // The ids join the two cells with nothing between them, so 5 and 2 give "52", and 6 and 0
        // give "60".
        Assert.Equal(new[] { "52", "60" }, joined.Keys);

        var dashed = Table("['id=level-rewardSoft, drop-zeroes-in-sub-id!']", "[level, rewardSoft]", "[5, 2]", "[6, 0]");
        // A dash joins the cells here, and a zero second part is dropped: 5 and 2 give "5-2", and
        // 6 and 0 give "6".
        Assert.Equal(new[] { "5-2", "6" }, dashed.Keys);

        // With no id option the first cell is the key. The '#' column is not read, so rewardHard
        // stays 0 even though the row says 9.
        var firstCell = Table("[!]", "[level, #rewardHard, rewardSoft]", "[5, 9, 'a, b']", "[6, 9, 3]");
        Assert.Equal(new[] { "5", "6" }, firstCell.Keys);
        Assert.Equal(0, firstCell["6"].rewardHard);
        Assert.Equal(3, firstCell["6"].rewardSoft);
    }

    [Fact]
    public void MissionsAreFoundByClassAndTier()
    {
        TestGame.Start();
        var data = Singleton.data;
        Assert.All(data.MissionsOfClass("story"), m => Assert.True(m.IsStory()));
        var tierOne = data.MissionsOfClassTier("story", 1).ToList();
        Assert.NotEmpty(tierOne);
        Assert.All(tierOne, m => Assert.Equal(1, m.tier));
        // The top tier holds fewer story missions than all the tiers together.
        Assert.True(data.MissionsOfClassTier("story", data.tierMax).Count() < data.MissionsOfClass("story").Count());
    }

    [Fact]
    public void ABoxPicksItsItemsByWeight()
    {
        TestGame.Start();
        UnityEngine.Random.seed = 7;
        var inBox = BoxData.AllInBox("box_hc").ToList();
        float total = inBox.Sum(b => b.weight);
        // With the seed fixed, each item's share of 4000 picks must be within 0.03 of its weight
        // over the total. For example, weight 2 of a total of 10 must give between 0.17 and 0.23.
        // An item that is never picked counts as 0.
        var picks = Enumerable.Range(0, 4000).Select(i => BoxData.GetFromBox("box_hc")).GroupBy(b => b).ToDictionary(g => g.Key, g => g.Count());
        foreach (var box in inBox)
            Assert.InRange(picks.TryGetValue(box, out int n) ? n / 4000f : 0f, box.weight / total - 0.03f, box.weight / total + 0.03f);
    }

    // The texts that the settings' pages and the mystery box show are looked up by key; each has English text.
    [Fact]
    public void TheSettingsPagesAndTheMysteryBoxShowEnglishTextForTheirKeys()
    {
        TestGame.StartPastTutorial();
        Singleton.nui.ShowPausePopup();
        Engine.Frame();
        var labels = TestGame.Window<PausePopup>().GetComponentsInChildren<UILabel>(true);
        // A label that still starts with "IDS_" shows a raw key, not looked-up text.
        Assert.DoesNotContain(labels, l => l.text != null && l.text.StartsWith("IDS_"));
        Assert.All(Singleton.data.boxes.Values, box => Assert.False(box.GetItemName().StartsWith(box.item)));
    }
}

/*
 * Represents one weighted prize row of a mystery box. AllInBox filters the global box table to one
 * box's rows whose prize the player can still get, and sorts them by order. GetFromBox draws one
 * of those rows by weight, and GetById looks one up. Give applies a numeric prize to the player's
 * stats or hands over a shop item amount times, then logs the prize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BoxData : BaseData
{

    public string box;
    public string item;
    public string valuable;
    public int amount = 1;
    public float weight;
    public float order;

    /// <summary>
    /// These ids are credited straight to player stats by Give instead of being given as shop
    /// items, and AllInBox skips the weapon-ownership check for them.
    /// </summary>
    public static HashSet<string> numerics = new HashSet<string> { "xp", "sc", "hc", "rp" };

    public bool IsValuable()
    {
        return valuable != string.Empty;
    }

    public static void PostCheckAll(IEnumerable<BoxData> data)
    {
        var wrongItems = data
            .Where(b => !b.IsValuable())
            .Where(b => !Singleton.shopData.shopConfig.items.Any(i => i.id == b.item) && !numerics.Contains(b.item))
            .ToList();
        var wrongValuables = data
            .Where(b => b.IsValuable())
            .SelectMany(b => Util.HumanListToList(b.item))
            .Where(item => !Singleton.shopData.shopConfig.items.Any(i => i.id == item))
            .ToList();
    }

    public static IEnumerable<BoxData> AllInBox(string box)
    {
        // GetItem returns empty once every id in a valuable row's list is owned, which drops that
        // row here.
        return Singleton.data.boxes.Values
            .Where(b => b.GetItem() != string.Empty)
            .Where(b => numerics.Contains(b.item) || !Singleton.playerInfo.weapons.HasWeapon(Singleton.shopData.GetShopWeaponWeapon(b.GetItem())))
            .Where(b => b.box == box)
            .OrderBy(b => b.order);
    }

    public static BoxData GetFromBox(string box)
    {
        return Util.RandomByWeights(AllInBox(box).ToDictionary(b => b, b => b.weight));
    }

    public static BoxData GetById(string box, string id)
    {
        // ToDictionary throws if two available rows share an id, and the indexer throws when id is
        // not among the available rows.
        return AllInBox(box).ToDictionary(b => b.id, b => b)[id];
    }

    public string GetItem()
    {
        if (!IsValuable())
        {
            return item;
        }

        // If three ids are listed and the player owns the first, this returns the second. If all
        // three are owned, it returns the empty string.
        return Util.HumanListToList(item).FirstOrDefault(i => !Singleton.playerInfo.weapons.HasWeapon(Singleton.shopData.GetShopWeaponWeapon(i))) ?? string.Empty;
    }

    public string GetItemName()
    {
        var name = IsValuable()
            ? (Singleton.shopData.GetShopItem(GetItem()) as CommonShopItem).name
            : Zenmetor.Localization.Strings.GetString(item);
        // An amount of 3 appends " x3", and an amount of 1 appends nothing.
        return name + (amount > 1 ? " x" + amount : string.Empty);
    }

    /// <summary>
    /// Gives the row's prize once and logs it.
    /// </summary>
    public void Give()
    {
        string itemId = string.Empty;
        if (numerics.Contains (item)) {
            // For example, xp with amount 50 is logged as xp_50.
            itemId = item + "_" + amount;

            StatsSave.Controller stats = Singleton.playerInfo.stats;
            switch (item) {
            case "xp":
                stats.xp += amount;
                break;
            case "sc":
                stats.EarnMoney ("soft", amount, "MysteryBox", "Reward", "CREDIT_IN_GAME_AWARD");
                break;
            case "hc":
                stats.EarnMoney ("hard", amount, "MysteryBox", "Reward", "CREDIT_IN_GAME_AWARD");
                break;
            case "rp":
                stats.EarnRP (amount, "MysteryBox", "Reward");
                break;
            default:
                break;
            }
        } else {
            // The id is resolved through GetItem, so a valuable row gives its first unowned entry,
            // amount times.
            CommonShopItem shopItem = Singleton.shopData.GetShopItem(GetItem()) as CommonShopItem;
            itemId = shopItem.nameId;
            for (int i = 0; i < amount; ++i) {
                shopItem.Give ();
            }
        }
        GameAnalytics.LogMysteryBoxContent(box, string.Empty, itemId);
    }

}

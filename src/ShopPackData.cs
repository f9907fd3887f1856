/*
 * Describes one entry of a shop pack and grants what it holds. Rows in Singleton.data.ftbPacks
 * share a pack id, and GetPackById gathers every row for one id. GivePackItem adds xp directly,
 * sends currency and RP through the player's stats, and otherwise looks up a shop item and gives
 * it amount times. GetAllCommonItemsInPack collects a pack's shop items and skips the numeric
 * rewards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ShopPackData : BaseData
{
	/// <summary>
	/// Item ids in this set are rewards credited to player stats rather than shop items.
	/// </summary>
	public static HashSet<string> numerics = new HashSet<string>() { "xp", "sc", "hc", "rp" };
	public string pack;
	public string item;
	public int isExclusive;
	public int amount = 1;

	public static List<ShopPackData> GetPackById(string pack)
	{
		return Singleton.data.ftbPacks.Values
			.Where(b => b.pack == pack).ToList();
	}

	public static void GivePackItem(ShopPackData item)
	{
		if (numerics.Contains(item.item))
		{
			var stats = Singleton.playerInfo.stats;
			if (item.item == "xp")
			{
				stats.xp += item.amount;
			}
			else if (item.item == "sc")
			{
				stats.EarnMoney("soft", item.amount, "Shop", "BuyFTBPack", "CREDIT_GC_PURCHASE");
			}
			else if (item.item == "hc")
			{
				stats.EarnMoney("hard", item.amount, "Shop", "BuyFTBPack", "CREDIT_GC_PURCHASE");
			}
			else if (item.item == "rp")
			{
				stats.EarnRP(item.amount, "Shop", "BuyFTBPack");
			} 
			else
			{
			}
		} else
		{
			var shopItem = Singleton.shopData.GetShopItem(item.item) as CommonShopItem;
			// An id that is not a CommonShopItem gives null, so the loop grants nothing.
			for (var i = 0; i < item.amount; i++)
			{
				if (shopItem != null)
				{
					shopItem.Give();
				}
			}
		}
	}

	public static List<CommonShopItem> GetAllCommonItemsInPack(string id)
	{
		var items = new List<CommonShopItem>();
		var uniPack = GetPackById(id);
		// An unknown pack id gives an empty list, so the result is empty.
		if (uniPack != null)
		{
			for (int i = 0; i < uniPack.Count; i++)
			{
				var data = uniPack[i];
				if (!numerics.Contains(data.item))
				{
					CommonShopItem shopItem = Singleton.shopData.GetShopItem(data.item) as CommonShopItem;
					if (shopItem != null)
					{
						items.Add(shopItem);
					}
				}
			}
		}

		return items;
	}
}

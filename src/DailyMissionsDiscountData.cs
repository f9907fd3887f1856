/*
 * Holds the discount table for one daily-mission id and draws a random discount for a tier.
 * GetDiscount normalizes the chances of the rows that apply to the tier, then walks their
 * cumulative sum until it passes a random value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DailyMissionsDiscountData
{
	public string id
	{
		get;
		private set;
	}

	public DailyMissionsDiscountData(string id_)
	{
		id = id_;
	}

	private Dictionary<string, DiscountData> _discounts = new Dictionary<string, DiscountData>(32);

	public IEnumerable<DiscountData> GetAllDiscounts()
	{
		return _discounts.Values;
	}

	public void AddDiscount(DiscountData discount)
	{
		// Keys come from the current count, so entries are only appended.
		_discounts.Add("" + _discounts.Count, discount);
	}

	public float SumChances(int tier)
	{
		float sum = 0f;
		foreach (var item in _discounts)
		{
			// A dailyTier of zero or below makes the row apply to every tier.
			if (item.Value.dailyTier != tier && item.Value.dailyTier > 0)
			{
				continue;
			}
			sum += item.Value.chance;
		}
		return sum;
	}

	public float GetDiscount(int tier)
	{
		if (Singleton.statistics.globalStatistics.iapsPurchased != 0)
		{
			return 0f;
		}
		float sum = SumChances(tier);
		float val = Random.value;
		float res = 0f;
		float tsum = 0f;
		foreach (var item in _discounts)
		{
			if (item.Value.dailyTier != tier && item.Value.dailyTier > 0)
			{
				continue;
			}

			// With chances 1 and 3, the thresholds are 0.25 and 1.0, so a random value of 0.5
			// picks the second row. When the chances sum to zero, the first matching row wins.
			// When no row matches, the result stays 0.
			tsum += (sum > 0f ? item.Value.chance / sum : 1f);
			if (val <= tsum)
			{
				res = item.Value.discount;
				break;
			}
		}
		return res;
	}
	public class DiscountData : BaseData
	{
		public string itemId;
		public float discount;
		public float chance;
		public int dailyTier;
	}
}

/*
 * Shows an info popup with a hard-currency energy refill button and a countdown to full energy.
 * OnActivate builds the button and both labels; Update refreshes the countdown about once a
 * second. The popup closes itself when no time is left.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;

public class NotEnoughEnergyPopup : InfoPopup
{
	private UILabel _infoLabel;
	private UILabel _timeLabel;

	public NotEnoughEnergyPopup()
	{
	}

	public static NotEnoughEnergyPopup Open()
	{
		return NUIWindow.Open<NotEnoughEnergyPopup>(null);
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		var buyButton = AttachPrefab<UIMainButton>("FillEnergyButton", transform);			
		// The button text shows the refill price from common data, which OnButtonClick also
		// charges.
		buyButton.label1.text = Strings.GetStringFormat("RESTORE\nNOW {0}", UIUtil.FormatHcCurrencyString(Singleton.data.common.energyRefillHard, true));
		buyButton.onClick = OnButtonClick;
		_buttons.AddItemInRow(buyButton.gameObject, 0);

		_infoLabel = AttachLabel(34f);
		LayoutAbsolute(_infoLabel, UIAnchorCustom.Side.Center, 0f, 107f, _background);
		_infoLabel.text = Strings.GetString("Energy will restore in:");

		_timeLabel = AttachLabel(63f);
		LayoutAbsolute(_timeLabel, UIAnchorCustom.Side.Center, 0f, 25f, _background);

		SetTitle(Strings.GetString("INSUFFICIENT ENERGY"));
		SetText(string.Empty);
	}
	
	/// <summary>
	/// Without enough hard currency this opens the bank for the refill's price and keeps the popup open.
	/// </summary>
	private void OnButtonClick()
	{
		// With enough hard currency, the price is spent, energy is filled and the popup closes.
		var stats = Singleton.playerInfo.stats;
		if(stats.IsEnoughMoney("hard", Singleton.data.common.energyRefillHard))
		{
			stats.SpendMoney("hard", Singleton.data.common.energyRefillHard, "EnergyRefill", "Misc", "DEBIT_IN_APP_PURCHASE");
			stats.FulfillEnergy();
			Close();
		}
		else
			BankPopup.Open(Singleton.data.common.energyRefillHard);
	}

	private void Update()
	{
		if(Util.DoRarely(this, "energy_time_update", 1.0f))
		{
			var stats = Singleton.playerInfo.stats;
			var minutesLeft = stats.MinutesLeftTillMaxEnergy();
			if(minutesLeft <= 0.0f)
			{
				Close();
				return;
			}
			// Turning the minutes into a DateTime of the same ticks lets H:mm:ss print hours, so
			// 75.5 minutes shows 1:15:30. A span of a day or more wraps the hour.
			TimeSpan ts = TimeSpan.FromMinutes(minutesLeft);
			DateTime dt = new DateTime(ts.Ticks);
			string time = dt.ToString("H:mm:ss");
			_timeLabel.text = time;
		}
	}
}

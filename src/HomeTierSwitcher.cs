/*
 * Lets left and right arrow buttons step a tier number between minTier and maxTier. The tier is
 * shown on a label and each set is reported through onTierChanged.
 */
using UnityEngine;
using System;
using EventType = Zenmetor.Plugins.AAnalytics.EventType;

public class HomeTierSwitcher : MonoBehaviour
{
	public Action<int> onTierChanged;
	public int minTier = 1;
	public int maxTier = 3;

	private int _tier = -1;

	private UILabel _tierLabel;
	private UIBaseButton _nextTierButton;
	private UIBaseButton _prevTierButton;

	public int currentTier
	{
		get { return _tier; }
		set
		{
			// Clamping means pressing past either end sets the same tier again and still fires
			// onTierChanged.
			_tier = Mathf.Clamp(value, minTier, maxTier);
			_tierLabel.text = "Tier " + _tier;

			if (onTierChanged != null)
				onTierChanged(_tier);
		}
	}

	private void Awake()
	{
		_tierLabel = transform.Find("TierLabel").GetComponent<UILabel>();
		_nextTierButton = transform.Find("RightArrow").GetComponent<UIBaseButton>();
		_prevTierButton = transform.Find("LeftArrow").GetComponent<UIBaseButton>();

		currentTier = minTier;

		_prevTierButton.onClick += () => currentTier--;
		_nextTierButton.onClick += () => currentTier++;
	}
}

/*
 * Shows a popup about an item with an optional cancel button and an optional confirm button, the
 * cancel one only closing and the confirm one running the given action and then closing. Init
 * fills the texts and buttons, then SetTierAndName builds a centred row of either a tier icon or a
 * small texture next to the item name. An optional large image is cropped to its upper part.
 */
using Zenmetor.SoundManager;
using Zenmetor.Localization;
using System;
using UnityEngine;

public class EnoughCurrencyPopup : NUIPopup
{
	public UIPopupTitle Title;

	public UILabel TextLabel;

	public UIMainButton Button1;

	public UIMainButton Button2;

	public UITexture ItemTexture;

	public UITexture ItemMiniTexture;

	public UISprite TierIcon;

	public UILabel NameLabel;

	public static EnoughCurrencyPopup Open()
	{
		return Open<EnoughCurrencyPopup>();
	}

	private void Awake()
	{
		Button1.pressSound = "generic_button_tap";
		Button2.pressSound = "generic_button_tap";
	}

	public void Init(string title, string text, string imagePath, int tier, UnityEngine.Texture miniTexture, string itemText, Action positiveAction, string buttonText1, string buttonText2)
	{
		Title.SetText(title);
		TextLabel.text = text;
		Button1.gameObject.SetActive(!string.IsNullOrEmpty(buttonText1));
		if (Button1.gameObject.activeSelf)
		{
			Button1.SetText(buttonText1);
			Button1.SetStyle(UIMainButton.Style.Negative);
			// Assignment rather than appending, so the cancel button does nothing but close.
			Button1.onClick = Close;
		}
		Button2.gameObject.SetActive(!string.IsNullOrEmpty(buttonText2));
		if (Button2.gameObject.activeSelf)
		{
			Button2.SetText(buttonText2);
			Button2.SetStyle(UIMainButton.Style.Positive);
			Button2.onClick = positiveAction;
			// Close is combined after positiveAction, so the action runs before the popup closes;
			// with a null positiveAction the button only closes.
			Button2.onClick = (Action)Delegate.Combine(Button2.onClick, new Action(Close));
			if (Button1 != null)
			{
				// Text sizes are matched with the first button even when that button is hidden,
				// because only null is checked.
				Button2.SinchronizeTextSizes(Button1);
			}
		}
		SetTierAndName(tier, itemText, miniTexture);
		ItemTexture.gameObject.SetActive(!string.IsNullOrEmpty(imagePath));
		if (!string.IsNullOrEmpty(imagePath))
		{
			UIUtil.SetTexture(ItemTexture, imagePath);
			float visibleFraction = 0.8f;
			// The UV rect shows v from 0.2 to 1, the upper 80 percent of the image, and the height
			// is set to 0.8 times the width, e.g. 500 wide gives 400 high.
			ItemTexture.uvRect = new Rect(0f, 1f - visibleFraction, 1f, visibleFraction);
			UIUtil.SetHeight(ItemTexture, UIUtil.GetWidth(ItemTexture) * visibleFraction);
		}
	}

	public void SetTierAndName(int tier, string nameItem, UnityEngine.Texture miniTexture)
	{
		TierIcon.gameObject.SetActive(tier >= 0);
		// The small texture appears only when there is no tier and a texture is given; a tier
		// always takes precedence.
		ItemMiniTexture.gameObject.SetActive(tier < 0 && null != miniTexture);
		UIUtil.SetupTierIcon(TierIcon, tier);
		UIUtil.SetTexture(ItemMiniTexture, miniTexture);
		NameLabel.text = nameItem;
		if (tier >= 0 || null != miniTexture)
		{
			// The row width is the name's text width plus a 20 gap plus the icon's width; e.g.
			// text 200 and icon 60 give 280, so both icons go to -140 and the label to 140.
			float width = UIUtil.GetTextSize(NameLabel).x + 20f + ((tier >= 0) ? UIUtil.GetWidth(TierIcon) : UIUtil.GetWidth(ItemMiniTexture));
			Util.SetLocalX(TierIcon.cachedTransform, (0f - width) / 2f);
			Util.SetLocalX(ItemMiniTexture.cachedTransform, (0f - width) / 2f);
			Util.SetLocalX(NameLabel.cachedTransform, width / 2f);
		}
		else
		{
			// With no icon, the label is shifted right by half its text width.
			Util.SetLocalX(NameLabel.cachedTransform, UIUtil.GetTextSize(NameLabel).x / 2f);
		}
	}
}

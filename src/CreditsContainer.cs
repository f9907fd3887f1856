/*
 * Shows the localized credits text in a pause-popup text container once the base container is
 * initialized.
 */
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.UnityBuildSystem;

public class CreditsContainer : PausePopupContainerWithText
{
	public CreditsContainer()
	{
	}
	
	public override void Init(PausePopup parentWindow, float width, float height)
	{
		base.Init(parentWindow, width, height);
		SetText(Strings.GetString("IDS_CREDITS_DIALOG_TEXT"));
	}
}

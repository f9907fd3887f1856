/*
 * Shows the localized help text in a pause-popup text container once the base container is
 * initialized.
 */
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.UnityBuildSystem;

public class HelpContainer : PausePopupContainerWithText
{
	public HelpContainer()
	{
	}

	public override void Init(PausePopup parentWindow, float width, float height)
	{
		base.Init(parentWindow, width, height);
		SetText(Strings.GetString("IDS_HELP_DIALOG_TEXT"));
	}
}

/*
 * Shows the about text in a pause-popup text container. It picks one of four localized format
 * strings by the build's channel. Each one is filled with the bundle version, and every channel
 * except CT also gets the build tag.
 */
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.UnityBuildSystem;

using static AGlucnTools;
using static AJavaTools;

public class AboutContainer : PausePopupContainerWithText
{
	public AboutContainer()
	{
	}
	
	public override void Init(PausePopup parentWindow, float width, float height)
	{
		
		base.Init(parentWindow, width, height);
		GlucnDebug.Log("AGlucnTools.Settings.GetChannel() = " + AGlucnTools.Settings.GetChannel());

		// Any channel other than the three named ones gets the generic channel text.
		switch (AGlucnTools.Settings.GetChannel())
		{
		case GlucnChannelType.GlucnChannelTypeCmcc:
			SetText(Strings.GetStringFormat("IDS_ABOUT_DIALOG_TEXT_CMCC", BuildInfo.bundleVersion, Properties.GetBuildTag()));
			break;
		case GlucnChannelType.GlucnChannelTypeCt:
			SetText(Strings.GetStringFormat("IDS_ABOUT_DIALOG_TEXT_CT", BuildInfo.bundleVersion));
			break;
		case GlucnChannelType.GlucnChannelTypeCu:
			SetText(Strings.GetStringFormat("IDS_ABOUT_DIALOG_TEXT_CU", BuildInfo.bundleVersion, Properties.GetBuildTag()));
			break;
		default:
			SetText(Strings.GetStringFormat("IDS_ABOUT_DIALOG_TEXT_CHANNEL", BuildInfo.bundleVersion, Properties.GetBuildTag()));
			break;
		}
	}
}

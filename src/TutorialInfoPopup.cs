using System;

/// <summary>
/// A tutorial message from one of the game's speakers: their portrait and name, a title, the text and
/// one or two buttons. A button closes the popup, then runs its action.
/// </summary>
public class TutorialInfoPopup : NUIPopup
{
	public UIPopupTitle Title;
	public UILabel TextLabel;
	public UILabel SpeakerLabel;
	public UISprite SpeakerPortrait;
	public UIMainButton Button1;
	public UIMainButton Button2;

	public static TutorialInfoPopup Open()
	{
		return Open<TutorialInfoPopup>();
	}

	void Awake()
	{
		Button1.pressSound = "generic_button_tap";
		Button2.pressSound = "generic_button_tap";
	}

	public void Init(string title, string text, string buttonText, Tutorial.Speakers speaker, Action onClick)
	{
		Init(title, text, buttonText, string.Empty, UIMainButton.Style.Positive, UIMainButton.Style.Normal, speaker, onClick, null);
	}

	// An empty second text leaves one button, centred.
	public void Init(string title, string text, string buttonText1, string buttonText2, UIMainButton.Style buttonStyle1,
	                 UIMainButton.Style buttonStyle2, Tutorial.Speakers speaker, Action onClick1, Action onClick2)
	{
		Title.SetText(title);
		TextLabel.text = text;

		bool hasSpeaker = speaker != Tutorial.Speakers.None;
		SpeakerLabel.gameObject.SetActive(hasSpeaker);
		SpeakerPortrait.gameObject.SetActive(hasSpeaker);
		SpeakerLabel.text = hasSpeaker ? Tutorial.GetSpeakerName(speaker) : string.Empty;
		SpeakerPortrait.spriteName = "speaker" + speaker;

		bool twoButtons = !string.IsNullOrEmpty(buttonText2);
		SetButton(Button1, buttonText1, buttonStyle1, onClick1, twoButtons ? -200f : 0f);
		Button2.gameObject.SetActive(twoButtons);
		if (twoButtons)
		{
			SetButton(Button2, buttonText2, buttonStyle2, onClick2, 200f);
		}
	}

	void SetButton(UIMainButton button, string text, UIMainButton.Style style, Action action, float x)
	{
		button.SetText(text);
		button.SetStyle(style);
		button.onClick = () =>
		{
			Close();
			if (action != null) action();
		};
		Util.SetLocalX(button.transform, x);
	}
}

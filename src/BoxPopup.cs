/*
 * Mystery-box popup that spins through random rewards for about three seconds, then grants the
 * last one rolled. OnActivate builds the title, the text and a hidden reward button, and starts
 * the timer. Init supplies the box name that Update uses for every roll.
 */
using static StatsSave;
using System;
using System.Linq;
using UnityEngine;

public class BoxPopup : NUIPopup
{
	string boxName;
	CountdownTimer timer;
	BoxData item;

	UILabel _titleLabel;
	UILabel _textLabel;
	UISimpleButton _button;
	UIGridLayout _buttons;

	public static BoxPopup Open()
	{
		return NUIWindow.Open<BoxPopup> ();
	}

	protected override void OnActivate()
	{
		UISprite back = AttachPrefab <UISprite>("PopupBack");
		UIUtil.SetSize (back, 1100f, 600f);

		_titleLabel = AttachLabel(46f, 900);
		SetZOrder(_titleLabel, -1);
		LayoutAbsolute(_titleLabel, UIAnchorCustom.Side.Top, 0f, -100f, back);
		_titleLabel.text = Zenmetor.Localization.Strings.GetString("Mystery box!");


		_textLabel = AttachLabel(34f, 900);
		SetZOrder(_textLabel, -1);
		LayoutAbsolute(_textLabel, UIAnchorCustom.Side.Center, 0f, 0f, back);


		_buttons = new GameObject("Buttons").AddComponent<UIGridLayout> ();
		_buttons.transform.SetParentAndReset (transform);
		_buttons.Width = 1000f;
		SetZOrder(_buttons, -1);
		LayoutAbsolute(_buttons, UIAnchorCustom.Side.Bottom, 0f, 100f, back);


		_button = AttachPrefab<UISimpleButton> ("PopupButton");
		_button.SetText (Zenmetor.Localization.Strings.GetString ("Get reward"));
		_button.gameObject.SetActive (false);
		_button.onClick = Close;

		_buttons.AddItemInRow (_button.gameObject, 0);


		timer = new CountdownTimer (3f);

		base.OnActivate();
	}

	public void Init(string boxName) {
		this.boxName = boxName;
	}

	void Update() {
		if (timer != null) {
			// Rolling continues while the timer runs, and also until a first item exists, so there
			// is always something to grant.
			if (timer.IsRunning() || item == null) {
				// Each roll clears the text, names the first valuable item in the box as a teaser,
				// then shows a freshly drawn item.
				if (Util.DoRarely (this, "spin", timer.Progress () / 3f)) {
					_textLabel.text = string.Empty;
					BoxData Valuable = BoxData.AllInBox(boxName).Where(b => b.IsValuable()).FirstOrDefault();
					if(Valuable!=null) {
						_textLabel.text += Zenmetor.Localization.Strings.GetStringFormat("You can get {0}", Valuable.GetItemName());
					}
					_textLabel.text += "\n\n";
					item = BoxData.GetFromBox (boxName);
					_textLabel.text += item.GetItemName ();

				}
			} else {
				_textLabel.text = Zenmetor.Localization.Strings.GetStringFormat("\n\nYou got: {0}", item.GetItemName() );
				_button.gameObject.SetActive (true);
				// Nulling the timer makes this branch run once, so the item is given a single
				// time. The button that closes the popup appears only now.
				timer = null;

				item.Give();
			}
		}
	}

}

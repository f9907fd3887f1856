/*
 * Promo code entry. MGMCodes and MGMCode are the XML-serialised code list, each code holding an id
 * and amounts credited as soft money, hard money and RP. On activation the popup builds a title,
 * an upper-casing text input and an enter button, and takes the code list from game data. On enter
 * it matches the text against the list case-insensitively and rejects codes the player already
 * has. For a new code it shows the rewards, records the code and credits each positive amount.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using Zenmetor.Localization;
using System;

public class MGMCodes
{
	[XmlAttribute]
	public bool enabled { get; set; }

	public List<MGMCode> codes;
}

public class MGMCode
{
	[XmlAttribute]
	public string id { get; set; }

	[XmlAttribute]
	public int sc { get; set; }

	[XmlAttribute]
	public int rp { get; set; }

	[XmlAttribute]
	public int hc { get; set; }
}

public class MGMCodePopup : BasePopup
{
    private UIInput _input;
    private List<MGMCode> _allCodes;

    public MGMCodePopup()
    {
    }

    public static MGMCodePopup Open()
    {
        return NUIWindow.Open<MGMCodePopup>(null);
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // The popup is shifted up 91 from its default position.
        Util.SetLocalY(this.transform, 91f);
        UIUtil.SetSize((IMGUILayoutElement)this._background, 1100f, 600f);
        UILabel label = this.AttachLabel(46, 900);
        this.SetZOrder(label, -1);
        this.LayoutAbsolute(label, UIAnchorCustom.Side.Top, 0.0f, -100f, this._background);
        label.text = Zenmetor.Localization.Strings.GetString("ENTER THE PROMO CODE");
        this._input = this.AttachPrefab<UIInput>("InputText", this.transform);
        this.SetZOrder(this._input, -2);
        this.LayoutAbsolute(this._input, UIAnchorCustom.Side.Top, 0.0f, -250f, this._background);
        // The validator upper-cases each typed character, so the field fills with capitals.
        this._input.validator = new UIInput.Validator(this.InputValidator);
        this._input.selected = true;
        UISimpleButton buttonCheck = this.AttachPrefab<UISimpleButton>("PopupButton", this.transform);
        this.SetZOrder(buttonCheck, -1);
        this.LayoutAbsolute(buttonCheck, UIAnchorCustom.Side.Bottom, 0.0f, 150f, this._background);
        buttonCheck.onClick = new Action(this.CheckEnterCode);
        buttonCheck.SetText(Zenmetor.Localization.Strings.GetString("ENTER"));
        // This list may be null; CheckEnterCode then treats every entry as wrong.
        this._allCodes = Singleton.data.mgmCodes.codes;
    }

    private char InputValidator(string currentText, char nextChar)
    {
        // Upper-cases the single character and returns its first char, e.g. 'a' becomes 'A'.
        return nextChar.ToString().ToUpper().ToCharArray()[0];
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
    }

    private void CheckEnterCode()
    {
        // The whole text is upper-cased again, so the match below compares capitals on both sides.
        this._input.text = this._input.text.ToUpper();
        bool isNewValidCode = false;
        MGMCode mgmCode = null;
        // Empty input or a missing list leaves isNewValidCode false, which leads to the wrong-code
        // message.
        if (this._allCodes != null && !(this._input.text == string.Empty))
        {
            mgmCode = this._allCodes.Find(code => code.id.ToUpper() == this._input.text);
            // A known code that the player already has is treated like an unknown one.
            if (mgmCode != null && !Singleton.playerInfo.mgmCodes.HasCode(mgmCode.id.ToUpper()))
                isNewValidCode = true;
        }
        if (isNewValidCode)
        {
            string text = Zenmetor.Localization.Strings.GetString("YOU HAVE RECIEVED:");
            if (mgmCode.sc > 0)
                text = text + "\n" + UIUtil.FormatScCurrencyString(mgmCode.sc, true);
            if (mgmCode.hc > 0)
                text = text + "\n" + UIUtil.FormatHcCurrencyString(mgmCode.hc, true);
            if (mgmCode.rp > 0)
                text = text + "\n" + UIUtil.FormatRpCurrencyString(mgmCode.rp, true);
            // Example: sc 500, hc 10 and rp 0 give a message with two reward lines, soft first and
            // then hard.
            Singleton.nui.ShowInfoPopup(Zenmetor.Localization.Strings.GetString("CONGRATULATIONS!"), text);
            // The code is recorded under its upper-cased id before any currency is credited.
            Singleton.playerInfo.mgmCodes.AddCode(mgmCode.id.ToUpper());
            StatsSave.Controller stats = Singleton.playerInfo.stats;
            if (mgmCode.rp > 0)
                stats.EarnRP(mgmCode.rp, "MGMCode", "Reward");
            if (mgmCode.sc > 0)
                stats.EarnMoney("soft", mgmCode.sc, "MGMCode", "Reward", "CREDIT_IN_GAME_AWARD");
            // This early return skips only the hard-money grant; RP and soft money were already
            // credited above.
            if (mgmCode.hc <= 0)
                return;
            stats.EarnMoney("hard", mgmCode.hc, "MGMCode", "Reward", "CREDIT_IN_GAME_AWARD");
        }
        else
            Singleton.nui.ShowInfoPopup(string.Empty, Zenmetor.Localization.Strings.GetString("THE CODE IS WRONG!"));
    }
}

/*
 * Fills a weapon offer popup with a title, body text, weapon image, power, tier and an optional
 * discounted price, and wires one or two buttons to the caller's actions. The short Init passes an
 * empty second text to the full Init, and that selects the single-button path: the first button is
 * centred, 755 wide, and closes the popup after its action. With a second text, the buttons sit at
 * -200 and 200 and are 350 wide, and only the second one closes the popup. In that case the
 * experimental label also hides, the weapon image moves up 40 and the price block appears.
 */
using Zenmetor.SoundManager;
using Zenmetor.Localization;
using System;

public class DailyHuntPopup : NUIPopup
{
    public UIPopupTitle Title;
    public UILabel TextLabel;
    public UIMainButton Button1;
    public UIMainButton Button2;
    public UITexture WeaponTexture;
    public UISprite TierIcon;
    public UILabel PowerLabel;
    public UILabel ExperimentalLabel;
    public UnityEngine.GameObject PricesBlock;
    public UILabel PriceHardLabel;
    public UnityEngine.GameObject SaleBlock;
    public UILabel PriceHardPrevLabel;
    public UISprite SaleLine;
    public UILabel SaleLabel;

    public DailyHuntPopup()
    {
    }

    public static DailyHuntPopup Open()
    {
        return Open<DailyHuntPopup>();
    }

    private void Awake()
    {
        this.Button1.pressSound = "generic_button_tap";
        this.Button2.pressSound = "generic_button_tap";
    }

    public void Init(string title, string text, WeaponShopItem weapon, string buttonText, UIMainButton.Style buttonStyle, Action onClick)
    {
        // An empty second text hides Button2, so the Disabled style, the null action and the zero
        // discount passed with it are never read.
        this.Init(title, text, weapon, buttonText, buttonStyle, onClick, string.Empty, UIMainButton.Style.Disabled, null, 0.0f);
    }

    public void Init(string title, string text, WeaponShopItem weapon, string buttonText1, UIMainButton.Style buttonStyle1, Action onClick1, string buttonText2, UIMainButton.Style buttonStyle2, Action onClick2, float discount)
    {
        this.Title.SetText(title);
        this.TextLabel.text = text;
        // A button is shown only when its text is non-empty, and the activeSelf check below reuses
        // that decision.
        this.Button1.gameObject.SetActive(!string.IsNullOrEmpty(buttonText1));
        if (this.Button1.gameObject.activeSelf)
        {
            this.Button1.SetText(buttonText1);
            this.Button1.SetStyle(buttonStyle1);
            // The handler is assigned rather than appended, so re-initialising never stacks old
            // actions; Close is appended further down only in the single-button case.
            this.Button1.onClick = onClick1;
            Util.SetLocalX(this.Button1.transform, -200f);
            this.Button1.SetWidth(350f);
        }
        this.Button2.gameObject.SetActive(!string.IsNullOrEmpty(buttonText2));
        if (this.Button2.gameObject.activeSelf)
        {
            this.Button2.SetText(buttonText2);
            this.Button2.SetStyle(buttonStyle2);
            this.Button2.onClick = onClick2;
            // With two buttons, only this one closes the popup, after onClick2 has run.
            this.Button2.onClick += Close;
            Util.SetLocalX(this.Button2.transform, 200f);
            this.Button2.SetWidth(350f);
        }
        else
        {
            // In the single-button case the first button closes the popup after its action and
            // spans the full width at x 0.
            this.Button1.onClick += Close;
            Util.SetLocalX(this.Button1.transform, 0f);
            this.Button1.SetWidth(755f);
        }
        this.SetPower(weapon.power);
        this.SetTier(weapon.tier);
        // The experimental label, the image height and the price block all depend only on whether
        // a second button text was given.
        this.ExperimentalLabel.gameObject.SetActive(string.IsNullOrEmpty(buttonText2));
        this.WeaponTexture.mainTexture = Util.LoadFromResourcesOrBundles<UnityEngine.Texture>("Assets/UI/Shop/Textures/Bundles", weapon.image);
        Util.SetLocalY(this.WeaponTexture.transform, string.IsNullOrEmpty(buttonText2) ? 0.0f : 40f);
        this.PricesBlock.SetActive(!string.IsNullOrEmpty(buttonText2));
        if (!string.IsNullOrEmpty(buttonText2))
        {
            // Example: a discount of 0.25 shows 25 percent, and with a base price of 200 the
            // current price is (int)(200 * 0.75) = 150, with 200 as the previous price; the casts
            // truncate, so 0.333 shows 33.
            this.SaleLabel.text = Zenmetor.Localization.Strings.GetStringFormat("Sale!\n{0}%", (int)(100f * discount));
            this.PriceHardLabel.text = UIUtil.FormatCurrencyString((int)(weapon.basePrice * (1f - discount)), weapon.currency, true);
            this.PriceHardPrevLabel.text = UIUtil.FormatCurrencyString(weapon.basePrice, weapon.currency, true);
            // With a zero discount the sale block hides, and the current price equals the full
            // base price.
            this.SaleBlock.SetActive(discount > 0f);
        }
    }

    public void SetPower(int power)
    {
        this.PowerLabel.text = Zenmetor.Localization.Strings.GetStringFormat("POWER: {0}", UIUtil.FpSymbol + power);
    }

    public void SetTier(int tier)
    {
        // A negative tier hides the icon, but SetupTierIcon is still called with that value.
        this.TierIcon.gameObject.SetActive(tier >= 0);
        UIUtil.SetupTierIcon(this.TierIcon, tier);
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // A missing effect is skipped; otherwise the effect is disposed right after Play is
        // called.
        ISoundEffect effect = SoundManager.Instance.GetEffect("notification");
        if (effect == null)
            return;
        effect.Play();
        effect.Dispose();
    }
}

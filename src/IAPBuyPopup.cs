/// <summary>
/// Wait popup for an in-app purchase: on activation it shows a centred "Please wait..." label, and
/// Init stores the shop item and starts buying its product id through the IAP service. OnDeactivate
/// is overridden with an empty body.
/// </summary>
public class IAPBuyPopup : NUIPopup
{
    private IAPShopItem _item;

    public static IAPBuyPopup Open()
    {
        return NUIWindow.Open<IAPBuyPopup>(null);
    }

    protected override void OnActivate()
    {
        UILabel uiLabel = this.AttachLabel(80f);
        uiLabel.text = Zenmetor.Localization.Strings.GetString("Please wait...");
        this.LayoutAbsolute(uiLabel, UIAnchorCustom.Side.Center, 0.0f, 0.0f, null);
        this.SetZOrder(uiLabel, -1);
        base.OnActivate();
    }

    protected override void OnDeactivate()
    {
    }

    public void Init(IAPShopItem item)
    {
        this._item = item;
        GlucnDebug.Log("BuyProduct " + item.productId);
        AGlucnTools.IAP.BuyProduct(item.productId);
    }
}

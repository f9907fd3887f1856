/*
 * Shows a weapon offer on a common shop plate, writing the ownership status into the soft price
 * label.
 */
using UnityEngine;

public class WeaponShopItemPlate : CommonShopItemPlate
{
    public WeaponShopItem item { get; private set; }
    private UILabel _powerLabel;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Init(BaseShopItem item)
    {
        // Keeps a typed copy of the item before the base class gets the same item.
        this.item = item as WeaponShopItem;
        base.Init(item);
    }

    protected override void RefreshState()
    {
        // Equipped is checked first, so an item that reports both shows Equipped.
        if (item.IsEquipped())
        {
            priceSoftLabel.text = "Equipped";
        }
        else if (item.IsBought())
        {
            priceSoftLabel.text = "Bought";
        }
        else
        {
            priceSoftLabel.text = ".......";
        }

        base.RefreshState();
    }
}

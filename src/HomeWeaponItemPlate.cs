/*
 * Shows the equipped weapon on a home-screen plate with its name, formatted firepower, image and
 * tier icon, plus upgrade and swap buttons. Awake subscribes to weapon-equipped,
 * shop-config-reload and upgrade-completed events, each of which leads to Refresh. OnDestroy
 * removes those subscriptions while the singleton still exists.
 */
using Zenmetor.Localization;
using UnityEngine;

public class HomeWeaponItemPlate : HomeItemPlate
{
    public UISprite tierIcon;
    
    void Awake()
    {
        Singleton.playerInfo.weapons.onWeaponEquipped += OnWeaponEquipped;
        Singleton.shopData.onConfigReload += Refresh;
        Singleton.events.onUpgradeCompleted   += OnUpgradeCompleted;
    }
    
    void Start()
    {
        button1.SetText(Strings.GetString("UPGRADE"));
        button2.SetText(Strings.GetString("SWAP"));

        Refresh();
    }

    private void OnDestroy()
    {
        if (Singleton.Exists())
        {
            Singleton.playerInfo.weapons.onWeaponEquipped -= OnWeaponEquipped;
            Singleton.shopData.onConfigReload -= Refresh;
            Singleton.events.onUpgradeCompleted -= OnUpgradeCompleted;
        }
    }

    private void OnUpgradeCompleted(string entityId, UpgradesSave.Upgrade u)
    {
        Refresh();
    }

    void OnWeaponEquipped(string weapon)
    {
        Refresh();
    }
    
    void Refresh()
    {
        StopAllAnimations();
        
        var weaponString = Singleton.playerInfo.weapons.GetEquippedWeapon();
        var weaponShopItem = Singleton.shopData.GetWeaponShopItemByWeapon(weaponString);

        nameLabel.text = weaponShopItem.name;
        
        statLabel.text = Zenmetor.Localization.Strings.GetString("FIREPOWER:");
        statValueLabel.text = UIUtil.FpSymbol +  weaponShopItem.formattedPower;
        
        // The handlers are reassigned on every Refresh, so the upgrade button always carries the
        // shop item read at the latest refresh. Swap opens the weapon shop.
        button1.onClick = () => { Singleton.nui.OpenUpgradeScreen(weaponShopItem, Singleton.nui.OpenHomeScreen); };
        button2.onClick = () => { Singleton.nui.OpenShopScreenWeapons(); };

        UIUtil.SetTexture(icon, Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", weaponShopItem.image));
        
        UIUtil.SetupTierIcon(tierIcon, weaponShopItem.tier);
    }
}

/*
 * Shows the equipped costume on a home-screen plate with its name, summed upgrade level, mini
 * icon, a cropped preview image and the summed stats-upgrade value. Awake subscribes to
 * upgrade-completed and costume-equipped events, and OnDestroy removes those handlers while the
 * singleton still exists. Each event only calls Refresh, which stops running animations and
 * rereads every value. Start wires the upgrade button, which looks up the equipped costume only
 * when clicked, so it follows later equips. AddAppearAnimations adds the costume widgets to the
 * shared fade and staggers their effects before the base plate animations.
 */
using UnityEngine;

public class HomeSuitItemPlate : HomeItemPlate
{
    public GameObject costumeBlock;
    public UISprite costumeBack;
    public UILabel costumeNameLabel;
    public UILabel costumeLevelLabel;
    public UITexture costumeMiniIcon;
    
    void Awake()
    {
        Singleton.events.onUpgradeCompleted   += OnUpgradeCompleted;
        Singleton.playerInfo.costumes.onCostumeEquipped += OnCostumeEquipped;
    }

    private void Start()
    {
        button1.SetText(Zenmetor.Localization.Strings.GetString("UPGRADE"));
        button1.onClick = () =>
        {
            string equippedSuit = Singleton.playerInfo.costumes.GetEquippedCostume();
            CostumeShopItem costumeShopItem = Singleton.shopData.GetCostumeShopItemByCostume(equippedSuit);

            // The "white" and "black" costumes open the general stats upgrade screen; every other
            // costume opens its own upgrade screen, with OpenHomeScreen passed as the follow-up
            // callback.
            if (equippedSuit == "white" || equippedSuit == "black")
            {
                Singleton.nui.OpenStatsUpgradeScreen();
            }
            else
            {
                Singleton.nui.OpenUpgradeScreen(costumeShopItem, Singleton.nui.OpenHomeScreen);
            }
        };

        Refresh();
    }

    private void OnDestroy()
    {
        // Skipping the removal when the singleton is gone avoids touching it during teardown.
        if (Singleton.Exists())
        {
            Singleton.events.onUpgradeCompleted   -= OnUpgradeCompleted;
            Singleton.playerInfo.costumes.onCostumeEquipped -= OnCostumeEquipped;
        }
    }
    
    private void OnUpgradeCompleted(string entityId, UpgradesSave.Upgrade u)
    {
        Refresh();
    }

    void OnCostumeEquipped(string costume)
    {
        Refresh();
    }

    void Refresh()
    {
        // Animations are stopped first so a refresh in the middle of an appear animation does not
        // leave it acting on stale text.
        StopAllAnimations();

        var costumeStr = Singleton.playerInfo.costumes.GetEquippedCostume();
        var costumeShopItem = Singleton.shopData.GetCostumeShopItemByCostume(costumeStr);
        var costumeData = costumeShopItem.GetCostumeData();
        var upgradeNode = costumeData.upgradeSumNode;
        var canUpgrade = costumeShopItem.CanBeUpgraded();

        costumeNameLabel.text = costumeShopItem.name;
        costumeLevelLabel.text = upgradeNode.summedNodes.ToString();
        UIUtil.SetTexture(costumeMiniIcon, costumeShopItem.miniIcon);

        // The costume block is shown only when the equipped costume can still be upgraded.
        costumeBlock.gameObject.SetActive(canUpgrade);

        var statsNode = Singleton.data.statsUpgradeSumNode;
        statLabel.text = Zenmetor.Localization.Strings.GetString("STATS");
        statValueLabel.text = string.Format("{0}{1}", UIUtil.SuitSymbol, statsNode.summedNodes);

        UIUtil.SetTexture(icon, Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", costumeShopItem.image));
        var cropRatio = 0.7f;
        // The UV rect starts at y = 0.3 with height 0.7, so it shows the top 70% of the texture
        // because Unity UVs start at the bottom.
        icon.uvRect = new Rect(0, 1f - cropRatio, 1f, cropRatio);
        // The height is scaled by the same 0.7 to match the crop, so a 200-wide icon becomes 140
        // high.
        UIUtil.SetHeight(icon, UIUtil.GetWidth(icon) * cropRatio);
    }

    protected override void AddAppearAnimations(UIAnimationList anims, UIAnimationAlpha alphaGeneral, float delay)
    {
        alphaGeneral.AddWidget(costumeNameLabel);
        alphaGeneral.AddWidget(costumeLevelLabel);
        alphaGeneral.AddWidget(costumeBack);
        alphaGeneral.AddWidget(costumeMiniIcon);

        // The effects start at offsets from delay: name typing at +0.3, name distortion at +0.4,
        // level typing at +0.5 and level distortion at +0.7. The background scales up from nearly
        // zero at +0, and each effect lasts 0.4 s.
        anims.Add(costumeNameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
        anims.Add(AnimationPresets.SetupPresetForText(costumeNameLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
        anims.Add(costumeLevelLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.5f, 0.4f, Interpolators.EasingType.Linear));
        anims.Add(AnimationPresets.SetupPresetForText(costumeLevelLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.7f, 0.4f, Interpolators.EasingType.Linear));
        anims.Add(costumeBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
        
        // The base plate's own animations are added after the costume ones, sharing the same list,
        // fade and delay.
        base.AddAppearAnimations(anims, alphaGeneral, delay);
    }
}

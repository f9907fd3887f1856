/*
 * Fills a home-screen plate with a single shop offer. Init scans the shop config: groups other
 * than "iaps" supply on-sale common items, the "iaps" group supplies an in-app item, and a common
 * sale wins over an in-app item. The winner fills either the sale button (name, discount,
 * countdown) or the in-app button (image, amount, price, countdown); with neither, the plate is
 * hidden. Update redraws the countdown every frame. Once the countdown reaches zero, Update reruns
 * Init through Refresh when the item differs from _lastSaleItem or the in-app item stops being
 * ready. PlayAppearAnimation collects its tweens in _anims so StopAllAnimations can cancel them
 * before a rerun.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;

public class HomeSaleItemPlate : MonoBehaviour 
{
    public UIBaseButton button;
    public UILabel nameLabel;
    public UILabel saleLabel;
    public UILabel timerLabel;
    public UIBaseButton buttonIAP;
    public UILabel getIAPLabel;
    public UILabel priceIAPLabel;
    public UILabel timerLabelIAP;
    public UITexture iapTexture;

    private CommonShopItem _commonShopItem;
    private IAPShopItem _iapShopItem;
    private ShopConfigItem _lastSaleItem;
    private UIAnimationList _anims = new UIAnimationList(16);

    /// <summary>
    /// The item shown by the previous Init is saved for Update's comparison, then both fields are
    /// cleared so the scan starts empty.
    /// </summary>
    public void Init()
    {
        _lastSaleItem = _commonShopItem != null ? _commonShopItem : ((ShopConfigItem)_iapShopItem);
        _iapShopItem = null;
        _commonShopItem = null;

        ShopConfigItem saleItem = null;
        ShopConfigGroup saleGroup = null;

        WeaponShopItem weaponShopItem;
        PackShopItem packShopItem;
        WeaponShopItem saleWeaponShopItem = null;
        PackShopItem salePackShopItem = null;
        CommonShopItem commonShopItem;
        IAPShopItem iapShopItem;
        foreach (ShopConfigGroup group in Singleton.shopData.shopConfig.groups)
        {
            if (group.id != "iaps")
            {
                foreach (ShopConfigGroup.Reference itemRef in group.rawItemRefs)
                {
                    weaponShopItem = itemRef.item as WeaponShopItem;
                    packShopItem = itemRef.item as PackShopItem;
                    commonShopItem = itemRef.item as CommonShopItem;
                    // A null visible flag counts as visible.
                    if (itemRef.visible ?? true)
                    {
                        // Bought weapons and bought packs are skipped; only CommonShopItems
                        // reporting IsOnSale go further.
                        if (weaponShopItem == null || !weaponShopItem.IsBought())
                        {
                            if (packShopItem == null || !packShopItem.IsBought())
                            {
                                if (commonShopItem != null && commonShopItem.IsOnSale())
                                {
                                    // With a candidate already held, a pack with saleDiscount
                                    // below 100 replaces it when no pack is held or the held
                                    // pack's discount is larger. A non-pack replaces it only when
                                    // no pack is held and the held item's discount is larger. For
                                    // example, packs at 30 then 20 end with the 20 pack.
                                    if (saleItem != null)
                                    {
                                        if (packShopItem != null && packShopItem.saleDiscount != null && packShopItem.saleDiscount < 100 &&
                                            (salePackShopItem == null || (salePackShopItem.saleDiscount != null && salePackShopItem.saleDiscount > packShopItem.saleDiscount)))
                                        {}
                                        else if (packShopItem == null && salePackShopItem == null && commonShopItem != null && 
                                            (_commonShopItem == null || (_commonShopItem.saleDiscount != null && _commonShopItem.saleDiscount > commonShopItem.saleDiscount)))
                                        {}
                                        else continue;
                                    }
                                    // The group is kept for the click handler. _commonShopItem is
                                    // written during the scan so the checks above compare against
                                    // the best so far.
                                    saleGroup = group;
                                    saleItem = itemRef.item;
                                    saleWeaponShopItem = saleItem as WeaponShopItem;
                                    salePackShopItem = saleItem as PackShopItem;   
                                    _commonShopItem = saleItem as CommonShopItem; 
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With hc1_pay equal to 1 the in-app group is skipped. Other groups are still
                // considered and any sale found is displayed.
                if (App.hc1_pay == 1)
                {
                    _iapShopItem = null;
                    continue;
                }

                // Among readyToShow items, the first one that is mostPopular or
                // availableOnlyIfFirst is taken. After that, only availableOnlyIfFirst items can
                // replace it: they replace a held item without that flag, or a held flagged item
                // priced below them. For example, a flagged 4.99 item replaces a flagged 2.99 one.
                foreach (ShopConfigGroup.Reference itemRef in group.rawItemRefs)
                {
                    iapShopItem = itemRef.item as IAPShopItem;
                    if (iapShopItem.readyToShow)
                    {
                        var res = false;
                        if (_iapShopItem == null && (iapShopItem.mostPopular || iapShopItem.availableOnlyIfFirst))
                        {
                            res = true; 
                        }
                        else if (
                            (iapShopItem.availableOnlyIfFirst && (!_iapShopItem.availableOnlyIfFirst || 
                            (_iapShopItem.availableOnlyIfFirst && _iapShopItem.GetPrice() < iapShopItem.GetPrice()) ||
							(iapShopItem.mostPopular && !_iapShopItem.availableOnlyIfFirst)))
                        )
                        {
                            res = true;
                        }

                        if (res)
                        {
                            _iapShopItem = iapShopItem;
                        }
                    }
                }
            }
        }
            
        // Both a common sale and an in-app item may have been found; this branch takes precedence
        // and hides the in-app button.
        if (saleItem != null && saleGroup != null)
        {            
            // Opens the shop on this group and item, passing OpenHomeScreen as the callback.
            button.onClick = () =>
                {
                    Singleton.nui.OpenShopScreenAndSelectItem(saleGroup.id, saleItem.id, Singleton.nui.OpenHomeScreen);
                };

            if (salePackShopItem != null && salePackShopItem.IsOnSpecialActive())
            {
                nameLabel.text = Zenmetor.Localization.Strings.GetString("SPECIAL WEAPONS SALE!");
            }
            else 
            {
                nameLabel.text = Zenmetor.Localization.Strings.GetString(saleItem.nameId);
            }

            if (_commonShopItem != null || _iapShopItem != null)
            {
                saleLabel.text = Zenmetor.Localization.Strings.GetStringFormat("{0}% OFF NOW!", _commonShopItem.saleDiscount);
                // The ticks become a DateTime counted from day 1, so whole days are Day - 1. For
                // example, 1 day 3 h 5 m 9 s gives Day 2 and Hour 3, shown as "27 : 05 : 09".
                var ovrWeapTimeLeft = _commonShopItem.overrideTimeLeft.Ticks;
                if (ovrWeapTimeLeft > 0)
                {
                    var time = new DateTime(ovrWeapTimeLeft);
                    var h = (time.Day > 1 ? (time.Day - 1) * 24 : 0) + time.Hour;
                    timerLabel.text = string.Format("{0:00} : {1:00} : {2:00}", h, time.Minute, time.Second);
                    // The sale label sits at y 0 with a timer and at y -25 when the timer text is
                    // empty.
                    saleLabel.cachedTransform.SetLocalY(0);
                }
                else
                {
                    timerLabel.text = string.Empty;
                    saleLabel.cachedTransform.SetLocalY(-25);
                }
            }

            gameObject.SetActive(true);
            button.gameObject.SetActive(true);
            buttonIAP.gameObject.SetActive(false);
        }
        else if (_iapShopItem != null)
        {
            // With hc1_pay equal to 1 the plate and its in-app button are hidden even though an
            // in-app item is held.
            if (App.hc1_pay == 1)
            {
                gameObject.SetActive(false);
                buttonIAP.gameObject.SetActive(false);
                return;
            }

            buttonIAP.onClick =
                () => 
                {
                    _iapShopItem.Purchase();
                };

            UIUtil.SetTexture(iapTexture, _iapShopItem.image);
            // Shows the UV region x 0 to 0.8 and y 0.15 to 0.67. The width is set to height * 0.80
            // / 0.52 so the widget keeps that ratio; a height of 100 gives a width of about 153.8.
            iapTexture.uvRect = new Rect(0.0f, 0.15f, 0.80f, 0.52f);
            UIUtil.SetWidth(iapTexture, UIUtil.GetHeight(iapTexture) * 0.80f / 0.52f);
            getIAPLabel.text = Zenmetor.Localization.Strings.GetStringFormat("GET {0}", UIUtil.FormatHcCurrencyString(_iapShopItem.amount, true));
            priceIAPLabel.text = Zenmetor.Localization.Strings.GetStringFormat("for only {0}", _iapShopItem.GetPriceAsString());
            var iapOvrTimeLeft = _iapShopItem.overrideTimeLeft.Ticks;
            if (iapOvrTimeLeft > 0)
            {
                var time = new DateTime(iapOvrTimeLeft);
                var h = (time.Day > 1 ? (time.Day - 1) * 24 : 0) + time.Hour;
                timerLabelIAP.text = string.Format("{0:00} : {1:00} : {2:00}", h, time.Minute, time.Second);
            }
            else
            {
                timerLabelIAP.text = string.Empty;
            }

            gameObject.SetActive(true);
            buttonIAP.gameObject.SetActive(true);
            button.gameObject.SetActive(false);
        }
        else 
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stops any running appear tweens, then repeats the whole selection and relayout.
    /// </summary>
    private void Refresh()
    {
        StopAllAnimations();
        Init();
    }

    /// <summary>
    /// hc1_pay equal to 1 forces the in-app button off every frame, whatever Init chose.
    /// </summary>
    private void Update()
    {
        if (App.hc1_pay == 1)
        {
            _iapShopItem = null;
            buttonIAP.gameObject.SetActive(false);
        }

        // Returns only when the plate is inactive and timerLabel is unassigned, or when nothing
        // was chosen; with timerLabel set, the countdown keeps running while inactive.
        if (!(gameObject.activeInHierarchy || (timerLabel != null)) || (
               _commonShopItem == null
            && _iapShopItem == null ))
            return;

        // A common item takes precedence, the same order Init uses.
        ShopConfigItem activeItem = _commonShopItem != null ? _commonShopItem : ((ShopConfigItem)_iapShopItem);
        var ovrWeapTimeLeft = activeItem.overrideTimeLeft.Ticks;
        if (ovrWeapTimeLeft > 0)
        {
            var time = new DateTime(ovrWeapTimeLeft);
            var h = (time.Day > 1 ? (time.Day - 1) * 24 : 0) + time.Hour;
            (_commonShopItem != null ? timerLabel : timerLabelIAP).text = string.Format("{0:00} : {1:00} : {2:00}", h, time.Minute, time.Second);
        }
        else if (_lastSaleItem != activeItem || (_commonShopItem == null && !_iapShopItem.readyToShow))
        {
            Refresh();
        }
    }

    public void StopAllAnimations()
    {
        _anims.StopAndClear();
    }

    /// <summary>
    /// Does nothing unless AdvancedUIAnimations is on. Scale, alpha and typing components are added
    /// anew on each call, while distortion components are reused through GetOrAddComponent.
    /// </summary>
    public virtual void PlayAppearAnimation(float delay)
    {
        if (!Singleton.quality.AdvancedUIAnimations) return;

        StopAllAnimations();

        // Only the three added widgets fade, since animateChildren is off; multiplyOriginal scales
        // their existing alpha up from 0.01 over 0.2 s.
        var allTextAlpha = gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1.0f, delay, 0.2f, Interpolators.EasingType.Linear);
        allTextAlpha.animateChildren = false;
        allTextAlpha.multiplyOriginal = true;
        allTextAlpha.AddWidget(nameLabel);
        allTextAlpha.AddWidget(saleLabel);
        allTextAlpha.AddWidget(timerLabel);

        _anims.Add(allTextAlpha);

        _anims.Add(
            button.gameObject.AddComponent<UIAnimationScaleRelative>().
            Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
        // Typing starts at delay + 0.3 and distortion at delay + 0.4, each lasting 0.4 s; the
        // timer labels lag at +0.5 and +0.7.
        _anims.Add(
            nameLabel.gameObject.AddComponent<UIAnimationTypingText>().
            Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            AnimationPresets.SetupPresetForText(nameLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).
            Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            saleLabel.gameObject.AddComponent<UIAnimationTypingText>().
            Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            AnimationPresets.SetupPresetForText(saleLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).
            Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            timerLabel.gameObject.AddComponent<UIAnimationTypingText>().
            Setup(delay + 0.5f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            AnimationPresets.SetupPresetForText(timerLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).
            Setup(delay + 0.7f, 0.4f, Interpolators.EasingType.Linear));

        // The in-app widgets animate on the same schedule whether or not the in-app button is
        // showing.
        _anims.Add(
            buttonIAP.gameObject.AddComponent<UIAnimationScaleRelative>().
            Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            iapTexture.gameObject.AddComponent<UIAnimationScaleRelative>().
            Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            getIAPLabel.gameObject.AddComponent<UIAnimationTypingText>().
            Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            AnimationPresets.SetupPresetForText(getIAPLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).
            Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            priceIAPLabel.gameObject.AddComponent<UIAnimationTypingText>().
            Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            AnimationPresets.SetupPresetForText(priceIAPLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).
            Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            timerLabelIAP.gameObject.AddComponent<UIAnimationTypingText>().
            Setup(delay + 0.5f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(
            AnimationPresets.SetupPresetForText(timerLabelIAP.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).
            Setup(delay + 0.7f, 0.4f, Interpolators.EasingType.Linear));

        // Starts every collected animation together; each one's own delay staggers them.
        _anims.Play();
    }
}

/*
 * Counts the visible, unbought, on-sale items in the given shop config groups, shows that count,
 * and keeps the badge active only when at least one is found. Among those items it tracks the one
 * whose override ends first. Each frame while active it reruns Init once that item's remaining
 * override time reaches zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SaleBadge : MonoBehaviour
{
    public UILabel saleLabel;
    public UISprite saleBadge;

    private CommonShopItem _commonShopItem;
    private IAPShopItem _iapShopItem;
    
    private List<string> _availableGroupsNames;

    public void Init(List<string> groupsNames)
    {
        _availableGroupsNames = groupsNames;
        _commonShopItem = null;
        _iapShopItem = null;
        
        // Null or empty groups return here after the tracked items are cleared, leaving the label
        // and active state as they were.
        if (groupsNames == null || groupsNames.Count == 0)
        {
            return;
        }
        
        ShopConfigItem configItem = null;
        int amount = 0;
        
        foreach (var group in Singleton.shopData.shopConfig.groups)
        {
            if (!_availableGroupsNames.Contains(group.id))
            {
                continue;
            }

            foreach (var itemRef in group.rawItemRefs)
            {
                var weapon = itemRef.item as WeaponShopItem;
                var pack = itemRef.item as PackShopItem;
                var commonShopItem = itemRef.item as CommonShopItem;
                var iapShopItem = itemRef.item as IAPShopItem;
                
                // A null visible counts as visible; only an explicit false skips the item.
                if (itemRef.visible != null && !itemRef.visible.GetValueOrDefault(true))
                {
                    continue;
                }
                else if (weapon != null && weapon.IsBought())
                {
                    //We should not show sale badge if the weapon is bought
                    continue;
                }
                else if (pack != null && pack.IsBought())
                {
                    //We should not show sale badge if the pack is bought
                    continue;
                }
                else if (commonShopItem == null && iapShopItem == null)
                {
                    continue;
                }
                else if (!(commonShopItem != null && commonShopItem.IsOnSale()) && !(iapShopItem != null && iapShopItem.IsOnSale()))
                {
                    continue;
                }
                else
                {
                    amount++;
                    
                    //Getting all sale items with min timer 
                    if (configItem != null && !(configItem.overrideEnd != null &&
                        itemRef.item.overrideEnd != null && 
                        configItem.overrideEnd > itemRef.item.overrideEnd))
                    {
                        continue;
                    }
                    
                    configItem = itemRef.item;
                    _commonShopItem = configItem as CommonShopItem;
                    _iapShopItem = configItem as IAPShopItem;
                }
            }
        }

        saleLabel.text = "" + amount;
        
        // The badge is active only when at least one item was counted, since configItem is set on
        // every count that is not skipped.
        gameObject.SetActive(configItem != null);
    }

    private void Refresh()
    {
        Init(_availableGroupsNames);
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy || (_commonShopItem == null && _iapShopItem == null))
        {
            return;
        }
        
        // The common view is read when present, otherwise the IAP view; Refresh runs once the
        // remaining ticks reach zero or below.
        var notifyTicks = _commonShopItem != null ? _commonShopItem.overrideTimeLeft.Ticks : _iapShopItem.overrideTimeLeft.Ticks;

        if (notifyTicks <= 0)
        {
            Refresh();
        }
    }
}

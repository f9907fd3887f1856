/*
 * Declares a consumable shop plate that adds nothing to CommonShopItemPlate.
 */
using Zenmetor.Localization;
using UnityEngine;

public class ConsumableShopItemPlate : CommonShopItemPlate
{
}

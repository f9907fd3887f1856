/*
 * Declares a shop plate that adds nothing to CommonShopItemPlate and inherits all of its
 * behaviour.
 */
using UnityEngine;
using Zenmetor.Localization;

public class AbilityShopItemPlate : CommonShopItemPlate 
{
}

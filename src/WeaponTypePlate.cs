/*
 * Draws a header plate for a weapon type, with an icon, a localized name, two side lines and a
 * sale badge. SetType and SetWidth lay it out, and a click sends null through onClick because the
 * plate holds no shop item.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponTypePlate : BaseShopItemPlate
{
    public UISprite typeIcon;
    public UISprite lineLeft;
    public UISprite lineRight;
    public UILabel nameLabel;

    public SaleBadge saleBadge;

    /// <summary>
    /// Stays null until SetType is called, and GetWeaponType returns it as it is.
    /// </summary>
    private WeaponData.Type? _weaponType;

    protected override void Awake()
    {
        base.Awake();

        GetComponent<UIBaseButton>().onClick += () => {
            if (onClick != null) {
                onClick(null);
            }
        };
    }
    
    public override void Init(BaseShopItem item)
    {
    }

    public void SetWidth(float width)
    {
        // Each line sits at half the width from centre, and the collider takes the full width. For
        // width 400 the lines sit at -200 and 200, and the badge at (400 - badge width)/2 - 10.
        Util.SetLocalX(lineLeft.cachedTransform, -width / 2f);
        Util.SetLocalX(lineRight.cachedTransform, width / 2f);
        _collider.size = new Vector3(width, _collider.size.y, _collider.size.z);
        Util.SetLocalX(saleBadge.transform, (width - UIUtil.GetWidth(saleBadge.saleBadge)) / 2f - 10);
    }

    public void SetType(WeaponData.Type type)
    {
        _weaponType = type;

        typeIcon.spriteName = type.ToString() + "Type";
        UIUtil.ResizeToSpriteSize(typeIcon, 1.5f);

        nameLabel.text = type.ToLocalizedName(true);
    }

    public void SetSaleBadge(string groupname)
    {
        saleBadge.Init(new List<string> { groupname });
    }

    public WeaponData.Type? GetWeaponType()
    {
        return _weaponType;
    }
}

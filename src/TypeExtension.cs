/// <summary>
/// Turns weapon and ammo enum values into strings: a sprite name built from the enum name,
/// localized display names looked up through Zenmetor.Localization.Strings, and a shop group name
/// that is the bare enum name.
/// </summary>
public static class TypeExtension
{
    public static string ToSpriteName (this WeaponData.Type t) {
        // Appends "Type" to the member name, e.g. Smg gives "SmgType".
        return t.ToString ()+"Type";
    }

    public static string ToLocalizedName(this WeaponData.Type t, bool plural){
        // Only Smg, Shotgun, Railgun, Plasma and Machinegun have keys; Stunner, Pistol, Assault
        // and Sniper reach the default and get the fixed, unlocalized "Unknown type". Machinegun
        // is shown under the Minigun keys.
        switch (t) {
        case WeaponData.Type.Smg:
            return plural ? Zenmetor.Localization.Strings.GetString ("SMGs") : Zenmetor.Localization.Strings.GetString ("SMG");
        case WeaponData.Type.Shotgun:
            return plural ? Zenmetor.Localization.Strings.GetString ("Shotguns") : Zenmetor.Localization.Strings.GetString ("Shotgun");
        case WeaponData.Type.Railgun:
            return plural ? Zenmetor.Localization.Strings.GetString ("Railguns") : Zenmetor.Localization.Strings.GetString ("Railgun");
        case WeaponData.Type.Plasma:
            return plural ? Zenmetor.Localization.Strings.GetString ("Plasmaguns") : Zenmetor.Localization.Strings.GetString ("Plasmagun");
        case WeaponData.Type.Machinegun:
            return plural ? Zenmetor.Localization.Strings.GetString ("Miniguns") : Zenmetor.Localization.Strings.GetString ("Minigun");
        default:
            return "Unknown type";
        }
    }

    public static string ToLocalizedName(this WeaponData.AmmoType t)
    {
		// Every AmmoType member has a case, so the default is hit only by integer values cast
		// outside the enum.
		switch (t) {
		case WeaponData.AmmoType.ArmorPiercing:
			return Zenmetor.Localization.Strings.GetString ("Armor Piercing");
		case WeaponData.AmmoType.Cannon:
			return Zenmetor.Localization.Strings.GetString ("Cannon");
		case WeaponData.AmmoType.Cryo:
			return Zenmetor.Localization.Strings.GetString ("Cryo");
		case WeaponData.AmmoType.Electric:
			return Zenmetor.Localization.Strings.GetString ("Electic");
		case WeaponData.AmmoType.Explosive:
			return Zenmetor.Localization.Strings.GetString ("Explosive");
		case WeaponData.AmmoType.Incendiary:
			return Zenmetor.Localization.Strings.GetString ("Incendiary");
		case WeaponData.AmmoType.Jacketed:
			return Zenmetor.Localization.Strings.GetString ("Jacketed");
		case WeaponData.AmmoType.Plasma:
			return Zenmetor.Localization.Strings.GetString ("Plasma");
		case WeaponData.AmmoType.Railgun:
			return Zenmetor.Localization.Strings.GetString ("Railgun");
		default:
			return "Unknown type";
		}

    }

	public static string ToShopGroupName (this WeaponData.Type t) {
		// Returns the member name unchanged, e.g. Shotgun gives "Shotgun".
		return t.ToString ();
	}
}

/// <summary>
/// A mission's mark on the home map: the icon of its class with the badge of its tier.
/// </summary>
public class MapIcon : NUIElement
{
	UISprite _icon;
	UISprite _tierIcon;

	void Awake()
	{
		GetComponent(ref _icon, "Icon");
		GetComponent(ref _tierIcon, "TierIcon");
	}

	public void Init(string missionClass, int tier)
	{
		_icon.spriteName = "map_" + missionClass;
		UIUtil.SetupTierIcon(_tierIcon, tier);
	}
}

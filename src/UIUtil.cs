using UnityEngine;

/// <summary>
/// Helpers of the interface: the UI's virtual screen (a fixed height of 1536 units, the width
/// following the screen's shape), widget sizes (a widget's size is its scale times its relative
/// size), currency texts with their colours and symbols, and textures and icons.
/// </summary>
public static class UIUtil
{
	const float VirtualHeight = 1536f;

	public static readonly Color ScColor = new Color(0.55f, 0.9f, 0.35f);
	public static readonly Color HcColor = new Color(1f, 0.8f, 0.2f);
	public static readonly Color RpColor = new Color(0.35f, 0.75f, 1f);

	public const string ScSymbol = "SC ";
	public const string HcSymbol = "HC ";
	public const string RpSymbol = "RP ";
	public const string FpSymbol = "FP ";
	public const string SuitSymbol = "SP ";
	public const string EnSymbol = "EN ";

	public static float ScreenHeight()
	{
		return VirtualHeight;
	}

	public static float ScreenWidth()
	{
		return VirtualHeight * Screen.width / Screen.height;
	}

	/// <summary>
	/// UI units per screen pixel.
	/// </summary>
	public static float PixelsToLocal()
	{
		return VirtualHeight / Screen.height;
	}

	/// <summary>
	/// The library's colour code, e.g. [ff0000] for red.
	/// </summary>
	public static string ToNGUIString(Color c)
	{
		Color32 c32 = c;
		return string.Format("[{0:x2}{1:x2}{2:x2}]", c32.r, c32.g, c32.b);
	}

	public static string FormatScCurrencyString(int amount, bool colored = false)
	{
		return Format(amount, ScColor, ScSymbol, colored);
	}

	public static string FormatHcCurrencyString(int amount, bool colored = false)
	{
		return Format(amount, HcColor, HcSymbol, colored);
	}

	public static string FormatRpCurrencyString(int amount, bool colored = false)
	{
		return Format(amount, RpColor, RpSymbol, colored);
	}

	/// <summary>
	/// "hard" and "soft" are the hard and soft currencies; anything else is RP.
	/// </summary>
	public static string FormatCurrencyString(int amount, string currency, bool colored = false)
	{
		if (currency == "hard") return FormatHcCurrencyString(amount, colored);
		if (currency == "soft") return FormatScCurrencyString(amount, colored);
		return FormatRpCurrencyString(amount, colored);
	}

	static string Format(int amount, Color color, string symbol, bool colored)
	{
		return (colored ? ToNGUIString(color) : string.Empty) + symbol + amount;
	}

	public static Vector2 GetSize(UIWidget widget)
	{
		return Vector2.Scale(widget.relativeSize, widget.cachedTransform.localScale);
	}

	/// <summary>
	/// The size of a widget; other elements have none.
	/// </summary>
	public static Vector2 GetSize(IMGUILayoutElement element)
	{
		UIWidget widget = element as UIWidget;
		return widget != null ? GetSize(widget) : Vector2.zero;
	}

	public static float GetWidth(this UIWidget widget)
	{
		return GetSize(widget).x;
	}

	public static float GetHeight(this UIWidget widget)
	{
		return GetSize(widget).y;
	}

	public static void SetSize(this UIWidget widget, float width, float height)
	{
		Vector2 rs = widget.relativeSize;
		Vector3 s = widget.cachedTransform.localScale;
		widget.cachedTransform.localScale = new Vector3(rs.x != 0f ? width / rs.x : s.x, rs.y != 0f ? height / rs.y : s.y, s.z);
	}

	public static void SetSize(this IMGUILayoutElement element, float width, float height)
	{
		UIWidget widget = element as UIWidget;
		if (widget != null) SetSize(widget, width, height);
	}

	public static void SetWidth(this UIWidget widget, float width)
	{
		SetSize(widget, width, GetHeight(widget));
	}

	public static void SetHeight(this UIWidget widget, float height)
	{
		SetSize(widget, GetWidth(widget), height);
	}

	/// <summary>
	/// A label's font size is its scale.
	/// </summary>
	public static void SetFontSize(UILabel label, int size)
	{
		label.cachedTransform.localScale = new Vector3(size, size, 1f);
	}

	public static Vector2 GetTextSize(UILabel label)
	{
		return GetSize(label);
	}

	public static void SetMaterial(UILabel label, Material material)
	{
		label.material = material;
	}

	/// <summary>
	/// Sizes the sprite to its size in the atlas times scale.
	/// </summary>
	public static void ResizeToSpriteSize(this UISprite sprite, float scale)
	{
		UIAtlas.Sprite atlasSprite = sprite.GetAtlasSprite();
		if (atlasSprite == null) return;
		SetSize(sprite, atlasSprite.outer.width * scale, atlasSprite.outer.height * scale);
	}

	public static void SetTexture(this UITexture texture, string path)
	{
		texture.mainTexture = Resources.Load(path, typeof(Texture2D)) as Texture;
	}

	public static void SetTexture(this UITexture texture, Texture image)
	{
		texture.mainTexture = image;
	}

	/// <summary>
	/// The tier badges are the sprites "tier0", "tier1" and so on.
	/// </summary>
	public static void SetupTierIcon(UISprite icon, int tier)
	{
		icon.spriteName = "tier" + tier;
	}
}

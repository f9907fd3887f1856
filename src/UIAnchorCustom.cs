using UnityEngine;

/// <summary>
/// The sides of an area that a widget is anchored to, e.g. by NUIElement.LayoutAbsolute.
/// </summary>
public class UIAnchorCustom : MonoBehaviour
{
	public enum Side
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight
	}

	/// <summary>
	/// Where the side lies from the centre of an area of the given size.
	/// </summary>
	public static Vector2 GetOffset(Side side, Vector2 size)
	{
		float x = side == Side.TopLeft || side == Side.Left || side == Side.BottomLeft ? -0.5f
			: side == Side.TopRight || side == Side.Right || side == Side.BottomRight ? 0.5f : 0f;
		float y = side == Side.TopLeft || side == Side.Top || side == Side.TopRight ? 0.5f
			: side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight ? -0.5f : 0f;
		return new Vector2(x * size.x, y * size.y);
	}
}

/*
 * Holds the interface's shared colours as plain fields that callers can change; each is opaque,
 * since the three-argument Color constructor sets alpha to 1.
 */
using UnityEngine;

/// <summary>
/// The interface's shared colours (Singleton.nui.colors).
/// </summary>
public class UIColors
{
	public Color statsPositive = new Color(0.44f, 0.94f, 0.27f);
	public Color statsNegative = new Color(0.94f, 0.25f, 0.2f);
	public Color statsBlue = new Color(0.27f, 0.66f, 1f);
	public Color energyColor = new Color(0.35f, 0.85f, 1f);
	/// <summary>
	/// These five map one to one onto UIMainButton.Style, with Normal also its fallback;
	/// UIBigButton reads only Normal and Positive.
	/// </summary>
	public Color mainButtonNormal = new Color(0.2f, 0.55f, 0.85f);
	public Color mainButtonPositive = new Color(0.3f, 0.75f, 0.2f);
	public Color mainButtonNegative = new Color(0.8f, 0.22f, 0.18f);
	public Color mainButtonMisc = new Color(0.95f, 0.65f, 0.1f);
	public Color mainButtonDisabled = new Color(0.45f, 0.45f, 0.45f);
}

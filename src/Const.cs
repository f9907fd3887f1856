/// <summary>
/// The game's layer numbers and masks, and fixed names and sizes shared by several classes.
/// Layers 0 and 1 are the engine's own; the game's layers follow from 8.
/// </summary>
public static class Const
{
	public const int LayerDefault = 0;
	public const int LayerTransparentFX = 1;
	public const int LayerGui = 8;
	public const int LayerGui3d = 9;
	public const int LayerHitable = 10;
	public const int LayerSubHitable = 11;
	public const int LayerRagdoll = 12;
	public const int LayerDecal = 13;
	public const int LayerEyeCandy = 14;

	// The level's geometry; characters are hit through their hitable layers.
	public const int MaskObstacles = 1 << LayerDefault;
	public const int MaskAllHitable = 1 << LayerHitable | 1 << LayerSubHitable;
	public const int MaskHitByProjectile = MaskObstacles | MaskAllHitable;

	// The left edge of the shop's model view, in UI units from the screen's left side.
	public const float ShopCameraTextureX = 400f;

	public const string SettingsFileName = "settings.xml";
}

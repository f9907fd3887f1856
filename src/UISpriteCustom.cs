/// <summary>
/// The game's own kind of sprite in its prefabs; it behaves as the library's sprite.
/// </summary>
public class UISpriteCustom : UISprite
{
}

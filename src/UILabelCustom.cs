/// <summary>
/// The game's own kind of label in its prefabs; it behaves as the library's label.
/// </summary>
public class UILabelCustom : UILabel
{
}

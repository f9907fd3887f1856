/// <summary>
/// Data record holding a chance value and two text ids, both defaulting to empty.
/// </summary>
public class BreakthroughChancesText : BaseData
{
	public float chance;
	public string textId = string.Empty;
	public string stateTextId = string.Empty;
}

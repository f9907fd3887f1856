/// <summary>
/// A full-screen window. Only one screen is open at a time: opening one closes the other.
/// </summary>
public class NUIScreen : NUIWindow
{
	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Screen;
	}
}

/// <summary>
/// A window shown over the others. The phone's back key closes the topmost popup.
/// </summary>
public class NUIPopup : NUIWindow
{
	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Popup;
	}
}

using UnityEngine;

/// <summary>
/// A page of the pause popup that shows one text (help, about, credits). The text runs down from the
/// top of the page's area and can be dragged when it is longer than the area, which clips it.
/// </summary>
public class PausePopupContainerWithText : NUIElement
{
	UILabel _label;

	public virtual void Init(PausePopup parentWindow, float width, float height)
	{
		CheckPanelExists();
		UIPanel panel = GetComponent<UIPanel>();
		panel.clipping = UIDrawCall.Clipping.SoftClip;
		panel.clipRange = new Vector4(0f, 0f, width, height);
		if (GetComponent<UIDraggablePanel>() == null) gameObject.AddComponent<UIDraggablePanel>();

		_label = AttachLabel(36, Mathf.RoundToInt(width));
		_label.pivot = UIWidget.Pivot.Top;
		_label.cachedTransform.localPosition = new Vector3(0f, height / 2f, 0f);
	}

	public void SetText(string text)
	{
		_label.text = text;
	}
}

/*
 * Generic popup that, on activation, adds a background sprite sized 1100 by 600 and a close button
 * anchored near its top-right corner, wired to Close.
 */
using UnityEngine;

public class BasePopup : NUIPopup
{
	protected UIBaseButton _closeButton;
	protected UISprite _background;
	
	public bool closeButtonEnabled
	{
		get {
			return _closeButton.gameObject.activeSelf;
		}
		set {
			_closeButton.gameObject.SetActive(value);
		}
	}

	/// <summary>
	/// Appends to the handler. Call it after OnActivate, which assigns Close with = and would
	/// discard anything added earlier.
	/// </summary>
	public void SetCloseButtonAction(System.Action onClick) {
		_closeButton.onClick += onClick;
	}
	
	float _width;
	float _height;
	
	public float width
	{
		get { return _width; }
		// Each setter keeps the other dimension via SetSize.
		set { SetSize(value, height); }
	}
	
	public float height
	{
		get { return _height; }
		set { SetSize(width, value); }
	}
	
	public virtual void SetSize(float width, float height)
	{
		_width = width;
		_height = height;
		
		UIUtil.SetSize(_background, width, height);
	}
	
	protected override void OnActivate()
	{
		CheckPanelExists();

		_background = AttachPrefab<UISprite>("PopupBack", transform);
		SetSize(1100f, 600f);

		_closeButton = AttachPrefab<UIBaseButton>("CloseButton", transform);
		SetZOrder(_closeButton, -1);
		LayoutAbsolute(_closeButton, UIAnchorCustom.Side.TopRight, -60f, -50f, _background);
		_closeButton.onClick = Close;
		
		base.OnActivate();
	}
}

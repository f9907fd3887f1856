using System;
using UnityEngine;

/// <summary>
/// The tutorial's pointer: an arrow at a side of a target on screen with a speaker's line beyond it,
/// and, if asked, a dark veil over the screen except a window that the player should look at. It is a
/// window in front of the others that lets taps through, and it follows its target every frame. Hide
/// closes it; Singleton.tutorial.tip then opens it again.
/// </summary>
public class TutorialTip : NUIWindow
{
	public enum Side
	{
		Top,
		Bottom,
		Left,
		Right
	}

	const int DefaultDistance = 60;
	const float TextGap = 50f;
	const int FrontZ = -100;

	UISprite _arrow;
	UILabel _textLabel;
	readonly UISprite[] _veil = new UISprite[4];

	Transform _target;
	Vector3 _offset;
	Side _side;
	float _arrowShift;
	int _distance;
	Action _onHide;
	bool _veilVisible;
	Vector4 _window;
	bool _activated;

	public bool isActivated
	{
		get { return _activated; }
	}

	public bool isArrowVisible
	{
		get { return _arrow.gameObject.activeSelf; }
		set { _arrow.gameObject.SetActive(value); }
	}

	public static TutorialTip Create()
	{
		TutorialTip tip = Open<TutorialTip>();
		tip.SetZOrder(tip, FrontZ);
		return tip;
	}

	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Popup;
	}

	public override bool IsBlockingInput()
	{
		return false;
	}

	void Awake()
	{
		GetComponent(ref _arrow, "Arrow");
		GetComponent(ref _textLabel, "Text");
		for (int i = 0; i < _veil.Length; i++)
		{
			GetComponent(ref _veil[i], "Veil" + i);
			_veil[i].color = new Color(0f, 0f, 0f, 0.6f);
		}
	}

	protected override void OnActivate()
	{
		_activated = true;
		isArrowVisible = true;
	}

	protected override void OnDeactivate()
	{
		_activated = false;
		_target = null;
	}

	public void SetTarget(Transform target, Side side)
	{
		SetTarget(null, Vector3.zero, target, side, 0f, 0, DefaultDistance, Tutorial.Speakers.None, null, false, Vector4.zero);
	}

	public void SetTarget(string text, Transform target, Side side, float arrowShift, int lineWidth, int distance, Tutorial.Speakers speaker, bool veil = false)
	{
		SetTarget(text, Vector3.zero, target, side, arrowShift, lineWidth, distance, speaker, null, veil, Vector4.zero);
	}

	// The tip stands distance units off the target's side (moved by offset, and by arrowShift along
	// that side). The text wraps at lineWidth (0: no wrapping). The window is given in viewport units:
	// x left, y bottom, z right, w top; a zero window leaves the whole screen under the veil.
	// onHide runs when the tip is hidden.
	public void SetTarget(string text, Vector3 offset, Transform target, Side side, float arrowShift, int lineWidth, int distance,
	                      Tutorial.Speakers speaker, Action onHide, bool veil, Vector4 window)
	{
		_target = target;
		_offset = offset;
		_side = side;
		_arrowShift = arrowShift;
		_distance = distance;
		_onHide = onHide;
		_veilVisible = veil;
		_window = window;

		bool hasText = !string.IsNullOrEmpty(text);
		_textLabel.gameObject.SetActive(hasText);
		_textLabel.lineWidth = lineWidth;
		_textLabel.text = !hasText ? string.Empty : speaker == Tutorial.Speakers.None ? text :
			UIUtil.ToNGUIString(Color.yellow) + Tutorial.GetSpeakerName(speaker) + "\n" + UIUtil.ToNGUIString(Color.white) + text;
		foreach (UISprite part in _veil) part.gameObject.SetActive(veil);

		Follow();
	}

	public void Hide()
	{
		Action onHide = _onHide;
		_onHide = null;
		Close();
		if (onHide != null) onHide();
	}

	void LateUpdate()
	{
		Follow();
	}

	void Follow()
	{
		if (_target == null) return;

		Transform parent = cachedTransform.parent;
		Vector3 target = parent != null ? parent.InverseTransformPoint(_target.position) : _target.position;
		Vector3 outwards = Outwards(_side);
		Vector3 along = new Vector3(-outwards.y, outwards.x, 0f);
		Vector3 p = target + _offset + outwards * _distance + along * _arrowShift;
		cachedTransform.localPosition = new Vector3(p.x, p.y, cachedTransform.localPosition.z);

		// The arrow stands at the tip's place and points back at the target; the text lies beyond it.
		_arrow.cachedTransform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(-outwards.y, -outwards.x) * Mathf.Rad2Deg);
		_textLabel.cachedTransform.localPosition = outwards * TextGap;
		_textLabel.pivot = _side == Side.Top ? UIWidget.Pivot.Bottom : _side == Side.Bottom ? UIWidget.Pivot.Top :
			_side == Side.Left ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;

		if (_veilVisible) LayoutVeil(new Vector2(p.x, p.y));
	}

	static Vector3 Outwards(Side side)
	{
		switch (side)
		{
			case Side.Top: return Vector3.up;
			case Side.Bottom: return Vector3.down;
			case Side.Left: return new Vector3(-1f, 0f, 0f);
			default: return Vector3.right;
		}
	}

	// Four strips around the window: below it, above it, and to its left and right.
	void LayoutVeil(Vector2 tipPosition)
	{
		float w = UIUtil.ScreenWidth(), h = UIUtil.ScreenHeight();
		float left = -w / 2f, right = w / 2f, bottom = -h / 2f, top = h / 2f;
		float x0 = (_window.x - 0.5f) * w, x1 = (_window.z - 0.5f) * w;
		float y0 = (_window.y - 0.5f) * h, y1 = (_window.w - 0.5f) * h;
		PlaceVeil(_veil[0], left, bottom, right, y0, tipPosition);
		PlaceVeil(_veil[1], left, y1, right, top, tipPosition);
		PlaceVeil(_veil[2], left, y0, x0, y1, tipPosition);
		PlaceVeil(_veil[3], x1, y0, right, y1, tipPosition);
	}

	static void PlaceVeil(UISprite sprite, float x0, float y0, float x1, float y1, Vector2 tipPosition)
	{
		UIUtil.SetSize(sprite, Mathf.Max(0f, x1 - x0), Mathf.Max(0f, y1 - y0));
		Vector2 center = new Vector2((x0 + x1) / 2f, (y0 + y1) / 2f) - tipPosition;
		sprite.cachedTransform.localPosition = new Vector3(center.x, center.y, 0f);
	}
}

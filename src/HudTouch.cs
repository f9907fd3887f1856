using UnityEngine;

/// <summary>
/// The HUD's two touch zones, as the UI library reports touches on them (OnPress, OnDrag): dragging
/// on the left one looks around, holding the right one aims (and dragging it moves the aim). The
/// camera takes the drags summed since it last asked. The tutorial switches the zones off and on.
/// </summary>
public class HudTouch : HudComponent
{
	/// <summary>
	/// A zone's object: passes its touches on to the HudTouch above it.
	/// </summary>
	public class Zone : MonoBehaviour
	{
		public bool isLeft;
		public bool isPressed { get; private set; }

		void OnPress(bool pressed)
		{
			isPressed = pressed;
		}

		void OnDrag(Vector2 delta)
		{
			HudTouch touch = GetComponentInParent<HudTouch>();
			if (touch != null)
				touch.OnZoneDrag(this, delta);
		}
	}

	const float LookingAroundTime = 0.5f;

	Zone _leftZone;
	Zone _rightZone;
	Vector2 _rotationDelta;
	float _lastDragTime = float.NegativeInfinity;
	float _lastLeftDragTime = float.NegativeInfinity;

	public bool isLeftZoneEnabled { get; set; }
	public bool isRightZoneEnabled { get; set; }

	public bool isAiming
	{
		get { return isRightZoneEnabled && _rightZone.isPressed; }
	}

	public bool isDragging
	{
		get { return TimeControl.realTime - _lastDragTime < Time.unscaledDeltaTime * 2f; }
	}

	public bool isLookingAround
	{
		get { return TimeControl.realTime - _lastLeftDragTime < LookingAroundTime; }
	}

	void Awake()
	{
		isLeftZoneEnabled = true;
		isRightZoneEnabled = true;
		_leftZone = NUIElement.FindComponent<Zone>(cachedTransform, "LeftZone");
		_rightZone = NUIElement.FindComponent<Zone>(cachedTransform, "RightZone");
		_leftZone.isLeft = true;
	}

	void OnZoneDrag(Zone zone, Vector2 delta)
	{
		if (zone.isLeft ? !isLeftZoneEnabled : !isRightZoneEnabled)
			return;
		_rotationDelta += delta;
		_lastDragTime = TimeControl.realTime;
		if (zone.isLeft)
			_lastLeftDragTime = _lastDragTime;
	}

	public Vector2 GetRotationDeltaAndReset()
	{
		Vector2 delta = _rotationDelta;
		_rotationDelta = Vector2.zero;
		return delta;
	}
}

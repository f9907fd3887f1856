/*
 * Moves the home map camera toward an anchor transform with damped position and rotation. It adds
 * a small offset that follows the current drag, and a quick horizontal swipe changes the tier.
 * Touch input arrives through UICamera's generic event handler, which is set while the component
 * is enabled. A press resets the drag stats, each drag updates a running mean of touch speed and
 * the total drag, and release decides whether to fire onChangeTier before clearing them. SetAnchor
 * changes the target, and LateUpdate then glides the camera there over several frames.
 */
using UnityEngine;
using System;
using EventType = Zenmetor.Plugins.AAnalytics.EventType;

public class HomeMapCamera : MonoBehaviour
{
	public Action<bool> onPress;
	public Action<int> onChangeTier;

	public float positionDamping = 10f;
	public float rotationDamping = 10f;
	public float shiftDamping = 10f;

	public float changeTierDragThreshold = 0.1f;
	/// <summary>
	/// Minimum total drag length needed on release before a tier change fires, measured in touch
	/// positions after scaling by _screenPointToLocal.
	/// </summary>
	private const float minDragToChangeTier = 50f;

	public float maxDrag = 1f;
	public float dragSensitivity = 1f;

	public bool dragEnabled = true;

	private Transform _anchor;
	public PostProcessManager postProcessManager { get; private set; }

	private Vector2 _screenPointToLocal;

	private float _lastTouchTime;
	private Vector2 _lastTouchPos;

	private float _dragTime;
	private Vector3 _shiftSmoothed = Vector3.zero;
	private Vector2 _dragSpeedMean;
	private int _dragSpeedN;
	private Vector2 _dragDelta;

	private Vector3 _position;
	private Quaternion _rotation;

	private void Awake()
	{
		// Scale factor that converts touch positions from pixels to UI-local units before any drag
		// math.
		_screenPointToLocal = new Vector2(UIUtil.PixelsToLocal(), UIUtil.PixelsToLocal());
		_position = transform.position;
		_rotation = transform.rotation;
		_anchor = transform;
		postProcessManager = GetComponentInChildren<PostProcessManager>();
		postProcessManager.enabled = Singleton.quality.PostEffects;
	}

	public void SetAnchor(Transform anchor)
	{
		_anchor = anchor;
	}

	private void LateUpdate()
	{
		// Frame-rate-dependent exponential smoothing: with damping 10 at 60 fps, each frame covers
		// about 1/6 of the remaining distance (10 × 1/60).
		_position = Vector3.Lerp(_position, _anchor.position, Time.deltaTime * positionDamping);
		_rotation = Quaternion.Lerp(_rotation, _anchor.rotation, Time.deltaTime * rotationDamping);

		// Each axis is clamped so the offset never exceeds maxDrag in either direction, then
		// applied along the camera's own right and up axes.
		float hor = Mathf.Clamp(_dragDelta.x * dragSensitivity, -maxDrag, maxDrag);
		float vert = Mathf.Clamp(_dragDelta.y * dragSensitivity, -maxDrag, maxDrag);
		var shift = transform.right * hor + transform.up * vert;

		_shiftSmoothed = Vector3.Lerp(_shiftSmoothed, shift, Time.deltaTime * shiftDamping);

		// The smoothed shift is subtracted, so the camera moves opposite to the drag direction.
		transform.position = _position - _shiftSmoothed;
		transform.rotation = _rotation;
	}

	public bool InMove()
	{
        // Only position is compared; a rotation still easing toward the anchor does not count as
        // moving.
        return !Mathf.Approximately(_position.x, _anchor.position.x) ||
            !Mathf.Approximately(_position.y, _anchor.position.y) ||
            !Mathf.Approximately(_position.z, _anchor.position.z);
	}

	private void OnEnable()
	{
		UICamera.genericEventHandler = gameObject;
	}

	private void OnDisable()
	{
		UICamera.genericEventHandler = null;
	}

	private void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			ProcessTouch(true);
		}
		else
		{
            var speed = _dragDelta.magnitude / _dragTime;
            // Release changes tier only when the mean horizontal speed exceeds
            // changeTierDragThreshold and the total drag exceeds minDragToChangeTier. For example,
            // a 120-unit drag with a mean x speed of 800 yields onChangeTier(-1), and a negative
            // mean x yields +1.
            if (Mathf.Abs(_dragSpeedMean.x) > changeTierDragThreshold && _dragDelta.magnitude > minDragToChangeTier
				&& onChangeTier != null && !Tutorial.IsRunning())
			{
				onChangeTier(_dragSpeedMean.x > 0f ? -1 : 1);
			}

			_dragSpeedMean = Vector2.zero;
			_dragSpeedN = 0;
			_dragDelta = Vector2.zero;
		}

		if (onPress != null)
			onPress(isPressed);
	}

    private bool _temp;

	private void OnDrag(Vector2 drag)
	{
		ProcessTouch(false);
	}

	private void ProcessTouch(bool first)
	{
		var cur = UICamera.currentTouch;
		Vector2 pos = Vector2.Scale(cur.pos, _screenPointToLocal);

		float curTime = TimeControl.realTime;
		float deltaTime = curTime - _lastTouchTime;

		// A fresh press, or any drag while dragEnabled is false, resets every drag stat, so a
		// disabled drag produces no shift and no tier swipe.
		if (first || !dragEnabled)
		{
			_dragSpeedMean = Vector2.zero;
			_dragSpeedN = 0;
			_dragDelta = Vector2.zero;
			_dragTime = 0f;
            _temp = false;
		}
		else
		{
			Vector2 deltaPos = pos - _lastTouchPos;
			Vector2 speed = deltaPos / deltaTime;

			// Incremental running mean: a mean of 100 over 2 samples plus a new speed of 400 gives
			// (200 + 400) / 3 = 200.
			_dragSpeedMean = (_dragSpeedMean * _dragSpeedN + speed) / (_dragSpeedN + 1);

			_dragSpeedN++;
			_dragDelta += deltaPos;
			_dragTime += deltaTime;
		}
		// Stored on every touch, including resets, so the next drag measures its delta from this
		// point.
		_lastTouchPos = pos;
		_lastTouchTime = curTime;
	}
}

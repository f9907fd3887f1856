/*
 * Progress bar that shows the gap to a second value as well as the base fill. When the second
 * value is higher, a plus bar and arrow extend past the fill. When it is lower, a minus bar, or
 * its blue variant when blueMinus is set, is drawn back over the fill. Setting either property
 * redraws through UpdateState, which sizes and places these sprites from the base bar's width and
 * position.
 */
using UnityEngine;

public class StatsProgressBar : UIProgressBarWithBack
{
	[Compact]
	public Vector3 arrowOffset = Vector3.zero;

	private UISprite _arrow;
	private UISprite _arrowPlus;
	private UISprite _arrowMinus;
	private UISprite _arrowBlue;
	private UISprite _barPlus;
	private UISprite _barMinus;
	private UISprite _barBlue;

	/// <summary>
	/// Fills no wider than this are hidden; divided by barMaxWidth, it also sets how big a drop
	/// must be before the minus bar shows.
	/// </summary>
	private const float minBarWidth = 19f;

	private float _alternativeProgressValue;
	private bool _blueMinus = false;

	public bool blueMinus
	{
		get { return _blueMinus; }
		set { _blueMinus = value; UpdateState(); }
	}

	public float alternativeProgressValue
	{
		get { return _alternativeProgressValue; }
		set
		{
			// Clamped to 0 to 1, so the plus bar never extends beyond barMaxWidth.
			_alternativeProgressValue = Mathf.Clamp01(value);
			UpdateState();
		}
	}

	protected override void Awake()
	{
		Util.GetComponent(this, ref _arrow, "Arrow");
		Util.GetComponent(this, ref _arrowPlus, "ArrowPlus");
		Util.GetComponent(this, ref _arrowMinus, "ArrowMinus");
		Util.GetComponent(this, ref _arrowBlue, "ArrowBlue");
		Util.GetComponent(this, ref _barPlus, "BarPlus");
		Util.GetComponent(this, ref _barMinus, "BarMinus");
		Util.GetComponent(this, ref _barBlue, "BarBlue");
		base.Awake();
	}

	protected override void UpdateState()
	{
		base.UpdateState();

		//bar & arrow base
		float width = GetBarWidth();
		Vector2 barScale = bar.cachedTransform.localScale;
		// The base fill and its arrow hide when the fill is no wider than minBarWidth.
		bool barVisible = width > minBarWidth;
		bar.gameObject.SetActive(barVisible);
		_arrow.gameObject.SetActive(barVisible);
		_arrow.cachedTransform.localPosition = bar.cachedTransform.localPosition +
			new Vector3(width, 0f, 0f) + arrowOffset;

		//bar & arrow extra
		float baseInterval = minBarWidth / barMaxWidth;
		float epsilon = 0.001f;
		float interval = alternativeProgressValue - progressValue;
		if (interval > epsilon)
		{
			// The plus bar starts where the fill starts and reaches the second value; for example,
			// progress 0.4 and alternative 0.7 on a 200-wide bar give a width of 140.
			float extendWidth = Mathf.Max(minBarWidth, barMaxWidth * (progressValue + interval));
			UIUtil.SetWidth(_barPlus, extendWidth);
			_barPlus.cachedTransform.localPosition = bar.cachedTransform.localPosition;
			_arrowPlus.cachedTransform.localPosition = bar.cachedTransform.localPosition +
				new Vector3(extendWidth, 0f, 0f) + arrowOffset;
		}
		else if (interval <= -baseInterval)
		{
			// The minus bar spans the dropped part and sits at the fill's end. Its arrow sits at
			// width minus extendWidth, with the x offset mirrored.
			float extendWidth = Mathf.Max(minBarWidth, barMaxWidth * -interval);
			UIUtil.SetWidth(_barMinus, extendWidth);
			_barMinus.cachedTransform.localPosition = bar.cachedTransform.localPosition +
				new Vector3(width, 0f, 0f);
			UIUtil.SetWidth(_barBlue, extendWidth);
			_barBlue.cachedTransform.localPosition = bar.cachedTransform.localPosition +
				new Vector3(width, 0f, 0f);
			Vector3 offset = arrowOffset;
			offset.x = -offset.x;
			_arrowMinus.cachedTransform.localPosition = bar.cachedTransform.localPosition +
				new Vector3(width - extendWidth, 0f, 0f) + offset;
			_arrowBlue.cachedTransform.localPosition = bar.cachedTransform.localPosition +
				new Vector3(width - extendWidth, 0f, 0f) + offset;
		}
		// Visibility is set on every call after sizing, so sprites from an earlier state hide once
		// the interval leaves their range.
		_barPlus.gameObject.SetActive(interval >= epsilon);
		_arrowPlus.gameObject.SetActive(interval >= epsilon);
		_barMinus.gameObject.SetActive(interval <= -baseInterval && !blueMinus);
		_arrowMinus.gameObject.SetActive(interval <= -baseInterval && !blueMinus);
		_barBlue.gameObject.SetActive(interval <= -baseInterval && blueMinus);
		_arrowBlue.gameObject.SetActive(interval <= -baseInterval && blueMinus);
	}
}

/*
 * Progress bar that keeps an arrow sprite at the end of its fill, offset by the bar's pivot and
 * arrowOffset, and never reports a fill narrower than 20.
 */
using UnityEngine;
using EventType = Zenmetor.Plugins.AAnalytics.EventType;

public class XPProgressBar : UIProgressBarWithBack
{
	[Compact]
	public Vector2 arrowOffset = Vector2.zero;

	private UISprite _arrow;

	protected override void Awake()
	{
		Util.GetComponent(this, ref _arrow, "Arrow");
		base.Awake();
	}

	protected override void UpdateState()
	{
		base.UpdateState();
		Vector2 barScale = bar.cachedTransform.localScale;
		// Scales the pivot offset by the bar's scale so the arrow lines up with the drawn edge.
		Vector2 barOffset = Vector2.Scale(bar.pivotOffset, barScale);
		Vector2 offset = barOffset + new Vector2(GetBarWidth(), 0f) + arrowOffset;
		_arrow.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(offset.x, offset.y, -5f);
	}

	public override float GetBarWidth()
	{
		return Mathf.Max(base.GetBarWidth(), 20f);
	}
}

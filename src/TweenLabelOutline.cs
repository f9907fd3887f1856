/*
 * NGUI tweener that moves a UILabel's effect distance from `from` to `to` while the label
 * temporarily uses an outline in effectColor and, if given, labelColor. Init saves the label's
 * effect style, effect colour and colour before applying the temporary ones, and the finishing
 * update restores them and clears _init. The next update then runs Init again, so a replay first
 * saves the label's current state.
 */
using UnityEngine;

/// <summary>
/// Tween the label's outline distance.
/// </summary>
[AddComponentMenu("NGUI/Tween/LabelOutline")]
public class TweenLabelOutline : UITweener {
    public Vector3 from = Vector2.zero;
	public Vector3 to = Vector2.one;

    public Color effectColor;
    /// <summary>
    /// Nullable: when it has no value, the label's own colour is neither changed nor restored.
    /// </summary>
    public Color? labelColor;
    UILabel _label;
    UILabel.Effect _prevEffect;
    Color _prevEffectColor;
    Color _prevColor;
	bool _init = false;

	/// <summary>
	/// Tween the value.
	/// </summary>
	protected override void OnUpdate(float factor, bool isFinished) {
        if(!_init)
        {
			Init();
        }
		
        if (_label != null)
        {
            // The Vector3 ends are converted to Vector2, so their z is ignored.
            _label.effectDistance = Vector2.Lerp(from, to, factor);

            if (isFinished)
            {
                _label.effectStyle = _prevEffect;
                _label.effectColor = _prevEffectColor;
                if(labelColor.HasValue)
                {
                    _label.color = _prevColor;
                }
				// Cleared so that a later replay saves the label's state again before changing it.
				_init = false;
            }
        }
	}

	void Init() {
		_init = true;
		_label = GetComponent<UILabel>();
		if(_label != null) {
			_prevEffectColor = _label.effectColor;
			_label.effectColor = effectColor;

            _prevEffect = _label.effectStyle;
            _prevColor = _label.color;
            _label.effectStyle = UILabel.Effect.Outline;
            if(labelColor.HasValue)
            {
                _label.color = labelColor.Value;
            }
		}
	}

	/// <summary>
	/// Start the tweening operation.
	/// </summary>
	public static TweenLabelOutline Begin(GameObject go, float duration, Vector2 to, Color effectColor, Color? labelColor) {
		TweenLabelOutline comp = UITweener.Begin<TweenLabelOutline>(go, duration);
		comp.to = to;
        comp.effectColor = effectColor;
        comp.labelColor = labelColor;
		// Forces Init to save the current label state now, even when the component is being
		// reused.
		comp._init = false;
		comp.Init();
		
		// With zero or negative duration, the tween jumps to its end, restores the original style
		// at once, and is disabled.
		if (duration <= 0f) {
			comp.Sample(1f, true);
			comp.enabled = false;
		} 
		
		return comp;
	}

	/// <summary>
	/// Check if a target is already being tweened
	/// </summary>
	public static bool IsRunning(GameObject go) {
		TweenLabelOutline ret = go.GetComponent<TweenLabelOutline>();
		return ret != null && ret.enabled;
	}
}

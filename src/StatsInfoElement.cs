/*
 * Shows one stat row: a name, a number that counts to its new value, an optional second number,
 * and a progress bar that shows both as fractions of a maximum. SetInfo picks colours and
 * visibility by Mode. Compare shows both numbers, while Override shows only the new one, coloured
 * by the direction of change. SetInfo then starts the count tweens through SetVals and stores
 * normalized bar targets, which Update eases toward each frame. SetSubstituteValues has to be
 * called before SetInfo for its range to affect the displayed numbers.
 */
using UnityEngine;
using EventType = Zenmetor.Plugins.AAnalytics.EventType;

public class StatsInfoElement : NUIElement
{
	public enum Mode
	{
		Compare,
		Override
	}

	private StatsProgressBar _progressBar;
	private UISprite _statBack;
	private UISprite _line;
	private UILabel _statLabel;
	private UILabel _valLabel;
	private UILabel _alternativeValLabel;
	private UISprite _icon;

	/// <summary>
	/// Holds the entrance animations so that SetInfo or a new appear call can stop and clear them
	/// first.
	/// </summary>
	private UIAnimationList _anims = new UIAnimationList(16);

	private float _maxValue;

	private float _val;
	private float _valSmoothed;
	private float _alternativeVal;
	private float _alternativeValSmoothed;

	private float _prevVal;
	private float _prevAlternativeVal;

	private float _minValSubstitute;
	private float _maxValSubstitute;

	private void Awake()
	{
		GetComponent(ref _progressBar, "StatsProgressBar");
		GetComponent(ref _statBack, "StatBack");
		GetComponent(ref _statLabel, "StatLabel");
		GetComponent(ref _valLabel, "ValLabel");
		GetComponent(ref _alternativeValLabel, "AlternativeValLabel");
		GetComponent(ref _line, "Line");
		GetComponent(ref _icon, "Icon");
		_icon.gameObject.SetActive(false);
	}

	public void SetInfo(string name, float val, float alternativeVal, float maxVal,
		Mode mode, bool blueMinus)
	{
		SetInfo(name, val, alternativeVal, maxVal, mode, null, Color.white, blueMinus);
	}

	public void SetInfo(string name, float val, float alternativeVal, float maxVal,
		Mode mode, string iconSprite, Color iconColor, bool blueMinus)
	{
		_anims.StopAndClear();

		_statLabel.text = name;

		// Values equal to one decimal place count as the same; 4.96 and 5.04 both round to 50. val
		// then takes alternativeVal, so no difference is shown.
		bool sameVals = Mathf.RoundToInt(10f * val) == Mathf.RoundToInt(10f * alternativeVal);
		if (sameVals) val = alternativeVal;
		_maxValue = maxVal;

		if (mode == Mode.Compare)
		{
			_valLabel.color = Color.white;
			_alternativeValLabel.color = alternativeVal > val
				? Singleton.nui.colors.statsPositive
				: Singleton.nui.colors.statsNegative;
			SetVals(val, alternativeVal);
			_alternativeValLabel.gameObject.SetActive(!sameVals);
		}
		else if (mode == Mode.Override)
		{
			// Override colours its single number white if unchanged, positive if it rises, and
			// otherwise blue when blueMinus is set, or negative if not.
			_valLabel.color = sameVals
				? Color.white
				: alternativeVal > val
				? Singleton.nui.colors.statsPositive
				: blueMinus
				? Singleton.nui.colors.statsBlue
				: Singleton.nui.colors.statsNegative;
			_alternativeValLabel.gameObject.SetActive(false);
			// Override passes no second value, so only the val label tweens and
			// _prevAlternativeVal keeps its old value.
			SetVals(sameVals ? val : alternativeVal, null);
		}

		bool withIcon = iconSprite != null;
		_icon.gameObject.SetActive(withIcon);
		if (withIcon)
		{
			_icon.spriteName = iconSprite;
			UIUtil.ResizeToSpriteSize(_icon, 0.7f);
			_icon.color = iconColor;
		}

		// Precondition: maxVal is non-zero, since both bar targets are divided by it.
		_val = val / maxVal;
		_alternativeVal = alternativeVal / maxVal;
		// A real difference under 0.02 of the bar is widened to exactly 0.02 in the same
		// direction; for example, 0.50 against 0.51 becomes 0.50 against 0.52.
		if (!sameVals && Mathf.Abs(_val - _alternativeVal) < 0.02f)
			_alternativeVal = _val + Mathf.Sign(_alternativeVal - _val) * 0.02f;

		_progressBar.blueMinus = blueMinus;
	}

	public void SetSubstituteValues(float min, float max)
	{
		_minValSubstitute = min;
		_maxValSubstitute = max;
	}

	private void SetVals(float val, float? alternativeVal)
	{
		// Substitution applies only when both bounds are non-zero and maps 0 to _maxValue linearly
		// onto min to max; for example, 50 with a max of 100 and a range of 10 to 30 shows 20.
		if (_minValSubstitute != 0f && _maxValSubstitute != 0f)
			val = (val * (_maxValSubstitute - _minValSubstitute)) / _maxValue + _minValSubstitute;

		var tweener = Util.GetOrAddComponent<UIAnimationCountText>(_valLabel.gameObject);
		tweener.destroyOnFinish = false;
		// Whole numbers tween as whole numbers; other values use the "0.#" format with one
		// decimal.
		tweener.round = Mathf.Ceil(val) == val;
		// Counts from the number shown by the previous call (0 the first time) rather than
		// restarting from zero.
		tweener.Setup(_prevVal, val, 0f, 0.33f, Interpolators.EasingType.SinusoidalOut,
			(v) => v.ToString("0.#"));
		tweener.Play();
		_prevVal = val;

		if (alternativeVal != null)
		{
			var val2 = alternativeVal.Value;
			if (_minValSubstitute != 0f && _maxValSubstitute != 0f)
				val2 = (val2 * (_maxValSubstitute - _minValSubstitute)) / _maxValue + _minValSubstitute;

			var tweener2 = Util.GetOrAddComponent<UIAnimationCountText>(_alternativeValLabel.gameObject);
			tweener2.destroyOnFinish = false;
			tweener2.round = Mathf.Ceil(val2) == val2;
			tweener2.Setup(_prevAlternativeVal, val2, 0f, 0.33f, Interpolators.EasingType.SinusoidalOut,
				(v) => v.ToString("0.#"));
			tweener2.Play();
			_prevAlternativeVal = val2;
		}
	}

	public void ResetSmooth()
	{
		// -1 lies below any bar target, so the next Update eases the bar in from there.
		_valSmoothed = -1f;
		_alternativeValSmoothed = -1f;
	}

	private float smoothDamping
	{
		// Without advanced animations, the huge damping pushes the Lerp factor above 1, which
		// Mathf.Lerp clamps, so the bar reaches its target in one frame.
		get { return Singleton.quality.AdvancedUIAnimations ? 10 : 1000000; }
	}

	private void Update()
	{
		// The 0.001 tolerance stops updates once the bar is close, leaving it within that distance
		// of the target rather than exactly on it.
		if (Mathf.Abs(_valSmoothed - _val) > 0.001f)
		{
			_valSmoothed = Mathf.Lerp(_valSmoothed, _val, Time.deltaTime * smoothDamping);
			_progressBar.progressValue = _valSmoothed;
		}

		if (Mathf.Abs(_alternativeValSmoothed - _alternativeVal) > 0.001f)
		{
			_alternativeValSmoothed = Mathf.Lerp(_alternativeValSmoothed, _alternativeVal, Time.deltaTime * smoothDamping);
			_progressBar.alternativeProgressValue = _alternativeValSmoothed;
		}
	}

	public void PlayAppearAnimation(float delay)
	{
		// An entrance that is still playing is not restarted.
		if (_anims.IsPlaying()) return;
		_anims.StopAndClear();

		ResetSmooth();

		// The alpha fade and bar scaling start at delay, while the label typing and distortion
		// start 0.3 and 0.4 later.
		var anim1 = gameObject.AddComponent<UIAnimationAlpha>()
			.Setup(0.01f, 1f, delay, 0.3f, Interpolators.EasingType.BackIn);
		anim1.animateChildren = true;
		anim1.includeInactive = true;
		_anims.Add(anim1);
		_anims.Add(_statBack.gameObject.AddComponent<UIAnimationScaleRelative>()
			.Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
		_anims.Add(_statLabel.gameObject.AddComponent<UIAnimationTypingText>()
			.Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
		_anims.Add(_statLabel.gameObject.AddComponent<UIAnimationShaderDistortionTextureLabel>()
			.SetupPresetForText().Setup(delay + 0.4f, 0.3f, Interpolators.EasingType.Linear));
		_anims.Add(_line.gameObject.AddComponent<UIAnimationScaleRelative>()
			.Setup(new Vector2(1f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));

		_anims.ForEach(a => a.Play());
	}
}

/*
 * Lays out a fixed pool of StatsInfoElement rows in a vertical UIGrid and fills them in order.
 * Init creates rows up to maxCount. ClearStats hides them all and restarts filling at the first
 * row. Each AddStat overload activates the next free row, sets its values and re-spaces the grid
 * so the active rows share the height evenly. PlayAppearAnimation staggers the entrance of the
 * active rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EventType = Zenmetor.Plugins.AAnalytics.EventType;

public class StatsGrid : MonoBehaviour
{
	private UIGrid _grid;
	private List<StatsInfoElement> _statsInfoElements = new List<StatsInfoElement>();
	private int _statsCount;

	public float height = 200f;

	public void Init(int maxCount)
	{
		// Init can be called again: the grid component is reused and only missing rows are
		// created, so the pool never shrinks.
		_grid = Util.GetOrAddComponent<UIGrid>(gameObject);
		_grid.arrangement = UIGrid.Arrangement.Vertical;
		while (_statsInfoElements.Count < maxCount)
		{
			var element = Util.CreateGameObject("StatsInfoElement").GetComponent<StatsInfoElement>();
			Util.SetParentAndReset(element.transform, _grid.transform);
			_statsInfoElements.Add(element);
		}
	}

	public void ClearStats()
	{
		_statsInfoElements.ForEach(e =>
		{
			e.gameObject.SetActive(false);
		});
		_statsCount = 0;
	}

	public void AddStat(string name, float val, float alternativeVal, float maxVal,
		StatsInfoElement.Mode mode)
	{
		// The shorter overloads pass no icon, a white icon colour and, unless given, blueMinus
		// false.
		AddStat(name, val, alternativeVal, maxVal, mode, null, Color.white, false);
	}

	public void AddStat(string name, float val, float alternativeVal, float maxVal,
		StatsInfoElement.Mode mode, bool blueMinus)
	{
		AddStat(name, val, alternativeVal, maxVal, mode, null, Color.white, blueMinus);
	}

	public void AddStat(string name, float val, float alternativeVal, float maxVal,
		StatsInfoElement.Mode mode, string iconSprite, Color iconColor, bool blueMinus)
	{
		// Calls beyond the pool size, including any made before Init, are ignored without error.
		if (_statsCount >= _statsInfoElements.Count) return;

		_statsInfoElements[_statsCount].gameObject.SetActive(true);
		// Zero substitutes turn substitution off in StatsInfoElement.SetVals; otherwise a reused
		// row could keep a range from an earlier AddStatWithSubstitutions. This has to come before
		// SetInfo, which reads the range.
		_statsInfoElements[_statsCount].SetSubstituteValues(0f, 0f);
		_statsInfoElements[_statsCount].SetInfo(
			name, val, alternativeVal, maxVal, mode, iconSprite, iconColor, blueMinus);
		_statsCount++;
		Reposition();
	}

	public void AddStatWithSubstitutions(string name, float val, float alternativeVal, float maxVal,
		float minSub, float maxSub, StatsInfoElement.Mode mode)
	{
		AddStatWithSubstitutions(name, val, alternativeVal, maxVal, minSub, maxSub, mode, null, Color.white, false);
	}

	public void AddStatWithSubstitutions(string name, float val, float alternativeVal, float maxVal,
		float minSub, float maxSub, StatsInfoElement.Mode mode, bool blueMinus)
	{
		AddStatWithSubstitutions(name, val, alternativeVal, maxVal, minSub, maxSub, mode,
			null, Color.white, blueMinus);
	}

	public void AddStatWithSubstitutions(string name, float val, float alternativeVal, float maxVal,
		float minSub, float maxSub, StatsInfoElement.Mode mode, string iconSprite, Color iconColor, bool blueMinus)
	{
		if (_statsCount >= _statsInfoElements.Count) return;

		_statsInfoElements[_statsCount].gameObject.SetActive(true);
		// Set before SetInfo because SetInfo calls SetVals, which reads this range.
		_statsInfoElements[_statsCount].SetSubstituteValues(minSub, maxSub);
		_statsInfoElements[_statsCount].SetInfo(
			name, val, alternativeVal, maxVal, mode, iconSprite, iconColor, blueMinus);
		_statsCount++;
		Reposition();
	}

	private void Reposition()
	{
		// Active rows split the total height; for example, 200 over 4 rows gives a cellHeight of
		// 50.
		float cellHeight = _statsCount > 0 ? height / _statsCount : 1f;
		_grid.cellHeight = cellHeight;
		_grid.Reposition();
	}

	public void PlayAppearAnimation()
	{
		// Plays only when the quality setting allows advanced UI animations. Active rows are
		// staggered by 0.15 each, so the third active row starts at 0.3.
		if (!Singleton.quality.AdvancedUIAnimations) return;
		float delay = 0f;
		foreach (var statsInfoElement in _statsInfoElements)
		{
			if (statsInfoElement.gameObject.activeSelf)
			{
				statsInfoElement.PlayAppearAnimation(delay);
				delay += 0.15f;
			}
		}
	}

	private void Update()
	{
	}
}

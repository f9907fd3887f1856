/*
 * Shows a shop item's overrideTimeLeft on this object's UILabel; SetTime needs a non-null item and
 * sets the text at once, and Update keeps refreshing it each frame. When the time is zero or
 * negative, the text is left as it was.
 */
using Zenmetor.Localization;
using UnityEngine;

public class ShopTimer : MonoBehaviour
{
  public GameObject timerBack;

  UILabel _timer;
  CommonShopItem _currentItem;

  /// <summary>
  /// Cached lazily so that SetTime works even when it is called before this object has updated.
  /// </summary>
  UILabel _timerLabel
  {
    get
    {
      if(_timer == null)
      {
        _timer = transform.GetComponent<UILabel>();
      }
      return _timer;
    }
  }

  public void SetTime(CommonShopItem item)
  {
    _currentItem = item;

    var overrideT = _currentItem.overrideTimeLeft;
    if(overrideT.Ticks > 0)
    {
      // The tick count is read as a date counted from day 1, so Day is the whole days plus one: 1
      // day 5 h gives Day 2, shown as "2 days", while anything under a day shows as hours, minutes
      // and seconds.
      var timer = new System.DateTime(overrideT.Ticks);

      _timerLabel.text = timer.Day > 1 ? 
        Strings.GetStringFormat("{0} days", timer.Day) : 
        timer.ToString("HH : mm : ss");
    }
  }

  void Update()
  {
    if(_timerLabel == null || _currentItem == null)
      return;

    var overrideT = _currentItem.overrideTimeLeft;
    if(overrideT.Ticks > 0)
    {
      var timer = new System.DateTime(overrideT.Ticks);

      _timerLabel.text = timer.Day > 1 ? 
        Strings.GetStringFormat("{0} days", timer.Day) : 
        timer.ToString("HH : mm : ss");
    }
  } 

  /// <summary>
  /// The caller owns the list and plays it; the label's typing and distortion start 0.3 s and 0.4 s
  /// after the backdrop.
  /// </summary>
  public void AddAppearAnimations(ref UIAnimationList anims, float delay)
  {
    if(timerBack != null)
    {
      anims.Add(timerBack.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.4f));
    }

    if(_timerLabel != null)
    {
      anims.Add(_timerLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f));
      anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_timerLabel.gameObject)).Setup(delay + 0.4f, 0.4f));
    }
  }
}

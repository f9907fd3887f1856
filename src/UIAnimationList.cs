using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A group of animations played, stopped and checked together. Entries may be gone (animations
/// that destroyed themselves when they finished); they are skipped.
/// </summary>
public class UIAnimationList : List<UIAnimation>
{
	public UIAnimationList(int capacity) : base(capacity)
	{
	}

	public void Play()
	{
		foreach (UIAnimation a in this.ToList()) if (a != null) a.Play();
	}

	public void Stop()
	{
		foreach (UIAnimation a in this.ToList()) if (a != null) a.Stop();
	}

	public void StopAndClear()
	{
		Stop();
		Clear();
	}

	public bool IsPlaying()
	{
		return this.Any(a => a != null && a.isPlaying);
	}

	/// <summary>
	/// The animation that ends last.
	/// </summary>
	public UIAnimation GetLongest()
	{
		return this.Where(a => a != null).OrderByDescending(a => a.delayBeforeStart + a.duration).FirstOrDefault();
	}
}

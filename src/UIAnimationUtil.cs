using System;
using UnityEngine;

/// <summary>
/// Finds, plays and stops the animations on an object and its children, by id or all at once.
/// </summary>
public static class UIAnimationUtil
{
	public static UIAnimation GetUIAnimationById(this Component c, string id)
	{
		foreach (UIAnimation a in c.GetComponentsInChildren<UIAnimation>(true))
			if (a.id == id) return a;
		return null;
	}

	public static void GetAllUIAnimationsById(this Component c, string id, Action<UIAnimation> action)
	{
		foreach (UIAnimation a in c.GetComponentsInChildren<UIAnimation>(true))
			if (a.id == id) action(a);
	}

	public static void PlayAllUIAnimations(this Component c)
	{
		foreach (UIAnimation a in c.GetComponentsInChildren<UIAnimation>(true)) a.Play();
	}

	public static void StopAllUIAnimations(this Component c)
	{
		foreach (UIAnimation a in c.GetComponentsInChildren<UIAnimation>(true)) a.Stop();
	}
}

/*
 * Base for home screens that reloads shop data and opens a HomeOverlay on activation, unless a
 * subclass returns false from IsWithHomeOverlay, then closes and drops the overlay on
 * deactivation. The back-button helpers pass calls on to the overlay and do nothing while none is
 * open.
 */
using System;
using UnityEngine;
using EventType = Zenmetor.Plugins.AAnalytics.EventType;

public abstract class BaseHomeScreen : NUIScreen
{
	protected HomeOverlay _homeOverlay;

	protected virtual bool IsWithHomeOverlay()
	{
		return true;
	}

	public Action GetLastBackAction()
	{
		return _homeOverlay != null ? _homeOverlay.lastBackButtonAction : null;
	}

	public void SetBackButtonAction(Action action)
	{
		if (_homeOverlay != null)
		{
			_homeOverlay.SetBackButtonAction(action);
		}
	}

	public void AddBackButtonAction(Action action)
	{
		if (_homeOverlay != null)
		{
			_homeOverlay.AddBackButtonAction(action);
		}
	}

	protected override void OnActivate()
	{
		Singleton.shopData.TryReload();

		if (IsWithHomeOverlay())
		{
			_homeOverlay = HomeOverlay.Open();
		}
		base.OnActivate();
	}

	protected override void OnDeactivate()
	{
		if (_homeOverlay != null)
		{
			_homeOverlay.Close();
			_homeOverlay = null;
		}
		base.OnDeactivate();
	}
}

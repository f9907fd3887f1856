/*
 * Drives the home map scene: it plays appear animations and turns the map camera off whenever any
 * popup-priority window is open. It switches between tier children by re-anchoring that camera.
 */
using UnityEngine;
using EventType = Zenmetor.Plugins.AAnalytics.EventType;

public class HomeMapView : MonoBehaviour
{
	public HomeMapCamera mapCamera;

	private void Awake()
	{
	}

	public void PlayAppearAnimation()
	{
		UIAnimationUtil.StopAllUIAnimations(this);
		UIAnimationUtil.PlayAllUIAnimations(this);
	}

	private void OnEnable()
	{
		mapCamera.GetComponent<Camera>().DoClear();
		PlayAppearAnimation();
        Singleton.nui.windowManager.onWindowOpen += OnWindowOpen;
		Singleton.nui.windowManager.onWindowClose += OnWindowClose;
	}

	private void OnDisable()
	{
		// Skips unsubscribing when Singleton.Exists() returns false.
		if (Singleton.Exists())
		{
            Singleton.nui.windowManager.onWindowOpen -= OnWindowOpen;
			Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
		}
	}

	private void OnWindowOpen(NUIWindow win)
	{
		RefreshModality();
	}

	private void OnWindowClose(NUIWindow win)
	{
		RefreshModality();
	}

	private void RefreshModality()
	{
		// Disabling the HomeMapCamera stops its LateUpdate and, through its OnDisable, clears
		// UICamera's generic event handler, so the map ignores touches while a popup is open.
		mapCamera.enabled =
			Singleton.nui.windowManager.GetActiveWindowsCount((w) => w.GetDepthOrderPriority() == NUIWindow.DepthOrderPriority.Popup) == 0;
	}

    public void SwitchTier(int tier)
    {
	    GameObject t = null;
	    SwitchTier(tier, ref t);
    }

    public void SwitchTier(int tier, ref GameObject tierContainer)
	{
		// Expects a child named like "Tier2" that holds a "Camera" child; that child's transform
		// becomes the new camera anchor.
		var tierName = "Tier" + tier;
		tierContainer = Util.QuickFindChild(gameObject, tierName);
		var camAnchor = Util.QuickFindChild(tierContainer, "Camera").transform;
		mapCamera.SetAnchor(camAnchor);
		PlayAppearAnimation();
	}

}

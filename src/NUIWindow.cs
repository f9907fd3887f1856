using UnityEngine;

/// <summary>
/// A window of the framework: a screen, an overlay or a popup. Windows are opened and closed
/// through the window manager, which keeps them in opening order.
/// </summary>
public class NUIWindow : NUIElement
{
	public enum DepthOrderPriority
	{
		Screen,
		Window,
		Popup
	}

	/// <summary>
	/// Opens the window, on top of the open ones, from the prefab named after its type.
	/// </summary>
	public static T Open<T>() where T : NUIWindow
	{
		return Open<T>(typeof(T).Name);
	}

	/// <summary>
	/// A null prefab builds the window from an empty object.
	/// </summary>
	public static T Open<T>(string prefab) where T : NUIWindow
	{
		return Singleton.nui.windowManager.Open<T>(prefab);
	}

	/// <summary>
	/// The same as NUIElement's GetComponent(ref, path), for callers that pass the field as out.
	/// </summary>
	public void GetComponent<T>(out T component, string path) where T : Component
	{
		component = FindComponent<T>(cachedTransform, path);
	}

	public void Close()
	{
		Singleton.nui.windowManager.Close(this);
	}

	public virtual DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Window;
	}

	/// <summary>
	/// A cached window is switched off when it closes and opened again next time; the others are
	/// destroyed.
	/// </summary>
	public virtual bool IsCached()
	{
		return true;
	}

	public virtual bool IsBlockingInput()
	{
		return true;
	}

	/// <summary>
	/// How much the window darkens what lies behind it.
	/// </summary>
	public virtual float GetFadeAlpha()
	{
		return 0f;
	}

	/// <summary>
	/// Places the window's parts for the screen size; runs after each activation.
	/// </summary>
	protected virtual void OnLayout()
	{
	}

	internal void Layout()
	{
		OnLayout();
	}
}

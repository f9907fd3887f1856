using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Opens and closes the windows and keeps the open ones in opening order, so the last popup opened
/// is the one on top (the one the back key closes). A closed window that asks to be cached is kept
/// switched off and reused by the next Open of its type; one is kept per type.
/// </summary>
public class NUIWindowManager
{
	readonly Transform _root;
	readonly Dictionary<Type, NUIWindow> _cached = new Dictionary<Type, NUIWindow>();

	public NUIWindowManager(Transform root)
	{
		_root = root;
		activeWindows = new List<NUIWindow>();
	}

	public List<NUIWindow> activeWindows { get; private set; }

	public NUIScreen screen { get; private set; }

	public event Action<NUIWindow> onWindowOpen;
	public event Action<NUIWindow> onWindowClose;

	/// <summary>
	/// Opens a window of the type on top (a cached one if there is). A popup of the type that is
	/// open already is brought to the top and handed back, as App's purchase callback expects when
	/// it opens the waiting popup to close it. Opening a screen first closes the screen that is open,
	/// so reopening the same screen activates it again.
	/// </summary>
	public T Open<T>(string prefab) where T : NUIWindow
	{
		if (typeof(NUIScreen).IsAssignableFrom(typeof(T)))
		{
			if (screen != null) Close(screen);
		}
		else
		{
			T open = (T)activeWindows.LastOrDefault(w => w.GetType() == typeof(T));
			if (open != null)
			{
				activeWindows.Remove(open);
				activeWindows.Add(open);
				return open;
			}
		}

		T window;
		NUIWindow cached;
		if (_cached.TryGetValue(typeof(T), out cached) && cached != null)
		{
			_cached.Remove(typeof(T));
			window = (T)cached;
			window.gameObject.SetActive(true);
		}
		else
		{
			window = NUIElement.InstantiatePrefab<T>(prefab, _root);
		}

		NUIScreen newScreen = window as NUIScreen;
		if (newScreen != null) screen = newScreen;
		activeWindows.Add(window);
		window.Activate();
		window.Layout();
		if (onWindowOpen != null) onWindowOpen(window);
		return window;
	}

	public void Close(NUIWindow window)
	{
		if (!activeWindows.Remove(window)) return;
		if (window == screen) screen = null;
		window.Deactivate();
		window.gameObject.SetActive(false);
		NUIWindow cached;
		if (window.IsCached() && !(_cached.TryGetValue(window.GetType(), out cached) && cached != null))
			_cached[window.GetType()] = window;
		else
			UnityEngine.Object.Destroy(window.gameObject);
		if (onWindowClose != null) onWindowClose(window);
	}

	/// <summary>
	/// The topmost open window of the type.
	/// </summary>
	public T FindActiveWindowOfType<T>() where T : NUIWindow
	{
		for (int i = activeWindows.Count - 1; i >= 0; i--)
		{
			T window = activeWindows[i] as T;
			if (window != null) return window;
		}
		return null;
	}

	public int GetActiveWindowsCount(Func<NUIWindow, bool> match)
	{
		return activeWindows.Count(w => w != null && match(w));
	}

}

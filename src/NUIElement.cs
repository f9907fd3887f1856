using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base of every piece of the window framework. An element is made from a prefab loaded by name,
/// finds its parts by child path, and attaches further prefabs, elements and labels that it owns:
/// they are removed again when the element is deactivated or removed.
/// On a blank placeholder prefab the element makes the children and components its code asks for.
/// </summary>
public class NUIElement : MonoBehaviour, IMGUILayoutElement
{
	readonly List<Component> _attached = new List<Component>();
	readonly List<Component> _tempComponents = new List<Component>();
	Transform _cachedTransform;
	bool _active;

	public Transform cachedTransform
	{
		get
		{
			if (_cachedTransform == null) _cachedTransform = transform;
			return _cachedTransform;
		}
	}

	public static T Create<T>() where T : NUIElement
	{
		return Create<T>(typeof(T).Name);
	}

	public static T Create<T>(string prefab) where T : NUIElement
	{
		T element = InstantiatePrefab<T>(prefab, null);
		element.Activate();
		return element;
	}

	/// <summary>
	/// Deactivates the element, then destroys it at the end of the frame. It is switched off at once
	/// so that grids and lists rebuilt in the same frame no longer see it.
	/// </summary>
	public virtual void Remove()
	{
		Deactivate();
		gameObject.SetActive(false);
		Destroy(gameObject);
	}

	protected virtual void OnActivate()
	{
	}

	protected virtual void OnDeactivate()
	{
	}

	internal void Activate()
	{
		_active = true;
		OnActivate();
	}

	internal void Deactivate()
	{
		if (!_active) return;
		_active = false;
		OnDeactivate();
		foreach (Component c in _attached)
		{
			if (c == null) continue;
			NUIElement element = c as NUIElement;
			if (element != null)
			{
				element.Remove();
			}
			else
			{
				c.gameObject.SetActive(false);
				Destroy(c.gameObject);
			}
		}
		_attached.Clear();
		foreach (Component c in _tempComponents)
		{
			if (c != null) Destroy(c);
		}
		_tempComponents.Clear();
	}

	public void GetComponent<T>(ref T component, string path) where T : Component
	{
		component = FindComponent<T>(cachedTransform, path);
	}

	/// <summary>
	/// A prefab instance under the parent, owned by this element until it deactivates.
	/// </summary>
	public T AttachPrefab<T>(string prefab) where T : Component
	{
		return AttachPrefab<T>(prefab, cachedTransform);
	}

	public T AttachPrefab<T>(string prefab, Transform parent) where T : Component
	{
		T c = InstantiatePrefab<T>(prefab, parent);
		_attached.Add(c);
		return c;
	}

	/// <summary>
	/// Like AttachPrefab, and an attached NUIElement is activated. The prefab defaults to the type's
	/// name; a null prefab gives an empty object carrying the component.
	/// </summary>
	public T AttachElement<T>(Transform parent) where T : Component
	{
		return AttachElement<T>(typeof(T).Name, parent);
	}

	public T AttachElement<T>(string prefab, Transform parent) where T : Component
	{
		T c = AttachPrefab<T>(prefab, parent);
		NUIElement element = c as NUIElement;
		if (element != null) element.Activate();
		return c;
	}

	public UILabel AttachLabel(float fontSize, int lineWidth = 0, Transform parent = null)
	{
		UILabel label = AttachPrefab<UILabel>("Label", parent != null ? parent : cachedTransform);
		UIUtil.SetFontSize(label, Mathf.RoundToInt(fontSize));
		label.lineWidth = lineWidth;
		return label;
	}

	/// <summary>
	/// A component that lives only until the element deactivates.
	/// </summary>
	public T AddTempComponent<T>() where T : Component
	{
		T c = gameObject.AddComponent<T>();
		_tempComponents.Add(c);
		return c;
	}

	/// <summary>
	/// Puts the element at a side of another one (or of the screen, when relativeTo is null), moved
	/// by x and y. Both must share the same parent space; the element keeps its z.
	/// </summary>
	public void LayoutAbsolute(IMGUILayoutElement element, UIAnchorCustom.Side side, float x, float y, IMGUILayoutElement relativeTo)
	{
		Transform t = element.transform;
		Vector2 center = Vector2.zero;
		Vector2 size = new Vector2(UIUtil.ScreenWidth(), UIUtil.ScreenHeight());
		if (relativeTo != null)
		{
			Transform r = relativeTo.transform;
			center = t.parent != null ? t.parent.InverseTransformPoint(r.position) : r.position;
			size = UIUtil.GetSize(relativeTo);
			// A widget's position is its pivot; the area is centred on the widget's middle.
			UIWidget widget = relativeTo as UIWidget;
			if (widget != null) center += Vector2.Scale(widget.pivotOffset + new Vector2(0.5f, -0.5f), size);
		}
		Vector2 p = center + UIAnchorCustom.GetOffset(side, size) + new Vector2(x, y);
		t.localPosition = new Vector3(p.x, p.y, t.localPosition.z);
	}

	/// <summary>
	/// Orders the element in depth: a lower z is drawn in front.
	/// </summary>
	public void SetZOrder(IMGUILayoutElement element, int z)
	{
		Transform t = element.transform;
		Vector3 p = t.localPosition;
		t.localPosition = new Vector3(p.x, p.y, z);
	}

	/// <summary>
	/// The library draws widgets only under a panel.
	/// </summary>
	public void CheckPanelExists()
	{
		if (GetComponent<UIPanel>() == null) gameObject.AddComponent<UIPanel>();
	}

	public void RefreshPanel()
	{
		foreach (UIPanel panel in GetComponentsInChildren<UIPanel>()) panel.Refresh();
	}

	internal static T InstantiatePrefab<T>(string prefab, Transform parent) where T : Component
	{
		GameObject go;
		if (prefab == null)
		{
			go = new GameObject(typeof(T).Name);
			go.SetActive(false);
		}
		else
		{
			// Cloned switched off, so that nothing wakes before the clone is in place.
			GameObject asset = (GameObject)Resources.Load(prefab, typeof(GameObject));
			bool wasActive = asset.activeSelf;
			asset.SetActive(false);
			go = (GameObject)Instantiate(asset);
			asset.SetActive(wasActive);
		}
		if (parent != null) go.transform.SetParent(parent, false);
		T c = go.GetComponent<T>();
		if (c == null) c = (T)AddPlaceholderComponent(go, ConcreteType(typeof(T), prefab));
		go.SetActive(true);
		return c;
	}

	// An abstract type asked of a placeholder is made as the class that the prefab's name names.
	static Type ConcreteType(Type type, string prefab)
	{
		if (!type.IsAbstract || prefab == null) return type;
		Type named = type.Assembly.GetType(prefab.Substring(prefab.LastIndexOf('/') + 1));
		return named != null && type.IsAssignableFrom(named) ? named : type;
	}

	/// <summary>
	/// The component of the child at the path. On a placeholder the children along the path and
	/// the component are made.
	/// </summary>
	public static T FindComponent<T>(Transform root, string path) where T : Component
	{
		Transform t = root;
		foreach (string part in path.Split('/'))
		{
			Transform child = t.Find(part);
			if (child == null)
			{
				child = new GameObject(part).transform;
				child.SetParent(t, false);
			}
			t = child;
		}
		T c = t.GetComponent<T>();
		if (c == null) c = (T)AddPlaceholderComponent(t.gameObject, typeof(T));
		return c;
	}

	// Fields are filled three levels deep at most, so types that refer to each other end.
	static int _placeholderDepth;

	/// <summary>
	/// Adds a component a placeholder lacks. The references its prefab would have set (the game's
	/// public fields holding a GameObject or a component) get children named after the fields
	/// before the component wakes.
	/// </summary>
	public static Component AddPlaceholderComponent(GameObject go, Type type)
	{
		if (type == typeof(Transform)) return go.transform;
		List<FieldInfo> fields = _placeholderDepth < 3 ? PrefabFields(type) : new List<FieldInfo>();
		bool wasActive = go.activeSelf;
		if (fields.Count > 0) go.SetActive(false);
		Component c = go.AddComponent(type);
		_placeholderDepth++;
		foreach (FieldInfo f in fields)
		{
			if (f.GetValue(c) as UnityEngine.Object != null) continue;
			if (f.FieldType == typeof(GameObject))
				f.SetValue(c, FindComponent<Transform>(go.transform, f.Name).gameObject);
			else
				f.SetValue(c, FieldComponent(go.transform, f));
		}
		_placeholderDepth--;
		go.SetActive(wasActive);
		return c;
	}

	static Component FieldComponent(Transform root, FieldInfo f)
	{
		Transform child = FindComponent<Transform>(root, f.Name);
		Component c = child.GetComponent(f.FieldType);
		return c != null ? c : AddPlaceholderComponent(child.gameObject, f.FieldType);
	}

	static List<FieldInfo> PrefabFields(Type type)
	{
		var fields = new List<FieldInfo>();
		for (Type t = type; t != null && t.Assembly == typeof(NUIElement).Assembly; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				if (f.IsNotSerialized || f.IsInitOnly) continue;
				Type ft = f.FieldType;
				bool component = typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !ft.IsAssignableFrom(type);
				if (ft == typeof(GameObject) || component) fields.Add(f);
			}
		}
		return fields;
	}
}

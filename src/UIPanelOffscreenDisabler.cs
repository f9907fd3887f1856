using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the elements of a scrolled, clipped panel from drawing while they lie well outside its
/// clip area (more than half its width beyond an edge): their widgets are switched off there and
/// on again when they scroll back in.
/// </summary>
public class UIPanelOffscreenDisabler : MonoBehaviour
{
	readonly List<NUIElement> _elements = new List<NUIElement>();

	/// <summary>
	/// Takes the elements now in the panel.
	/// </summary>
	public void Init()
	{
		Clear();
		_elements.AddRange(GetComponentsInChildren<NUIElement>());
		LateUpdate();
	}

	/// <summary>
	/// Lets go of the elements, switching their widgets back on.
	/// </summary>
	public void Clear()
	{
		foreach (NUIElement element in _elements) if (element != null) SetVisible(element, true);
		_elements.Clear();
	}

	void LateUpdate()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null) return;
		Vector4 clip = panel.clipRange;
		foreach (NUIElement element in _elements)
		{
			if (element == null) continue;
			Vector3 p = transform.InverseTransformPoint(element.cachedTransform.position);
			bool inside = clip.z <= 0f || Mathf.Abs(p.x - clip.x) <= clip.z;
			SetVisible(element, inside);
		}
	}

	static void SetVisible(NUIElement element, bool visible)
	{
		foreach (UIWidget widget in element.GetComponentsInChildren<UIWidget>(true)) widget.enabled = visible;
	}
}

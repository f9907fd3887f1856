// The layout interface of the UI library's widgets and the window framework's elements (kept with the library, whose widgets implement it).
using UnityEngine;

/// <summary>
/// Anything the window framework can place, size and order: the library's widgets and inputs, and
/// the framework's own elements, buttons and grids.
/// </summary>
public interface IMGUILayoutElement
{
	Transform transform { get; }
}

using System;
using UnityEngine;

/// <summary>
/// A button: the UI library's OnClick message (a tap) plays its press sound and runs onClick. A
/// disabled button ignores taps and presses.
/// </summary>
public class UIBaseButton : MonoBehaviour, IMGUILayoutElement
{
	public Action onClick;
	public string pressSound;

	bool _isDisabled;
	bool _isPressed;

	public Transform cachedTransform
	{
		get { return transform; }
	}

	public bool isPressed
	{
		get { return _isPressed; }
	}

	public bool isDisabled
	{
		get { return _isDisabled; }
		set
		{
			if (_isDisabled == value) return;
			_isDisabled = value;
			if (value) _isPressed = false;
			OnDisabled(value);
		}
	}

	/// <summary>
	/// The area that catches taps; made when first asked for.
	/// </summary>
	public BoxCollider boxCollider
	{
		get
		{
			BoxCollider c = GetComponent<BoxCollider>();
			return c != null ? c : gameObject.AddComponent<BoxCollider>();
		}
	}

	protected virtual void Awake()
	{
	}

	public void GetComponent<T>(ref T component, string path) where T : Component
	{
		component = NUIElement.FindComponent<T>(cachedTransform, path);
	}

	protected virtual void OnPress(bool pressed)
	{
		_isPressed = pressed && !_isDisabled;
	}

	protected virtual void OnDisabled(bool disabled)
	{
	}

	protected virtual void OnClick()
	{
		if (_isDisabled) return;
		if (!string.IsNullOrEmpty(pressSound))
		{
			Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(pressSound);
			if (effect != null)
			{
				effect.Play();
				effect.Dispose();
			}
		}
		if (onClick != null) onClick();
	}
}

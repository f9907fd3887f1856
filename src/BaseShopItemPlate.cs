/*
 * Abstract base for shop plates: subclasses fill the plate in Init, clicks go out through onClick,
 * and plate size is read from a BoxCollider.
 */
using UnityEngine;
using System;

public abstract class BaseShopItemPlate : NUIElement
{
	public Action<BaseShopItem> onClick;

	protected BoxCollider _collider = null;

	public abstract void Init(BaseShopItem item);

	protected virtual void Awake ()
	{
		// GetWidth and GetHeight read this collider, so overrides of Awake must call base or those
		// methods will fail on a null field.
		this._collider = Util.GetOrAddComponent<BoxCollider>(this.gameObject);
	}

	public virtual void SetNumber(int number) {}
	
	public virtual void PlayAppearAnimation(float delay) {}

	public virtual void StopAllAnimations() {}

	public virtual float GetWidth() { return _collider.size.x; }
	public virtual float GetHeight() { return _collider.size.y; }

	public virtual int GetSelectionPriority() { return 1; } // the higher the better
}

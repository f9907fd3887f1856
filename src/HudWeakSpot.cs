using UnityEngine;

/// <summary>
/// The mark a scan puts on a character's weak spot: it follows the spot's collider on screen and
/// goes when the collider does.
/// </summary>
public class HudWeakSpot : MonoBehaviour
{
	public UISprite sprite;

	public Collider targetCollider { get; set; }

	public Color spriteColor
	{
		get { return sprite.color; }
		set { sprite.color = value; }
	}

	void Awake()
	{
		if (sprite == null)
			sprite = NUIElement.FindComponent<UISprite>(transform, "Sprite");
		HudScreen hud = Singleton.nui.hud;
		if (hud != null)
			transform.SetParent(hud.transform, false);
	}

	void LateUpdate()
	{
		if (!targetCollider || !Scene.Exists() || !Scene.MainCamera)
		{
			Destroy(gameObject);
			return;
		}

		Vector3 viewport = Scene.MainCamera.WorldToViewportPoint(targetCollider.bounds.center);
		sprite.enabled = viewport.z > 0f;
		transform.localPosition = new Vector3((viewport.x - 0.5f) * UIUtil.ScreenWidth(), (viewport.y - 0.5f) * UIUtil.ScreenHeight(), 0f);
	}
}

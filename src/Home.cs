using UnityEngine;

/// <summary>
/// The home level's root, which the loader adds once the home level has loaded. It builds the character
/// view (its camera, anchors, back panel, smoke and boss documentation) and opens the home screen, which
/// brings the overlay with it. Screens pick what the 3D view behind them shows through SwitchView.
/// </summary>
public class Home : MonoBehaviourExt
{
	public enum Views
	{
		OnlyBack,
		Robocop
	}

	// Set while a rewarded video plays, so that no ad is shown over it.
	public static bool adColonyVideoIsPlaying;

	public static Home instance { get; private set; }

	public HomeRobocopView robocopView { get; private set; }

	public static bool Exists()
	{
		return instance != null;
	}

	void Awake()
	{
		instance = this;
		robocopView = CreateRobocopView();
		Singleton.nui.OpenHomeScreen();
	}

	void OnDestroy()
	{
		if (instance == this) instance = null;
	}

	public void SwitchView(Views view)
	{
		robocopView.ShowRobocop(view == Views.Robocop);
	}

	// Built switched off, so that the view wakes with its parts in place. The character stands at the
	// origin; the camera looks at it from the home anchor, and from closer up in the full view.
	HomeRobocopView CreateRobocopView()
	{
		GameObject go = new GameObject("RobocopView");
		go.SetActive(false);
		go.transform.SetParent(transform, false);
		HomeRobocopView view = go.AddComponent<HomeRobocopView>();

		view.robocopAnchor = CreateChild(go.transform, "RobocopAnchor").transform;
		view.homeAnchor = CreateChild(go.transform, "HomeAnchor").transform;
		view.homeAnchor.localPosition = new Vector3(0.6f, 1.4f, 3.2f);
		view.homeAnchor.localRotation = Quaternion.Euler(5f, 190f, 0f);
		view.viewPosition = CreateChild(go.transform, "ViewPosition").transform;
		view.viewPosition.localPosition = new Vector3(0f, 1.2f, 2.4f);
		view.viewPosition.localRotation = Quaternion.Euler(0f, 180f, 0f);

		GameObject camera = CreateChild(go.transform, "RobocopCamera");
		camera.AddComponent<Camera>();
		view.robocopCamera = camera.AddComponent<HomeRobocopCamera>();
		view.backPanel = CreateChild(go.transform, "BackPanel").AddComponent<UIPanel>();
		view.smoke = CreateChild(go.transform, "Smoke").AddComponent<ParticleSystem>();
		view.atmospherics = CreateChild(go.transform, "Atmospherics").AddComponent<ParticleSystem>();
		view.robocopDocumentationPlate = CreateDocumentationPlate(go.transform);

		go.SetActive(true);
		return view;
	}

	// The plate clones its first boss plate for every story mission.
	RobocopDocumentationPlate CreateDocumentationPlate(Transform parent)
	{
		GameObject go = CreateChild(parent, "DocumentationPlate");
		Transform bossPlate = CreateChild(go.transform, "BossPlate").transform;
		CreateChild(bossPlate, "Icon").AddComponent<MeshRenderer>();
		CreateChild(bossPlate, "BossName").AddComponent<UILabel>();
		CreateChild(bossPlate, "Neutralized").AddComponent<UILabel>();

		RobocopDocumentationPlate plate = go.AddComponent<RobocopDocumentationPlate>();
		plate.massColor = Color.white;
		plate.defeatedColor = new Color(0.5f, 0.5f, 0.5f);
		return plate;
	}

	static GameObject CreateChild(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}
}

/*
 * Builds the game's services once on a single root object that survives level loads, and exposes
 * each through a static property. MakeSureItExists returns at once while the root exists;
 * otherwise it creates the root, adds each service component and runs the Init calls that wire
 * services to ones made earlier.
 */
using UnityEngine;

/// <summary>
/// The game's hub: one GameObject kept across level loads that holds the services every part reaches.
/// Each service is created and initialised in the order its own code needs.
/// </summary>
public static class Singleton
{
	/// <summary>
	/// Exists tests this with the engine's null check, so a destroyed root reads as missing and the
	/// next MakeSureItExists builds every service again.
	/// </summary>
	static GameObject _root;

	public static Events events { get; private set; }
	public static TimeControl timeControl { get; private set; }
	public static Data data { get; private set; }
	public static PlayerInfo playerInfo { get; private set; }
	public static ShopData shopData { get; private set; }
	public static Settings settings { get; private set; }
	public static Loader loader { get; private set; }
	public static Game game { get; private set; }
	public static QualitySetter quality { get; private set; }
	public static DLCHandler dlc { get; private set; }
	public static NUIManager nui { get; private set; }
	public static Tutorial tutorial { get; private set; }
	public static Visual visual { get; private set; }
	public static FPSMemChecker fpsCounter { get; private set; }
	public static GameCenter gameCenter { get; private set; }

	/// <summary>
	/// Reads through playerInfo, so it throws before MakeSureItExists has run.
	/// </summary>
	public static StatisticsSave.Controller statistics { get { return playerInfo.statistics; } }

	public static bool Exists()
	{
		return _root;
	}

	public static void MakeSureItExists()
	{
		if (Exists()) return;

		_root = new GameObject("Singleton");
		Object.DontDestroyOnLoad(_root);

		events = new Events();
		timeControl = _root.AddComponent<TimeControl>();
		data = _root.AddComponent<Data>();
		// Takes events, which is why events is made first.
		data.Init(events);
		settings = _root.AddComponent<Settings>();
		loader = _root.AddComponent<Loader>();
		game = _root.AddComponent<Game>();
		dlc = _root.AddComponent<DLCHandler>();
		playerInfo = _root.AddComponent<PlayerInfo>();
		// Runs only after settings, loader, game, dlc and playerInfo are added.
		data.PostInit();
		shopData = _root.AddComponent<ShopData>();
		quality = _root.AddComponent<QualitySetter>();
		// Takes the loader made above.
		quality.Init(loader);
		nui = _root.AddComponent<NUIManager>();
		tutorial = _root.AddComponent<Tutorial>();
		tutorial.Init();
		_root.AddComponent<SideTutorial>().Init();
		DailyBonus.Init();
		visual = _root.AddComponent<Visual>();
		fpsCounter = _root.AddComponent<FPSMemChecker>();
		gameCenter = _root.AddComponent<GameCenter>();
	}
}

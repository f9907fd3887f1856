using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads the home level and the missions' levels through the engine, and tells its listeners the name
/// of each level once it has loaded. At the start it sends a player still in the tutorial's first state
/// to the tutorial's mission, and everyone else home. Once the home level has loaded, Loader makes its
/// root, which builds the home menus.
/// </summary>
public class Loader : MonoBehaviourExt
{
	public const string HomeLevel = "Home";

	public event Action<string> onLevelLoaded;

	bool _loading;

	public static bool IsGameScene()
	{
		return Singleton.game.isGameScene;
	}

	public bool IsLoading()
	{
		return _loading;
	}

	void Start()
	{
		if (Tutorial.IsRunning() && Singleton.tutorial.state.name == Tutorial.FirstStateName)
			Singleton.game.TryGoToGameLevel(Singleton.game.TutorialMission(), Mission.Difficulty.Normal);
		else
			LoadHomeLevel();
	}

	public void LoadHomeLevel()
	{
		Load(HomeLevel, false);
	}

	public void LoadGameLevel(string scene)
	{
		Load(scene, true);
	}

	void Load(string level, bool isGame)
	{
		_loading = true;
		Singleton.game.isGameScene = isGame;
		Application.LoadLevel(level);
	}

	void OnLevelWasLoaded(int level)
	{
		if (!IsGameScene() && !Home.Exists())
			new GameObject("Home").AddComponent<Home>();
		StartCoroutine(Loaded(Application.loadedLevelName));
	}

	// The listeners hear of the level once its objects have started: the level's mission starts first,
	// so that the tutorial's menu state hands over to the mission state before that state's level hook.
	IEnumerator Loaded(string levelName)
	{
		yield return null;
		_loading = false;
		if (onLevelLoaded != null)
			onLevelLoaded(levelName);
	}
}

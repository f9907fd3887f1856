using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The level's registry: the running mission and its services (the hive, the score, the log, the
/// effects and the bullets), the cameras, and the characters and destructibles of the level. The
/// running Mission makes one on its own object; everything reaches it through the static members,
/// which give nothing before a mission's level runs.
/// Characters and destructibles are gathered from the level once a frame, when first asked for;
/// OnCharacterAdded and OnDestructibleAdded tell of each newcomer (e.g. a spawned reinforcement) in
/// the frame it is first seen.
/// </summary>
public class Scene : MonoBehaviourExt
{
	public class ObjectGroups
	{
		public Transform Projectiles { get; private set; }

		public ObjectGroups(Transform root)
		{
			Projectiles = new GameObject("Projectiles").transform;
			Projectiles.SetParent(root, false);
		}
	}

	public static Scene inst { get; private set; }

	public static event Action<Character> OnCharacterAdded;
	public static event Action<Destructible> OnDestructibleAdded;

	// Kept past the level's end, as the engine keeps destroyed objects: what tears down with the
	// level may still read the mission it ran in, while a test of one (if (Scene.Mission)) fails.
	static Mission _mission;
	static Player _player;
	static GameCamera _camera;

	Hive _hive;
	MissionScore _score;
	EffectsManager _effects;
	ProjectileManager _projectiles;
	ObjectGroups _groups;
	readonly List<Character> _chars = new List<Character>();
	readonly List<Destructible> _destructibles = new List<Destructible>();
	readonly HashSet<MonoBehaviour> _announced = new HashSet<MonoBehaviour>();
	readonly Dictionary<string, ColorData> _colors = new Dictionary<string, ColorData>();
	int _gatheredFrame = -1;

	public static bool Exists()
	{
		return inst;
	}

	public static Mission Mission
	{
		get { return Find(ref _mission); }
	}

	public static Player Player
	{
		get { return Find(ref _player); }
	}

	public static GameCamera Camera
	{
		get { return Find(ref _camera); }
	}

	public static UnityEngine.Camera MainCamera
	{
		get { return Camera ? Camera.camera : UnityEngine.Camera.main; }
	}

	public static Hive Hive { get { return HasScene() ? inst._hive : null; } }
	public static MissionScore Score { get { return HasScene() ? inst._score : null; } }
	public static EffectsManager EffectsManager { get { return HasScene() ? inst._effects : null; } }
	public static ProjectileManager ProjectileManager { get { return HasScene() ? inst._projectiles : null; } }
	public static ObjectGroups Groups { get { return HasScene() ? inst._groups : null; } }

	// Every character of the level, the dying and dead among them.
	public static List<Character> CharsAll
	{
		get { return Gather() ? inst._chars.Where(c => c).ToList() : new List<Character>(); }
	}

	public static List<Character> Chars
	{
		get { return CharsAll.Where(c => FilterChar(c, true)).ToList(); }
	}

	public static List<Character> Enemies
	{
		get { return Chars.Where(c => c.IsEnemy()).ToList(); }
	}

	// The player's allies: hostages and friendly drones.
	public static List<Character> Friends
	{
		get { return Chars.Where(c => c.IsFriend() && !(c is Player)).ToList(); }
	}

	public static List<Drone> FriendDrones
	{
		get { return Friends.OfType<Drone>().ToList(); }
	}

	public static bool HasAnyAliveEnemy
	{
		get { return Enemies.Count > 0; }
	}

	public static bool HasAnyAliveFriendlyDrones
	{
		get { return FriendDrones.Count > 0; }
	}

	public static List<Destructible> Destructibles
	{
		get { return Gather() ? inst._destructibles.Where(d => d).ToList() : new List<Destructible>(); }
	}

	// A character still in play (switched on); with aliveOnly, also not dying or dead.
	public static bool FilterChar(Character character, bool aliveOnly)
	{
		return character && character.gameObject.activeInHierarchy && (!aliveOnly || character.IsAlive());
	}

	void Awake()
	{
		LogTo("Mission.Scene");
		inst = this;
		_groups = new ObjectGroups(transform);
		_hive = gameObject.AddComponent<Hive>();
		_score = gameObject.AddComponent<MissionScore>();
		gameObject.AddComponent<MissionLog>();
		_effects = gameObject.AddComponent<EffectsManager>();
		_projectiles = gameObject.AddComponent<ProjectileManager>();

		// A level comes with its camera; one built without gets a plain one.
		if (!FindObjectOfType<GameCamera>())
		{
			GameObject camera = new GameObject("GameCamera");
			camera.tag = "MainCamera";
			camera.AddComponent<UnityEngine.Camera>();
			camera.AddComponent<GameCamera>();
		}
	}

	void Start()
	{
		PrecacheColors();
	}

	void Update()
	{
		Gather();
		Announce();
	}

	static bool HasScene()
	{
		return !ReferenceEquals(inst, null);
	}

	static T Find<T>(ref T cached) where T : UnityEngine.Object
	{
		if (!cached && Exists())
			cached = FindObjectOfType<T>();
		return cached;
	}

	static bool Gather()
	{
		if (!Exists())
			return false;
		if (inst._gatheredFrame == Time.frameCount)
			return true;
		inst._gatheredFrame = Time.frameCount;

		inst._chars.RemoveAll(c => !c);
		inst._chars.AddRange(FindObjectsOfType<Character>().Where(c => !inst._chars.Contains(c)));
		inst._destructibles.RemoveAll(d => !d);
		inst._destructibles.AddRange(FindObjectsOfType<Destructible>().Where(d => !inst._destructibles.Contains(d)));
		return true;
	}

	// Newcomers are told of from the scene's own update, so that a listener never runs inside a
	// query of the registry.
	void Announce()
	{
		foreach (Character character in _chars.Where(c => c && !_announced.Contains(c)).ToList())
		{
			_announced.Add(character);
			if (OnCharacterAdded != null)
				OnCharacterAdded(character);
		}
		foreach (Destructible destructible in _destructibles.Where(d => d && !_announced.Contains(d)).ToList())
		{
			_announced.Add(destructible);
			if (OnDestructibleAdded != null)
				OnDestructibleAdded(destructible);
		}
	}

	// One colour per kind of enemy in the mission's waves is picked when the level starts, so its
	// material is made once; the hive paints every enemy of that kind with it.
	void PrecacheColors()
	{
		Mission mission = Mission;
		if (!mission || mission.waves == null)
			return;
		foreach (string id in mission.waves.SelectMany(w => w.SpawnWhom().Keys).Distinct())
		{
			EnemyData data;
			if (!Singleton.data.enemies.TryGetValue(id, out data) || data.colors == string.Empty)
				continue;
			string colorId = Util.RandomByWeights(Util.HumanListToDict(data.colors));
			ColorData color;
			if (Singleton.data.colors.TryGetValue(colorId, out color))
				_colors[data.id] = color;
		}
	}

	public ColorData TryGetPrecachedColor(EnemyData data)
	{
		ColorData color;
		return _colors.TryGetValue(data.id, out color) ? color : null;
	}
}

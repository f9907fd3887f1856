/*
 * Drives one mission objective built from the children of its GameObject. Awake sorts the child
 * spawns, covers, a KillEnemies component and hostage spawns into lists exposed by getters.
 * OnStarted calls Restart, which infers the task type from which named child or component exists
 * and sets up the target, outlines and hint arrow, and then subscribes to kill events. Completion
 * is sent as SendMessageUpwards("OnTaskCompleted") from area entry, taps, use or Update polling.
 * OnFinished hides overlays, raises onTaskCompleted and unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Zenmetor.Shortcuts;
using System;
using Zenmetor.UnityUtils;

public class Task : MonoBehaviourExt {
	public enum Type {Unknown, GetItem, ActivateItem, GotoArea, KillBoss, KillAll, KillAmount, KillQuantity, KillEnemies, RescueSurvivor, WaitForAction, CutScene, Arena}
	/// <summary>
	/// Not serialized, so it starts as Unknown and is set only by Restart at runtime.
	/// </summary>
	[NonSerialized]
	public Task.Type type;

	private GameObject _target;
	private HintArrow _hintArrow;

	private bool _isTargetDynamic;
	private bool _isTextDynamic;
	private bool _isTargetTrackable;
	private bool _waitForFollowingSurvivors;
	/// <summary>
	/// Lets Subscribe skip adding or removing OnKill twice.
	/// </summary>
	private bool _subscribed;

	/// <summary>
	/// GetText looks this key up through Strings.GetString, except for KillEnemies tasks.
	/// </summary>
	[Localize]
	public string text = "do something!";

	public bool soundWhenCompleted = true;

	/// <summary>
	/// Filled only for KillAll; OnCharacterDying removes dying characters, and Update waits for the
	/// set to be empty.
	/// </summary>
	private HashSet<Character> _enemiesToBeKilled = new HashSet<Character>();
	private List<Cover> _allCovers = new List<Cover>();
	private List<Cover> _enemyCovers = new List<Cover>();
	private List<Cover> _playerCovers = new List<Cover>();
	private List<Spawn> _spawns =  new List<Spawn>();
	private List<PlayerDroneSpawn> _playerDroneSpawns =  new List<PlayerDroneSpawn>();
	/// <summary>
	/// Unlike the other lists, this one is null until Awake runs.
	/// </summary>
	private List<SpawnHostage> _hostageSpawns;
	[NonSerialized]
	public KillEnemies killEnemies;

	public GameObject GetTarget() {
		return _target;
	}
	
	public HintArrow GetTargetHintArrow() {
		return _hintArrow;
	}
	
	public bool IsTargetDynamic() {
		return _isTargetDynamic;
	}
	
	public bool IsTextDynamic() {
		return _isTextDynamic;
	}
	
	public bool IsTargetTrackable() {
		return _isTargetTrackable;
	}

	public List<Cover> GetAllCovers() {
		return _allCovers;
	}

	public List<Cover> GetEnemyCovers() {
		return _enemyCovers;
	}

	public List<Cover> GetPlayerCovers() {
		return _playerCovers;
	}

	public List<Spawn> GetSpawns() {
		return _spawns;
	}

	public List<PlayerDroneSpawn> GetPlayerDroneSpawns() {
		return _playerDroneSpawns;
	}

	public List<SpawnHostage> GetHostageSpawns() {
		return _hostageSpawns;
	}
	
	public string GetText() {
		if(type == Type.KillEnemies) {
			// KillEnemies tasks take their text from the KillEnemies component on the target
			// instead of from text.
			return _target.GetComponent<KillEnemies>().GetText();
		}
		return SubText(Zenmetor.Localization.Strings.GetString(text));
	}
	
	// Events ////////////////////////////////////////////////////////////////////
	
   	private void Awake() {
	   LogTo("Mission.Task");

		var spawns = GetComponentsInChildren<Spawn>();
		for(int i = 0; i < spawns.Length; ++i) {
			// PlayerDroneSpawn is itself a Spawn, so each spawn lands in exactly one of the two
			// lists.
			if(spawns[i] is PlayerDroneSpawn) {
				_playerDroneSpawns.Add(spawns[i] as PlayerDroneSpawn);
			} else {
				_spawns.Add(spawns[i]);
			}
		}
		foreach(var cover in GetComponentsInChildren<Cover>()) {
			_allCovers.Add(cover);
			// Covers of neither subtype appear only in _allCovers.
			if(cover is EnemyCover) {
				_enemyCovers.Add(cover);
			}
			if(cover is PlayerCover) {
				_playerCovers.Add(cover);
			}
		}
		var killEnemies = GetComponentsInChildren<KillEnemies>();
		if(killEnemies != null && killEnemies.Length > 0) {
			// If there are several KillEnemies children, only the first is kept.
			this.killEnemies = killEnemies[0];
		}
		var hostageSpawns = GetComponentsInChildren<SpawnHostage>();
		_hostageSpawns = new List<SpawnHostage>(hostageSpawns);
   	}

   	/// <summary>
   	/// Overrides must call the base, or Restart and the kill subscription will not happen.
   	/// </summary>
   	protected virtual void OnStarted()  {
		Restart();
		Subscribe(true);
   	}

	/// <summary>
	/// Types are checked in fixed priority and the first match wins, e.g. a task with both GetItem
	/// and GotoArea children becomes GetItem; with no match, type keeps its previous value, which
	/// is Unknown on the first run.
	/// </summary>
	void Restart() {
		_target = null;
		if((_target = Util.QuickFindChild(this, "GetItem")) != null) {
			type = Type.GetItem;
		} else if((_target = Util.QuickFindChild(this, "ActivateItem")) != null) {
			type = Type.ActivateItem;
		} else if((_target = Util.QuickFindChild(this, "GotoArea")) != null) {
			type = Type.GotoArea;
		} else if((_target = Util.QuickFindChild(this, "KillAmount")) != null) {
			type = Type.KillAmount;
		} else if((_target = Util.QuickFindChild(this, "KillQuantity")) != null) {
			type = Type.KillQuantity;
		} else if((_target = Util.QuickFindChild(this, "KillEnemies")) != null) {
			type = Type.KillEnemies;
		} else if((_target = Util.QuickFindChild(this, "CutScene")) != null) {
			type = Type.CutScene;
			// CutScene is detected by its child but keeps no target.
			_target = null;
		} else if((_target = Util.FindChildWithComponent<KillBoss>(this)) != null) {
			type = Type.KillBoss;
		} else if((_target = Util.FindChildWithComponent<WaitForAction>(this)) != null) {
			type = Type.WaitForAction;
		} else if(Util.FindChildWithComponent<Character>(this) != null) {
			type = Type.KillAll;
		} else {
			log.Warn(gameObject, "unknown task's type for '{0}'", gameObject.name);
		}
		
		_isTargetDynamic = type == Type.KillBoss;
		_isTextDynamic = type == Type.KillAmount || type == Type.KillQuantity || type == Task.Type.Arena;
		// && binds tighter than ||, so the GotoArea condition applies only to GotoArea, and
		// GetItem and ActivateItem are always trackable.
		_isTargetTrackable = type == Type.GetItem || type == Type.ActivateItem || 
							 type == Type.GotoArea && _target.GetComponent<GotoArea>() && _target.GetComponent<GotoArea>().showArrow;
		
		// Local _enemiesToBeKilled
		if(type == Type.KillAll) {
			// Taken once per Restart; each later Restart for KillAll rebuilds the set from the
			// current children.
			_enemiesToBeKilled = new HashSet<Character>(GetComponentsInChildren<Character>());
		}
		// Hint arrow
		if(type == Type.GetItem || type == Type.GotoArea && _target.GetComponent<GotoArea>() && _target.GetComponent<GotoArea>().showArrow) {
			// Aims the arrow at the first child whose name starts with Item_, or at the target
			// itself.
			var target = Util.FindCustomChild(_target, n => n.name.StartsWith("Item_")) ?? _target;
			HintArrow.Create(target);
		}
		// Null if no HintArrow is found under this task.
		_hintArrow = GetComponentInChildren<HintArrow>();
        
		// Visual
		if(type == Type.GetItem) {
			Singleton.visual.ShowOutline(_target, new Color(1f, 1f, 1f), true);
		} else if(type == Type.ActivateItem) {
			var target = Util.FindCustomChild(this, n => n.name.StartsWith("Item_"));
			if(target != null) {
	            Singleton.visual.ShowOutline(target, new Color(1.0f, 1.0f, 0.0f), true);
			}
		} else if(type == Type.KillBoss) {
			Singleton.visual.ShowOutline(_target, new Color(1f, 0f, 0f), true);
		} else if(type == Type.KillAll) {
			foreach(var enemy in _enemiesToBeKilled) {
				Singleton.visual.ShowOutline(enemy.gameObject, new Color(1f, 0f, 0f), true);
			}
		}
        // Onslaught missions show the task text here and again after every kill in OnKill.
        if(Scene.Mission.mission.IsOnslaught() && Singleton.nui.hud != null) {
            Singleton.nui.hud.ShowTaskMessage(GetText());
        }
	}

	void Subscribe(bool subscribe) {
		if(subscribe && !_subscribed) {
			Singleton.events.onKill += OnKill;
			_subscribed = true;
		} else if(!subscribe && _subscribed) {
			// Client code may destroy Singleton gameobject itself before triggering OnDestroy
			if(Singleton.Exists()) {
				Singleton.events.onKill -= OnKill;
			}
			_subscribed = false;
		}
	}
	
	void OnKill(Character killer, Character victim, DamageInfo damage) {
        if(Scene.Mission.mission.IsOnslaught() && Singleton.nui.hud != null) {
            Singleton.nui.hud.ShowTaskMessage(GetText());
        }
	}

	protected virtual void OnFinished()  {
		// RescueSurvivor tasks keep their overlays, and every other type hides them.
		if(type == Type.RescueSurvivor) {
		} else {
			Singleton.visual.HideOverlays(gameObject);
		}
		// Raised before unsubscribing, so OnKill is still attached while the handlers run.
		Singleton.events.onTaskCompleted(this);
		Subscribe(false);
	}

	void OnDestroy() {
		Subscribe(false);
	}

	void OnEnterArea(AreaVisitInfo info) {
		// Only the player counts, and only areas with these exact names; reaching GotoArea does
		// not complete the task but sets the flag that Update polls.
		if(info.visitor is Player && type == Type.GetItem && info.area.name == "TriggeringArea") {
			SendMessageUpwards("OnTaskCompleted");
		} else if(info.visitor is Player && type == Type.GotoArea && info.area.name == "GotoArea") {
			_waitForFollowingSurvivors = true;
		} else if(info.visitor is Player && type == Type.RescueSurvivor && info.area.name == "RescueArea") {
			SendMessageUpwards("OnTaskCompleted");
		}
	}

	void OnUiTap() {
		if(type == Type.GetItem) {
			// Squared distances are compared, so a tap completes only within 4 units of the target
			// (16 squared).
			if((Scene.Player.transform.position - _target.transform.position).sqrMagnitude < square(4.0f)) {
				SendMessageUpwards("OnTaskCompleted");
			}
		}
	}

	string SubText(string text) {
		string extra = String.Empty;
		if(text.Contains("{0}") && extra != String.Empty) {
			return string.Format(text, extra);
		}
		return extra != String.Empty? string.Format("{0} ({1})", text, extra): text;
	}

	/// <summary>
	/// Builds "type, extra", e.g. a GotoArea task gives "GotoArea, to (x, y, z)" with whole-number
	/// coordinates.
	/// </summary>
	public string DebugInfo() {
		var extra = string.Empty;
		if(type == Type.GetItem || type == Type.ActivateItem) {
			var item = Util.FindCustomChild(this, n => n.name.StartsWith("Item_"));
			if(item != null) {
    			extra = string.Format("{0} at {1}", item.name, item.transform.position.ToString("0"));
			}
		} else if(type == Type.GotoArea) {
			extra = string.Format("to {0}", transform.position.ToString("0"));
		} else if(type == Type.KillBoss) {
			extra = string.Format("{0} at {1}", _target.name, _target.transform.position);
		} else if(type == Type.KillAll) {
			extra = string.Format("left - scenarios: {0}, enemies: {1}, attacking: {2}, specials: {3}", -1, _enemiesToBeKilled.Count, -1, -1);
		} else if(type == Type.KillAmount) {
			extra = "-";
		} else if(type == Type.KillQuantity) {
			extra = "-";
		} else if(type == Type.KillEnemies) {
			extra = "-";
		} else if(type == Type.RescueSurvivor) {
			extra = string.Format("at {0}", _target.transform.position.ToString("0"));
		} else if(type == Type.WaitForAction) {
            extra = string.Format("for {0}", _target.GetComponent<WaitForAction>().type.ToString());
		} else if(type == Type.CutScene) {
			extra = "-";
		} else {
			extra = "?";
		}
		return string.Format("{0}, {1}", type.ToString(), extra);
	}
	
	void OnUse(GameObject obj) {
		SendMessageUpwards("OnTaskCompleted");
	}
	
	void OnScenarioCompleted(GameObject scenario) {
	}

	void OnCharacterDying(Character character) {
		// Only KillAll tasks remove, and removing a character not in the set has no effect.
		if(type == Type.KillAll && _enemiesToBeKilled.Contains(character)) {
			_enemiesToBeKilled.Remove(character);
		}
	}

	void OnSpawnedKillBoss(GameObject obj) {
	     // Reruns Restart, where KillBoss is checked before KillAll, so a boss that appears under
	     // this task switches its type to KillBoss.
	     if(type == Type.KillAll) {
		     Restart();
		 }
	}

    public void ReportAction(WaitForAction.Type type, string argument) {
        if(this.type == Type.WaitForAction) {
            // Forwards only for WaitForAction tasks, and only to the first WaitForAction child.
            GetComponentInChildren<WaitForAction>().ReportAction(type, argument);
        }
    }

	protected virtual void Update() {
		// Checked only occasionally through DoRarely; completion needs both this task's set and
		// the scene's enemy list to be empty.
		if(type == Type.KillAll && Util.DoRarely(this, "recheck_all_killed")) {
			if(_enemiesToBeKilled.Count == 0 && Scene.Enemies.Count == 0) {
				SendMessageUpwards("OnTaskCompleted");
			}
		}
		// Once the player has reached the GotoArea, completion is sent on the DoRarely cadence
		// keyed "wait_for_survivor".
		if(_waitForFollowingSurvivors && Util.DoRarely(this, "wait_for_survivor", 0.5f)) {
			SendMessageUpwards("OnTaskCompleted");
		}
	}
}

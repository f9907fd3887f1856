/*
 * Collects mission statistics as rows of named columns, driven by global game events. Mission
 * start stores a time stamp that every later row shares. Each enemy kill, and each stage
 * completion, appends an enemy snapshot row. Mission end builds a summary row from the scene, the
 * player data and a MissionReward computed for the same result, then passes the summary and every
 * enemy row to AddToLog under the names mission, battle and combined. Handlers are added in Awake
 * and removed in OnDestroy only while the Singleton still exists.
 */
using UnityEngine;
using Zenmetor.Shortcuts;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.UnityUtils;
using System.Collections.Specialized;
using System.Globalization;

public class MissionLog : MonoBehaviour {

////////////////////////////////////////////////////////////////////////////////

    private string time;
    /// <summary>
    /// One row per logged enemy; rows are only ever added in this class, and its Count becomes the
    /// summary's enemies column.
    /// </summary>
    private List<OrderedDictionary> enemies = new List<OrderedDictionary>();

////////////////////////////////////////////////////////////////////////////////

    private void Awake() {
		Subscribe(true);
    }

    private void OnDestroy() {
		// Unsubscribing goes through Singleton.events, so it is skipped once the Singleton is
		// gone.
		if(Singleton.Exists()) {
			Subscribe(false);
		}
    }

    /// <summary>
    /// Adds or removes the same four handlers, so Awake and OnDestroy stay symmetric.
    /// </summary>
    private void Subscribe(bool subscribe) {
		if(subscribe) {
	        Singleton.events.onKill += OnKill;
	        Singleton.events.onStageCompleted += OnStageCompleted;
	        Singleton.events.onMissionStarted += OnMissionStarted;
	        Singleton.events.onMissionFinished += OnMissionFinished;
		} else {
	        Singleton.events.onKill -= OnKill;
	        Singleton.events.onStageCompleted -= OnStageCompleted;
	        Singleton.events.onMissionStarted -= OnMissionStarted;
	        Singleton.events.onMissionFinished -= OnMissionFinished;
		}
    }

////////////////////////////////////////////////////////////////////////////////

    private void OnStageCompleted(int stage) {
		// Logs every enemy in Scene.Enemies, not only dead ones, so an enemy listed at two stage
		// ends and then killed yields three rows.
		foreach(var enemy in Scene.Enemies) {
			LogEnemy(enemy);
		}
    }

    private void OnKill(Character killer, Character victim, DamageInfo info) {
		// Only enemy victims are logged; the killer and damage info are not used.
		if(victim.IsEnemy()) {
			LogEnemy(victim);
		}
	}

    private void LogEnemy(Character e) {
        // startTime is relative to the mission start: an enemy started at 130 s in a mission
        // started at 100 s logs 30. time stays null if no mission start event has arrived yet.
        enemies.Add(new OrderedDictionary {
            { "time", time },
            { "mission", Scene.Mission.mission.id },
            { "stage", e.originalWave.stage },
            { "wave", e.originalWave.wave },
            { "enemy", e.data.id },
            { "startTime", e.TimeStarted() - Scene.Mission.startTime },
            { "livedTime", e.TimeLived() },
            { "dealtDamage", e.dealtDamage },
            { "dealtDamageCover", e.dealtDamageCover }
        });
	}

    private void OnMissionStarted(MissionData mission) {
        // Invariant culture keeps the stamp format the same on every locale; the quoted colons are
        // literal, and zzz appends the UTC offset.
        time = DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'sszzz", CultureInfo.InvariantCulture);
    }

    private void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty) {
        LogEnd(mission, reason);
    }

    private void LogEnd(MissionData mission, Mission.ExitReason reason) {
        // The reward is built only to add its rp, sc and hc onto the player's current totals;
        // nothing is granted here.
        var entry = new MissionReward(reason, mission, Scene.Mission.difficulty);
        OrderedDictionary rows = new OrderedDictionary {
            { "time", time },
            { "mission", mission.id},
            { "result", reason },
            { "map", Application.loadedLevelName },
            { "timeSpent", Scene.Mission.spentTime },
            { "enemies", enemies.Count() },
            { "damageDealt", Scene.Hive.dealtDamage },
            { "damageDealtCover", Scene.Hive.dealtDamageCover },
            { "damageReceived", Scene.Hive.realDamage },
            { "damageReceivedCover", Scene.Hive.realDamageCover },
            { "weapon", Singleton.playerInfo.weapons.GetEquippedWeapon() },
            { "weaponUpgrades", Singleton.playerInfo.weapons.GetEquippedWeaponData().upgradeSumNode.summedNodes },
            { "suitUpgrade", Singleton.playerInfo.upgrades.GetSuitUpgradesLevel() },
            { "drones", Singleton.statistics.missionStatistics.numConsumablesUsed.Peek("drone", 0) },
            { "medkits", Singleton.statistics.missionStatistics.numConsumablesUsed.Peek("medkit", 0) },
            { "rp", Singleton.playerInfo.stats.rp + entry.rp },
            { "sc", Singleton.playerInfo.stats.softCurrency + entry.sc },
            { "hc", Singleton.playerInfo.stats.hardCurrency + entry.hc }
        };
        // The summary goes to both mission and combined, and only the combined call passes
        // forceHeader as true.
        AddToLog("mission", false, rows);
        AddToLog("combined", true, rows);
        foreach(var enemy in enemies) {
            AddToLog("battle", false, enemy);
            // In combined, only the first enemy row passes forceHeader, since enemy rows have
            // different columns from the summary row just written there.
            AddToLog("combined", enemy == enemies.First(), enemy);
        }
    }

    private void AddToLog(string filename, bool forceHeader, OrderedDictionary values) {
    }
}

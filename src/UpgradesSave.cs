/*
 * Persists timed upgrades, keyed by entity id and then by node id. Each Upgrade stores a finish
 * time in UTC ticks and, when polled through UpdateState, marks itself completed once that time
 * passes, waiting up to a second if server time is not yet known. The Controller creates and
 * starts upgrades, polls them and raises onUpgradeCompleted, answers progress queries, sums
 * completed tree nodes, and drops entries whose tree or node no longer exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class UpgradesSave : BaseSave<UpgradesSave, UpgradesSave.Controller>
{
	public XmlDictionary<string, XmlDictionary<string, Upgrade>> upgrades = new XmlDictionary<string, XmlDictionary<string, Upgrade>>();

	public class Upgrade
	{
		private DateTime _completedSafeTime = DateTime.MinValue;
		public string treeId;
		public string nodeId;
		public bool completed;
		public long finishTime;
		public int numAttempts;
		public bool hasAwardedHP;

		/// <summary>
		/// False for upgrades created with finishTime 0; UpdateState never completes those, but
		/// Complete does.
		/// </summary>
		public bool hasBeenStartedContinuous = true;

		/// <summary>
		/// Not serialized, so after loading it is true and a completion is not replayed;
		/// CompleteEndUpgrade clears it.
		/// </summary>
		[XmlIgnore]
		public bool completePlayed = true;

		public Upgrade() {
		}

		public Upgrade(string treeId, string nodeId, long finishTime) {
			this.treeId = treeId;
			this.nodeId = nodeId;
			this.finishTime = finishTime;
			hasBeenStartedContinuous = finishTime != 0;

			_completedSafeTime = DateTime.MinValue;
		}

		/// <summary>
		/// Zero for finished or untimed upgrades; otherwise the finish time minus now, which is
		/// negative once overdue.
		/// </summary>
		public TimeSpan GetUpgradeTimeLeft() {
			if (completed || !hasBeenStartedContinuous) return TimeSpan.Zero;

			return new DateTime(finishTime)-Util.UtcNow;
		}

		public bool IsUpgrading() {
			return hasBeenStartedContinuous && !completed && GetUpgradeTimeLeft().Ticks > 0;
		}

		public void Attempt() {
			numAttempts++;
		}

		/// <summary>
		/// A timed upgrade gets finishTime 0, which makes its time left negative so that the next
		/// UpdateState completes it; an untimed upgrade completes at once.
		/// </summary>
		public void Complete() {
			if (hasBeenStartedContinuous) {
				finishTime = 0L;
			} else {
				CompleteEndUpgrade();
			}
		}

		/// <summary>
		/// Returns true only on the call that completes the upgrade. When time is up and server
		/// time is still MinValue, it arms a one-second wait on the system clock and completes once
		/// that has passed; with server time known and no wait armed, it completes immediately.
		/// </summary>
		public bool UpdateState() {
			if (hasBeenStartedContinuous && !completed) {
				if (GetUpgradeTimeLeft().Ticks <= 0L) {
					// upgrade is completed
					if (ServerTime.GetCurrentUTCTime() == DateTime.MinValue && _completedSafeTime == DateTime.MinValue) {
						// this is the time we should wait till server responds
						// maybe it will in a moment
						_completedSafeTime = DateTime.UtcNow + new TimeSpan(0, 0, 1);
					}

					if (
						_completedSafeTime != DateTime.MinValue
						&& DateTime.UtcNow >= _completedSafeTime) {
						if (!completed) {
							if (GetUpgradeTimeLeft().Ticks <= 0L) {
								return CompleteEndUpgrade();
							}
						}
						_completedSafeTime = DateTime.MinValue;
					} else if (_completedSafeTime == DateTime.MinValue) {
						// we have the server time - upgrade is fully completed
						return CompleteEndUpgrade();
					}
				}
			}

			return false;
		}


		private bool CompleteEndUpgrade() {
			this.completed = true;
			this.completePlayed = false;
			return completed;
		}

		public UpgradeTreeData.NodeData GetNodeData() {
			return Singleton.data.upgradeTrees[treeId].GetNode(nodeId);
		}
	}

	public class Controller : BaseSave<UpgradesSave, UpgradesSave.Controller>.BaseController
	{
		// returns true if already upgraded
		public bool IsUpgraded(string entityId, UpgradeTreeData.NodeData node) {
			Upgrade nodeUpgrade = GetUpgrade(entityId, node);
			if (nodeUpgrade != null && nodeUpgrade.completed) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the largest remaining time among running upgrades, not their sum, and 0 when
		/// none is running.
		/// </summary>
		public float GetTotalUpgradeTimeLeftInMinutes() {
			float max = 0f;
			foreach (var byEntry in _save.upgrades.Values) {
				foreach (Upgrade upgrade in byEntry.Values) {
					if (upgrade.IsUpgrading()) {
						var minutesLeft = (float)upgrade.GetUpgradeTimeLeft().TotalMinutes;
						if (max < minutesLeft) {
							max = minutesLeft;
						}
					}
				}
			}

			return max;
		}

		/// <summary>
		/// Returns the first completed upgrade whose completion has not been played and writes its
		/// entity id to entityId; entityId is left unchanged when none is found.
		/// </summary>
		public Upgrade GetJustCompletedUpgrade(ref string entityId) {

			foreach (var byEntry in _save.upgrades) {
				foreach (Upgrade upgrade in byEntry.Value.Values) {
					if (upgrade.completed && !upgrade.completePlayed) {
						entityId = byEntry.Key;
						return upgrade;
					}
				}
			}

			return null;

		}

		public int GetTotalUpgradesInProcessCount() {
			var count = 0;
			foreach (var byEntry in _save.upgrades.Values) {
				foreach (Upgrade upgrade in byEntry.Values) {
					if (upgrade.IsUpgrading()) {
						count++;
					}
				}
			}

			return count;
		}

		public int GetUpgradesInProcessCount(string entityId) {
			XmlDictionary<string, Upgrade> dic = null;
			if (_save.upgrades.TryGetValue(entityId, out dic) && dic != null) {
				return dic.Count(u => u.Value.IsUpgrading());
				
			}

			return 0;
		}

		/// <summary>
		/// Also requires the stored ids to match the node's tree and node ids, so an entry under
		/// the same node id from another tree is not returned.
		/// </summary>
		public Upgrade GetUpgrade(string entityId, UpgradeTreeData.NodeData node) {
			XmlDictionary<string, Upgrade> dic = null;
			if (_save.upgrades.TryGetValue(entityId, out dic) && dic != null) {
				Upgrade nodeUpgrade = null;
				if (dic.TryGetValue(node.nodeId, out nodeUpgrade)
				    && nodeUpgrade != null
				    && nodeUpgrade.nodeId == node.nodeId
				    && nodeUpgrade.treeId == node.treeId) {
					return nodeUpgrade;
				}
			}

			return null;
		}

		#region Running Upgrades

		/// <summary>
		/// Creates the entity's inner dictionary if it is missing and replaces any earlier record
		/// for the node. A running upgrade finishes upgradeTime seconds from now; for example, 90
		/// gives now plus 1.5 minutes.
		/// </summary>
		public Upgrade InitUpgrade(string entityId, UpgradeTreeData.NodeData node, bool doRun) {
			XmlDictionary<string, Upgrade> dic = null;
			if (!_save.upgrades.TryGetValue(entityId, out dic) || dic == null) {
				dic = new XmlDictionary<string, Upgrade>();
				_save.upgrades.Add(entityId, dic);
			}

			long finishTime = doRun ? (Util.UtcNow + new TimeSpan(0, 0, node.upgradeTime)).Ticks : 0L;
			
			Upgrade upgrade = new Upgrade(node.treeId, node.nodeId, finishTime);
			dic[node.nodeId] = upgrade;

			flush = true;
			
			return upgrade;
		}

		public Upgrade RunUpgrade(string entityId, UpgradeTreeData.NodeData node) {
			Upgrade nodeUpgrade = InitUpgrade(entityId, node, true);

			// A forced poll lets an upgrade with upgradeTime 0 complete and raise its event within
			// this call when server time is known.
			Update(true);
			flush = true;

			return nodeUpgrade;
		}

		#endregion

		/// <summary>
		/// Without force, the body is gated by Util.DoRarely. Only uncompleted upgrades are polled,
		/// and each completion sets flush and raises onUpgradeCompleted.
		/// </summary>
		public void Update(bool force) {
			if (!force && !Util.DoRarely(this, "updating_upgrades", 1f)) return;
			foreach (var byEntry in _save.upgrades) {
				var entityId = byEntry.Key;
				foreach (var byNode in byEntry.Value) {
					Upgrade upgrade = byNode.Value;
					if (!upgrade.completed && upgrade.UpdateState()) {
						flush = true;
						Singleton.events.onUpgradeCompleted(entityId, upgrade);
					}
				}
			}
		}

		#region Summary

		/// <summary>
		/// Sums the completed nodes of one tree into a new T, skipping BreakThrough nodes.
		/// summedNodesMax counts every node that ShouldCountThisNode accepts, completed or not. An
		/// unknown tree yields an empty summary.
		/// </summary>
		public T GetSummaryUpgrade<T>(string treeId, string entityId) where T : UpgradeTreeData.NodeData, new() {
			var summaryUpgrade = new T();

			UpgradeTreeData tree;
			Singleton.data.upgradeTrees.TryGetValue(treeId, out tree);

			if (tree != null) {
				foreach (var node in tree.GetAllNodes()) {
					if (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough) continue;
					if (node.ShouldCountThisNode()) {
						summaryUpgrade.summedNodesMax += 1;
					}

					if (node.IsCompleted(entityId)) {
						summaryUpgrade.Sum(node);
					}
				}
			}

			return summaryUpgrade;
		}


		public UpgradeTreeData.WeaponNodeData GetSummaryWeaponUpgrade(string weaponId) {
			return GetSummaryUpgrade<UpgradeTreeData.WeaponNodeData>(Singleton.data.weapons[weaponId].upgradeTreeId, weaponId);
		}


		public UpgradeTreeData.CostumeNodeData GetSummaryCostumeUpgrade(string costumeId) {
			return GetSummaryUpgrade<UpgradeTreeData.CostumeNodeData>(Singleton.data.costumes[costumeId].upgradeTreeId, costumeId);
		}


		public UpgradeTreeData.StatNodeData GetSummaryStatsUpgrade() {
			return GetSummaryUpgrade<UpgradeTreeData.StatNodeData>("stats", "player");
		}


		public int GetSuitUpgradesLevel() {
			return Singleton.data.statsUpgradeSumNode.summedNodes;
		}

		#endregion


		/// <summary>
		/// Node keys are collected and removed after the inner loop, so the dictionary is not
		/// changed while it is being enumerated; emptied entity entries are kept.
		/// </summary>
		public void CheckPersistance() {
			List<string> upgradesToRemove = new List<string>();

			foreach (var upgradesByType in _save.upgrades) {
				foreach (var upgradesByNode in upgradesByType.Value) {
					UpgradeTreeData tree = null;
					if (!Singleton.data.upgradeTrees.TryGetValue(upgradesByNode.Value.treeId, out tree)
					    || tree == null || !tree.HasNode(upgradesByNode.Key)) {
						upgradesToRemove.Add(upgradesByNode.Key);
					}
				}

				for (int i = 0; i < upgradesToRemove.Count; i++) {
					upgradesByType.Value.Remove(upgradesToRemove[i]);
				}
				upgradesToRemove.Clear();
			}
		}
	}
}

/*
 * Tracks downloadable content packs for a Unity scene object. It maps each pack id in the game
 * data to an asset bundle index whose URL comes from the dynamic content A/B resolution. On wake
 * it loads packs that are already cached, then polls for updates in two coroutines. Downloads run
 * as LoadPackAction instances kept in a static list, at most one per pack name, which
 * CheckPacksState later inspects; finished downloads raise onPackDownloaded. IsPacksReady answers
 * from the index cache state alone, without consulting any action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Zenmetor.AssetBundles;
using Zenmetor.DynamicContentPipeline;

public class DLCHandler : MonoBehaviour
{
	/// <summary>
	/// Rebuilt from scratch by FillPacksList, so a pack id has an index only while both the game
	/// data and the current resolution list it.
	/// </summary>
	private Dictionary<string, IndexInfo>	_packs;

	public Action<string>					onPackDownloaded;
	/// <summary>
	/// Static, so it outlives a handler instance; OnDestroy terminates the started actions and
	/// empties the list.
	/// </summary>
	private static List<LoadPackAction> _actions = new List<LoadPackAction>();

	public bool IsPackReady(string pack)
	{
		return IsPackReady(GetIndexInfo(pack));
	}

	private bool IsPackReady(IndexInfo indexInfo)
	{
		// Ready means an index exists, is cached and was not found outdated by its last check.
		return indexInfo != null && indexInfo.isCached && indexInfo.checkStatus != IndexInfo.CheckStatus.Outdated;
	}

	public IndexInfo GetIndexInfo(string pack)
	{
		IndexInfo indexInfo = null;
		_packs.TryGetValue(pack, out indexInfo);
		return indexInfo;
	}

	private void FillPacksList()
	{
		// Cleared first, so when the resolution is null every pack reads as not ready until a
		// later rebuild succeeds.
		_packs = new Dictionary<string, IndexInfo>();

		var abTestingResolution = DynamicContent.ABTestingResolution;
		if (abTestingResolution == null)
		{
			Logger.Debug("ABTestingResolution is null");
			return;
		}

		IEnumerable<string> packIds = GetAllPackIds();
		foreach (var packId in packIds)
		{
			string dcpAssetBundlesUrl;
			Logger.Debug("Handle " + packId);
			if (abTestingResolution.Data.TryGetValue(packId, out dcpAssetBundlesUrl))
			{
				Logger.Debug(string.Format("pack {0} is supported.\nURL {1}", packId, dcpAssetBundlesUrl));
				_packs[packId] = AssetBundles.GetOrCreateIndex(dcpAssetBundlesUrl);
			}
			else
			{
				Logger.Debug(string.Format("pack {0} is not supportted. Check dlc.xml", packId));
			}
		}
	}

	private void LoadReadyPackFromCache()
	{
		foreach (var pair in _packs)
		{
			if (IsPackReady(pair.Value))
			{
				pair.Value.LoadFromCache();
			}
		}
	}

	private void Awake()
	{
		FillPacksList();
		LoadReadyPackFromCache();

		// Both coroutines loop for as long as this component runs them.
		StartCoroutine(CheckForPacksUpdates());
		StartCoroutine(CheckForDCPUpdates());
	}

	public void Refresh()
	{
		FillPacksList();
	}

	IEnumerator CheckForDCPUpdates()
	{
		while (true)
		{
			DynamicContent.CheckForUpdates();
			yield return new WaitForSeconds(30);

			// Runs 30 seconds after requesting the update and rebuilds the map from whatever
			// resolution is available then.
			FillPacksList();
		}
	}

	private IEnumerator CheckForPacksUpdates()
	{
		while (true)
		{
			yield return new WaitForSeconds(5);

			foreach (var pair in _packs)
			{
				IndexInfo pack = pair.Value;

				// Packs that are not cached or are mid-download are skipped; with the 5 and 25
				// second waits, each cached pack is checked about every 30 seconds.
				if (pack != null && pack.isCached && pack.state != IndexInfo.State.InProgress)
				{
					pack.CheckForUpdates();
				}
			}

			yield return new WaitForSeconds(25);
		}
	}

	public float GetSize(string pack)
	{
		DLCPackData data = null;
		Singleton.data.dlcPacks.TryGetValue(pack, out data);
		// An unknown pack counts as size 0.
		return data != null ? data.size : 0;
	}

	private IEnumerable<string> GetAllPackIds()
	{
		return Singleton.data.dlcPacks.Keys;
	}

	public bool IsPacksReady(List<string> packs, out float size)
	{
		bool isAllReady = true;
		size = 0;

		// Only packs that are not ready add to size: with A ready and B not ready at size 12, the
		// result is false with size 12; an empty list gives true and 0.
		for (int i = 0; i < packs.Count; i++)
		{
			if (!IsPackReady(packs[i]))
			{
				isAllReady = false;
				size += GetSize(packs[i]);
			}
		}

		return isAllReady;
	}

	public static string PacksToString(List<string> packs)
	{
		string result = string.Empty;
		for (int i = 0; i < packs.Count; i++)
			result += packs[i] + ", ";
		return result;
	}

	public void DownloadPacks(List<string> packs)
	{
		for (int i = 0; i < packs.Count; ++i)
		{
			// The action is added to the list before Start, so CheckPacksState can find it even
			// when Start finishes at once; an action still created or started is left alone.
			LoadPackAction action = _actions.Find(a => a.Pack == packs[i]);
			
			if (action == null) 
			{
				action = new LoadPackAction(packs[i]);
				action.OnFinish += OnLoadPackActionFinish;
				_actions.Add(action);
				action.Start();
			}
			else if (action.actionState > ActionState.Started)
			{
				// An action past Started goes back to Created, because GameAction.Start throws
				// otherwise; removing the handler before adding it keeps a single subscription.
				action.Reset();
				action.OnFinish -= OnLoadPackActionFinish;
				action.OnFinish += OnLoadPackActionFinish;
				action.Start();
			}
		}
	}

	private void OnLoadPackActionFinish(GameAction action)
	{
		// Each run subscribes once, so the handler removes itself; listeners hear only of
		// downloads that succeeded.
		action.OnFinish -= OnLoadPackActionFinish;

		var packAction = (action as LoadPackAction);
		if (packAction.IndexInfo != null && packAction.IndexInfo.state == IndexInfo.State.Succeeded)
		{
			if (onPackDownloaded != null)
			{
				onPackDownloaded(packAction.Pack);
			}
		}
	}

	public PacksState CheckPacksState(List<string> packs, out float size, out float loadedSize)
	{
		bool isSucceeded = true;
		bool isInProgress = false;
		size = 0;
		loadedSize = 0;

		for (int i = 0; i < packs.Count; ++i)
		{
			LoadPackAction action = _actions.Find(a => a.Pack == packs[i]);

			// A pack that was never requested, or whose action found no index, makes the whole
			// result Failed.
			if (action == null) 
			{
				return PacksState.Failed;
			}

			if (action.IndexInfo != null)
			{
				// Any action not past Started makes the result InProgress, which wins over
				// failure; one succeeded pack plus one still started gives InProgress.
				if (action.actionState > ActionState.Started)
				{
					isSucceeded &= (action.IndexInfo.state == IndexInfo.State.Succeeded);
				}
				else
				{
					isInProgress = true;
				}

				// Sizes add up across all packs in the list.
				loadedSize += action.LoadedSize;
				size += action.SizeToLoad;
			}
			else
			{
				return PacksState.Failed;
			}
		}

		return isInProgress ? PacksState.InProgress : (isSucceeded ? PacksState.Downloaded : PacksState.Failed);
	}

	public void ClearCache()
	{
		Caching.CleanCache();

		// Besides Unity's cache, this removes the top-level .version files under the build-tag
		// folder of the temporary cache path.
		string directory = Path.Combine(Application.temporaryCachePath, Zenmetor.UnityBuildSystem.BuildInfo.buildTag);
		string[] files = Directory.GetFiles(directory, "*.version", SearchOption.TopDirectoryOnly);
		foreach (var file in files)
		{
			File.Delete(file);
		}
	}

	private void OnDestroy()
	{
		for (int i = 0; i < _actions.Count; ++i)
		{
			// Only started actions are unsubscribed and terminated; the rest are just dropped from
			// the list.
			if (_actions[i].actionState == ActionState.Started)
			{
				_actions[i].OnFinish -= OnLoadPackActionFinish;
				_actions[i].Terminate();
			}
		}

		_actions.Clear();
	}

	public enum PacksState
	{
		Failed = 0,
		Downloaded = 1,
		InProgress = 2
	}

	public class Logger : LoggerSingleton<Logger>
	{
		public Logger() { SetLoggerName("App.DLC"); }
	}
}

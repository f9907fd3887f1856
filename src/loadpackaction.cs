/*
 * Downloads one DLC pack as a game action. Start finishes at once when the pack has no index, or
 * when its index is cached and not outdated. Otherwise it waits through an ActionTrigger while the
 * index is already loading, then starts loading and polls on each update until the index leaves
 * InProgress, updating sizes and progress along the way.
 */
using System;
using Zenmetor.AssetBundles;

public class LoadPackAction : GameAction
{
	private ActionTrigger _trigger;

	/// <summary>
	/// Progress holds a whole-number percentage.
	/// </summary>
	public float	   Progress		{ get; private set; }
	public float	   SizeToLoad	{ get; private set; }
	public float	   LoadedSize	{ get; private set; }

	public IndexInfo   IndexInfo	{ get; private set; }

	public string Pack { get; private set; }

	public LoadPackAction(string pack)
	{
		Pack = pack;
		Init();
	}

	private void Init()
	{
		Progress = 0;
		SizeToLoad = 0;
		LoadedSize = 0;
		_trigger = null;
	}

	public override void Start()
	{
		base.Start();

		IndexInfo = Singleton.dlc.GetIndexInfo(Pack);

		if (IndexInfo == null) 
		{
			Finish();
		}
		else if (IndexInfo.isCached && IndexInfo.checkStatus != IndexInfo.CheckStatus.Outdated)
		{
			Finish();
		}
		else
		{
			// Estimate from the game data, replaced by the real bundle sizes once the index file
			// is downloaded.
			SizeToLoad = Singleton.dlc.GetSize(Pack);
			
			if (IndexInfo.state == IndexInfo.State.InProgress)
			{
				_trigger = new ActionTrigger(() => IndexInfo.state != IndexInfo.State.InProgress);
				_trigger.OnFinish += StartDownloading;
				_trigger.Start();
			}
			else
			{
				StartDownloading(null);
			}
		}
	}

	private void UnhandleTrigger()
	{
		if (_trigger != null)
		{
			_trigger.OnFinish -= StartDownloading;
			_trigger = null;
		}
	}

	private void StartDownloading(GameAction cmd)
	{
		GameAnalytics.LogDLCStarted(Pack);

		UnhandleTrigger();
		IndexInfo.LoadFromCacheOrDownload();
		Singleton.timeControl.onUpdate += Handle_Update;
	}

	protected override void Release()
	{
		UnhandleTrigger();

		if (Singleton.Exists())
		{
			Singleton.timeControl.onUpdate -= Handle_Update;
		}

		base.Release();
	}

	private void Handle_Update()
	{
		if (_trigger != null)
		{
			return;
		}

		if (IndexInfo.state != IndexInfo.State.InProgress)
		{
			if (IndexInfo.state == IndexInfo.State.Failed)
			{
				GameAnalytics.LogDLCFailed(Pack);
			}
			else if (IndexInfo.state == IndexInfo.State.Succeeded)
			{
				GameAnalytics.LogDLCCompleted(Pack);
			}
			
			// Finish runs whatever the outcome, and its Release unsubscribes this handler.
			Finish();
		}
		else
		{
			if (IndexInfo.IndexDownloadInfo != null && IndexInfo.IndexDownloadInfo.state == DownloadManager.Info.State.Downloaded)
			{
				SizeToLoad = 0;
				LoadedSize = 0;

				foreach (var assetBundle in IndexInfo.assetBundleInfo)
				{
					// Sizes are divided by 1,000,000: bundles of 3,000,000 and 1,000,000 at
					// progress 0.5 and 1 give SizeToLoad 4, LoadedSize 2.5 and Progress (int)(250
					// / 4) = 62.
					SizeToLoad += (float)assetBundle.Size / 1000000;
					LoadedSize += assetBundle.downloadInfo.ReceivingProgress * (float)assetBundle.Size / 1000000;
				}
				Progress = (SizeToLoad > 0) ? (int)(LoadedSize * 100 / SizeToLoad) : 0;
			}
		}
	}

	public void Reset()
	{
		// Back to Created so that DLCHandler can Start it again; IndexInfo stays until the next
		// Start replaces it.
		actionState = ActionState.Created;
		Init();
	}
}

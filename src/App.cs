/*
 * Keeps one persistent MonoBehaviour that starts the ad, analytics, social, notification and
 * payment plugins in Awake, and turns their reward and purchase callbacks into currency through
 * Singleton.playerInfo.stats.EarnMoney. The Instance property creates the object on first use, and
 * the object survives scene loads. Each frame, Update counts down the reachability cache, notices
 * when the offer wall has closed, moves the music queue along, swaps the orientation on certain
 * devices, and maps the back key to popup, pause or exit actions. The pause and resume handlers
 * stop and restart analytics sessions, reschedule notifications and save player data. Music plays
 * from a queue where only the head is audible, and stingers run as coroutines on this object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Zenmetor.SoundManager;
using Zenmetor.Localization;

public class App : MonoBehaviour
{
	private bool		_suspended = false;
	
	/// <summary>
	/// Awake sets both times to Time.time. OnApplicationPause resets _gameStartTime on every
	/// resume.
	/// </summary>
	private float _appStartTime = 0;
	private float _gameStartTime = 0;

	/// <summary>
	/// The FlushCachedAnalytics setter keeps this flag and _flushTimer in step.
	/// </summary>
	private bool _flushCachedAnalytics = false;
	private CountdownTimer _flushTimer = null;
	
    public App()
	{
	}

	/// <summary>
	/// OnDestroy clears this field, so the next Instance access builds a fresh object.
	/// </summary>
	static App _instance = null;
	/// <summary>
	/// Lets callers test for the object without the lazy creation that Instance performs.
	/// </summary>
	public static bool Exists()
	{
		return _instance != null;
	}
    
	public static App Instance {
		get {
			// On first access this creates a GameObject named "App", adds this component and marks
			// it DontDestroyOnLoad. Unity runs Awake inside AddComponent, so every plugin is
			// initialized during that first access.
			if (_instance == null) {
				GameObject gameObject = new GameObject("App");
				_instance = gameObject.AddComponent<App>();
				DontDestroyOnLoad(gameObject);
			}
			return _instance;
		}
	}
    public void Create()
    {
    }
	
	/// <summary>
	/// OnRestore sets this back to false on every resume.
	/// </summary>
	private static bool _playHavenGameLaunch = false;
	
	public static bool PlayHavenGameLaunch
	{
		get
		{
			return _playHavenGameLaunch;
		}
		set
		{
			_playHavenGameLaunch = value;
		}
	}
    
	/// <summary>
	/// Holds only the cameras that OnVideoAdStarted switched off. OnVideoAdFinished re-enables
	/// exactly these, so cameras that were already disabled stay disabled.
	/// </summary>
	private List<Camera> _turnedOffCameras = new List<Camera>();
	public static bool FirstGameLaunch = false;
	
	/// <summary>
	/// OnRestore resets this to false, so the warning can appear again after each resume.
	/// </summary>
	public static bool NoNetworkWarningWasShown = false;

	/// <summary>
	/// GetFreeGold sets this. Update polls until AAds.Tapjoy.IsAvailable() returns false, then
	/// clears it. OnRestore reads it to decide whether to clear _playHavenGameLaunch.
	/// </summary>
	private bool _tapjoyInterfaceOpened = false;
	private bool _facebookLoginCompleted = false;
	
	public bool FlushCachedAnalytics
	{
		get
		{
			return _flushCachedAnalytics;
		}
		set
		{
			// Setting true starts a new 0.5-second CountdownTimer and replaces any running one.
			// Setting false discards the timer.
			if(value == true)
			{
				_flushTimer = new CountdownTimer(0.5f);
			}
			else
			{
				_flushTimer = null;
			}

			_flushCachedAnalytics = value;
		}
	}
    
	/// <summary>
	/// Marks a video as playing, cancels any pending content request, credits hard currency, and
	/// shows a popup whose close action clears the playing flag.
	/// </summary>
	private void OnVideoAdReward(uint amount)
	{
		Home.adColonyVideoIsPlaying = true;
		
		Zenmetor.PlayHavenInterface.CancelCurrentContentRequest();
		
		// Amounts above 3 become 1. For example, 5 becomes 1, while 3 stays 3 and 0 stays 0. The
		// adjusted value is the one logged, credited and shown.
		amount = (amount > 3 ? 1 : amount);
		GameAnalytics.LogAdConversion("VideoAds", amount.ToString());
		
		Singleton.playerInfo.stats.EarnMoney(
			"hard",
			(int)amount,
			"VideoAds",
			"Reward",
			"CREDIT_GC_PURCHASE"
		);
		
		InfoPopup infoPopup = InfoPopup.Open();
		infoPopup.Init(Strings.GetString("VideoAds"), Strings.GetStringFormat("You received {0} OCR credits.", amount));
		infoPopup.AddButton(Strings.GetString("Ok"));
		// The playing flag stays set until the player dismisses this reward popup, not merely
		// until the reward is paid.
		infoPopup.SetCloseButtonAction(delegate() {
			Home.adColonyVideoIsPlaying = false;
		});
	}
	
	/// <summary>
	/// Stops rendering and mutes audio for the length of the ad. The matching undo is in
	/// OnVideoAdFinished.
	/// </summary>
	private void OnVideoAdStarted()
	{
		Home.adColonyVideoIsPlaying = true;
		
		// Turn off all cameras to prevent any rendering while the video ad is running
		foreach(Camera camera in Resources.FindObjectsOfTypeAll(typeof(Camera)) as Camera[])
		{
			// Resources.FindObjectsOfTypeAll can return cameras outside the active scene
			// hierarchy, so only cameras that are currently enabled are switched off and
			// remembered.
			if(camera != null)
			{
				if(camera.enabled == true)
				{
					camera.enabled = false;
					_turnedOffCameras.Add(camera);
				}
			}
		}
		
		GameAnalytics.LogAdClicked("VideoAds", "Movie", "Unknown");
		
		// Music and sound volumes are set to zero here. OnVideoAdFinished later restores them from
		// Singleton.settings.
		if(SoundManager.Instance != null)
		{
			SoundManager.Instance.VolumeMusic = 0f;
			SoundManager.Instance.VolumeSounds  = 0f;
		}

	}
	
	private void OnVideoAdFinished()
	{
		// Turn cameras back on after ad finishes
		foreach(Camera camera in _turnedOffCameras)
		{
			if(camera != null)
			{
				camera.enabled = true;
			}
		}
		
		// Clearing the list means a later ad records a fresh set of cameras.
		_turnedOffCameras.Clear();

		// The bank popup refresh and the ad count both go through Singleton, so they are skipped
		// when it does not exist.
		if(Singleton.Exists())
		{
			// Check if bank popup is open to refresh its video button
			BankPopup bankPopup = Singleton.nui.windowManager.FindActiveWindowOfType<BankPopup>();
			if(bankPopup != null)
			{
				bankPopup.RefreshVideoButtonState();
			}
			
			Singleton.playerInfo.statistics.globalStatistics.AddAdCountByType("VideoAds", 1);
		}

		GameAnalytics.LogAdDisplay("VideoAds","Movie", "Unknown");
		
		// Volumes are restored only when Singleton exists, because the saved levels come from
		// Singleton.settings.
		if(SoundManager.Instance != null  && Singleton.Exists())
		{
			SoundManager.Instance.VolumeMusic = Singleton.settings.MusicVolume;
			SoundManager.Instance.VolumeSounds  = Singleton.settings.SoundVolume;
		}
		
		Home.adColonyVideoIsPlaying = false;
	}

	/// <summary>
	/// The head of the queue is the track that is playing, and later entries wait their turn.
	/// PlayMusic adds tracks; UpdateMusic and StopMusic remove and dispose them.
	/// </summary>
	private Queue<ISoundEffectInstance> _musicQueue = new Queue<ISoundEffectInstance>();

	/// <summary>
	/// Does nothing while loading. When two or more tracks are queued, it stops and disposes the
	/// head and plays the next one. Only one swap happens per frame, so a queue of 3 drains to 1
	/// over two frames.
	/// </summary>
	void UpdateMusic()
	{
		if (Singleton.Exists() && Singleton.loader.IsLoading()) return;

		if (_musicQueue.Count <= 1) return;

		_musicQueue.Peek().Stop();

		_musicQueue.Peek().Dispose();

		_musicQueue.Dequeue();

		_musicQueue.Peek().Play();
	}

	/// <summary>
	/// All durations are in seconds, measured with TimeControl.realTime by UpdateStinger.
	/// </summary>
	class StingerData
	{
		public string soundEffectName;
		public float soundDuration;

		public float musicFadeOutDuration;
		public float musicFadeInDuration;

		public StingerData(string _soundEffectName, float _soundDuration, float _musicFadeOutDuration, float _musicFadeInDuration)
		{
			soundEffectName = _soundEffectName;
			soundDuration = _soundDuration;

			musicFadeOutDuration = _musicFadeOutDuration;
			musicFadeInDuration = _musicFadeInDuration;
		}
	}

	/// <summary>
	/// Runs in three phases. It fades the music out, plays the effect and waits soundDuration
	/// before disposing it, then fades the music back in. A zero duration skips its phase, since
	/// elapsed &lt; 0 is never true, which also avoids dividing by zero.
	/// </summary>
	IEnumerator UpdateStinger(StingerData stingerData)
	{
		ISoundEffect soundEffect = SoundManager.Instance.GetEffect(stingerData.soundEffectName);

		// If the effect cannot be found, the coroutine exits before touching the music volume.
		if (soundEffect == null) yield break;

		WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

		float realTime0 = TimeControl.realTime;
		// Each loop also stops if Singleton disappears, because the target volume is read from
		// Singleton.settings.
		while (Singleton.Exists() && (TimeControl.realTime - realTime0 < stingerData.musicFadeOutDuration))
		{
			// Example: with a 2-second fade-out at 0.5 s elapsed, the factor is 1 - 0.25 = 0.75 of
			// the configured music volume.
			float fadeFactor = 1f - Mathf.Clamp01((TimeControl.realTime - realTime0) / stingerData.musicFadeOutDuration);
			SoundManager.Instance.VolumeMusic = Singleton.settings.MusicVolume * fadeFactor;
			yield return waitForEndOfFrame;
		}

		if (Singleton.Exists() && soundEffect != null)
		{
			soundEffect.Play();
		}

		realTime0 = TimeControl.realTime;
		while (Singleton.Exists() && (TimeControl.realTime - realTime0 < stingerData.soundDuration))
		{
			yield return waitForEndOfFrame;
		}

		if (Singleton.Exists() && soundEffect != null)
		{
			soundEffect.Dispose();
		}

		realTime0 = TimeControl.realTime;
		while (Singleton.Exists() && (TimeControl.realTime - realTime0 < stingerData.musicFadeInDuration))
		{
			// Example: with a 1-second fade-in at 0.25 s elapsed, the music plays at 0.25 of its
			// configured volume.
			float fadeFactor = Mathf.Clamp01((TimeControl.realTime - realTime0) / stingerData.musicFadeInDuration);
			SoundManager.Instance.VolumeMusic = Singleton.settings.MusicVolume * fadeFactor;
			yield return waitForEndOfFrame;
		}
	}

	/// <summary>
	/// Stops and disposes every queued instance, leaving the queue empty so the next PlayMusic call
	/// starts at once.
	/// </summary>
	public void StopMusic()
	{
		while (_musicQueue.Count > 0)
		{
			_musicQueue.Peek().Stop();
			_musicQueue.Peek().Dispose();
			_musicQueue.Dequeue();
		}
	}

	public void PlayMusic(string soundEffectName)
	{
		// The using block disposes the ISoundEffect after the instance is spawned. The queued
		// instance is disposed later, only by UpdateMusic or StopMusic.
		using (ISoundEffect soundEffect = SoundManager.Instance.GetEffect(soundEffectName))
		{
			if (soundEffect != null)
			{
				ISoundEffectInstance instance = soundEffect.SpawnInstance();
				_musicQueue.Enqueue(instance);
				// Only a track added to an empty queue plays at once. Otherwise the count rises
				// above 1, so the next non-loading Update stops the current head and plays the
				// next track.
				if (_musicQueue.Count == 1)
				{
					_musicQueue.Peek().Play();
				}
			}
		}
    }

	public void PlayStinger(string soundEffectName, float soundDuration, float musicFadeOutDuration, float musicFadeInDuration)
	{
		// The coroutine runs on this persistent object, so the stinger continues across scene
		// loads.
		StartCoroutine(UpdateStinger(new StingerData(soundEffectName, soundDuration, musicFadeOutDuration, musicFadeInDuration)));
    }

	public void onGWalletBalanceChanged ()
	{
	}

	public void onGWalletBillingRecommendationsChanged ()
	{
	}

	public void onGWalletSubscriptionRecommendationsChanged ()
	{
	}

	public void onGWalletIAPRecommendationsChanged ()
	{
	}
	
	/// <summary>
	/// Sets the static flag that IsBackKeyPressed checks first.
	/// </summary>
	public static void DisableBackKey(bool OnOff)
	{
		BackKeyDisabled = OnOff;
	}
	
	/// <summary>
	/// Returns true only on the frame Escape is released, and never while the back key is disabled.
	/// On Android, Unity reports the back button as Escape.
	/// </summary>
	public bool IsBackKeyPressed()
	{
		if(BackKeyDisabled)
			return false;

		if (!Input.GetKeyUp(KeyCode.Escape))
		{ 
			return false; 
		}
		return true;
	}

	/// <summary>
	/// Logs e.Sum and credits each reward on its own. The earning point depends on the network:
	/// "adcolony" and "flurry" get their own codes, and any other network gets
	/// CREDIT_IN_GAME_AWARD. The popup shows e.Sum rather than a total built from the rewards.
	/// </summary>
	void HandleVideoAdsAward(object sender, Zenmetor.Plugins.AAds.VideoAdsAwardEventArgs e)
	{
		int sum = e.Sum;

		GameAnalytics.LogAdConversion("VideoAds", sum.ToString());

		foreach (Zenmetor.Plugins.AAds.VideoAdsReward rewards in e.Rewards)
		{
			string description = string.Format("Video ad: network='{0}', currency='{1}'", rewards.Network, rewards.Currency);
			string earningPoint = "CREDIT_IN_GAME_AWARD";
			switch (rewards.Network)
			{
			case "adcolony":
				earningPoint = "CREDIT_AD_COLONY_AWARD";
				break;
			case "flurry":
				earningPoint = "CREDIT_FLURRY_AWARD";
				break;
			default:
				break;
			}
			Singleton.playerInfo.stats.EarnMoney("hard", rewards.Amount, description, "VideoAds", earningPoint);
		}

		InfoPopup infoPopup = InfoPopup.Open();
		infoPopup.Init(Strings.GetString("VideoAds"), Strings.GetStringFormat("You received {0} OCR credits.", sum));
		infoPopup.AddButton(Strings.GetString("Ok"));
	}

	/// <summary>
	/// Ignores unsuccessful results. Each reward is credited and then confirmed, and the amounts
	/// are totalled for the prompt. For example, rewards of 10 and 5 show 15.
	/// </summary>
	void OnSponsorPayRewardsReceived(object sender, Zenmetor.Plugins.AAds.RewardsReceivedEventArgs e)
	{
		if (!e.Successful)
			return;

		int totalRewardAmount = 0;
		IEnumerable<Zenmetor.Plugins.AAds.IReward> rewards = e.Rewards;
		foreach (Zenmetor.Plugins.AAds.IReward reward in rewards)
		{
			int amount = reward.Amount;
            Singleton.playerInfo.stats.EarnMoney("hard", amount, "SponsorPay", "Reward", "CREDIT_SPONSOR_PAY_AWARD");
            totalRewardAmount += amount;
            reward.Confirm();
        }
		
		// Only show credit reward prompt when in HomeOverlay
		if(GameObject.Find("HomeOverlay(Clone)"))
		{
			ShowCreditRewardPrompt(totalRewardAmount);
		}
	}

	/// <summary>
	/// Shared popup used by the SponsorPay reward handler.
	/// </summary>
	private void ShowCreditRewardPrompt(int totalRewardAmount)
	{
		InfoPopup infoPopup = InfoPopup.Open();
		infoPopup.Init(Strings.GetString("VideoAds"), Strings.GetStringFormat("You received {0} OCR credits.", totalRewardAmount));
		infoPopup.AddButton(Strings.GetString("Ok"));
	}

    // Show the exit prompt when the user presses the physical android back button
    public static void ShowExitPrompt()
    {
        // On the UC_SDK channel the SDK's own exit flow runs and no popup is built.
        if (AGlucnTools.Settings.GetChannel() == GlucnChannelType.UC_SDK)
        {
            AGlucnTools.IAP.SdkExitGame();

            return;
        }

        var popup = InfoPopup.Open();
        // Update finds this name to close the prompt on a second back press instead of opening
        // another.
        popup.gameObject.name = "ExitPrompt";
        popup.SetTitle(Strings.GetString("Quit?"));
        popup.SetText(Strings.GetString("Are you sure you want to leave?"));
        popup.AddButton(Strings.GetString("YES"), UIMainButton.Style.Positive, delegate()
        {
            // ShowExitPrompt is static, so the quit coroutine is started on App.Instance.
            App.Instance.StartCoroutine(App.Instance.AppQuit());
        }
        );
        popup.AddButton(Strings.GetString("NO"), UIMainButton.Style.Negative, delegate()
        {
        }
        );
    }

    /// <summary>
    /// 離開遊戲
    /// </summary>
    private IEnumerator AppQuit()
    {
        Application.Quit();

        yield return null;
    }
	#region Gifting
	
	public void GetMoreGames()
	{
		// Without a network connection only an error popup is shown, and no ad or channel action
		// runs.
		if(GetNetworkReachability() == NetworkReachability.NotReachable)
		{
			InfoPopup popup = InfoPopup.Open();
			popup.Init(Zenmetor.Localization.Strings.GetString("Error"), Zenmetor.Localization.Strings.GetString("Network connection is required to use this feature."));
			popup.AddButton(Zenmetor.Localization.Strings.GetString("Ok"));
		}
		else
		{	
			Zenmetor.ChartBoost.ShowInterstitial("more_games");
			
			// The PlayHaven placement is skipped while a video ad is flagged as playing, and it
			// only runs on Google or TStore builds.
			if(QualitySetter.PlayHavenEnabled && Home.adColonyVideoIsPlaying == false)
			{
				if(AJavaTools.Properties.IsBuildGoogle() || AJavaTools.Properties.IsBuildTStore())
				{
					AAds.PlayHaven.Show("more_games");
				}
			}
			
            // Only the two listed channels add a channel-specific action. Other channels do
            // nothing more here.
            switch (AGlucnTools.Settings.GetChannel())
            {
                case GlucnChannelType.UC_SDK:
                    AGlucnTools.IAP.SdkViewMoreGame();
                    break;
                case GlucnChannelType.UNICOM_WO_SDK:
                    Application.OpenURL("http://wapgame.189.cn");
                    break;
            }
		}

	}

	private static System.Action _itemUsedAction;
	private static Dictionary<string, int> _itemUseCounts;

	public void GetFreeGold()
	{
		Zenmetor.Plugins.AAds.Advertising.LaunchGetFreeCredits();
		
		// Update polls this flag to detect when the offer wall closes.
		_tapjoyInterfaceOpened = true;
	}
	
	#endregion
    
	private NetworkReachability _cachedNetworkReachability = NetworkReachability.NotReachable; // for caching purposes
	private int _updatesTillNetworkReachabilityUpdate = 0;
	/// <summary>
	/// Reads Application.internetReachability only when the countdown has reached 0, then sets it
	/// to 3. Update decrements it once per frame. A read at frame N is reused until the countdown
	/// hits 0 at frame N+3, so the first call after that reads the value again. The counter starts
	/// at 0, so the very first call reads a fresh value.
	/// </summary>
	public NetworkReachability GetNetworkReachability()
	{
		if(_updatesTillNetworkReachabilityUpdate <= 0)
		{
			_cachedNetworkReachability = Application.internetReachability;
			_updatesTillNetworkReachabilityUpdate = 3;
		}
		
		return _cachedNetworkReachability;
	}

    /// <summary>
    /// Unity 生命周期函数 - Awake.
    /// Awake始终是在start之前被执行。
    /// </summary>
	private void Awake()
	{
		// Both start times are taken before any plugin is initialized.
		_appStartTime = Time.time;
		_gameStartTime = Time.time;
		
		// AGlucnTools is initialized before its purchase and gifting callbacks are subscribed.
		AGlucnTools.Init();
        AGlucnTools.IAP.BuyCompleteCallback += HandleAGlucnToolsIAPBuyCompleteCallback;
        AGlucnTools.Gifting.DeliverGiftCallback += HandleAGlucnToolsGiftingDeliverGiftCallback;

        // PlayerPrefs.GetInt returns 0 when the key is absent, so hc1_pay starts at 0 on a fresh
        // install.
        hc1_pay = PlayerPrefs.GetInt("hc1_pay");

        GlucnDebug.Log("channel = " + AGlucnTools.Settings.GetChannel());

		// Several plugins here receive this GameObject or its name.
		AJavaTools.Init(gameObject);
		
		AStats.Init();
		AStats.Nanigans.Init(string.Empty); // App ID doesn't matter
		AStats.MobileAppTracking.Init(); // no params
		
		ANotificationManager.Init(string.Empty);
		
		AAds.Init(gameObject);
		AAds.PlayHaven.Init(gameObject.name);
		AAds.ChartBoost.Init();
		AAds.Tapjoy.Init(gameObject.name, "640x100");
		
		Zenmetor.Plugins.AAds.SponsorPay.Init();
		Zenmetor.Plugins.AAds.SponsorPay.RewardsReceived += OnSponsorPayRewardsReceived;
		
		Zenmetor.Plugins.AAds.Gifting.Init();
		Zenmetor.Plugins.AAds.Gifting.RewardsReceived += OnGiftingRewardsReceived;

		GWalletHelper.Init(gameObject);
        
		Zenmetor.Plugins.AAds.VideoAds.Init(gameObject);
        Zenmetor.Plugins.AAds.VideoAds.VideoAdsAwarded += HandleVideoAdsAward;
        
		// ASocial Intializations
		Zenmetor.Plugins.ASocial.Facebook.Init();
		Zenmetor.Plugins.ASocial.Facebook.FacebookLoginHandler += onFacebookLoginComplete;
		
		Zenmetor.Kontagent.Kontagent.StartSession(string.Empty); // no params

        // Play Games Services is initialized on every build except Amazon builds.
        if (!AJavaTools.Properties.IsBuildAmazon())
        {
			Zenmetor.Plugins.ASocial.PlayGameServices.Initialize(false, true, 7);
        }

        Zenmetor.Nanigans.Init("YOUR_NANIGANS_APP_ID");
        AStats.Flurry.StartSession();
    }
	
	private void OnSocialAuthentication(bool success)
	{
		Debug.Log("Social authentication: " + success);
	}
	
	void OnApplicationQuit()
	{
		// Quitting runs the same suspend path as pausing: the session stop, notification
		// scheduling and saving.
		OnApplicationPause(true);
	}

    private void OnApplicationPause(bool pause)
	{
		_suspended = !_suspended;
		
		// Notifications are cleared on both pause and resume. On pause, OnSuspend then schedules
		// new ones; on resume, whatever was scheduled at suspend is removed.
		ClearNotifications();
		
		if (pause)
		{
			GameAnalytics.LogSessionStop();
			
            OnSuspend();
        }
        else
        {        		
            // The game start time is reset on each resume, while the app start time keeps its
            // Awake value.
            _gameStartTime = Time.time;
			
			GameAnalytics.LogSessionStart();
			
			OnRestore();

            AAds.Tapjoy.GetPoints();
		}
	}
    /// <summary>
    /// Unity 生命周期函数 - Update.
    /// Update在渲染视图前被调用。
    /// </summary>
	private void Update()
	{
		// This counts down the reachability cache used by GetNetworkReachability.
		if(_updatesTillNetworkReachabilityUpdate > 0)
		{
			_updatesTillNetworkReachabilityUpdate--;
		}
		
		if(_tapjoyInterfaceOpened)
		{
			// Once the offer wall reports unavailable, the interstitials are shown and the flag is
			// cleared, so this block runs once per GetFreeGold call.
			if(AAds.Tapjoy.IsAvailable() == false)
			{
				AAds.ChartBoost.Show("tj_closed");
				
				if(QualitySetter.PlayHavenEnabled)
				{
					AAds.PlayHaven.Show("tj_closed");
				}
				
				_tapjoyInterfaceOpened = false;
			}
		}
		
		UpdateMusic();

        #region 处理 Amazon Kindle Fire 的屏幕方向问题

        // For these five device models, a LandscapeLeft reading sets the screen to LandscapeRight,
        // and a LandscapeRight reading sets LandscapeLeft.
        if (SystemInfo.deviceModel == "Amazon KFSOWI" || 
            SystemInfo.deviceModel == "Amazon KFTHWA" ||
			SystemInfo.deviceModel == "Amazon KFTHWI" ||
			SystemInfo.deviceModel == "Amazon KFAPWA" ||
			SystemInfo.deviceModel == "Amazon KFAPWI")
        {
            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
            {
                Screen.orientation = ScreenOrientation.LandscapeRight;
            }

            if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }

        }

        #endregion

		// The back key is ignored entirely while the loader is loading.
		if(IsBackKeyPressed() && !Singleton.loader.IsLoading())
		{
            // Outside the tutorial, the back key acts on an open popup, or else pauses the HUD or
            // steps back on the home overlay.
            if (!Tutorial.IsRunning())
            {

                if (Singleton.nui.GetActivePopupsCount() > 0)
                {
                    List<NUIWindow> aciveWindow = Singleton.nui.windowManager.activeWindows;
                    NUIPopup popup = Singleton.nui.windowManager.FindActiveWindowOfType<NUIPopup>();
                    // A mission-final popup is confirmed through ClickOk. An "UpgradeNotification"
                    // popup has its MainButton(Clone) clicked. Any other popup is simply closed.
                    if (popup.name == "MissionFinalPopup(Clone)")
                    {
                        MissionFinalPopup missionPopup = popup.GetComponent<MissionFinalPopup>();
                        missionPopup.ClickOk();
                    }
                    else if (popup.name == "UpgradeNotification")
                    {
                        InfoPopup infoPopup = popup.GetComponent<InfoPopup>();
                        GameObject mainButton = Util.FindChildInHierarchy(infoPopup.gameObject, "MainButton(Clone)");
                        mainButton.GetComponent<UIMainButton>().onClick.Invoke();
                    }
                    else
                    {
                        popup.Close();
                    }
                }
                else
                {
                    HudScreen hudscreen = Singleton.nui.windowManager.FindActiveWindowOfType<HudScreen>();
                    if (hudscreen != null)
                    {
                        Singleton.nui.ShowPausePopup();
                    }

                    HomeOverlay homeOverlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
                    if(homeOverlay != null)
                    {
                        homeOverlay.ClickBackButton();
                    }
                }
            }
            else
            {
                // When the tutorial is running, the back key toggles the exit prompt. It closes an
                // open InfoPopup named "ExitPrompt" and opens the prompt in every other case.
                InfoPopup infoPopup = Singleton.nui.windowManager.FindActiveWindowOfType<InfoPopup>();
                if (infoPopup != null)
                {
                    if (infoPopup.name == "ExitPrompt")
                    {
                        infoPopup.Close();
                    }
                    else
                    {
                        App.ShowExitPrompt();
                    }
                }
                else
                {
                    App.ShowExitPrompt();
                }

            }
		}
	}
	
	/// <summary>
	/// Polls every 2 seconds until Singleton exists, then logs the device push token.
	/// </summary>
	IEnumerator SendPushTokenWhenCreateSingleton()
	{
		while(!Singleton.Exists())
		{
			yield return new WaitForSeconds(2.0f);
		}
		
		GameAnalytics.LogPushToken( Zenmetor.PushNotifications.PushNotifications.GetInstance().GetDeviceToken() );
	}
	
	/// <summary>
	/// Moves a colliding time forward in one-second steps until the key is free. Example: with
	/// entries at T and T+1s, a new value for T is stored at T+2s.
	/// </summary>
	void SafeSchedule<T>(SortedDictionary<DateTime, T> schedule, DateTime dateTime, T val)
	{
		while (schedule.ContainsKey(dateTime))
		{
			dateTime = dateTime.AddSeconds(1);
		}
		
		schedule.Add(dateTime, val);
	}
	
	void ScheduleLocalNotifications()
	{
		// Nothing is scheduled without Singleton or when notifications are turned off in settings.
		if(Singleton.Exists() == false)
		{
			return;
		}
		
		if(Singleton.settings.Notifications == false)
		{
			return;
		}
		
		SortedDictionary<DateTime, Zenmetor.PushNotifications.PushNotifications.ILocalNotification> schedule = new SortedDictionary<DateTime, Zenmetor.PushNotifications.PushNotifications.ILocalNotification>();
		
		float timeFillMinutes = Singleton.playerInfo.stats.MinutesLeftTillMaxEnergy();
		if (timeFillMinutes > 0)
		{
			// Minutes are converted to whole seconds by truncation. For example, 2.5 minutes
			// becomes 150 seconds.
			float timeFillSeconds = timeFillMinutes * 60f;
			string message = Strings.GetString("Energy level restored!");
			ANotificationManager.ScheduleNotificationSecFromNow((int)timeFillSeconds, message, string.Empty);
		}

		// The upgrade notification is considered only while at least one upgrade is in progress.
		if (Singleton.playerInfo.upgrades.GetTotalUpgradesInProcessCount() > 0)
		{
			float timeLeftMinutes = Singleton.playerInfo.upgrades.GetTotalUpgradeTimeLeftInMinutes();
			if (timeLeftMinutes > 0)
			{
				float timeLeftSeconds = timeLeftMinutes * 60f;
				string message = "All upgrades completed!";
				ANotificationManager.ScheduleNotificationSecFromNow((int)timeLeftSeconds, message, string.Empty);
			}
		}

		float dailyTimer = Singleton.playerInfo.missions.DailyTimer();
		if (dailyTimer > 0)
		{
			// dailyTimers contains seconds, not minutes
            string message = "New daily mission is available!";
			ANotificationManager.ScheduleNotificationSecFromNow((int)dailyTimer, message, string.Empty);
		}

		int num = 1;
		// SortedDictionary enumerates in ascending time order, so badge numbers go 1, 2, 3 in
		// order of fire time.
		foreach (KeyValuePair<DateTime, Zenmetor.PushNotifications.PushNotifications.ILocalNotification> pair in schedule)
		{
			Debug.Log("Scheduled {" + pair.Value.alertBody + "} at date " + pair.Value.fireDate);

			Zenmetor.PushNotifications.PushNotifications.ILocalNotification notification = pair.Value;
			notification.applicationIconBadgeNumber = num;
			Zenmetor.PushNotifications.PushNotifications.GetInstance().ScheduleLocalNotification(notification);
			num++;
		}

	}
	
	void OnSuspend()
	{
		Debug.Log("App::OnSuspend");
		
		// Notifications
		ScheduleLocalNotifications();
        
		// Game Settings
		#region V1 Game Settings

		if (Singleton.Exists())
		{
			// The session id goes up on every suspend. Player data is saved here only outside a
			// game scene.
			++Singleton.playerInfo.statistics.globalStatistics.sessionId;
			if (!Singleton.game.isGameScene)
			{
				Singleton.playerInfo.Save(); // uses global data
			}
		}
		#endregion

		// These sessions are restarted in OnRestore.
		AStats.Flurry.EndSession();
		Zenmetor.Kontagent.Kontagent.StopSession();
	}
	void OnRestore()
	{
		Debug.Log("App::Restore");

		// The pause popup appears only in a running, unfinished mission that is not already
		// paused.
		if (Singleton.Exists() && Loader.IsGameScene() && Scene.Exists() && !Scene.Mission.IsFinished() && !TimeControl.IsPaused())
		{
			Singleton.nui.ShowPausePopup();
		}
        
		NoNetworkWarningWasShown = false;
		
		// Reset flags when tapjoy isn't active (user goes back to app by killing tapjoy activity instead of done offers button)		
		if(_tapjoyInterfaceOpened == false)
		{
			_playHavenGameLaunch = false;
		}

        Zenmetor.Plugins.AAds.SponsorPay.QueryRewards();

		AStats.Flurry.StartSession();
		Zenmetor.Kontagent.Kontagent.StartSession(string.Empty); // no params
		
		PlayHavenGameLaunch = false;
	}
	
	private static void ClearNotifications()
	{
        ANotificationManager.ClearActiveNotifications();
        ANotificationManager.ClearScheduledNotifications();
	}

	/// <summary>
	/// Clearing _instance makes Exists return false, and the next Instance access creates a new
	/// App.
	/// </summary>
	void OnDestroy()
	{
		_instance = null;

		AStats.Flurry.EndSession();
		Zenmetor.Kontagent.Kontagent.StopSession();

    }

	#region Rewards

	/// <summary>
	/// Ignores unsuccessful results. The reward type is lowercased, so "HC" and "hc" both credit
	/// hard currency and "sc" credits soft. Any other type, or null, credits nothing, but the
	/// reward is still confirmed.
	/// </summary>
	void OnGiftingRewardsReceived(object sender, Zenmetor.Plugins.AAds.RewardsReceivedEventArgs e)
	{
		if (!e.Successful)
			return;

		foreach (Zenmetor.Plugins.AAds.IReward reward in e.Rewards)
		{
			int amount = reward.Amount;
            string currency = reward.Type;
            switch (currency != null ? currency.ToLower() : null)
            {
                case "hc":
                    Singleton.playerInfo.stats.EarnMoney("hard", amount, "Gifting", "Reward", "CREDIT_GIFTING_AWARD");
                    break;
                case "sc":
                    Singleton.playerInfo.stats.EarnMoney("soft", amount, "Gifting", "Reward", "CREDIT_GIFTING_AWARD");
                    break;
                default:
                    break;
            }
			reward.Confirm();
		}
	}
	
	
	#endregion
	
	#region Tapjoy Callbacks
	
	private void onTapjoyPointsReceived(string info)
	{
		// Convert.ToInt32 throws on non-numeric text and returns 0 for null.
		int points = System.Convert.ToInt32(info);
		
		Debug.Log("Unity: onTapjoyPointsReceived: " + points);
		
		Singleton.playerInfo.stats.EarnMoney("hard", points, "Tapjoy", "Reward", "CREDIT_TAPJOY_AWARD");
		
		// The points are cleared after crediting, so this balance is not credited again.
		AAds.Tapjoy.ClearPoints();
	}
	#endregion
	
	/// <summary>
	/// Only logs the login status. No game state changes.
	/// </summary>
	void onFacebookLoginComplete(object sender, Zenmetor.Plugins.ASocial.FacebookEventArgs args)
	{
		if(args.GetStatus() == Zenmetor.Plugins.ASocial.FacebookEventArgs.FaceBookLoginStatus.LOGIN_SUCCESS)
		{
			Debug.Log("Facebook login success!!!");
		}
		else if(args.GetStatus() == Zenmetor.Plugins.ASocial.FacebookEventArgs.FaceBookLoginStatus.LOGIN_CANCELED)
		{
			Debug.Log("Facebook login cancelled!!!");
		}
		else if(args.GetStatus() == Zenmetor.Plugins.ASocial.FacebookEventArgs.FaceBookLoginStatus.LOGIN_FAILED)
		{
			Debug.Log("Facebook login failed!!!");
		}
	}

	private static bool BackKeyDisabled = false;

    private void HandleAGlucnToolsGiftingDeliverGiftCallback(string cmd)
    {
        GlucnDebug.Log("HandleAGlucnToolsGiftingDeliverGiftCallback obj = " + cmd);

        // The first character selects the currency and the rest is the amount. "A250" credits 250
        // soft and "b10" credits 10 hard. Commands shorter than 2 characters are ignored.
        // int.Parse throws if the rest is not a number.
        if (cmd.Length < 2)
            return;
        int amount = int.Parse(cmd.Substring(1));
        // Any other leading character still parses the amount but credits nothing and does not
        // save.
        if (cmd[0] == 'A' || cmd[0] == 'a')
        {
            Singleton.playerInfo.stats.EarnMoney("soft", amount, "gift", "IAP", "CREDIT_GC_PURCHASE");
            Singleton.playerInfo.Save();
        }
        else if (cmd[0] == 'B' || cmd[0] == 'b')
        {
            Singleton.playerInfo.stats.EarnMoney("hard", amount, "gift", "IAP", "CREDIT_GC_PURCHASE");
            Singleton.playerInfo.Save();
        }
    }

    #region 付费逻辑

    /// <summary>
    /// Uses the static buyItem, which must refer to the item being bought when this callback runs.
    /// For every result, a buy popup is opened and closed and buyItem is reset to null. A result
    /// not handled by the switch still reaches that cleanup.
    /// </summary>
    private void HandleAGlucnToolsIAPBuyCompleteCallback(GlucnPurchaseResult result, string productID)
    {
        GlucnDebug.Log("HandleAGlucnToolsIAPBuyCompleteCallback result = " + result);

        switch (result)
        {
            case GlucnPurchaseResult.Success:
                {
                    buyItem.Deliver();
                    string eventID = "iap_purchased";
                    // Revenue is reported in hundredths of the price. A defaultPrice of 2.5
                    // reports 250.
                    AStats.Kontagent.RevenueTracking((int)(buyItem.defaultPrice * 100), new string[] { "EventID: " + eventID,
                            "ID: " + AJavaTools.DeviceInfo.GetAndroidID(), "Rooted: " + AJavaTools.DeviceInfo.IsDeviceRooted() });
                    AStats.Nanigans.TrackRevenue(buyItem.productId, buyItem.defaultPrice);
                    AStats.Nanigans.LogEvent(eventID, string.Empty);

                    if (buyItem.productId.Equals("com.zenmetor.robocop.hc_1"))
                    {
                        // Records a successful purchase of this one product both in memory and in
                        // PlayerPrefs, which Awake reads back.
                        hc1_pay = 1;
                        PlayerPrefs.SetInt("hc1_pay", 1);
                        PlayerPrefs.Save();


                    }
                }
                break;
            case GlucnPurchaseResult.Failed:
                buyItem.OnPurchaseFailed();

                Singleton.nui.ShowIAPFailedPopup();
                break;
            case GlucnPurchaseResult.Cancel:
                buyItem.OnPurchaseCanceled();

                Singleton.nui.ShowIAPCanceledPopup();
                break;
        }

        var buyPopup = IAPBuyPopup.Open();
        buyPopup.Close();
        buyItem = null;
    }
    #endregion

    #region Item使用

    /// <summary>
    /// The purchase callback reads this and sets it back to null after each result.
    /// </summary>
    public static IAPShopItem buyItem = null;

    /// <summary>
    /// Mirrors the "hc1_pay" PlayerPrefs key. It becomes 1 after that product's successful
    /// purchase.
    /// </summary>
    public static int hc1_pay = 0;

    #endregion
    #region Item...

    private static Action _itemAction = null;

    private static Action _itemFinishedAction = null;

    private static Dictionary<string, int> _itemCounts = null;
    #endregion
}

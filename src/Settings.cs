/*
 * Keeps user settings in a SavedData object that is read from and written to an XML file in
 * persistent storage, and exposes them as properties. Most setters store the value and raise
 * onSettingsChanged. Awake subscribes UpdateVolume to that event, so volume changes reach the
 * sound manager. Several control options are derived from AlternativeControls or are constants
 * rather than stored values, and nothing is written to disk until Save is called.
 */
using System;
using System.IO;
using UnityEngine;
using static AStats;

public class Settings : MonoBehaviourExt
{
	public bool InvulnerablePlayer;
	
	public bool ZombieAnimations = true;
	public bool ZombieRender = true;
	public bool ZombieUpdate = true;
	public int ZombieSkinQuality;
	
	public bool SwipeBlocksInput;
	
	/// <summary>
	/// The shape that is serialized. Field initializers act as the defaults whenever the file is
	/// missing or lacks a field.
	/// </summary>
	public class SavedData
	{
		public float Sensitivity = 1f;
		public bool MiniZombieControls;
		
		public bool InvertYAxis;
		public bool TapToCover = false;
		public bool HoldToCover = false;
		public bool AutoFire = false;
		public bool AutoRotate = false;
		public bool SwipeToChangeCover = false;
		public bool AutoChangeCovers;
		public bool AutoSnap;
		public bool TwoZonesControls;

		public float SoundVolume = 1f;
		public float MusicVolume = 0.5f;
		public bool Notifications = true;
		public float FireStateFov = 30f;

		public bool MaintainSignIn;
		public string MainLocale;

		public bool LimitedActivePauseTime = true;

		/// <summary>
		/// Excluded from XML serialization, so it keeps its initializer value of true after a load.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool AlternativeControls = true;
	}

	/// <summary>
	/// Starts with defaults, so a failed Load leaves usable values, and Load can take its type from
	/// this instance.
	/// </summary>
	private SavedData _data = new SavedData();


	/// <summary>
	/// Starting from an empty delegate lets the setters invoke the event with no null check, even
	/// before anyone subscribes.
	/// </summary>
	public event Action onSettingsChanged = ()=>{};
	
	public float Sensitivity
	{
		get { return _data.Sensitivity; }
		// Unlike the other setters, this one raises no change event.
		set { _data.Sensitivity = value; }
	}

	public float SoundVolume
	{
		get { return _data.SoundVolume; }
		set 
		{
			_data.SoundVolume = value;
			onSettingsChanged();
		}
	}
	
	public float MusicVolume
	{
		get { return _data.MusicVolume; }
		set 
		{
			_data.MusicVolume = value;
			onSettingsChanged();
		}
	}

	public bool Notifications
	{
		get { return _data.Notifications; }
		set 
		{
			_data.Notifications = value;
			// Besides storing the value, this switches the notification manager and logs an
			// analytics event to two services.
			ANotificationManager.SetEnabled(value);
			string eventName = "NOTIFICATION_SETTING_CHANGED";
			Kontagent.LogEvent(eventName, new string[] { "DCP", null, null, null, null });
			Nanigans.LogEvent(eventName, string.Empty);
			onSettingsChanged();
		}
	}

	public float FireStateFov
	{
		get { return _data.FireStateFov; }
		set
		{
			_data.FireStateFov = value;
			onSettingsChanged();
		}
	}
	
	public bool InvertYAxis
	{
        get { return _data.InvertYAxis; }
        set 
		{
			_data.InvertYAxis = value;
			onSettingsChanged();
		}
	}
	
	public bool TapToCover
	{
		// TapToCover, HoldToCover and AutoFire ignore their stored fields and follow
		// AlternativeControls: tap is its inverse, the other two equal it.
		get {  return !_data.AlternativeControls; }
	}
	
	public bool HoldToCover
	{
		get { return _data.AlternativeControls; }
	}
	
	public bool AutoFire
	{
		get { return _data.AlternativeControls; }
	}
	
	public bool AutoRotate
	{
		get { 
				// The stored value only counts when HoldToCover, and so AlternativeControls, is
				// on.
				return _data.AutoRotate && HoldToCover; 
			}
        set 
		{
			_data.AutoRotate = value;
			onSettingsChanged();
		}
	}

	public bool SwipeToChangeCover
	{
		// Fixed value; the SavedData field of the same name is never read.
		get { return false; }
	}
	
	public bool AutoChangeCovers
	{
		get { return _data.AutoChangeCovers; }
		set 
		{
			_data.AutoChangeCovers = value;
			onSettingsChanged();
		}
	}
	
	public bool HoldToUseActivePause
	{
		get { return false; }
	}

	public bool LimitedActivePauseTime
	{
		get { return true; }
	}
	
	public bool AlternativeControls
	{
		get { return _data.AlternativeControls; }
		set 
		{
			_data.AlternativeControls = value;
			onSettingsChanged();
		}
	}
	
	public bool AutoSnap
	{
		get 
		{
			return !AlternativeControls;
		}
	}
	
	public bool TwoZonesControls
	{
		get
		{
			return AlternativeControls;
		}
	}

	public bool MaintainSignIn
	{
		get { return _data.MaintainSignIn; }
		set 
		{
			_data.MaintainSignIn = value;
			onSettingsChanged();
		}
	}

	public string MainLocale
	{
		get 
		{
			// Fills an empty locale from the localization system and caches it in the data, so the
			// next Save persists it.
			if (string.IsNullOrEmpty(_data.MainLocale))
				_data.MainLocale = Zenmetor.Localization.Strings.Locale;
			return _data.MainLocale;
		}
	}
	
	public float DragFilterDamping = 0.32f;
	public float DragFilterStart = 0.25f;
	
	public float GetCameraSensitivity()
	{
		float x = _data.Sensitivity;
		// Maps the stored value onto a curve that is symmetric around 1. For example, 1.5 gives 1
		// + 0.5 * 4 = 3, 0.5 gives 1 / (1 + 0.5 * 4) = 1/3, and 1 gives 1.
		return  (x > 1f ? 1f + (x - 1f) * 4f : 1f / (1f + (1f - x) * 4f));
	}
	
	private void Load()
	{
		try
		{
			var path = Path.Combine(StorageManager.PersistentDataPath, Const.SettingsFileName);
			// Any exception here is swallowed and the previous _data stays in place, so the
			// notification call below runs only after a successful read.
			_data = (SavedData)StorageManager.ReadXmlFromLocation(path, _data.GetType());
			ANotificationManager.SetEnabled(_data.Notifications);
		}
		catch (Exception)
		{
		}
	}
	
	public void Save()
	{
		StorageManager.WriteXml(Const.SettingsFileName, _data);
	}

	void Awake()
	{
		LogTo("Other.Settings");
		Load();
		// Writes straight back after loading, so the file on disk holds the current values,
		// defaults included.
		Save();

		// UpdateVolume subscribes after loading, so it runs on every later change raised through
		// the setters.
		onSettingsChanged += UpdateVolume;
		
		UpdateVolume();
		
		if(AGlucnTools.Settings.GetChannel() == GlucnChannelType.GooglePlay)
		{
			GlucnDebug.LogError("AGlucnTools.IAP.GetIsSdkSoundEnabled()  = "+AGlucnTools.IAP.GetIsSdkSoundEnabled());
			// On this channel, if the SDK reports sound as disabled, both volumes are forced to
			// zero; the setters raise the change event and the sound manager is also set directly.
			if(AGlucnTools.IAP.GetIsSdkSoundEnabled() == false)
			{
				SoundVolume = 0f;
				MusicVolume = 0f;
				Zenmetor.SoundManager.SoundManager.Instance.VolumeSounds = SoundVolume;
				Zenmetor.SoundManager.SoundManager.Instance.VolumeMusic = MusicVolume;
			}
			else
			{
				// Otherwise a volume at or below 0.01 is raised to 0.4^2.5, about 0.101, so sound
				// is audible.
				if(SoundVolume <= 0.01f)
				{
					SoundVolume = Mathf.Pow(0.4f,2.5f);
				}
				if(MusicVolume <= 0.01f)
				{
					MusicVolume = Mathf.Pow(0.4f,2.5f);
				}
			}
		}
	}

	private void UpdateVolume()
	{
		// The sound manager may not exist yet, in which case the volumes are applied on a later
		// change.
		if (Zenmetor.SoundManager.SoundManager.Instance != null)
		{
			Zenmetor.SoundManager.SoundManager.Instance.VolumeSounds = SoundVolume;
			Zenmetor.SoundManager.SoundManager.Instance.VolumeMusic = MusicVolume;
		}
	}
}

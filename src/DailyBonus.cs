using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Keeps a consecutive-day streak in dailybonusdata.dat. Every 5 s it reads ServerTime and moves
/// the streak when the calendar date changes.
/// </summary>
public class DailyBonus : MonoBehaviour
{
    #region Internal
    public struct DailyBonusData
    {
        public int ConsequtiveDays;

        // Flawed data model.
        // Last saved local time is written everytime the game is loaded.
        // This is used to determine bonus days.
        // Actual last reward taken local time is stored as well,
        // Used to make sure user didn't miss any days between the gaps and ressets the bonus count.
        public DateTime LastSavedLocalTime;
        public DateTime LastRewardedLocalTime;
    }
    #endregion

    private const string _gameObjectName = "DailyBonusObject";
    private const string _saveFileName = "dailybonusdata.dat";
    private const float _updateCoroutineSleepInterval = 5.0f;

    /// <summary>
    /// A struct, so the static methods change its fields in place through _instance.
    /// </summary>
    private DailyBonusData _data;

    private class Logger : LoggerSingleton<Logger>
    {
        // Constructor
        //
        public Logger()
        {
            SetLoggerName("Package.DailyBonus");
        }
    }

    /// <summary>
    /// Singleton support
    /// </summary>
    private static DailyBonus _instance = null;
    private static DailyBonus instance
    {
        get { return DailyBonus._instance; }
    }

    /// <summary>
    /// Initializes DailyBonus and creates an instance in the scene, if there isnt one.
    /// </summary>
    public static void Init()
    {
        if(DailyBonus._instance == null)
        {
            GameObject go = new GameObject(DailyBonus._gameObjectName);
            DailyBonus._instance = go.AddComponent<DailyBonus>();
            GameObject.DontDestroyOnLoad(go);
        }
    }

    /// <summary>
    /// Gets the number of days that the player can claim reward for.
    /// 0 if nothing to claim.
    /// </summary>
    /// <returns></returns>
    public static int GetUnclaimedConsecutiveDays()
    {
        //For example, LastReward date is Oct14th and current daysare oct16,17 then there are 2 days worth of unclaimed reward
        int days = (DailyBonus._instance._data.LastSavedLocalTime.Date - DailyBonus._instance._data.LastRewardedLocalTime).Days;

        // Returns the whole streak, not the size of the gap. Rewarded on day 10, last save on day
        // 12 and streak 3 gives 3.
        if(days > 0)
        {
            return DailyBonus._instance._data.ConsequtiveDays;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Like the other static accessors, this needs Init first; with no instance it throws
    /// NullReferenceException.
    /// </summary>
    public static int GetTotalConsecutiveDays()
    {
        return DailyBonus._instance._data.ConsequtiveDays;
    }

    /// <summary>
    /// Once you figure out which reward you should give to the user from consumption of daily
    /// bonus, call this method and the daily bonus will get reset internally.
    /// </summary>
    public static void Acknowledge()
    {
        // Sets the reward date to the last save date, so unclaimed days read 0 until a later date
        // is saved.
        DailyBonus._instance._data.LastRewardedLocalTime = DailyBonus._instance._data.LastSavedLocalTime.Date;
        DailyBonus._instance.SaveToFile();
    }

    public static DateTime GetLastRewardedLocalTime()
    {
        return DailyBonus._instance._data.LastRewardedLocalTime;
    }

    /// <summary>
    /// Load data
    /// </summary>
    private void Awake()
    {
        try
        {
            // Any exception from the read resets everything to MinValue, which UpdateCoroutine
            // treats as a first run.
            this._data = (DailyBonusData)StorageManager.ReadXml(DailyBonus._saveFileName, typeof(DailyBonusData));
        }
        catch(Exception)
        {
            // File is corrupt, or some other issue
            this._data.ConsequtiveDays = 0;
            this._data.LastSavedLocalTime = DateTime.MinValue;
            this._data.LastRewardedLocalTime = DateTime.MinValue;
        }
    }
    /// <summary>
    /// Start Coroutine
    /// </summary>
    private void Start()
    {
        this.StartCoroutine(this.UpdateCoroutine());
    }

    private void SaveToFile()
    {
        try
        {
            StorageManager.WriteXml(DailyBonus._saveFileName, this._data);
        }
        catch(Exception)
        {

        }
    }

    /// <summary>
    /// Update loop
    /// </summary>
    /// <returns></returns>
    private IEnumerator UpdateCoroutine()
    {
        while(true)
        {
            // The first check happens 5 s after Start, not at once.
            yield return new WaitForSeconds(DailyBonus._updateCoroutineSleepInterval);

            DateTime localTime = ServerTime.GetCurrentLocalTime();

            // A MinValue time is skipped, so nothing changes until ServerTime returns a real time.
            if(localTime != DateTime.MinValue)
            {
                //Check if this is the first time
                bool needToSave = false;
                if(this._data.LastSavedLocalTime == DateTime.MinValue)
                {
                    // The streak starts at 1, and delta below is then 0, so it does not also
                    // advance.
                    this._data.LastSavedLocalTime = localTime;
                    this._data.ConsequtiveDays = 1;
                    needToSave = true;
                }

                // Dates, not elapsed hours, so 23:59 to 00:01 counts as one day. A clock set back
                // gives a negative delta and changes nothing.
                TimeSpan delta = localTime.Date - this._data.LastSavedLocalTime.Date;

                //A day passed since last save
                if(delta.Days > 0)
                {
                    this._data.LastSavedLocalTime = localTime;
                    if(delta.Days == 1)
                    {
                        //At time the last reward was taken compared to now, appropriate time has passed and a day has officially passed consecutively.
                        if((localTime.Date - this._data.LastRewardedLocalTime.Date).Days <= 1)
                        {
                            this._data.ConsequtiveDays++;
                        }
                        else
                        {
                            //A day was completely missed and the daily bonus needs to be reset
                            this._data.ConsequtiveDays = 1;
                        }
                    }
                    else
                    {
                        //Multiple or more days have past and daily bonus needs to be reset
                        this._data.ConsequtiveDays = 1;
                    }

                    needToSave = true;
                }

                if(needToSave)
                {
                    this.SaveToFile();
                }
            }
        }
    }
}

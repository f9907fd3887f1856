/*
 * Runs the tutorial as a chain of nested state classes. SetState creates each state by name
 * through reflection and saves that name in the player's stats, so progress resumes after a
 * restart. Level loads are forwarded to the current state. The state reacts to game or home scenes
 * by attaching step components to one shared GameObject, and mission start or finish events switch
 * it to the next state. The play and menu states alternate from HowToPlay to HowToUseMenuPart3.
 * Reaching CompleteTutorial, directly or through Finish, destroys this component. Static flags let
 * other code read tutorial restrictions without an instance.
 */
using UnityEngine;
using System;

public class Tutorial : MonoBehaviour
{
    public enum Speakers
    {
        None,
        Kim,
        Maddox
    }

    /// <summary>
    /// These values are only passed to GameAnalytics.LogTutorialStepCompleted; some are logged from
    /// step scripts rather than from the states here.
    /// </summary>
    public enum Step
    {
        Mission1Started,
        Mission1FirstTimeAiming,
        Mission1FirstTimeShooting,
        Mission1FocusMode,
        Mission1RewardReceived,
        Menu1LevelUpReceived,
        Menu1InvestmentReceived,
        Menu1MissionSelected,
        Mission2Started,
        Mission2DronesUsed,
        Mission2ED209Error,
        Mission2ScanMode,
        Mission2ED209Destroyed,
        Mission2RewardReceived,
        Menu2WeaponUpgraded,
        Menu2MissionSelected,
        Mission3Started,
        Mission3SniperAppeared,
        Mission3CoverChanged,
        Mission3RewardReceived,
        Completed
    }

    /// <summary>
    /// Raised by Finish after the switch to the final state; the null check there means no
    /// subscriber is required.
    /// </summary>
    public static Action OnFinsh;

    /// <summary>
    /// Holds the current state's step components. SetState destroys it so a new state starts with
    /// none, and RunTutorialScript recreates it on demand.
    /// </summary>
    GameObject _tutorialScriptsObject;
    TutorialTip _tip;

    public TutorialState state { get; private set; }

    /// <summary>
    /// True only while the tutorial component exists, has a state, and that state is not
    /// CompleteTutorial. Once CompleteTutorial destroys the component, Unity's object check on
    /// Singleton.tutorial also yields false.
    /// </summary>
    public static bool IsRunning() {
        return Singleton.tutorial && Singleton.tutorial.state != null && Singleton.tutorial.state.name != FinalStateName;
    }

    /// <summary>
    /// Restores the saved state name first, then subscribes to level loads and resets the static
    /// flags to their tutorial defaults.
    /// </summary>
    public void Init()
    {
        SetState(Singleton.playerInfo.stats.tutorialState);
        Singleton.loader.onLevelLoaded += OnLevelLoaded;
        playerCanShoot = true;
        aimingTipEnabled =  true;
        pointShootingBulletCameraEnabled = false;
        missionStartingShowIsPaused = false;
    }

    /// <summary>
    /// Unsubscribes only while the singleton still exists, so destroying this component after the
    /// singleton does not touch a missing loader.
    /// </summary>
    void OnDestroy()
    {
        if (Singleton.Exists()) {
            Singleton.loader.onLevelLoaded -= OnLevelLoaded;
        }
    }

    /// <summary>
    /// Nothing happens before a state is set; Loader.IsGameScene chooses between the mission
    /// callback and the home callback.
    /// </summary>
    void OnLevelLoaded(string levelName)
    {
        if (state != null) {
            if (Loader.IsGameScene()) {
                state.OnGameLevelLoaded();
            } else {
                state.OnHomeLevelLoaded();
            }
        }
    }

    /// <summary>
    /// Lets the old state drop its handlers in OnFinish and destroys its step scripts. It then
    /// builds the new state from the nested type name, e.g. "HowToPlayPart2" becomes
    /// "Tutorial+HowToPlayPart2".
    /// </summary>
    public void SetState(string stateName)
    {
        // A null or empty name starts from the first state.
        if (string.IsNullOrEmpty(stateName)) {
            stateName = FirstStateName;
        }

        if (state != null) {
            state.OnFinish();
        }

        Destroy(_tutorialScriptsObject);

        TutorialState newState = null;
        // An unknown name makes Type.GetType return null and CreateInstance throw; the exception
        // is swallowed, and the null result is handled below.
        try {
            newState = Activator.CreateInstance(Type.GetType("Tutorial+" + stateName)) as TutorialState;
        } catch (Exception) {
        }

        // A name that does not produce a TutorialState ends the tutorial instead of leaving it
        // without a state; Finish re-enters SetState with CompleteTutorial.
        if (newState == null) {
            Finish();
            return;
        }

        // The name is stored only after creation succeeds. OnStart runs last, so a state that
        // switches or destroys the tutorial in OnStart is already the current one.
        state = newState;
        Singleton.playerInfo.stats.tutorialState = stateName;
        state.OnStart();
    }

    /// <summary>
    /// Adds a step component to the shared holder, creating the holder if SetState removed it;
    /// later steps chain through TutorialScript.Next on the same object.
    /// </summary>
    T RunTutorialScript<T>() where T : TutorialScript
    {
        if (_tutorialScriptsObject == null) {
            _tutorialScriptsObject = new GameObject("$TutorialScripts");
        }

        return _tutorialScriptsObject.AddComponent<T>();
    }

    /// <summary>
    /// The switch to CompleteTutorial logs the Completed step and destroys this component.
    /// aimingTipEnabled is cleared afterwards because it is static and outlives the component.
    /// </summary>
    public void Finish()
    {
        SetState(typeof(CompleteTutorial).Name);
        aimingTipEnabled = false;
        if(OnFinsh != null) {
            OnFinsh();
        }
    }

    /// <summary>
    /// Returns the cached tip while it is still activated; otherwise it creates a new one through
    /// TutorialTip.Create.
    /// </summary>
    public TutorialTip tip
    {
        get
        {
            if (_tip == null || _tip.isActivated == false) {
                _tip = TutorialTip.Create();
            }
            return _tip;
        }
    }

    /// <summary>
    /// Any speaker other than Kim, including None and Maddox, gets the second name.
    /// </summary>
    public static string GetSpeakerName(Speakers speaker)
    {
        if (speaker == Speakers.Kim) {
            return Zenmetor.Localization.Strings.GetString("Jae Kim");
        } else {
            return Zenmetor.Localization.Strings.GetString("Jae Mattox");
        }
    }

    public static bool playerCanShoot { get; set; }

    public static bool aimingTipEnabled { get; set; }

    public static bool pointShootingBulletCameraEnabled { get; set; }

    /// <summary>
    /// Base for states. Every hook is empty by default, so a state overrides only what it uses.
    /// SwitchState goes through SetState, so the calling state gets OnFinish before the next one
    /// starts.
    /// </summary>
    public class TutorialState
    {
        protected Tutorial tutorial { get { return Singleton.tutorial; } }

        public string name { get { return GetType().Name; } }

        public virtual void OnStart() {
        }

        public virtual void OnFinish() {
        }

        public virtual void OnGameLevelLoaded() {
        }

        public virtual void OnHomeLevelLoaded() {
        }

        protected void SwitchState(string stateName)
        {
            tutorial.SetState(stateName);
        }

        /// <summary>
        /// HowToPlay and HowToPlayPart2 return false; the other states keep true.
        /// </summary>
        public virtual bool IsInformantsEnabled() {
            return true;
        }
    }

    static public bool missionStartingShowIsPaused { get; set; }

    #region States

    /// <summary>
    /// These are the nested class names that SetState resolves and that player stats store;
    /// IsRunning compares against FinalStateName.
    /// </summary>
    static public string FirstStateName { get { return typeof(HowToPlay).Name; } }
    static public string SecondStateName { get { return typeof(HowToUseMenu).Name; } }
    static public string ThirdStateName { get { return typeof(HowToPlayPart2).Name; } }
    static public string FourthStateName { get { return typeof(HowToUseMenuPart2).Name; } }
    static public string FifthStateName { get { return typeof(HowToPlayPart3).Name; } }
    static public string SixthStateName { get { return typeof(HowToUseMenuPart3).Name; } }
    static public string FinalStateName { get { return typeof(CompleteTutorial).Name; } }

    /// <summary>
    /// Subscribes to mission end in OnStart and keeps the handler until OnFinish. The later play
    /// states instead subscribe on each game level load and unsubscribe in their handlers.
    /// </summary>
    private class HowToPlay : TutorialState
    {
        public override void OnStart()
        {
            Singleton.events.onMissionFinished += OnMissionFinished;
            // Picks an ad placement by subscription status as soon as the first state starts.
            if (GWallet.IsSubscriber()) {
                AAds.PlayHaven.Show("Subscriber");
            } else {
                AAds.PlayHaven.Show("Non-Subscriber");
            }
        }

        public override bool IsInformantsEnabled() {
            return false;
        }
        
        public override void OnGameLevelLoaded()
        {
            GameAnalytics.LogTutorialStepCompleted(Step.Mission1Started);
            tutorial.RunTutorialScript<TutorialScript_HowToPlay_Welcome>();
            if (QualitySetter.PlayHavenEnabled && !Home.adColonyVideoIsPlaying) {
                AAds.PlayHaven.Show("tutorial_start");
            }
        }

        void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
        {
            GameAnalytics.LogTutorialStepCompleted(Step.Mission1RewardReceived);
            // Adds one more than the current level's nextLevelXP, e.g. 0 xp with nextLevelXP 500
            // becomes 501, before HowToUseMenu starts its level-up script.
            Singleton.playerInfo.stats.xp += Singleton.data.GetCurrentLevelData().nextLevelXP + 1;
            // Unhides every HUD button that the welcome step hid and turns off the bullet camera
            // before leaving the first mission.
            Singleton.nui.hud.isDroneButtonVisible = true;
            Singleton.nui.hud.isRepairButtonVisible = true;
            Singleton.nui.hud.isPointShootingButtonVisible = true;
            Singleton.nui.hud.isScanButtonVisible = true;
            Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
            Singleton.nui.hud.isChangeCoverRightButtonVisible = true;
            Tutorial.pointShootingBulletCameraEnabled = false;
            SwitchState(typeof(HowToUseMenu).Name);
        }

        public override void OnFinish()
        {
            Singleton.events.onMissionFinished -= OnMissionFinished;
        }
    }

    private class HowToUseMenu : TutorialState
    {
        /// <summary>
        /// Subscribes on the home level load, and the handler removes itself, so the first mission
        /// start after this menu step moves on to the second mission.
        /// </summary>
        public override void OnHomeLevelLoaded()
        {
            Singleton.events.onMissionStarted += OnMissionStarted;
            tutorial.RunTutorialScript<TutorialScript_HowToUseMenu_LevelUpPart1>();
        }

        /// <summary>
        /// Unsubscribing before SwitchState keeps this handler from firing again under a later
        /// state.
        /// </summary>
        void OnMissionStarted(MissionData data)
        {
            Singleton.events.onMissionStarted -= OnMissionStarted;
            SwitchState(typeof(HowToPlayPart2).Name);
        }
    }

    private class HowToPlayPart2 : TutorialState
    {
        public override bool IsInformantsEnabled() {
            return false;
        }

        public override void OnGameLevelLoaded()
        {
            GameAnalytics.LogTutorialStepCompleted(Step.Mission2Started);
            tutorial.RunTutorialScript<TutorialScript_HowToPlayPart2_HowToUseDroneStrikePart0>();
            Singleton.events.onMissionFinished += OnMissionFinished;
        }

        /// <summary>
        /// Restores the same HUD buttons as the first mission before moving to the next menu state.
        /// </summary>
        void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
        {
            GameAnalytics.LogTutorialStepCompleted(Step.Mission2RewardReceived);
            Singleton.nui.hud.isDroneButtonVisible = true;
            Singleton.nui.hud.isRepairButtonVisible = true;
            Singleton.nui.hud.isPointShootingButtonVisible = true;
            Singleton.nui.hud.isScanButtonVisible = true;
            Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
            Singleton.nui.hud.isChangeCoverRightButtonVisible = true;
            Singleton.events.onMissionFinished -= OnMissionFinished;
            SwitchState(typeof(HowToUseMenuPart2).Name);
        }
    }

    private class HowToUseMenuPart2 : TutorialState
    {
        public override void OnHomeLevelLoaded()
        {
            Singleton.events.onMissionStarted += OnMissionStarted;
            tutorial.RunTutorialScript<TutorialScript_HowToUseMenuPart2_UpgradeWeaponPart1>();
        }

        void OnMissionStarted(MissionData data)
        {
            Singleton.events.onMissionStarted -= OnMissionStarted;
            SwitchState(typeof(HowToPlayPart3).Name);
        }
    }

    private class HowToPlayPart3 : TutorialState
    {
        public override void OnGameLevelLoaded()
        {
            GameAnalytics.LogTutorialStepCompleted(Step.Mission3Started);
            tutorial.RunTutorialScript<TutorialScript_HowToPlayPart3_HowToAvoidSnipersPart0>();
            Singleton.events.onMissionFinished += OnMissionFinished;
        }

        void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
        {
            GameAnalytics.LogTutorialStepCompleted(Step.Mission3RewardReceived);
            Singleton.nui.hud.isDroneButtonVisible = true;
            Singleton.nui.hud.isRepairButtonVisible = true;
            Singleton.nui.hud.isPointShootingButtonVisible = true;
            Singleton.nui.hud.isScanButtonVisible = true;
            Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
            Singleton.nui.hud.isChangeCoverRightButtonVisible = true;
            Singleton.events.onMissionFinished -= OnMissionFinished;
            SwitchState(typeof(HowToUseMenuPart3).Name);
        }
    }

    private class HowToUseMenuPart3 : TutorialState
    {
        public override void OnHomeLevelLoaded()
        {
            tutorial.RunTutorialScript<TutorialScript_HowToUseMenuPart3_Congratulations>();
        }

        void OnMissionStarted(MissionData data)
        {
            Singleton.events.onMissionStarted -= OnMissionStarted;
            SwitchState(typeof(CompleteTutorial).Name);
        }
    }

    /// <summary>
    /// Logs Completed and destroys the tutorial component, whose OnDestroy then drops the
    /// level-load handler.
    /// </summary>
    private class CompleteTutorial : TutorialState
    {
        public override void OnStart()
        {
            GameAnalytics.LogTutorialStepCompleted(Step.Completed);
            Destroy(tutorial);
        }
    }

    #endregion
}

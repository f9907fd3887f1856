/*
 * Shows a one-time tutorial popup when the game reports a newly appeared feature, unless the
 * player's stats already mark that feature's side tutorial complete. Init must be called to
 * subscribe, and OnDestroy unsubscribes only while the singleton still exists. Mission-class and
 * challenge popups open a TutorialInfoPopup; when it closes, they switch the missions screen and
 * record completion. The breakthrough case wraps the upgrade popup's button and slider callbacks,
 * so the slider must be filled before an attempt. The saved callbacks come back when the attempt
 * or the close ends it. mCurrentCloseAction lets Escape run the same close handling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

public class SideTutorial : MonoBehaviourExt {
 /// <summary>
 /// Close handler that Escape should run while the breakthrough tutorial is active. It is null at
 /// all other times.
 /// </summary>
 Action mCurrentCloseAction;
 
 public void Init () {
  Singleton.events.onGameFeatureAppeared += OnGameFeatureAppeared;
 }

 void OnDestroy() {
  if (Singleton.Exists()) {
   Singleton.events.onGameFeatureAppeared -= OnGameFeatureAppeared;
  }
 }
 
 void Update () {
  // GetKeyUp fires on release. Clearing the field afterwards makes the handler run at most once.
  if (mCurrentCloseAction != null && Input.GetKeyUp(KeyCode.Escape)) {
   mCurrentCloseAction();
   mCurrentCloseAction = null;
  }
 }

 void OnMissionClassAppeared(string missionClass, Events.GameFeature gameFeature) {
  // missionClass must be one of these four keys. Otherwise the dictionary indexer throws
  // KeyNotFoundException when the popup is set up.
  Dictionary<string, string> titles = new Dictionary<string, string>() {
   { "daily",      Strings.GetString("DAILY")              },
   { "hostage",    Strings.GetString("HOSTAGE")            },
   { "survival",   Strings.GetString("SURVIVAL")           },
   { "onslaught",  Strings.GetString("ONSLAUGHT")          }
  };
  
  // Each format argument is a currency symbol preceded by its colour code and followed by white,
  // so only the symbol is tinted.
  Dictionary<string, string> descriptions = new Dictionary<string, string> () {
   { "daily",  Strings.GetStringFormat("New mission type unlocked! Use prototype weapon and earn {0} rewards.", UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white), 
    UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white)) },
   { "hostage",  Strings.GetStringFormat("New mission type unlocked! Save the hostages in a time based missions and earn {0} and {1} rewards.", UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white), 
    UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white)) },
   { "survival",  Strings.GetStringFormat("New mission type unlocked! Survive a massive rush of enemies in timed based mission and earn {0} and {1} rewards.", UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white), 
    UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white)) },
   { "onslaught",  Strings.GetStringFormat("New mission type unlocked! Test your progress against overly aggressive enemies and earn {0} and {1} rewards.", UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white), 
    UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white)) }
  };
  
  TutorialInfoPopup popup = TutorialInfoPopup.Open();
  popup.Init(titles[missionClass], // title 
   descriptions[missionClass], // description
   Strings.GetString("OK"), // button caption
   Tutorial.Speakers.Kim, // speaker
		WhenPopUpCloses); // action

  // A local function that captures missionClass and gameFeature. Completion is stored only here,
  // when the popup closes, so the tutorial can appear again for a later event until it has been
  // closed.
  void WhenPopUpCloses() {
   // Expects a MissionsScreen to be the active window when the popup closes. The result is used
   // directly.
   MissionsScreen missionsScreen = Singleton.nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
   missionsScreen.SelectMissionClass(missionClass);
   Singleton.playerInfo.stats.CompleteSideTutorial(gameFeature);
  }
 }

 void OnChallengeMissionAppeared (Mission.Difficulty difficulty) {
  Dictionary<Mission.Difficulty, string> titles = new Dictionary<Mission.Difficulty, string>() {
   { Mission.Difficulty.Easy,    Strings.GetString("CHALLENGE - EASY")   },
   { Mission.Difficulty.Normal,  Strings.GetString("CHALLENGE - MEDIUM") },
   { Mission.Difficulty.Hard,    Strings.GetString("CHALLENGE - HARD")   }
  };

		// Normal and Hard share the same promotion text. Only Easy names the currency.
		Dictionary<Mission.Difficulty, string> descriptions = new Dictionary<Mission.Difficulty, string>() {
			{ Mission.Difficulty.Easy,    Strings.GetStringFormat("When you get stuck on OCP or Escalation missions - you can earn {0} in EASY CHALLENGE", UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white)) },
			{ Mission.Difficulty.Normal,  Strings.GetString("You have been promoted. More difficult missions are available now!") },
			{ Mission.Difficulty.Hard,    Strings.GetString("You have been promoted. More difficult missions are available now!") }
		};

  TutorialInfoPopup popup = TutorialInfoPopup.Open();
  popup.Init(titles[difficulty], // title 
						 descriptions[difficulty], // description
         Strings.GetString("OK"), // button caption
         Tutorial.Speakers.Kim, // speaker
         WhenPopUpCloses); // action

  void WhenPopUpCloses() {
   MissionsScreen missionsScreen = Singleton.nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
   missionsScreen.SelectMissionClass("training");
   
   MissionDifficultyButton easyButton = missionsScreen.GetMissionDifficultyButton(Mission.Difficulty.Easy);
   MissionDifficultyButton normalButton = missionsScreen.GetMissionDifficultyButton(Mission.Difficulty.Normal);
   MissionDifficultyButton hardButton = missionsScreen.GetMissionDifficultyButton(Mission.Difficulty.Hard);
   
   // Easy unlocks only the easy button, Normal unlocks easy and normal, and Hard unlocks all
   // three.
   easyButton.isDisabled = false;
   normalButton.isDisabled = difficulty == Mission.Difficulty.Easy;
   hardButton.isDisabled = difficulty == Mission.Difficulty.Easy || difficulty == Mission.Difficulty.Normal;
   
   // Maps the difficulty back to its game feature, so the right tutorial is recorded as complete.
   switch (difficulty) {
    case Mission.Difficulty.Easy:
     Singleton.playerInfo.stats.CompleteSideTutorial(Events.GameFeature.EasyChallengeMission);
     break;
    case Mission.Difficulty.Normal:
     Singleton.playerInfo.stats.CompleteSideTutorial(Events.GameFeature.MediumChallengeMission);
     break;
    case Mission.Difficulty.Hard:
     Singleton.playerInfo.stats.CompleteSideTutorial(Events.GameFeature.HardChallengeMission);
     break;
   }
  }
 }	
	
	void OnBreakthroughPopupAppeared () {
  // Expects the ChanceUpgradePopup to be open already. Its maxOptionalPrice and optionalPrice are
  // read later.
  ChanceUpgradePopup popup = Singleton.nui.windowManager.FindActiveWindowOfType<ChanceUpgradePopup>();
  popup.isRPAffectSuccessChance = false;

  TutorialInfoPopup infoPopup = TutorialInfoPopup.Open();
  infoPopup.Init(Strings.GetString("BREAKTHROUGH NODES"),
   Strings.GetStringFormat("Unpredictable technical advancement is required to enable progress! Use {0} to increase your chances of completing this node. Here’s {1} to try it out.", 
    UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white), 
    string.Format("{1}{0}{2:#,###0}", 
     UIUtil.RpSymbol, 
     UIUtil.ToNGUIString(UIUtil.RpColor), 
     popup.maxOptionalPrice, 
     UIUtil.ToNGUIString(Color.white)
    ) + UIUtil.ToNGUIString(Color.white)
   ),
   Strings.GetString("OK"), 
   Tutorial.Speakers.Kim, 
   WhenPopUpCloses);

		void WhenPopUpCloses() {
   
   // Each control is found by child path under the popup. If a path is missing, Find returns null
   // and the following GetComponent call throws.
   Transform addRPButtonTransform = popup.transform.Find("CenterBlock/PlusButton");
   UISimpleButton addRPButton = addRPButtonTransform.gameObject.GetComponent<UISimpleButton>();
   // The original callbacks are saved so the wrappers can chain to them and later put them back.
   Action prevAddRPButtonOnClick = addRPButton.onClick;
   
   Transform removeRPButtonTransform = popup.transform.Find("CenterBlock/MinusButton");
   UISimpleButton removeRPButton = removeRPButtonTransform.gameObject.GetComponent<UISimpleButton>();
   Action removeRPButtonOnClick = removeRPButton.onClick;
   
   Transform attemptButtonTransform = popup.transform.Find("AttemptButton");
   UIMainButton attemptButton = attemptButtonTransform.gameObject.GetComponent<UIMainButton>();
   Action prevAttemptButtonOnClick = attemptButton.onClick;
   
   Transform closeButtonTransform = popup.transform.Find("CloseButton");
   UISimpleButton closeButton = closeButtonTransform.gameObject.GetComponent<UISimpleButton>();
   Action prevCloseButtonOnClick = closeButton.onClick;
   
   Transform arrowTransform = popup.transform.Find("BarBlock/Slider/Arrow");
   
   Transform sliderTransform = popup.transform.Find("BarBlock/Slider");
   UISimpleSlider slider = sliderTransform.gameObject.GetComponent<UISimpleSlider>();
   Action<float> prevSliderOnValueChanged = slider.onValueChanged;
   
   Singleton.tutorial.tip.SetTarget(
    Strings.GetString("Fill up the meter to guarantee success."), 
    arrowTransform, 
    TutorialTip.Side.Bottom, 
    0, 0, 60, 
    Tutorial.Speakers.Kim);
   
   // Only the slider stays usable until it is full.
   addRPButton.isDisabled = true;
   removeRPButton.isDisabled = true;
   attemptButton.isDisabled = true;
   
   attemptButton.SetStyle(UIMainButton.Style.Disabled);
   
   UIAnimationAlpha sliderAnimation = null;
   
   // Calls the saved slider callback first, then checks for a full meter. Once progress reaches 1,
   // the slider is locked, faded and the attempt button is enabled.
   slider.onValueChanged = (value) => {
    if (prevSliderOnValueChanged != null) 
     prevSliderOnValueChanged(value);
    
    if (slider.progressValue >= 1) {
     slider.isDisabled = true;
     
     // Checked so that further value changes at full don't add a second animation component.
     if (sliderAnimation == null) {
      sliderAnimation = slider.gameObject.AddComponent<UIAnimationAlpha>();
      sliderAnimation.Setup(1, 0.25f, 0, 0.5f, Interpolators.EasingType.Linear);
      sliderAnimation.destroyOnFinish = false;
      sliderAnimation.animateChildren = true;
      sliderAnimation.looped = false;
      sliderAnimation.Play();
     }
     
     attemptButton.isDisabled = false;
     attemptButton.SetStyle(UIMainButton.Style.Normal);
     
     Singleton.tutorial.tip.SetTarget(Strings.GetString("Fine. Let's try to break through it."), attemptButton.transform, TutorialTip.Side.Left, 0, 0, 60, Tutorial.Speakers.Kim, false);
     
     // RP equal to the chosen optionalPrice is credited before the saved attempt handler runs.
     // Only this path records the tutorial as complete.
     attemptButton.onClick = () => {
      Singleton.tutorial.tip.Hide();
      Singleton.playerInfo.stats.EarnRP(popup.optionalPrice, "BreakthrougTutorial", "Reward");
      if (prevAttemptButtonOnClick != null) 
       prevAttemptButtonOnClick();
      // Restores the saved callbacks and unlocks the controls, so the popup goes back to its
      // normal behaviour.
      attemptButton.onClick = prevAttemptButtonOnClick;
      slider.onValueChanged = prevSliderOnValueChanged;
      mCurrentCloseAction = null;
      closeButton.onClick = prevCloseButtonOnClick;
      addRPButton.isDisabled = false;
      removeRPButton.isDisabled = false;
      Singleton.playerInfo.stats.CompleteSideTutorial(Events.GameFeature.BreakthroughPopup);
      slider.isDisabled = false;
      // Unity's bool conversion is false when the component is null or destroyed.
      if(sliderAnimation) {
       // Plays the fade back to full and lets the component remove itself when finished.
       sliderAnimation.Setup(0.25f, 1f, 0, 0.25f, Interpolators.EasingType.Linear).Play(1);
       sliderAnimation.destroyOnFinish = true;
       sliderAnimation.Play(1);
      }
     };
    }
   };
   
   // Closing runs the original close, then undoes every change the tutorial made. It records no
   // completion, so the tutorial can show again.
   closeButton.onClick = () => {
    if (prevCloseButtonOnClick != null) 
     prevCloseButtonOnClick();
    closeButton.onClick = prevCloseButtonOnClick;
    mCurrentCloseAction = null;
    addRPButton.onClick = prevAddRPButtonOnClick;
    attemptButton.onClick = prevAttemptButtonOnClick;
    addRPButton.isDisabled = false;
    removeRPButton.isDisabled = false;
    attemptButton.isDisabled = false;
    slider.isDisabled = false;
    if(sliderAnimation) {
     sliderAnimation.Setup(0.25f, 1f, 0, 0.25f, Interpolators.EasingType.Linear).Play(1);
     sliderAnimation.destroyOnFinish = true;
     sliderAnimation.Play(1);
    }
    Singleton.tutorial.tip.Hide();
   };
   
   // Escape in Update runs this same close wrapper.
   mCurrentCloseAction = closeButton.onClick;
  }
 }
	
	void closeBreakthroughPopUp() {
		
	}
 
 // --- Event handling
 private void OnGameFeatureAppeared(Events.GameFeature gameFeature) {
  // Features whose side tutorial is already complete are ignored.
  if (!Singleton.playerInfo.stats.IsSideTutorialCompleted(gameFeature)) {
   Debug.Log("GAME FEATURE APPEARED: " + gameFeature.ToString().ToUpper());
   // Feature values not listed here do nothing.
   switch(gameFeature) {
    case Events.GameFeature.BreakthroughPopup:
     OnBreakthroughPopupAppeared();
     break;
    case Events.GameFeature.EasyChallengeMission:
     OnChallengeMissionAppeared(Mission.Difficulty.Easy);
     break;
    case Events.GameFeature.MediumChallengeMission:
     OnChallengeMissionAppeared(Mission.Difficulty.Normal);
     break;
    case Events.GameFeature.HardChallengeMission:
     OnChallengeMissionAppeared(Mission.Difficulty.Hard);
     break;
    case Events.GameFeature.DailyMission:
     OnMissionClassAppeared("daily", Events.GameFeature.DailyMission);
     break;
    case Events.GameFeature.HostageMission:
     OnMissionClassAppeared("hostage", Events.GameFeature.HostageMission);
     break;
    case Events.GameFeature.OnslaughtMission:
     OnMissionClassAppeared("onslaught", Events.GameFeature.OnslaughtMission);
     break;
    case Events.GameFeature.SurvivalMission:
     OnMissionClassAppeared("survival", Events.GameFeature.SurvivalMission);
     break;
   }
  }
 }
}

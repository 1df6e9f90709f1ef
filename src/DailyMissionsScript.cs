/*
 * Drives a panel with a daily reward progress strip and two tabs, daily missions and achievements.
 * Start hooks up the tap handlers, scales the panel from the menu background width, fills the
 * reward strip from cached or fetched data, builds the mission rows and shows at most one
 * reminder. Rows are instantiated prefabs held in m_Missions and m_Achievements, and refreshing
 * destroys and rebuilds them. Claim taps call Claim on the row's stored object and update that row
 * in the callback. m_IsClaimingMission blocks tab switches and further mission claims while a
 * mission claim is pending, and PopulateCounts keeps the unclaimed badges and the menu's own count
 * in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class DailyMissionsScript : MonoBehaviour {

  /// <summary>
  /// Menu that owns this panel: it supplies the background width used for scaling, is told when the
  /// popup closes, shows the reward spinner, refreshes the coin HUD and updates its own mission
  /// count.
  /// </summary>
  public MainMenu m_Target;   

  public UILabel m_Title;

  public UILabel m_DRTitle;

  public UILabel m_DRDayLabel;

  public UILabel m_DRProgress;

  public UISprite m_DRProgressBar;

  public UISprite m_DRProgressBarBase;

  public GameObject m_DRLoader;

  public GameObject m_DRButton;

  public UILabel m_DRButtonLabel;

  public UILabel m_DMTimerLabel;

  public GameObject m_CloseButton;
 
  public UIGrid m_MissionsGrid;  

  public UILabel m_MissionsCompleted;

  public GameObject m_MissionsLoading;

  public GameObject m_MissionItemPrefab;

  public UIScrollView m_AchievementsScroll;

  public UIGrid m_AchievementsGrid;
 
  public GameObject m_AchievementItemPrefab;

  public UILabel m_AchievementsCompleted;

  public GameObject m_AchievementLoading;

  public GameObject m_MissionsContent;

  public GameObject m_AchievementsContent;

  public GameObject m_MissionsButton;

  public UISprite m_MissionsButtonBG;

  public GameObject m_AchievementsButton;

  public UISprite m_AchievementsButtonBG;  
  
  /// <summary>
  /// This class only ever sets this flag to true, and only in PopulateAchievements, right before
  /// the rows are added.
  /// </summary>
  public bool AchievementsPopulated = false;

  /// <summary>
  /// Set to true by AddMissionsToGrid once at least one row exists; Refresh rebuilds missions only
  /// after that.
  /// </summary>
  public bool MissionsPopulated = false;
  
  public GameObject m_MissionsCount;
  
  public UILabel m_MissionsCountLabel;

  public GameObject m_AchievementsCount;

  public UILabel m_AchievementsCountLabel;

  public GameObject m_SenseiMessage;

  /// <summary>
  /// Row objects created by this script; ClearMissions detaches and destroys each one, and
  /// ToggleMissionClaimButton walks the list.
  /// </summary>
  List<GameObject> m_Missions = new List<GameObject>();

  List<GameObject> m_Achievements = new List<GameObject>();

  /// <summary>
  /// Last reward data shown, stored at the end of PopulateDailyRewards.
  /// </summary>
  DailyReward _DailyReward;
  
  /// <summary>
  /// True from a mission claim tap until its Claim callback starts; while it is set, both tab
  /// handlers and further mission claims return early.
  /// </summary>
  bool m_IsClaimingMission;

  void Start() {

    UIEventListener.Get(m_MissionsButton).onClick  += MissionsButtonOnTap;
    UIEventListener.Get(m_AchievementsButton).onClick += AchievementsButtonOnTap;
    
    UIEventListener.Get(m_DRButton).onClick += DRButtonOnTap;
    
    // Width bands: up to 1068 keeps scale 1, 1069 to 1200 gives 1.1, and anything wider gives 1.2;
    // for example a width of 1300 ends in the second branch and scales the panel to 1.2.
    Vector3 daily_rewards_scale = Vector3.one;
    if(m_Target.m_BackgroundTexture.width > 1068 && m_Target.m_BackgroundTexture.width <= 1200){    
       daily_rewards_scale = new Vector3(1.1f,  1.1f, 1.1f);

    }else if(m_Target.m_BackgroundTexture.width > 1200 && m_Target.m_BackgroundTexture.width <= 1422){
       daily_rewards_scale = new Vector3(1.2f,  1.2f, 1.2f);

    }else if(m_Target.m_BackgroundTexture.width <= 1068){
       daily_rewards_scale = Vector3.one;
    }else if(m_Target.m_BackgroundTexture.width > 1422){
       daily_rewards_scale = new Vector3(1.2f, 1.2f, 1.2f);
    }

    gameObject.transform.localScale = daily_rewards_scale;

	  // Cached reward data is shown at once; otherwise the loader replaces the strip until the
	  // fetch callback reaches PopulateDailyRewards, which hides it again.
	  if (NinjumpAPI.DailyRewards != null) {
  		PopulateDailyRewards(NinjumpAPI.DailyRewards);
  	}else {
	
      ToggleDailyRewardsLoading(true);

  		NinjumpAPI.GetDailyRewardsCalendar(this.VerifyCallback<DailyReward>(this.PopulateDailyRewards));
  	}

    UIEventListener.Get(m_CloseButton).onClick += CloseButtonOnTap;   
    
    PopulateMissions();

    // The checks run in priority order and only the first match is shown: mission rewards, then
    // achievement rewards, then today's daily reward, then unfinished missions.
    if (BaseConfig<DailyMissionManager, DailyMission>.Instance.UnclaimedRewardsCount > 0) {

        ShowSenseiMessage("Hey Ninja, don't forget to claim your mission rewards");
    } 
    else if (BaseConfig<AchievementsManager, Achievement>.Instance.UnclaimedRewardsCount > 0) {
        
        ShowSenseiMessage("Hey Ninja, don't forget to collect your achievement rewards");
    }
    else if (NinjumpAPI.DailyRewards != null && NinjumpAPI.DailyRewards.CanClaimToday) {

        ShowSenseiMessage("Hey Ninja, go collect your reward");
    } 
    else if(!BaseConfig<DailyMissionManager, DailyMission>.Instance.IsAllCompleted) {
      ShowSenseiMessage("Hey Ninja, don't forget to complete all your missions");
    }    
    else {

        HideSenseiMessage();
    }
  }

  void Update() {

    // Runs every frame; the timer only ticks while both mission sources exist, and otherwise shows
    // a zero countdown.
    if(MissionManager.DailyMissions != null  &&
       MissionManager.DailyMissionsMgr != null ) {

       UpdateDMTime();
    }else {
       m_DMTimerLabel.text = "Next in " + "00:00:00";
    }
  }

  /// <summary>
  /// Missions rebuild only after a first successful fill, and achievements only when rows already
  /// exist, so a tab never opened is not built here.
  /// </summary>
  public void Refresh() {

      //refresh missions
      if(MissionsPopulated) {
        RefreshMissions();
      }

      //refresh achievements
      if(m_Achievements != null && m_Achievements.Count > 0) {
        RefreshAchievements();
      }
   
  }

  public void PopulateCounts() {

    // Both managers are read without a null check, so callers need them to exist; a badge is
    // hidden when its unclaimed count is zero and shows the count otherwise.
    if(MissionManager.DailyMissionsMgr.UnclaimedRewardsCount > 0) {
      m_MissionsCount.SetActive(true);
      m_MissionsCountLabel.text = MissionManager.DailyMissionsMgr.UnclaimedRewardsCount.ToString();
    }else {
      m_MissionsCount.SetActive(false);
    }

    if(MissionManager.AchievementsMgr.UnclaimedRewardsCount > 0) {
      m_AchievementsCount.SetActive(true);
      m_AchievementsCountLabel.text = MissionManager.AchievementsMgr.UnclaimedRewardsCount.ToString();
    }else {
      m_AchievementsCount.SetActive(false);
    }

    if(null != m_Target) {
      m_Target.PopulateDailyMissionsCount();
    }
  }

  void DRButtonOnTap(GameObject go) {

    // The strip button passes straight through to the menu's own daily rewards handler with a null
    // sender.
    m_Target.DailyRewardsButtonOnTap(null);
  }

  void ShowSenseiMessage(string message) {

     m_SenseiMessage.SetActive(true);

     m_SenseiMessage.GetComponentInChildren<UILabel>().text = message;
    
     // Schedules the hide by method name after 5 seconds; AchievementsButtonOnTap cancels it by
     // the same name, so the string must match HideSenseiMessage.
     Invoke("HideSenseiMessage", 5.0f);
  }

  void HideSenseiMessage() {

     m_SenseiMessage.SetActive(false);
  }

  void MissionsButtonOnTap(GameObject go) {

    // Refreshing would destroy the rows that a pending claim callback still updates.
    if(m_IsClaimingMission)
      return;

     m_MissionsContent.SetActive(true);
     m_AchievementsContent.SetActive(false);

     // The active tab gets the active sprite and depth 5 so it draws over the inactive one at
     // depth 4; MakePixelPerfect resizes the sprite to its new image.
     m_MissionsButtonBG.spriteName = "active_btn";
     m_MissionsButtonBG.MakePixelPerfect();
     m_MissionsButtonBG.depth = 5;

     m_AchievementsButtonBG.spriteName = "deactive_btn";
     m_AchievementsButtonBG.MakePixelPerfect();
     m_AchievementsButtonBG.depth = 4;

     m_Title.text = "Daily Missions";

     // Mission rows are destroyed and rebuilt every time this tab is shown.
     RefreshMissions();
  }

  void AchievementsButtonOnTap(GameObject go) {

    if(m_IsClaimingMission)
      return;

     // Cancelling the pending hide and hiding the message right away removes the reminder as soon
     // as the achievements tab opens.
     CancelInvoke("HideSenseiMessage");
     m_SenseiMessage.SetActive(false);

     m_MissionsContent.SetActive(false);
     m_AchievementsContent.SetActive(true);
     
     m_MissionsButtonBG.spriteName = "deactive_btn";
     m_MissionsButtonBG.MakePixelPerfect();
     m_MissionsButtonBG.depth = 4;

     m_AchievementsButtonBG.spriteName = "active_btn";
     m_AchievementsButtonBG.MakePixelPerfect();
     m_AchievementsButtonBG.depth = 5;

     m_Title.text = "Achievements";

    RefreshAchievements();

    GameEvents.LogEvent ("AchievementsShown",false);
  }

  void CloseButtonOnTap(GameObject go) {
      
     if(null != m_Target) {
       // Clearing the menu's popup flag tells it that no popup is open any more. The object is
       // only deactivated, so Start does not run again when it is shown later.
       m_Target.m_IsShowingPopup = false;
     }

     gameObject.SetActive(false);    
  }

  void ToggleDailyRewardsLoading(bool isActive) {
     // The loader and the strip's labels and bars are opposites: when one is shown, the other is
     // hidden.
     m_DRLoader.SetActive(isActive);

     m_DRTitle.gameObject.SetActive(!isActive);
     m_DRDayLabel.gameObject.SetActive(!isActive);
     m_DRProgress.gameObject.SetActive(!isActive);
     m_DRProgressBar.gameObject.SetActive(!isActive);
     m_DRProgressBarBase.gameObject.SetActive(!isActive);
  }

  public void PopulateDailyRewards(DailyReward dailyReward) {

  	// The callback can arrive after a scene change or after this object was destroyed; Unity's
  	// overloaded comparison makes a destroyed component equal null, so both cases are dropped
  	// along with missing data.
  	if(Application.loadedLevelName != "MainMenu"
       || null == this
       || dailyReward == null
       || null == dailyReward.Calendar)
    return;

    ToggleDailyRewardsLoading(false);

    // The calendar is indexed by the last claimed day, and that item's Day value is what the label
    // shows.
    DailyRewardItem current = dailyReward.Calendar[dailyReward.LastClaimedDay];

    m_DRDayLabel.text = string.Format("Daily Reward - Day {0}", current.Day);

    // Progress is measured against 20 days, for example 5 claimed days gives 5 / 20 * 100 = 25%.
    int percentage = Convert.ToInt32((float)(dailyReward.LastClaimedDay)/ 20.0f * 100.0f);    
    
    m_DRProgress.text = string.Format("{0}%", percentage);
    // The bar is 440 wide at 100%, and the integer division truncates: 33% gives 14520 / 100 =
    // 145.
    m_DRProgressBar.width = ((440 * percentage) / 100);        

    UpdateClaimButton(dailyReward.CanClaimToday);

    _DailyReward = dailyReward;
  }

  public void UpdateDMTime() {

      if(m_MissionsContent.activeInHierarchy) {

        m_DMTimerLabel.text = string.Format("Next in {0:00}:{1:00}:{2:00}",
                                            MissionManager.DailyMissionsMgr.TimeRemaining.Hours,
                                            MissionManager.DailyMissionsMgr.TimeRemaining.Minutes,
                                            MissionManager.DailyMissionsMgr.TimeRemaining.Seconds);
      }
  }

  public void UpdateClaimButton(bool CanClaimToday) {

      // The tween is optional. When today can be claimed, it is enabled and played forward to
      // animate the button; otherwise it is disabled and the label reads View.
      TweenScale ts = m_DRButton.GetComponent<TweenScale>();

      if(CanClaimToday) {

          m_DRButtonLabel.text = "Claim";
          
          if (null != ts) {
              
              ts.enabled = true;
              ts.PlayForward();
          }
      
      } else {
         
          m_DRButtonLabel.text = "View";
          
          if (null != ts) {
              
              ts.enabled = false;
          }
      }
  }

  /// <summary>
  /// Opens on the missions tab. The two checks read different sources: a missing NinjumpAPI list
  /// starts a fetch that ends in AddMissionsToGrid, while an existing MissionManager list fills the
  /// grid at once unless rows were already built.
  /// </summary>
  void PopulateMissions() {
      
      //Show Missions
      m_MissionsContent.SetActive(true);
      m_AchievementsContent.SetActive(false);
     
      m_Title.text = "Daily Missions";

      //Get the missions and populate.
      if(NinjumpAPI.DailyMissions == null) {
     
         m_MissionsLoading.SetActive(true);
         m_MissionsCompleted.gameObject.SetActive(false);
     
         NinjumpAPI.GetDailyMissions(AddMissionsToGrid);
         PopulateCounts();
      }
     
      if(null != MissionManager.DailyMissions 
         && !MissionsPopulated) {

         AddMissionsToGrid(MissionManager.DailyMissions);
      }

      GameEvents.LogEvent ("DailyMissionsShown",false);
  }

  void AddMissionsToGrid(List<DailyMission> missions) {

    // Late callbacks that arrive after leaving the main menu scene are ignored.
    if(Application.loadedLevelName != "MainMenu")
       return;

    m_MissionsLoading.SetActive(false);
    m_MissionsCompleted.gameObject.SetActive(true);

    // A null list shows a message and builds nothing; an empty list shows a count out of 0, adds
    // no rows and leaves MissionsPopulated false.
    if(null == missions) {

        m_MissionsCompleted.text = "No missions found!";
        return;
    }

    m_MissionsCompleted.text = string.Format("Missions ({0}/{1})",
                                             MissionManager.CompletedDailyMissions,
                                             missions.Count);

    foreach(DailyMission mission in missions) {

       // Setting transform.parent keeps the world transform, so local position and scale are set
       // again afterwards to get fixed values inside the grid.
       GameObject go = Instantiate(m_MissionItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
       go.transform.parent = m_MissionsGrid.transform;
       go.transform.localPosition = Vector3.zero;
       go.transform.localScale = new Vector3(1.13f, 1.13f, 1.13f);

       MissionItemPrefab prefab = go.GetComponent<MissionItemPrefab>();

       prefab.m_MissionName.text = mission.Name;

       prefab.m_Description.text = mission.Description;

       // The claim handler reads the mission back from here when this row's button is tapped.
       prefab.m_Object = mission;

       UIEventListener.Get(prefab.m_ClaimButton).onClick += DMClaimButtonOnTap;

       //populate progress
       if(mission.IsMultiRace) {

          prefab.m_Progress.SetActive(true);

          int percentage = Convert.ToInt32(mission.CompletionPercentage * 100.0f);

          prefab.m_ProgressLabel.text = string.Format("{0}%", percentage);
          prefab.m_ProgressBar.width = ((440 * percentage) / 100);
          prefab.m_ProgressBar.spriteName = percentage == 100 ? "green_progress_in": "progress_in";
       
          prefab.m_Description.pivot = UIWidget.Pivot.TopLeft;

       } else {
          prefab.m_Progress.SetActive(false);
       }
       

       //claimed
       if(mission.IsRewarded) {
           prefab.m_Claimed.SetActive(true);
           prefab.m_ClaimButton.SetActive(false);
           prefab.m_RewardButton.SetActive(false);
           prefab.m_Progress.SetActive(false);
       }else {
           prefab.m_Claimed.SetActive(false);
           prefab.m_ClaimButton.SetActive(true);
           prefab.m_RewardButton.SetActive(false);

           if(!mission.IsComplete) {
             prefab.m_ClaimButton.SetActive(false);
             prefab.m_RewardButton.SetActive(true);
           }
       }

       m_Missions.Add(go);     
       // The grid is laid out again after each added row.
       m_MissionsGrid.Reposition();
    }

    if(null != m_Missions && m_Missions.Count > 0) {
       MissionsPopulated = true;
    }

    PopulateCounts();
  }

  void ClearMissions() {

    // Destroy takes effect at the end of the frame, so detaching first removes the row from the
    // grid's children at once and a following layout pass ignores it.
    foreach(var go in m_Missions) {
      go.transform.parent = null;
      Destroy(go);
    }

    m_Missions.Clear();
  }

  void RefreshMissions() {

    ClearMissions();

    // Here the NinjumpAPI list is used, and a null or empty list starts a fresh fetch with the
    // loader shown; PopulateCounts then runs before that fetch returns.
    if(NinjumpAPI.DailyMissions == null 
       || NinjumpAPI.DailyMissions.Count == 0) {

      m_MissionsLoading.SetActive(true);
      m_MissionsCompleted.gameObject.SetActive(false);
      NinjumpAPI.GetDailyMissions(AddMissionsToGrid);

    }else {

      AddMissionsToGrid(NinjumpAPI.DailyMissions);
    }

    PopulateCounts();

    GameEvents.LogEvent ("DailyMissionsShown",false);
  }


  /// <summary>
  /// Static, so every instance shares it; the lock covers the check and set of m_IsClaimingMission
  /// so two taps cannot both start a claim.
  /// </summary>
  static System.Object _PadLockClaimReward = new System.Object();

  void DMClaimButtonOnTap(GameObject go) {

    lock(_PadLockClaimReward) {

      if(m_IsClaimingMission)
        return;

      Util.Log("[DailyMissionScript] DMClaimButtonOnTap");

      m_IsClaimingMission = true;

      // Every row's claim button is disabled while this claim is pending; the callback re-enables
      // them first thing.
      ToggleMissionClaimButton(false);
  
      // The tapped object is the button inside the row, so the row component is looked up on its
      // parents.
      MissionItemPrefab prefab = go.GetComponentInParent<MissionItemPrefab>();

      prefab.m_Loader.SetActive(true);
      prefab.m_ClaimButton.SetActive(false);
      
      // Callback paths: an already-collected message marks the row claimed, alerts and returns. An
      // error message restores the button and alerts, then falls through to the item check. Any
      // items mark the row claimed and show the spinner; with no items the button comes back.
      prefab.m_Object.Claim((List<RewardItem> items, string message) => {

          Util.Log("[DailyMissionScript] callback: " + message);

          m_IsClaimingMission = false;

          ToggleMissionClaimButton(true);

          if(message.Contains("already collected")) {   

            
              m_MissionsCompleted.text = string.Format("Missions ({0}/{1})",
                                                        MissionManager.CompletedDailyMissions,
                                                        MissionManager.DailyMissions.Count);
             
              //change prefab to claimed
              prefab.m_Claimed.SetActive(true);
              prefab.m_ClaimButton.SetActive(false);
              prefab.m_RewardButton.SetActive(false);
              prefab.m_Progress.SetActive(false);      

              prefab.m_Loader.SetActive(false);

              PopulateCounts();

              //show popup
              Etcetera.ShowAlert("Claim Reward", "Reward has been claimed!", "Ok");     
              return;

          }else if(message.Contains("error occurred")) {  
              
              prefab.m_Loader.SetActive(false);
              prefab.m_ClaimButton.SetActive(true);
              
              //show popup
              Etcetera.ShowAlert("Claim Reward", "An error occurred while trying to add the reward. Please try again.", "Ok");
          
          } 

          if(null != items && items.Count > 0) {
     
              m_MissionsCompleted.text = string.Format("Missions ({0}/{1})",
                                                           MissionManager.CompletedDailyMissions,
                                                           MissionManager.DailyMissions.Count);
                  
              //change prefab to claimed
              prefab.m_Claimed.SetActive(true);
              prefab.m_ClaimButton.SetActive(false);
              prefab.m_RewardButton.SetActive(false);
              prefab.m_Progress.SetActive(false); 

              PopulateCounts();
                   
              //give rewards

              Util.Log("Showing spinner with Reward: " + items[0].RewardType);

              prefab.m_Loader.SetActive(false);
              // Only the first item drives the spinner. Its quantity is the default value, a
              // character reward uses the character's atlas name when found, and a card reward
              // uses the item count, for example 3 card items give 3.
              string reward = items[0].Quantity.ToString();

              if (items[0].RewardType == "character") {
                  Character c = CharacterManager.GetCharacterById(items[0].GameElementId);
                  if (null != c) {
                      reward = c.CharacterAtlas;
                  }
              }

              if (items[0].RewardType == "card") {
                    reward = items.Count.ToString();
              }

              Util.Log("[DailyMissionScript] ShowRewardSpinner: " + items[0].RewardType + " " + reward);
              m_Target.ShowRewardSpinner(items[0].RewardType, reward);

               //track Daily Rewards
              GameEvents.LogEvent ("DailyMissionsClaimed",
                                    new Dictionary<string, string>()
                                    {
                                       {"Mission", prefab.m_Object.Id},
                                       {"RewardType", items[0].RewardType},
                                       {"RewardValue", items[0].Quantity.ToString()},
                                    },
                                    false);
                                   
          } else {
              prefab.m_Loader.SetActive(false);
              prefab.m_ClaimButton.SetActive(true);
          }
      });
    }
  }

  /// <summary>
  /// Switches to the achievements tab and builds its rows only once, when the achievement list
  /// exists.
  /// </summary>
  void PopulateAchievements() {

      m_MissionsContent.SetActive(false);
      m_SenseiMessage.SetActive(false);

      m_AchievementsContent.SetActive(true);

      m_Title.text = "Achievements";

      if(null != MissionManager.Achievements
         && !AchievementsPopulated) {

        AchievementsPopulated = true;

        AddAchievementsToGrid(MissionManager.Achievements);
      }
  }

  void ClearAchievements() {

    // Detached before destruction for the same deferred-Destroy reason as ClearMissions.
    foreach(var go in m_Achievements) {
      go.transform.parent = null;
      Destroy(go);
    }

    m_Achievements.Clear();
  }

  /// <summary>
  /// Without received data it fetches, and on a non-null result it calls itself again, which builds
  /// the rows once IsDataReceived is true; a null result leaves only a message.
  /// </summary>
  void AddAchievementsToGrid(List<AchievementGroup> achievements) {

      if(MissionManager.AchievementsMgr.IsDataReceived) {

        m_AchievementLoading.SetActive(false);

        foreach(AchievementGroup achievement in achievements) {

              GameObject go = Instantiate(m_AchievementItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
              go.transform.parent = m_AchievementsGrid.transform;
              go.transform.localPosition = Vector3.zero;
              go.transform.localScale = new Vector3(1.13f, 1.13f, 1.13f);

              AchievementItemPrefab prefab = go.GetComponent<AchievementItemPrefab>();

              PopulateAchievement(prefab, achievement);

              m_Achievements.Add(go);
              m_AchievementsGrid.Reposition();
        }

         // The completed count appears only after every row is built, and the scroll view is then
         // re-aligned.
         m_AchievementsCompleted.text = string.Format("Completed {0}/{1}", 
                                                       MissionManager.CompletedAchievementGroups, 
                                                       MissionManager.Achievements.Count);
         AlignAchievements();

         PopulateCounts();
      }
      else  {
          
          NinjumpAPI.GetAchievementsData((IDictionary<string, object> result) => {
    
              m_AchievementLoading.SetActive(false);

              if(null != result) {

                  AddAchievementsToGrid(MissionManager.Achievements);
     
              } else {
                 m_AchievementsCompleted.text = "No Achievements Found";
              }

              PopulateCounts();
          });
      }
  }

  void PopulateAchievement(AchievementItemPrefab achievementItemPrefab, AchievementGroup achievement) {

       achievementItemPrefab.m_Title.text = achievement.Name;

       achievementItemPrefab.m_Description.text = achievement.Description;

       achievementItemPrefab.m_Icon.spriteName = achievement.Image;
       achievementItemPrefab.m_Icon.MakePixelPerfect();
       // MakePixelPerfect sets the icon to its native size, and the scale of 0.8 then shrinks it
       // evenly.
       achievementItemPrefab.m_Icon.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);

       int percentage = Convert.ToInt32(achievement.CompletionPercentage * 100.0f);

       achievementItemPrefab.m_ProgressLabel.text = string.Format("{0}%", percentage);
       // The width comes straight from the fraction, while the label and sprite choice use the
       // rounded percentage; for example 0.5 gives 220 and 50%.
       achievementItemPrefab.m_ProgressBar.width = Convert.ToInt32((440.0f * achievement.CompletionPercentage));
       achievementItemPrefab.m_ProgressBar.spriteName = percentage == 100 ? "green_progress_in": "progress_in";

       achievementItemPrefab.m_Object = achievement;

	   // remove it first to prevent duplicate handling
	   UIEventListener.Get(achievementItemPrefab.m_ClaimButton).onClick -= ACClaimButtonOnTap;
       UIEventListener.Get(achievementItemPrefab.m_ClaimButton).onClick += ACClaimButtonOnTap;

       //fill stars for achieved records
       Util.Log("achievement.AchievementLevel: " + achievement.AchievementLevel +
                " achievement.RewardedCount: " + achievement.RewardedCount);
       
       // Stars are filled from the rewarded count only when the level is above 1.
       if(achievement.AchievementLevel > 1) {
         FillStars(achievementItemPrefab, achievement.RewardedCount);
       }

       //render stars based on the total records count
       int totalCount = 0;
       totalCount = achievement.Achievements.Count();

       // The number of tiers decides how many stars are visible: 1 hides all three, 2 hides the
       // third, and any other count leaves all three.
       switch(totalCount) {
          case 1:
               achievementItemPrefab.m_Star1.gameObject.SetActive(false);
               achievementItemPrefab.m_Star2.gameObject.SetActive(false);
               achievementItemPrefab.m_Star3.gameObject.SetActive(false);
          break;

          case 2:
                achievementItemPrefab.m_Star3.gameObject.SetActive(false);
          break;
       }

       
       //populate rewards
       if(null != achievement.ActiveAchievement
          && null != achievement.ActiveAchievement.Rewards
          && achievement.ActiveAchievement.Rewards.Count > 0) {

            // At most two reward slots are filled. Slots are only switched on here, never off, so
            // unused slots keep the prefab's own state.
            RewardItem reward = achievement.ActiveAchievement.Rewards[0];

            achievementItemPrefab.m_Reward1.SetActive(true);
            achievementItemPrefab.m_Reward1Value.text = reward.Quantity.ToString();
            achievementItemPrefab.m_Reward1Icon.spriteName = GetRewardSprite(reward.RewardType);

            achievementItemPrefab.m_Reward1Icon.MakePixelPerfect();
            achievementItemPrefab.m_Reward1Icon.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);

            if(achievement.ActiveAchievement.Rewards.Count > 1) {

              reward = achievement.ActiveAchievement.Rewards[1];
              
              achievementItemPrefab.m_Reward2.SetActive(true);
              achievementItemPrefab.m_Reward2Value.text = reward.Quantity.ToString();
              achievementItemPrefab.m_Reward2Icon.spriteName = GetRewardSprite(reward.RewardType);

              achievementItemPrefab.m_Reward2Icon.MakePixelPerfect();
              achievementItemPrefab.m_Reward2Icon.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
            }
       }

       // A fully rewarded group shows only the claimed marker. Otherwise the claim button stays
       // visible only while the active tier is complete.
       if(achievement.IsAllRewarded) {

            achievementItemPrefab.m_Claimed.SetActive(true);
            achievementItemPrefab.m_Rewards.SetActive(false);
            achievementItemPrefab.m_ClaimButton.SetActive(false);
            achievementItemPrefab.m_Progress.SetActive(false);
            
       }else {
            achievementItemPrefab.m_Claimed.SetActive(false);
            achievementItemPrefab.m_ClaimButton.SetActive(true);

            //hide the claim button until the active achievement is complete
            if(!achievement.IsActiveAchievementComplete) {

               achievementItemPrefab.m_ClaimButton.SetActive(false);
             
               // With an incomplete tier the rewards move to y = 0, and a single reward also moves
               // to x = 240.
               Vector3 localPosition = achievementItemPrefab.m_Rewards.transform.localPosition;
               localPosition.y = 0.0f;

               if(null != achievement.ActiveAchievement
                  && null != achievement.ActiveAchievement.Rewards
                  && achievement.ActiveAchievement.Rewards.Count == 1) {
               
                  localPosition.x = 240.0f;
               }
               
               achievementItemPrefab.m_Rewards.transform.localPosition = localPosition;
            
            }else {
                
                // With a complete tier y is kept, a single reward still moves to x = 240, and
                // glows switch on for each filled reward slot.
                Vector3 localPosition = achievementItemPrefab.m_Rewards.transform.localPosition;
               
                if(null != achievement.ActiveAchievement
                  && null != achievement.ActiveAchievement.Rewards
                  && achievement.ActiveAchievement.Rewards.Count == 1) {
               
                  localPosition.x = 240.0f;
                }
                achievementItemPrefab.m_Rewards.transform.localPosition = localPosition;

                //show glows on rewards
                if(achievement.ActiveAchievement.Rewards.Count > 0) {
                  achievementItemPrefab.m_Reward1Glow.SetActive(true);  
                }

                if(achievement.ActiveAchievement.Rewards.Count > 1) {
                  achievementItemPrefab.m_Reward2Glow.SetActive(true);
                }
                
            }
       }   
  }

  void FillStars(AchievementItemPrefab go, int count) {

      // Fills the lowest count stars, so 2 fills stars 1 and 2; 0, negative values and anything
      // above 3 change nothing.
      switch(count) {
        case 3:
            go.m_Star3.spriteName = "star_filled";
            go.m_Star2.spriteName = "star_filled";
            go.m_Star1.spriteName = "star_filled";
            break;
        
        case 2:  
           go.m_Star2.spriteName = "star_filled";
           go.m_Star1.spriteName = "star_filled";
           break;

        case 1:
           go.m_Star1.spriteName = "star_filled";
           break;

        default:
          break;
      }
  }

  void RefreshAchievements() {

    ClearAchievements();
    // The loader is shown first; AddAchievementsToGrid hides it once it builds the rows or its
    // fetch returns.
    m_AchievementLoading.SetActive(true);
    AddAchievementsToGrid(MissionManager.Achievements);
  }

  /// <summary>
  /// Unlike mission claims, there is no pending-claim flag here, so each row's own hidden button is
  /// what prevents a second tap.
  /// </summary>
  void ACClaimButtonOnTap(GameObject go) {

    AchievementItemPrefab prefab = go.GetComponentInParent<AchievementItemPrefab>();

    prefab.m_AchievementLoading.SetActive(true);
    prefab.m_ClaimButton.SetActive(false);

    //claim
    prefab.m_Object.ActiveAchievement.Claim(this.VerifyCallback<bool, string>((bool status, string message) => {

        prefab.m_AchievementLoading.SetActive(false);

        //change prefab to claimed
        if(message.Contains("already been claimed")) {
          
            // Running the row fill again shows the group's current active tier; the removal before
            // adding in PopulateAchievement keeps a single tap handler on the button.
            PopulateAchievement(prefab, prefab.m_Object);

            if(null == prefab.m_Object.ActiveAchievement) {              
              prefab.m_Claimed.SetActive(true);
              prefab.m_Rewards.SetActive(false);
              prefab.m_ClaimButton.SetActive(false);
              prefab.m_Progress.SetActive(false);     
            }

            m_Target.RefreshCoinsHud();

            PopulateCounts();

            //show popup
            Etcetera.ShowAlert("Claim Reward", "Reward has been claimed!", "Ok"); 
            return;
        }                                            
        
        //change prefab to claimed
        if(status) {
              
              m_AchievementsCompleted.text = string.Format("Completed {0}/{1}", 
                                                 MissionManager.CompletedAchievementGroups, 
                                                 MissionManager.Achievements.Count);
              
              PopulateAchievement(prefab, prefab.m_Object);
           
              if(prefab.m_Object.IsAllRewarded) {
                  prefab.m_Claimed.SetActive(true);
                  prefab.m_Rewards.SetActive(false);
                  prefab.m_ClaimButton.SetActive(false);
                  prefab.m_Progress.SetActive(false);
              }

              m_Target.RefreshCoinsHud();

              PopulateCounts();

        }else {
              prefab.m_ClaimButton.SetActive(true);
        }
    }));
  }

  string GetRewardSprite(string type) {

     // Unknown reward types fall back to the coin icon.
     switch(type) {

        case "taunt": return "taunt_coin_small";

        case "coin": return "coins_icon";

        case "jade": return "jade_small";

        case "card": return "common_cards_small";

        default: return "coins_icon";
     }
  }

  void AlignAchievements() {

    // Moves the scroll view to y = 200 and sets the clip centre y to -200, for example from a clip
    // y of 0, then fixes the clip offset at (0, 10).
    Vector3 achievementsPosition = m_AchievementsScroll.gameObject.transform.localPosition;
    achievementsPosition = new Vector3(achievementsPosition.x, 200, achievementsPosition.z);
    m_AchievementsScroll.gameObject.transform.localPosition = achievementsPosition;

    UIPanel panel = m_AchievementsScroll.GetComponent<UIPanel>();
    Vector4 clipRange = panel.clipRange;
    clipRange.y = achievementsPosition.y * -1.0f;
    panel.clipRange = clipRange;
    panel.clipOffset = new Vector2(0.0f, 10.0f);
  }

  void ToggleMissionClaimButton(bool isEnabled) {

    if(null == m_Missions || m_Missions.Count == 0)
      return;

     // Each row switches its own claim button through EnableClaimButton; an empty list does
     // nothing.
     foreach(GameObject go in m_Missions) {
        MissionItemPrefab prefab = go.GetComponent<MissionItemPrefab>();
        prefab.EnableClaimButton(isEnabled);
     }
  }
}

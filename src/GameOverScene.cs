/*
 * Runs the post-race podium screen. Start reads GameManager's finish chart, poses up to four
 * character skeletons, fills the level and currency HUD, wires the buttons and, in multiplayer,
 * either keeps the room open for another friend race or leaves it. A chain of Invoke calls,
 * coroutines and tween finish callbacks then reveals each racer's row, waits in multiplayer for
 * the server's race-end results, animates XP and earned currencies, and routes to card unlocks,
 * league screens, tutorials or the menu buttons. Flags ending in Shown record which popup is open,
 * so the back button closes them in a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using ninjump.api;

public class GameOverScene : Photon.MonoBehaviour
{
    // scene background
    public UITexture m_BackgroundTexture;
    public SceneBackgroundWithWeatherScript m_WeatherBackground;
    public GameObject m_PlayerSunburst;

    public TweenPosition m_MenuMoveTween;

    // menu buttons
    public GameObject m_ButtonBase;
    public GameObject m_HomeButton;
    public GameObject m_ShopButton;
    public GameObject m_MultiplayerReplayButton;
    public GameObject m_RaceText;
    public UILabel m_RaceOnlineLabel;

    public GameObject[] m_PlayersAnimatedSprite;
    public GameObject[] m_PlayerIndicators;
    public LobbySpeechBubble[] m_PlayerSpeechBubbles;

    public PlayerResultItem[] m_PlayerResultItems;

    public GameObject m_BottomPodiumContainer;

    private bool HasWonCard = false;

    private bool IsShowLeague = false;
    /// <summary>
    /// Set in AfterFirstPlaceCardShown when the race-end unlocked items include "GFL-001";
    /// OnSingleCardClose and the second reward dispatch then open the league intro popup before any
    /// other step.
    /// </summary>
    private bool IsShowJoinLeague = false;

    public GameObject m_LeagueIntroPopup;
    public GameObject m_LeagueIntroButton;

    /*** multiplayer rewards  ***/
    public GameObject m_MultiplayerRewardsContent;

    public GameObject m_PlayerLevelContent;
    public UILabel m_PlayerName;

    public GameObject m_ResultPlayerNamesContent;

    public GameObject m_MultiplayerRaceCoins;

    public ParticleSystem m_LevelUpParticle;

    public GameObject m_CenterAnchor;

    public JoinLeaguePopup m_JoinLeaguePopup;

    public AudioClip m_CoinCounting;

    public AlertPopupScript m_Popup;

    public CoinsTradePopupScript m_CoinsTradePopup;

    public GameObject m_Coins;

    public GameObject m_Trophies;

    public GameObject m_Medals;

    public UILabel m_CoinsLabel;

    public UILabel m_TrophiesLabel;

    public UILabel m_MedalsLabel;

    public UILabel m_Level;

    public UISprite m_LevelCharacter;

    public UISprite m_LevelProgress;

    public UILabel m_TotalCoins;

    public UISprite m_TotalCoinsIcon;

    public UILabel m_TotalJades;

    public GameObject m_CoinsJadesHud;

    public WaitingPopoverScript m_WaitingPopover;

    public AudioClip m_Rank1Sound;

    public AudioClip m_Rank2Sound;

    public AudioClip m_Rank3Sound;

    public AudioClip m_Rank4Sound;

    public AudioClip m_WinCardSound;

    public AudioSource m_AudioSource;

    // league drop panel
    public GameObject m_WinningLeagueItemPrefab;

    public UIPanel m_PlayersPanel;

    public UIGrid m_PlayersGrid;

    public UIScrollView m_PlayersScrollView;

    /// <summary>
    /// Every league row instantiated by PopulateLeague is appended here when the list exists;
    /// GetOwnerObject searches it for the row whose player is the owner.
    /// </summary>
    public List<GameObject> m_PlayersList;

    public GameObject m_LeagueRank;

    public UISprite m_LeagueIcon;

    public UILabel m_LeagueTitle;

    public UILabel m_TimeRemaining;

    /// <summary>
    /// True while the league countdown runs: PopulateLeague sets it for a league that has not
    /// expired, and Update clears it when the remaining minutes and seconds reach zero.
    /// LeagueCloseButtonOnTap reads it to tell a running league from an ended one.
    /// </summary>
    private bool UpdateTime = false;

    public GameObject m_LeagueCloseButton;

    public GameObject m_LeagueSensei;

    public UILabel m_LeagueSenseiMessage;

    /// <summary>
    /// Set by CallShowLeague on the first league race; ShowLeague then drops the medals panel to
    /// depth 4 and PopulateLeague shows the rank-by-medals sensei line ahead of every other
    /// message.
    /// </summary>
    private bool ShowFirstTimeLeagueMessage = false;

    public GameObject m_TimerControl;

    public GameObject m_LeagueEndedText;

    /// <summary>
    /// Owner's rank before this race's medals are applied, read from the league in ShowLeague;
    /// PopulatePlayer overwrites it with the owner's row number once the standings are rebuilt.
    /// </summary>
    int Rank;

    /// <summary>
    /// Owner's rank after UpdatedMedalsAndGetRank; PopulateLeague moves the owner's row to this
    /// 1-based position and compares it with Rank to praise a climb.
    /// </summary>
    int NewRank;

    /*** end of league drop  ***/

    private float TotalRewardsTime = 2f;

    /*** first place card ***/
    private bool m_ResultsShown = false;

    /// <summary>
    /// Played forward by ShowPlayerProfile once the last result row appears after the tutorial; its
    /// finish callback schedules ShowResultsPanel 0.3 s later.
    /// </summary>
    public TweenPosition m_ResultPanelTween;

    public GameObject m_FirstPlaceCardSection;

    public UILabel m_RewardsPanelHeading;

    public UITexture m_FirstPlaceCardTexture;

    public ParticleSystem m_FirstPlaceCardParticle;

    /*** end of first place card ***/

    public GameObject m_OfferSection;

    /// <summary>
    /// Labels that fly from the local player's character to the level bar in ShowXPIncreasing; the
    /// earned XP is split across them and the last one's arrival starts the currency counters.
    /// </summary>
    public List<UILabel> m_XPLabels;

    public RaceEndCallToActionPrefab m_RaceEndCallToActionWidget;

    public GameObject m_ChangeProfilePicButton;

    public GameObject m_SpecialOffersButton_Small;

    public GameObject m_SpecialOffersButton_Big;

    public GameObject m_WatchVideoButton_Small;

    public GameObject m_WatchVideoButton_Big;

    public GameObject m_WatchVideoPracticeButton_Big;

    public GameObject m_WatchVideoPracticeButton_Small;

    public UILabel m_FetchingCoinsMessage;

    // watch video result
    public GameObject m_WatchVideoReward;

    public UITexture m_WatchVideoRewardTexture;

    public UILabel m_WatchVideoRewardCoins;

    public GameObject m_WatchVideoRewardCoinsIcon;

    public GameObject m_WatchVideoRewardButton;

    public GameObject m_ProfileEditConnectButton;
    public GameObject m_ProfileEditCloseButton;
    public GameObject m_ProfileEditPanel;

    public GameObject m_SharePopup;
    public GameObject m_RateButton;
    public GameObject m_ShareCloseButton;

    /// <summary>
    /// Set by ShowXPIncreasing when the earned XP crosses a level boundary;
    /// AfterFirstPlaceCardShown uses it to show the level-up reward summary and ShowButtons to
    /// choose the share or card pack popup.
    /// </summary>
    public bool IsUserLeveledUp = false;

    // card buy menu
    public GameObject m_CardPackPanel;
    public GameObject m_CardPackCloseButton;
    public GameObject m_CardPackBuyButton;

    /// <summary>
    /// Store identifier of the card pack offer: CardPackButtonOnTap looks up its current price with
    /// it and CardPackBuyButtonOnTap uses it as the product id.
    /// </summary>
    private const string OFFER_CARD_PACK_ID = "com.evvotia.ninjafunrace.offer1";

    // taunt menu
    public GameObject m_TauntsGrid;
    public GameObject m_TauntButtons;
    public GameObject m_GreetingsTauntButton;
    public GameObject m_SaveFaceTauntButton;
    public GameObject m_InsultTauntButton;
    public GameObject m_FarewellTauntButton;

    /// <summary>
    /// Chart index of the local racer, found in Start by the "Player" tag; it selects the XP label
    /// origin, the level-up particle position and the speech bubble for the player's own taunts.
    /// </summary>
    public int m_PlayerIndex = 0;

    public GameObject m_TutorialCompletetionSection;
    public UILabel m_TutorialCompletetionMessage;

    public GameObject m_SenseiTutorial;
    public GameObject m_SenseiTutorialContent;
    public GameObject m_SenseiTutorialHideButton;
    public UILabel m_SenseiTutorialMessage;

    // penality cards buy menu
    public GameObject m_BoostCards;
    public GameObject m_BoostCardsContent;
    public GameObject m_BoostCardsOkButton;
    public UITexture m_BoostCard1;
    public UITexture m_BoostCard2;
    public UITexture m_BoostCard3;

    public GameObject m_BuyCards;
    public GameObject m_BuyCardsContent;
    public GameObject m_BuyCardsStep1;
    public GameObject m_BuyCardsStep2;
    public GameObject m_BuyCardsOkButton;
    public UITexture m_BCCard1;
    public UITexture m_BCCard2;
    public UITexture m_BCCard3;
    public UILabel m_BCCard1Count;
    public UILabel m_BCCard2Count;
    public UILabel m_BCCard3Count;
    public UILabel m_BCSenseiMessage;

    // single card reward
    public GameObject m_SingleCardUnlock;

    Action<bool> _AlertPopupCallback;

    private string _PositiveButtonText = string.Empty;
    private string _NegativeButtonText = string.Empty;

    // inapp purchase
    public GameObject PurchaseLoading;
    public UILabel PurchaseLoadingLabel;

    /// <summary>
    /// Analytics value for special offer taps: "BIG" when the big button exists and is active in
    /// the hierarchy, otherwise "SMALL", even when neither button is showing.
    /// </summary>
    public string SPECIAL_OFFER_SIZE
    {
        get
        {
            return ((m_SpecialOffersButton_Big != null) && m_SpecialOffersButton_Big.activeInHierarchy) ? "BIG" : "SMALL";
        }
    }

    /// <summary>
    /// Analytics value for video ad taps: "BIG" when either big video button, multiplayer or
    /// practice, is active in the hierarchy, otherwise "SMALL".
    /// </summary>
    public string VIDEO_ADS_SIZE
    {
        get
        {
            return ((m_WatchVideoButton_Big != null) && m_WatchVideoButton_Big.activeInHierarchy) || ((m_WatchVideoPracticeButton_Big != null) && m_WatchVideoPracticeButton_Big.activeInHierarchy) ? "BIG" : "SMALL";
        }
    }

    /// <summary>
    /// Builds the scene's initial state in one pass and ends by scheduling
    /// ShowProfilesAndCardsUsed, which starts the timed reveal chain; the later steps depend on the
    /// slot, finish position and time recorded here for the local racer.
    /// </summary>
    void Start()
    {
        this.m_WeatherBackground.SetBackgroundForCurrentWeather(false, GameManager.Instance.m_CurrentGamePlayLevelNumber);
        // The old tutorial flag is copied into m_IsTutorialComplete before the global flag is set
        // true, so this scene still runs its tutorial branch for the race that just ended.
        m_IsTutorialComplete = Tutorial.IsComplete;
        Tutorial.IsComplete = true;

        m_AudioSource = this.gameObject.GetComponent<AudioSource>();

        // Registers BackButtonPressed as the back handler for this scene; it closes open popups
        // one at a time before leaving for the main menu.
        GameManager.SetBackButtonPressedCallback(new Action(BackButtonPressed));

        Resources.UnloadUnusedAssets();

        // Returns screen dimming to the system setting.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        if (m_IsTutorialComplete)
        {
            GameEvents.ViaScreen = "Podium";
        }

        AdEventListeners();

        // Counts podium visits for race type "q" at level 7 or above, wrapping every fifth visit
        // to zero: a stored 4 becomes 5 and is saved as 0, while a stored 2 is saved as 3.
        if (GameManager.Instance.m_RaceType == "q" && PlayerProfile.Level >= 7)
        {
            int counter = LocalStorage.Instance.GetIntOrDefault("ad_display_counter");
            counter++;
            if (counter % 5 == 0)
            {
                counter = 0;
            }
            LocalStorage.Instance.SetInt("ad_display_counter", counter);
        }

        // Home and shop stay hidden until ShowButtons reveals them at the end of the result chain.
        m_HomeButton.SetActive(false);
        m_ShopButton.SetActive(false);

        UpdateTime = false;

        // Sensei messages are read through one shared index, so it starts at the first message for
        // this scene.
        SenseiTutorialMessageIndex = 0;

        m_PlayerName.text = PlayerProfile.PlayerName;

        m_LevelCharacter.spriteName = PlayerProfile.CurrentCharacterHeadIcon;

        Util.SetHeadIcon(m_LevelCharacter, PlayerProfile.CurrentCharacterHeadIcon, 1f);

        // Practice races and the tutorial race show the level from the profile as it stands;
        // multiplayer shows the level before this race's XP so ShowXPIncreasing can animate the
        // gain.
        if (GameManager.Instance.m_GameMode == GameMode.SinglePlayer || !m_IsTutorialComplete)
        {
            if (m_IsTutorialComplete)
            {
                m_Level.text = string.Format("{0}", (PlayerLevelManager.CurrentPlayerLevel.Level));
                // The factor 206f cancels, so the bar's x scale is just the completion fraction:
                // 0.4 complete gives a scale of 0.4.
                m_LevelProgress.transform.localScale = new Vector3((206f * PlayerProfile.LevelCompletionPercentage) / 206f, 1, 1);
            }
            else
            {
                // During the tutorial race the coin and jade HUD and the level panel are hidden
                // entirely.
                m_CoinsJadesHud.SetActive(false);
                m_PlayerLevelContent.SetActive(false);
            }

            if (m_IsTutorialComplete)
            {
                m_MultiplayerRewardsContent.SetActive(false);
            }
            m_TauntButtons.SetActive(false);
        }
        else
        {
            // Reconstructs the pre-race XP by subtracting this race's earned XP, never going below
            // 10: XP 150 with 30 earned gives 120, and XP 15 with 30 earned gives 10.
            int playerXP = Mathf.Max(10, PlayerProfile.XP - GameManager.m_PlayerStats.m_iXPEarned);

            PlayerLevelInfo nextPlayerLevelInfo = PlayerLevelManager.GetPlayerLevelInfoByXP(playerXP);
            float levelCompletion    = PlayerLevelManager.GetLevelCompletionPercentage(playerXP);

            m_Level.text = string.Format("{0}", (nextPlayerLevelInfo.Level));
            m_LevelProgress.transform.localScale = new Vector3((206f * levelCompletion) / 206f, 1, 1);
            // Stores the pre-race scale as the tween's start so the later forward play grows from
            // the old level position.
            m_LevelProgress.GetComponent<TweenScale>().from = m_LevelProgress.transform.localScale;
        }

        m_TotalCoins.text = PlayerProfile.Coins.ToString();
        m_TotalJades.text = PlayerProfile.Jades.ToString();

        // The medals counter exists only for players with the league unlocked;
        // ShowCoinsTrophiesMedalsAnimation makes the same check before animating it.
        if (!PlayerProfile.IsLeagueUnlocked)
            m_Medals.SetActive(false);

        // Podium setup needs a GameManager object in the scene; without one the characters and
        // rank sounds are skipped while the rest of Start still runs.
        if (FindObjectOfType(typeof(GameManager)) != null)
        {
            GameManager.Instance.StartMenuMusic();

            var podiumDataList = GameManager.Instance.m_TimeChart;

            // Player Profile Pictures
            for (int i = 0; i < 4; i++)
            {
                // Chart entries fill slots 0 to 3 in chart order; an entry whose slot has no
                // animated sprite is skipped, and a slot with no chart entry has its sprite
                // hidden.
                if (i < podiumDataList.Count)
                {
                    if (i >= m_PlayersAnimatedSprite.Length)
                    {
                        continue;
                    }

                    PodiumData pd = podiumDataList[i];
                    string characterAtlas = pd.m_PlayerInfo.m_sCharacterAtlas;

                    SetAnimationPrefix(m_PlayersAnimatedSprite[i], pd.m_iFinishedPosition, characterAtlas, pd.m_PlayerInfo.m_sCharacterColor);

                    // The entry tagged "Player" is the local racer: its slot, finish position and
                    // time are kept for analytics, XP labels and taunts, and finish positions 1 to
                    // 4 each play their own rank sound while any other position stays silent.
                    if (pd.m_sPlayerTag == "Player")
                    {
                        m_PlayerIndicators[i].SetActive(true);

                        m_PlayerIndex = i;

                        PlayerFinishedPosition = pd.m_iFinishedPosition;

                        PlayerFinishedTime = pd.m_fFinishedTime;

                        // play sounds
                        switch (PlayerFinishedPosition)
                        {
                            case 1:
                                PlaySound(m_Rank1Sound);
                                break;
                            case 2:
                                PlaySound(m_Rank2Sound);
                                break;
                            case 3:
                                PlaySound(m_Rank3Sound);
                                break;
                            case 4:
                                PlaySound(m_Rank4Sound);
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // Empty podium slots, for example slots 2 and 3 in a two-racer chart, have
                    // their characters hidden.
                    m_PlayersAnimatedSprite[i].gameObject.SetActive(false);
                }
            }
        }

        // The rows and profile pictures appear 0.3 s later through ShowProfilesAndCardsUsed, which
        // starts the rest of the result sequence.
        Invoke("ShowProfilesAndCardsUsed", 0.3f);

        if (GameManager.Instance.m_GameMode == GameMode.Multiplayer)
        {
            // A friend race started alone is treated as type "f" for its first three attempts, so
            // it takes the friend-race room handling below.
            if (GameManager.Instance.m_StartingFriendRaceAlone && GameManager.Instance.m_AloneFriendRaceAttemptCount < 3)
            {
                GameManager.Instance.m_RaceType = "f";
            }

            // For race type "f" the player's custom properties are republished and their buffered
            // RPCs removed; a non-master leaves, while the master resets three room properties,
            // gives the room a new unique id and makes it open and visible again so players can
            // join it for another race.
            if (GameManager.Instance.m_RaceType == "f")
            {
                JuneNetworking.SetMyPlayersCustomProperties();

                PhotonNetwork.RemoveRPCs(PhotonNetwork.player);

                if (!PhotonNetwork.isMasterClient)
                {
                    JuneNetworkingManager.LeaveRoom(null);
                }
                else
                {
                    if (PhotonNetwork.room != null)
                    {
                        // The room's property table is edited in place and then pushed back whole
                        // through SetCustomProperties; the assignments alone change only the local
                        // copy.
                        ExitGames.Client.Photon.Hashtable customRoomProperties = PhotonNetwork.room.customProperties;
                        customRoomProperties["ba"] = 0;
                        customRoomProperties["O"] = JuneNetworking.CLOSED_RACE;
                        customRoomProperties["ri"] = JuneNetworking.CreateUniqueRoomID();

                        PhotonNetwork.room.SetCustomProperties(customRoomProperties, null, false);
                        PhotonNetwork.room.open = true;
                        PhotonNetwork.room.visible = true;
                    }
                }
            }
            else
            {
                // Any multiplayer race type other than "f" leaves the room right away.
                JuneNetworkingManager.LeaveRoom(null);
            }
        }

        // Layout, toasts and the version check run straight after the podium and room handling;
        // none of them waits for the result chain.
        AdjustPodiumScale();

        AdjustTauntButtonsScale();

        CheckAndShowMissions();

        NinjumpAPI.VersionCheck();

        if(GameManager.Instance.m_GameMode == GameMode.SinglePlayer && PlayerProfile.RacesTotal > 1)
        {
            ShowInterstitialAd();
        }

        // Rainy levels get no sunburst behind the player.
        var mLevelInfo = LevelManager.GetLevelInfoByLevelNumber(GameManager.Instance.m_CurrentGamePlayLevelNumber);
        if (mLevelInfo.WeatherType == WeatherType.Rainy)
        {
            m_PlayerSunburst.SetActive(false);
        }
    }

    /// <summary>
    /// Shows at most one daily mission toast and one achievement toast, and only for multiplayer
    /// races after the tutorial.
    /// </summary>
    private void CheckAndShowMissions()
    {
        if (GameManager.Instance.m_GameMode == GameMode.SinglePlayer || !m_IsTutorialComplete)
        {
            return;
        }

        bool anyAchievementsShown = false;
        // Only the first recently completed daily mission is shown; its id is recorded with
        // AchievementMissionToastManager when that manager exists.
        if (MissionManager.DailyMissionsMgr.RecentlyCompleted != null && MissionManager.DailyMissionsMgr.RecentlyCompleted.Count > 0)
        {
            m_MissionToast.SetActive(true);
            m_MissionToast.GetComponent<MissionToastScript>().Populate(MissionManager.DailyMissionsMgr.RecentlyCompleted[0], false, true);
            if (AchievementMissionToastManager.Instance != null)
            {
                AchievementMissionToastManager.Instance.m_DisplayedIds.Add(MissionManager.DailyMissionsMgr.RecentlyCompleted[0].Id);
            }
            anyAchievementsShown = true;
        }

        // A recently completed achievement takes priority over the most-progressed one;
        // anyAchievementsShown tells the achievement toast whether a mission toast is already on
        // screen.
        if (MissionManager.AchievementsMgr.RecentlyCompleted != null && MissionManager.AchievementsMgr.RecentlyCompleted.Count > 0)
        {
            m_AchievementToast.SetActive(true);
            m_AchievementToast.GetComponent<AchievementToastScript>().Populate(MissionManager.AchievementsMgr.RecentlyCompleted[0], anyAchievementsShown, true);
            if (AchievementMissionToastManager.Instance != null)
            {
                AchievementMissionToastManager.Instance.m_DisplayedIds.Add(MissionManager.AchievementsMgr.RecentlyCompleted[0].Id);
            }
        }
        else if (MissionManager.AchievementsMgr.MaxProgressedAchievement != null)
        {
            // With no fresh completion, the achievement closest to completion is shown through
            // PopulateMaxProgressed instead.
            m_AchievementToast.SetActive(true);
            m_AchievementToast.GetComponent<AchievementToastScript>().PopulateMaxProgressed(MissionManager.AchievementsMgr.MaxProgressedAchievement, anyAchievementsShown, true);
            if (AchievementMissionToastManager.Instance != null)
            {
                AchievementMissionToastManager.Instance.m_DisplayedIds.Add(MissionManager.AchievementsMgr.MaxProgressedAchievement.Id);
            }
        }
    }

    void ShowInterstitialAd()
    {
        CancelInvoke("ShowInterstitialAd");
        this.m_MultiplayerReplayButton.GetComponent<BoxCollider>().enabled = true;
     }

    /// <summary>
    /// Refreshes the league countdown every frame while UpdateTime is set.
    /// </summary>
    void Update()
    {
        if (UpdateTime)
        {
            // With hours left the label reads hours and minutes, e.g. "2h : 15m"; under an hour it
            // reads minutes and seconds, e.g. "12m : 7s".
            TimeSpan time = NinjumpAPI.League.TimeRemaining;
            if (time.Hours > 0)
            {
                this.m_TimeRemaining.text = string.Format("{0}h : {1}m", time.Hours, time.Minutes);
            }
            else if (time.Minutes <= 0 && time.Seconds <= 0)
            {
                // When minutes and seconds are both zero or less the league is over: the timer and
                // sensei are replaced by the ended text and the countdown stops.
                m_TimerControl.SetActive(false);
                m_LeagueEndedText.SetActive(true);
                this.m_LeagueSensei.SetActive(false);
                this.m_LeagueSenseiMessage.gameObject.SetActive(false);
                UpdateTime = false;
            }
            else
            {
                this.m_TimeRemaining.text = string.Format("{0}m : {1}s", time.Minutes,time.Seconds);
            }
        }
    }

    /// <summary>
    /// Closes the topmost open popup in a fixed priority order, card purchase first and the second
    /// buy-cards step last; if none is open, the scene stack is popped to MainMenu and MainMenu is
    /// pushed again.
    /// </summary>
    public void BackButtonPressed()
    {
        if (CardPurchasePopupShown)
        {
            CardPackCloseButtonOnTap(null);
        }
        else if (RaceEndRewardsShown)
        {
            AwesomeButtonOnTap(null);
        }
        else if (SharePopupShown)
        {
            ShareCloseButtonOnTap(null);
        }
        else if (NoConnectionPopupShown)
        {
            NoConnectionPopupShown = false;
            this.m_Popup.ClosePopup();
        }
        else if (LeaguePopupShown)
        {
            LeagueCloseButtonOnTap(null);
        }
        else if (LeagueIntroPopupShown)
        {
            LeagueIntroButtonOnTap(null);
        }
        else if (ProfileEditPopupShown)
        {
            ProfileEditCloseButtonOnTap(null);
        }
        else if (BuyCardsMenu1Shown)
        {
            BoostCardsOkButtonOnTap(null);
        }
        else if (BuyCardsMenu2Shown)
        {
            BuyCardsOkButtonOnTap(null);
        }
        else
        {
            June.SceneManager.PopScenesTill("MainMenu");
            June.SceneManager.PushScene("MainMenu", false);
        }
    }

    /// <summary>
    /// Connects the UI handlers once from Start; the results message and the chat event make
    /// ShowSyncedResults and HandleOnMessageRecevied reachable from outside the scene.
    /// </summary>
    private void AdEventListeners()
    {
        // The server's race-end results arrive through this message; ShowSyncedResults ignores it
        // until ShowResultsPanel has run.
        Messenger.AddListener<bool>("RACE_END_RESULTS_RECEIVED", ShowSyncedResults);

        UIEventListener.Get(m_HomeButton).onClick += OnHomeClick;
        UIEventListener.Get(m_ShopButton).onClick += OnShopClick;
        UIEventListener.Get(m_MultiplayerReplayButton).onClick += OnPlayAgainClick;
        UIEventListener.Get(m_LeagueCloseButton).onClick += LeagueCloseButtonOnTap;

        UIEventListener.Get(m_GreetingsTauntButton).onClick += GreetingsTauntButtonsOnTap;
        UIEventListener.Get(m_SaveFaceTauntButton).onClick += SaveFaceTauntButtonsOnTap;
        UIEventListener.Get(m_InsultTauntButton).onClick += InsultTauntButtonsOnTap;
        UIEventListener.Get(m_FarewellTauntButton).onClick += FarewellTauntButtonsOnTap;

        UIEventListener.Get(m_LeagueIntroButton).onClick += LeagueIntroButtonOnTap;

        UIEventListener.Get(m_SenseiTutorialHideButton).onClick += SenseiTutorialHideButtonOnTap;

        UIEventListener.Get(m_BoostCardsOkButton).onClick += BoostCardsOkButtonOnTap;
        UIEventListener.Get(m_BuyCardsOkButton).onClick += BuyCardsOkButtonOnTap;

        UIEventListener.Get(m_ChangeProfilePicButton).onClick += ChangeProfileButtonOnTap;

        UIEventListener.Get(m_SpecialOffersButton_Small).onClick += SpecialOfferButtonOnTap;
        UIEventListener.Get(m_SpecialOffersButton_Big).onClick += SpecialOfferButtonOnTap;

        UIEventListener.Get(m_WatchVideoButton_Small).onClick += WatchVideoButtonOnTap;
        UIEventListener.Get(m_WatchVideoButton_Big).onClick += WatchVideoButtonOnTap;

        UIEventListener.Get(m_WatchVideoPracticeButton_Big).onClick += WatchVideoOnPracticeModeOnTap;
        UIEventListener.Get(m_WatchVideoPracticeButton_Small).onClick += WatchVideoOnPracticeModeOnTap;

        UIEventListener.Get(m_ProfileEditConnectButton).onClick += ProfileEditConnectButtonOnTap;
        UIEventListener.Get(m_ProfileEditCloseButton).onClick += ProfileEditCloseButtonOnTap;

        UIEventListener.Get(m_ShareCloseButton).onClick += ShareCloseButtonOnTap;
        UIEventListener.Get(m_RateButton).onClick += RateButtonOnTap;
        UIEventListener.Get(m_CardPackBuyButton).onClick += CardPackBuyButtonOnTap;
        UIEventListener.Get(m_CardPackCloseButton).onClick += CardPackCloseButtonOnTap;

        UIEventListener.Get(m_RaceEndCallToActionWidget.gameObject).onClick += CallToActionPrefabOnTap;

        UIEventListener.Get(m_WatchVideoRewardButton).onClick += WatchVideoRewardButtonOnTap;

        // Every result row's add-friend button goes to one handler, which finds its row through
        // the button's parent.
        foreach (PlayerResultItem resultItem in m_PlayerResultItems)
        {
            UIEventListener.Get(resultItem.m_AddFriendButton).onClick += AddFriendButtonOnTap;
        }

        UIEventListener.Get(m_AwesomeButton).onClick += AwesomeButtonOnTap;

        // The static chat event is detached again in OnDestroy so a destroyed scene does not
        // receive taunts.
        PhotonChatManager.OnPrivateMessageReceived += HandleOnMessageRecevied;
    }

    /// <summary>
    /// Closes the level-up reward summary opened in AfterFirstPlaceCardShown and clears its
    /// back-button flag.
    /// </summary>
    private void AwesomeButtonOnTap(GameObject go)
    {
        m_RaceEndRewards.SetActive(false);
        this.RaceEndRewardsShown = false;
    }

    /// <summary>
    /// Swaps the used-card panels for add-friend buttons on every visible row except the local
    /// player's, marking current friends as already requested.
    /// </summary>
    private void ShowAddFriendsButtons()
    {
        CancelInvoke("ShowAddFriendsButtons");

        foreach (PlayerResultItem item in m_PlayerResultItems)
        {
            item.m_CardPanel.SetActive(false);
            item.m_BG.SetActive(false);
            // Rows hidden because the chart had fewer racers are left untouched.
            if (item.m_PlayerName.gameObject.activeInHierarchy)
            {
                // Username comparison ignores case, the same way the rest of the scene compares
                // names.
                if (string.Compare(PlayerProfile.Username, item.m_Username, true) == 0)
                { continue; } // local player

                item.m_AddFriendButton.SetActive(true);

                // Current friends are flagged as requested so the added icon shows and
                // AddFriendButtonOnTap ignores further taps on that row.
                if (NinjumpAPI.Friends != null && NinjumpAPI.Friends.IsFriendsWith(item.m_Username))
                {
                    item.m_FriendRequestSent = true;
                }

                if (item.m_FriendRequestSent)
                {
                    item.m_AddFriendsButtonIcon.spriteName = "friend_added_icon";
                    item.m_AddFriendsButtonIcon.MakePixelPerfect();
                }
                item.m_AddFriendButton.GetComponent<TweenScale>().PlayForward();
            }
        }
    }

    /// <summary>
    /// Handles an add-friend tap on a result row; during the add-friend tutorial it first closes
    /// the sensei, which runs its end action.
    /// </summary>
    private void AddFriendButtonOnTap(GameObject go)
    {
        if (TutorialMessageKey == 2 && m_SenseiTutorial.activeInHierarchy)
        {
            HideSenseiTutorial();
            GameEvents.LogEvent("FriendAddTutorialButtonTap", false);
        }

        // The button's parent must carry the PlayerResultItem; rows already requested or
        // befriended return without sending.
        PlayerResultItem resultsItem = go.transform.parent.GetComponent<PlayerResultItem>();
        if (null == resultsItem || resultsItem.m_FriendRequestSent)
        {
            return;
        }

        SendFriendRequest(resultsItem);
    }

    /// <summary>
    /// Sends one friend request and shrinks the button away; it is blocked only when the friend
    /// count already exceeds the limit, so a count equal to the limit still sends.
    /// </summary>
    private void SendFriendRequest(PlayerResultItem resultItem)
    {
        if (PlayerProfile.TotalFriends > Settings.MAX_FRIENDS_LIMIT)
        {
            Etcetera.ShowAlert(Messeges.MAX_FRIEND_LIMIT_HEADER, Messeges.MAX_FRIEND_LIMIT_MESSAGE, "OK");
            return;
        }

        GameEvents.LogEvent(
            "Podium-AddFriendTap",
            new Dictionary<string, string>() { { "Pos", PlayerFinishedPosition.ToString() } },
            false);

        // Existing scale tweens, such as the pop-in and the tutorial pulse, are disabled so they
        // cannot fight the shrink added below.
        TweenScale[] tweenScales = resultItem.m_AddFriendButton.GetComponents<TweenScale>();
        foreach (var tw in tweenScales)
        {
            tw.enabled = false;
        }

        // The flag is set before the network call so a second tap during the 0.5 s shrink returns
        // early in AddFriendButtonOnTap.
        resultItem.m_FriendRequestSent = true;
        TweenScale tween = resultItem.m_AddFriendButton.AddComponent<TweenScale>();
        tween.from = Vector3.one;
        tween.to = Vector3.zero;
        tween.duration = 0.5f;
        tween.method = UITweener.Method.BounceOut;
        tween.PlayForward();

        NinjumpAPI.AddFriendRequest(resultItem.m_Username, null);
    }

    /// <summary>
    /// Leaves the podium for the store with StoreType "Costumes": the room is left, the NetManager
    /// object destroyed and any pending game invite dropped before the scene stack is popped to
    /// MainMenu and Store pushed.
    /// </summary>
    private void ChangeCostumeButtonOnTap(GameObject go)
    {
        if (!CanProceedToGame()) { return; }

        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        JuneNetworkingManager.LeaveRoom(null);

        GameEvents.LogEvent("Podium-AvatarStore", false);

        GameObject networkManager = GameObject.Find("NetManager");
        if (networkManager != null)
        {
            Destroy(networkManager);
        }

        if (June.SceneManager.SceneAttributes.ContainsKey("GameInvite"))
        {
            June.SceneManager.SceneAttributes.Remove("GameInvite");
        }

        June.SceneManager.VIA_SCENE = "GameOverScene";
        GameManager.StoreType = "Costumes";
        June.SceneManager.PopScenesTill("MainMenu");
        June.SceneManager.PushScene("Store", false);
    }

    /// <summary>
    /// Same exit path as ChangeCostumeButtonOnTap, but sets StoreType to "Offers" and logs the
    /// button size with the finish position.
    /// </summary>
    private void SpecialOfferButtonOnTap(GameObject go)
    {
        if (!CanProceedToGame()) { return; }

        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        JuneNetworkingManager.LeaveRoom(null);

        GameEvents.LogEvent(
            "Podium-SpecialOffersTap",
            new Dictionary<string, string>()
            {
                { "Pos",  PlayerFinishedPosition.ToString() },
                { "SIZE", SPECIAL_OFFER_SIZE }
            },
            false);

        GameObject networkManager = GameObject.Find("NetManager");
        if (networkManager != null)
        {
            Destroy(networkManager);
        }

        if (June.SceneManager.SceneAttributes.ContainsKey("GameInvite"))
        {
            June.SceneManager.SceneAttributes.Remove("GameInvite");
        }

        June.SceneManager.VIA_SCENE = "GameOverScene";
        GameManager.StoreType = "Offers";
        June.SceneManager.PopScenesTill("MainMenu");
        June.SceneManager.PushScene("Store", false);
    }

    /// <summary>
    /// Plays a rewarded video from the practice podium and, when it completes, asks the server for
    /// the reward and shows it in the reward panel.
    /// </summary>
    private void WatchVideoOnPracticeModeOnTap(GameObject go)
    {
        if (!CanProceedToGame()) { return; }

        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        GameEvents.LogEvent(
            "Podium-VideoAdBtnTap",
            new Dictionary<string, string>()
            {
                { "SIZE", VIDEO_ADS_SIZE },
                { "Pos", PlayerFinishedPosition.ToString() }
            },
            false);

        // With no ad loaded, only the tap is logged.
        if(AdManager.Instance.IsAdAvailable)
        {
            Debug.Log("[GameOverScene] WatchVideoOnPracticeModeOnTap ");

            // Game audio is paused for the length of the ad and resumed in the callback whatever
            // the result.
            AudioListener.pause = true;
            AdManager.Instance.PlayAd((status) =>
            {
                Debug.Log("[GameOverScene] VideoAdManager.Show Callback hasCompleted:" + status);

                AudioListener.pause = false;

                // Once no further ad is available, the big practice button is hidden so it cannot
                // be tapped again.
                if(!AdManager.Instance.IsAdAvailable)
                {
                    m_WatchVideoPracticeButton_Big.SetActive(false);
                }

                if (status)
                {
                    m_FetchingCoinsMessage.gameObject.SetActive(true);

                    // The reward arrives asynchronously as an element id and a quantity for a
                    // fixed reward action.
                    NinjumpAPI.RewardAction("v1d3o.watch3d", this.VerifyCallback<string, int>((gameElementId, quantity) =>
                    {
                        // The result is dropped if the current scene is no longer "WinningScreen"
                        // when it arrives, or if the id is empty or the quantity is zero.
                        if (June.SceneManager.CurrentScene != "WinningScreen" || string.IsNullOrEmpty(gameElementId) || quantity == 0)
                        {
                            return;
                        }

                        m_FetchingCoinsMessage.gameObject.SetActive(false);
                        m_WatchVideoReward.SetActive(true);

                        Debug.Log("[GameOverScene] received " + gameElementId + " : " + quantity);

                        // A card id shows the card texture; any id CardManager does not know is
                        // treated as coins.
                        CardInfo cardInfo = CardManager.GetCardById(gameElementId);
                        if (cardInfo != null)
                        {
                            m_WatchVideoRewardTexture.mainTexture = AssetManager.Instance.GetCardById(gameElementId);
                        }
                        else
                        {
                            m_WatchVideoRewardTexture.gameObject.SetActive(false);

                            m_WatchVideoRewardCoins.gameObject.SetActive(true);
                            m_WatchVideoRewardCoinsIcon.gameObject.SetActive(true);

                            m_WatchVideoRewardCoins.text = quantity.ToString();

                            // m_CoinsLabel must hold a plain integer, since Convert.ToInt32 throws
                            // on other text; a label of "40" with 25 coins rewarded becomes "65".
                            int currentCoins = Convert.ToInt32(m_CoinsLabel.text);
                            m_CoinsLabel.text = (currentCoins + quantity).ToString();

                            m_TotalCoins.text = PlayerProfile.Coins.ToString();
                        }
                    }));
                    GameEvents.LogEvent(
                        "Podium-VideoAdShown",
                        new Dictionary<string, string>()
                        {
                            { "SIZE", VIDEO_ADS_SIZE },
                            { "Pos", PlayerFinishedPosition.ToString() }
                        },
                        false);
                }
            });
        }
    }

    /// <summary>
    /// Closes the video reward panel.
    /// </summary>
    private void WatchVideoRewardButtonOnTap(GameObject go)
    {
        m_WatchVideoReward.SetActive(false);
    }

    /// <summary>
    /// Multiplayer twin of WatchVideoOnPracticeModeOnTap with the same reward handling, except that
    /// audio is not paused and both multiplayer video buttons are hidden when ads run out.
    /// </summary>
    private void WatchVideoButtonOnTap(GameObject go)
    {
        if (!CanProceedToGame()) { return; }

        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        GameEvents.LogEvent(
            "Podium-VideoAdBtnTap",
            new Dictionary<string, string>()
            {
                { "SIZE", VIDEO_ADS_SIZE },
                { "Pos", PlayerFinishedPosition.ToString() }
            },
            false);

        if (AdManager.Instance.IsAdAvailable)
        {
            Debug.Log("[GameOverScene] VideoAdButtonOnTap PlayerFinishedPosition: " + PlayerFinishedPosition);

            AdManager.Instance.PlayAd(((status) =>
            {
                Debug.Log("[GameOverScene] VideoAdManager.Show Callback hasCompleted:" + status);

                if (!AdManager.Instance.IsAdAvailable)
                {
                    m_WatchVideoButton_Big.SetActive(false);
                    m_WatchVideoButton_Small.SetActive(false);
                }

                if (status)
                {
                    m_FetchingCoinsMessage.gameObject.SetActive(true);

                    NinjumpAPI.RewardAction("v1d3o.watch3d", this.VerifyCallback<string, int>((gameElementId, quantity) =>
                        {
                            if (June.SceneManager.CurrentScene != "WinningScreen" || string.IsNullOrEmpty(gameElementId) || quantity == 0)
                            {
                                return;
                            }

                            m_FetchingCoinsMessage.gameObject.SetActive(false);
                            m_WatchVideoReward.SetActive(true);

                            Debug.Log("[GameOverScene] received " + gameElementId + " : " + quantity);

                            CardInfo cardInfo = CardManager.GetCardById(gameElementId);
                            if (cardInfo != null)
                            {
                                m_WatchVideoRewardTexture.mainTexture = AssetManager.Instance.GetCardById(gameElementId);
                            }
                            else
                            {
                                m_WatchVideoRewardTexture.gameObject.SetActive(false);

                                m_WatchVideoRewardCoins.gameObject.SetActive(true);
                                m_WatchVideoRewardCoinsIcon.gameObject.SetActive(true);

                                m_WatchVideoRewardCoins.text = quantity.ToString();

                                int currentCoins = Convert.ToInt32(m_CoinsLabel.text);
                                m_CoinsLabel.text = (currentCoins + quantity).ToString();

                                m_TotalCoins.text = PlayerProfile.Coins.ToString();
                            }
                        }));
                    GameEvents.LogEvent(
                        "Podium-VideoAdShown",
                        new Dictionary<string, string>()
                        {
                            { "SIZE", VIDEO_ADS_SIZE },
                            { "Pos", PlayerFinishedPosition.ToString() }
                        },
                        false);
                }
            }));
        }
    }

    /// <summary>
    /// Leaves the podium for the Leagues scene.
    /// </summary>
    private void ViewResultsButtonOnTap(GameObject go)
    {
        June.SceneManager.PopScenesTill("MainMenu");
        June.SceneManager.PushScene("Leagues", false);
    }

    /// <summary>
    /// Undoes the chat subscription made in AdEventListeners.
    /// </summary>
    void OnDestroy()
    {
        PhotonChatManager.OnPrivateMessageReceived -= HandleOnMessageRecevied;
    }

    private bool CanProceedToGame()
    {
        return true;
    }

    /// <summary>
    /// Adds up the quantities of race-end gifts whose game element has type "card": gifts of two
    /// cards, fifty coins and one card give 3, and ids with no game element are skipped.
    /// </summary>
    private int GetRewardCardCount()
    {
        int cardsCount = 0;

        if (GameManager.Instance.m_RaceEndGifts != null && GameManager.Instance.m_RaceEndGifts.Count > 0)
        {
            foreach (KeyValuePair<string, int> g in GameManager.Instance.m_RaceEndGifts)
            {
                GameElement ge = GameElementManager.GetGameElementById(g.Key);
                if (ge != null && ge.Type == "card")
                {
                    cardsCount += g.Value;
                }
            }
        }

        return cardsCount;
    }

    /// <summary>
    /// Counts unlocked ids containing "IGA" anywhere in the string: ["IGA-1", "X", "IGA-2"] gives
    /// 2. AfterFirstPlaceCardShown branches on a result of one or three.
    /// </summary>
    private int GetUnlockCardCount()
    {
        int cardsCount = 0;

        if (GameManager.Instance.m_RaceEndUnlockedItems != null && GameManager.Instance.m_RaceEndUnlockedItems.Count > 0)
        {
            foreach (string unlockedId in GameManager.Instance.m_RaceEndUnlockedItems)
            {
                if (unlockedId.Contains("IGA"))
                {
                    cardsCount++;
                }
            }
        }

        return cardsCount;
    }

    #region - Disconnected Popup Callback -

    /// <summary>
    /// Whatever button closes the disconnected popup, the player is sent home.
    /// </summary>
    void DisconnectedPopupCallback(bool status)
    {
        OnHomeClick(null);
    }

    #endregion

    #region about Tuant

    /// <summary>
    /// Receives other racers' taunts over private chat; only messages carrying the "GOTNT:" marker
    /// count, and the marker is stripped before the bubble shows the text.
    /// </summary>
    private void HandleOnMessageRecevied(string user, string message)
    {
        if (string.IsNullOrEmpty(user) || !message.Contains("GOTNT:"))
        {
            return;
        }

        // A sender who is not a remote racer in this chart gets index -1 and no bubble.
        int playerIndex = GetPlayerIndexByName(user);

        if(playerIndex > -1)
        {
            m_PlayerSpeechBubbles[playerIndex].ShowSpeechBubble(message.Replace("GOTNT:", string.Empty), null);
        }
    }

    /// <summary>
    /// Maps a username to a speech bubble index, matching case-insensitively and excluding the
    /// local player.
    /// </summary>
    int GetPlayerIndexByName(string username)
    {
        foreach (PodiumData podiumData in GameManager.Instance.m_TimeChart)
        {
            if(podiumData.m_PlayerInfo.m_sUserName.ToLower() == username.ToLower() && podiumData.m_PlayerInfo.m_sUserName.ToLower() != PlayerProfile.Username.ToLower())
            {
                // The bubble index is the finish position minus one: a racer who finished second
                // uses bubble 1.
                return podiumData.m_iFinishedPosition - 1;
            }
        }

        return -1;
    }

    /// <summary>
    /// Shows the local player's taunt in their own bubble, then sends it with the "GOTNT:" marker
    /// to every other named racer in the chart; an empty message is shown locally but not sent.
    /// </summary>
    void ShowSpeech(string message, GameObject tauntButton)
    {
        SetSpeechForPlayer(m_PlayerIndex, message, tauntButton);

        foreach (PodiumData podiumData in GameManager.Instance.m_TimeChart)
        {
            if(podiumData != null && podiumData.m_PlayerInfo != null && !string.IsNullOrEmpty(podiumData.m_PlayerInfo.m_sUserName) && !string.IsNullOrEmpty(message) && string.Compare(PlayerProfile.Username, podiumData.m_PlayerInfo.m_sUserName, true) != 0)
            {
                PhotonChatManager.SendMessage(podiumData.m_PlayerInfo.m_sUserName.ToLower(), string.Format("GOTNT:{0}", message));
            }
        }
    }

    void SetSpeechForPlayer(int playerIndex, string message, GameObject tauntButton)
    {
        m_PlayerSpeechBubbles[playerIndex].ShowSpeechBubble(message, tauntButton);
    }

    /* LOG EVENTS */

    void GreetingsTauntButtonsOnTap(GameObject go)
    {
        // Taunts are optional profile entries; with none set only the tap is logged.
        GameEvents.LogEvent("Podium-TauntGreet", new Dictionary<string, string>() { { "VIA", GameManager.Instance.m_RaceType } }, false);
        if (PlayerProfile.TauntGreet != null)
        {
            ShowSpeech(PlayerProfile.TauntGreet.Taunt, go);
        }
    }

    void SaveFaceTauntButtonsOnTap(GameObject go)
    {
        GameEvents.LogEvent("Podium-TauntBrag", new Dictionary<string, string>() { { "VIA", GameManager.Instance.m_RaceType } }, false);

        // A local racer in chart slot 0 uses the brag taunt, any other slot the save-face taunt.
        if (m_PlayerIndex == 0)
        {
            if (PlayerProfile.TauntBrag != null)
            {
                ShowSpeech(PlayerProfile.TauntBrag.Taunt, go);
            }
        }
        else if (PlayerProfile.TauntSaveFace != null)
        {
            ShowSpeech(PlayerProfile.TauntSaveFace.Taunt, go);
        }
    }

    void InsultTauntButtonsOnTap(GameObject go)
    {
        GameEvents.LogEvent("Podium-TauntInsult", new Dictionary<string, string>() { { "VIA", GameManager.Instance.m_RaceType } }, false);
        if (PlayerProfile.TauntInsult != null)
        {
            ShowSpeech(PlayerProfile.TauntInsult.Taunt, go);
        }
    }

    void FarewellTauntButtonsOnTap(GameObject go)
    {
        GameEvents.LogEvent("Podium-TauntFarewellt", new Dictionary<string, string>() { { "VIA", GameManager.Instance.m_RaceType } }, false);
        if (PlayerProfile.TauntFarewell != null)
        {
            ShowSpeech(PlayerProfile.TauntFarewell.Taunt, go);
        }
    }
    #endregion

    private void LoadMainMenu()
    {
        June.SceneManager.PopSceneTo("MainMenu", false);
    }

    /// <summary>
    /// Starts a practice race: multiplayer leftovers are cleared, the mode switched to single
    /// player and the level chosen by whether any race has been played, 8 for none and 9 otherwise.
    /// </summary>
    private void StartPracticeRace()
    {
        ClearMultiplayerElements();

        GameManager.Instance.m_GameMode                = GameMode.SinglePlayer;
        GameManager.Instance.ChangeGameState(GameState.GamePlay);

        if (PlayerProfile.RacesTotal == 0)
        {
            GameManager.Instance.ChangeLevel(8);
        }
        else
        {
            GameManager.Instance.ChangeLevel(9);
        }
    }

    /// <summary>
    /// First step of the three-card reward: shows the newly unlocked cards. It reads the first
    /// three ids containing "IGA", so the unlocked list must hold at least three, which the unlock
    /// count of 3 that leads here through ShowLevel3Message provides.
    /// </summary>
    void ShowBuyCards()
    {
        // Panels raised for the level message go back to their old depths before the popup
        // appears.
        ResetFrontPanels();

        m_BoostCards.SetActive(true);
        BuyCardsMenu1Shown = true;

        List<CardInfo> ci = new List<CardInfo>();
        foreach (string s in GameManager.Instance.m_RaceEndUnlockedItems)
        {
            if (s.Contains("IGA")) { ci.Add(CardManager.CardIdList[s]); }
        }

        m_BoostCard1.mainTexture = AssetManager.Instance.GetCardByName(ci[0].CardImage);
        m_BoostCard2.mainTexture = AssetManager.Instance.GetCardByName(ci[1].CardImage);
        m_BoostCard3.mainTexture = AssetManager.Instance.GetCardByName(ci[2].CardImage);

        m_BoostCardsContent.GetComponent<TweenScale>().PlayForward();
    }

    /// <summary>
    /// Moves from the unlocked-cards step to the buy-cards step, keeping BuyCardsMenu2Shown in step
    /// with the visible panel for the back button.
    /// </summary>
    void BoostCardsOkButtonOnTap(GameObject go)
    {
        BuyCardsMenu1Shown = false;
        BuyCardsMenu2Shown = true;

        m_BoostCards.SetActive(false);
        m_BuyCards.SetActive(true);
        m_BuyCardsContent.GetComponent<TweenScale>().PlayForward();
        m_BuyCardsStep1.SetActive(true);
        m_BuyCardsStep2.SetActive(false);
        m_BCSenseiMessage.text = ScriptLocalization.Get("Cards give you the extra edge\nyou need in races. Buy some.");
    }

    /// <summary>
    /// The button's own label marks the step: while it reads "buy free" in any case, a tap reveals
    /// the gifted cards and relabels it; any other label sends the player to a quick race.
    /// </summary>
    void BuyCardsOkButtonOnTap(GameObject go)
    {
        BuyCardsMenu2Shown = false;

        if (m_BuyCardsOkButton.GetComponentInChildren<UILabel>().text.ToLower() == "buy free")
        {
            m_BuyCardsStep1.SetActive(false);
            m_BuyCardsStep2.SetActive(true);
            m_BuyCardsOkButton.GetComponentInChildren<UILabel>().text = ScriptLocalization.Get("NEXT");


            List<string> list = GameManager.Instance.m_RaceEndUnlockedItems;
            List<KeyValuePair<string, int>> list2 = GameManager.Instance.m_RaceEndGifts;

            Debug.Log("Buy Cards: " + (list == null ? 0 : list.Count) + " unlocked " + (list2 == null ? 0 : list2.Count) + " rewarded" );

            // Gift entries are collected into card infos with a count per slot; each new key is
            // looked up in CardManager.CardIdList.
            int rewardCardCount = (list2 == null) ? 0 : list2.Count;

            List<CardInfo> rewardCI = new List<CardInfo>(); // card info list
            int[] rewardCardCount2 = new int[rewardCardCount];
            int p = 0;
            foreach (KeyValuePair<string, int> kvp in (list2 ?? new List<KeyValuePair<string, int>>()))
            {
                bool found = false;
                for (int i = 0; i < rewardCI.Count; i++)
                {
                    if (rewardCI[i].Name == kvp.Key) // duplicate card
                    {
                        rewardCardCount2[i]++;
                        found = true;
                    }
                }
                if (!found) // original card
                {
                    rewardCI.Add(CardManager.CardIdList[kvp.Key]);
                    rewardCardCount2[p] = kvp.Value;
                }
                p++;
            }

            // The display loop writes into three fixed slots, so rewardCI must hold at most three
            // entries.
            List<UITexture> cards = new List<UITexture>() { m_BCCard1, m_BCCard2, m_BCCard3 };
            List<UILabel> labels = new List<UILabel>() { m_BCCard1Count, m_BCCard2Count, m_BCCard3Count };

            int v = 0;
            foreach (CardInfo ci in rewardCI)
            {
                cards[v].mainTexture = AssetManager.Instance.GetCardByName(ci.CardImage);
                labels[v].text = string.Format(ScriptLocalization.Get("{0}"), rewardCardCount2[v]);
                v++;
            }
            m_BCSenseiMessage.text = ScriptLocalization.Get("You're now well equipped to\nchallenge any Ninja.");
        }
        else
        {
            June.SceneManager.VIA_SCENE = "PodiumCardTutorial";

            GoToQuickRace();
        }
    }

    /// <summary>
    /// Shows the single-card unlock popup, creating it from Resources on first use under the centre
    /// anchor and giving it a reference back to this scene.
    /// </summary>
    void ShowSingleCardUnlock()
    {
        CancelInvoke("ShowSingleCardUnlock");

        if (null == m_SingleCardUnlock)
        {
            GameObject singleCardUnlockPopupPrefab = ((GameObject)Resources.Load("Prefabs/SingleCardUnlockPrefab"));
            m_SingleCardUnlock = GameObject.Instantiate(singleCardUnlockPopupPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            m_SingleCardUnlock.transform.parent = m_CenterAnchor.transform;
            m_SingleCardUnlock.transform.localScale = Vector3.one;
            var smp = m_SingleCardUnlock.GetComponent<SingleCardUnlockScript>();
            smp.m_Target = this;
        }

        m_SingleCardUnlock.GetComponent<SingleCardUnlockScript>().Show();
    }
    /// <summary>
    /// Continues the result chain after the single-card popup: the league intro when a league was
    /// just unlocked, the league panel after 0.3 s when IsShowLeague is set, otherwise the menu
    /// buttons.
    /// </summary>
    public void OnSingleCardClose()
    {
        if (IsShowJoinLeague)
        {
            ShowJoinLeague();
        }
        else if (IsShowLeague)
        {
            Invoke("CallShowLeague", 0.3f);
        }
        else
        {
            ShowButtons();
        }
    }

    /// <summary>
    /// Starts a new quick race through the lobby after a session check; multiplayer leftovers are
    /// cleared first so the lobby starts without the old room.
    /// </summary>
    private void GoToQuickRace()
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        ClearMultiplayerElements();

        GameManager.Instance.m_RaceType = "q";

        GameManager.Instance.m_GameMode = GameMode.Multiplayer;

        June.SceneManager.PopScenesTill("MainMenu");
        June.SceneManager.PushScene("Lobby", false);
    }

    /// <summary>
    /// Creates the join-league popup once, parented to this scene; its OnLeagueCreated event drives
    /// the retry logic and the create-league attempt counter starts at zero.
    /// </summary>
    private void CreateJoinLeaguePopup()
    {
        if (null == m_JoinLeaguePopup)
        {
            GameObject joinLeaguePopupPrefab = ((GameObject)Resources.Load("Prefabs/JoinLeaguePopup"));
            GameObject goRewardDisplay = GameObject.Instantiate(joinLeaguePopupPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            goRewardDisplay.transform.parent = this.gameObject.transform;
            goRewardDisplay.transform.localScale = Vector3.one;
            m_JoinLeaguePopup = goRewardDisplay.GetComponent<JoinLeaguePopup>();
            m_JoinLeaguePopup.OnLeagueCreated += OnLeagueCreated;

            GameManager.Instance.CreateLeagueTries = 0;
            goRewardDisplay.GetComponent<UIPanel>().depth = 5;
        }
    }

    /// <summary>
    /// Opens the league intro popup and plays its scale tween; cancelling the pending Invoke keeps
    /// a direct call and a delayed one from both running.
    /// </summary>
    void ShowJoinLeague()
    {
        CancelInvoke("ShowJoinLeague");

        this.m_LeagueIntroPopup.SetActive(true);
        LeagueIntroPopupShown = true;

        TweenScale tweenscale = m_LeagueIntroPopup.GetComponentInChildren<TweenScale>();
        tweenscale.PlayForward();
    }

    /// <summary>
    /// Replaces the intro with the join-league popup, creating it if needed, and updates the popup
    /// flags for the back button.
    /// </summary>
    void LeagueIntroButtonOnTap(GameObject go)
    {
        this.m_LeagueIntroPopup.SetActive(false);

        if (null == m_JoinLeaguePopup)
        {
            CreateJoinLeaguePopup();
        }

        m_JoinLeaguePopup.ShowJoinLeaguePopup(null);
        JoinLeaguePopupShown = true;
        LeagueIntroPopupShown = false;
        GameEvents.LogEvent("JoinLeague-PopUp", false);
    }

    /// <summary>
    /// Result of a league creation attempt. A null league after two or more tries gives up with a
    /// popup that hides the join popup and shows the buttons; fewer tries offers a retry that
    /// reopens the join popup and presses join again.
    /// </summary>
    void OnLeagueCreated(League league)
    {
        if (league == null)
        {
            Debug.Log("[GameOverScene] League null");

            if (GameManager.Instance.CreateLeagueTries >= 2)
            {
                ShowNativePopup(
                    "info",
                    "League not found",
                    "We were unable to find league. Please try again later.",
                    "OK", null,
                    delegate(bool status)
                    {
                        if (null == m_JoinLeaguePopup)
                        {
                            CreateJoinLeaguePopup();
                        }
                        m_JoinLeaguePopup.HideJoinLeaguePopup();
                        ShowButtons();
                    });
            }
            else
            {
                ShowNativePopup(Messeges.info, Messeges.League_not_found, Messeges.League_was_not_found_trying_to_fetch_again, Messeges.OK, null,
                    delegate(bool status)
                    {
                        if (null == m_JoinLeaguePopup)
                        {
                            CreateJoinLeaguePopup();
                        }
                        m_JoinLeaguePopup.gameObject.SetActive(true);
                        m_JoinLeaguePopup.OnJoinButtonClicked(null);
                    });
            }

        }
        else
        {
            // A new league makes any earlier standings panel stale, so clearing the flag makes
            // CallToActionPrefabOnTap rebuild it through ShowLeague.
            m_IsLeaguePopupPopulated = false;
            ShowButtons();
        }
    }

    /// <summary>
    /// Replays automatically: keeps race type "f" and switches any other type to "q" before taking
    /// the play-again path.
    /// </summary>
    private void AutoReplayForBot()
    {
        CancelInvoke("AutoReplayForBot");

        if (GameManager.Instance.m_RaceType != "f")
        {
            GameManager.Instance.m_RaceType = "q";
        }

        OnPlayAgainClick(null);
    }

    /// <summary>
    /// Scales the podium from the background width: width times 0.36 divided by 393, so a 1092-wide
    /// background gives about 1.0 and 2184 about 2.0; when IsIPhoneX is set a fixed 1.3 is used.
    /// Only x and y change.
    /// </summary>
    private void AdjustPodiumScale()
    {
        if (!GameManager.IsIPhoneX)
        {
            float _width = m_BackgroundTexture.width * 0.36f;
            float _scale = _width / 393;

            Vector3 tempVector = m_BottomPodiumContainer.transform.localScale;
            tempVector.x = tempVector.y = _scale;
            m_BottomPodiumContainer.transform.localScale = tempVector;
        }
        else
        {
            Vector3 tempVector = m_BottomPodiumContainer.transform.localScale;
            tempVector.x = tempVector.y = 1.3f;
            m_BottomPodiumContainer.transform.localScale = tempVector;
        }
    }

    /// <summary>
    /// Only plays the taunt grid's position tween forward.
    /// </summary>
    private void AdjustTauntButtonsScale()
    {
        m_TauntsGrid.GetComponent<TweenPosition>().PlayForward();
    }

    /// <summary>
    /// Waits 0.5 s, pulses the coin counter, and counts the earned coins from zero while the total
    /// counts up from the pre-race balance: 500 coins with 40 earned runs the total from 460 to
    /// 500.
    /// </summary>
    IEnumerator UpdateCoins(int value)
    {
        yield return new WaitForSeconds(0.5f);
        m_Coins.SetActive(true);
        TweenScale scaleAnim = m_Coins.GetComponentInChildren<TweenScale>();
        // The finish callback reverses the scale tween after the forward play, giving one pulse;
        // the reverse finish leaves it alone.
        scaleAnim.AddOnFinished(delegate()
        {
            if (scaleAnim.direction == AnimationOrTween.Direction.Forward)
            {
                scaleAnim.PlayReverse();
            }
        });
        StartCoroutine(UpdateTextValueFrom(m_CoinsLabel, 0, GameManager.m_PlayerStats.m_iCoinsEarned));

        int startValue = PlayerProfile.Coins - GameManager.m_PlayerStats.m_iCoinsEarned;
        StartCoroutine(UpdateTextValueFrom(m_TotalCoins, startValue, PlayerProfile.Coins));
    }

    /// <summary>
    /// Same pulse and count-up as UpdateCoins for trophies, without a total label.
    /// </summary>
    IEnumerator UpdateTrophies(int value)
    {
        yield return new WaitForSeconds(0.5f);
        m_Trophies.SetActive(true);
        TweenScale scaleAnim = m_Trophies.GetComponentInChildren<TweenScale>();
        scaleAnim.AddOnFinished(delegate()
        {
            if (scaleAnim.direction == AnimationOrTween.Direction.Forward)
            {
                scaleAnim.PlayReverse();
            }
        });
        StartCoroutine(UpdateTextValueFrom(m_TrophiesLabel, 0, GameManager.m_PlayerStats.m_iTrophiesEarned));
    }

    /// <summary>
    /// Medal counterpart of UpdateTrophies, started only when the league is unlocked.
    /// </summary>
    IEnumerator UpdateMedals(int value)
    {
        yield return new WaitForSeconds(0.5f);
        m_Medals.SetActive(true);
        TweenScale scaleAnim = m_Medals.GetComponentInChildren<TweenScale>();
        scaleAnim.AddOnFinished(delegate()
        {
            if (scaleAnim.direction == AnimationOrTween.Direction.Forward)
            {
                scaleAnim.PlayReverse();
            }
        });
        StartCoroutine(UpdateTextValueFrom(m_MedalsLabel, 0, GameManager.m_PlayerStats.m_iMedalsEarned));
    }

    /// <summary>
    /// Counts a label from 1 up to value in steps of value/15, one step every 1/30 s, then writes
    /// the exact value and reverses the parent's scale tween: a value of 30 steps 1, 3, 5 … 29 and
    /// ends on 30.
    /// </summary>
    IEnumerator UpdateTextValue(GameObject parent, UILabel label, int value)
    {
        float seconds = 0.5f;
        float FPS = 30f;
        float increement = (float)value / (FPS * seconds);
        float delay = seconds / (FPS * seconds);
        for (float i = 1; i <= value; i += increement)
        {
            yield return new WaitForSeconds(delay);
            int toPrint = Convert.ToInt32(i);
            label.text = toPrint.ToString();
        }
        label.text = value.ToString();
        parent.GetComponent<TweenScale>().PlayReverse();
    }

    /// <summary>
    /// Counts a label from startValue to endValue in about 15 steps 1/30 s apart, printing rounded
    /// whole numbers, then writes the end value. When endValue is not above startValue the step is
    /// zero or negative and the label jumps straight to the end, so 0 earned shows "0" at once.
    /// </summary>
    IEnumerator UpdateTextValueFrom(UILabel label, float startValue, float endValue)
    {
        float seconds = 0.5f;
        float FPS = 30f;
        float increement = (endValue - startValue) / (FPS * seconds);
        float delay = seconds / (FPS * seconds);
        if (increement > 0f)
        {
            for (float i = startValue; i <= endValue; i += increement)
            {
                yield return new WaitForSeconds(delay);
                int toPrint = Convert.ToInt32(i);
                label.text = toPrint.ToString();
            }
        }
        // The end value keeps up to two decimals, so a finish time of 12.5 shows "12.5" and a
        // count of 500 shows "500".
        label.text = string.Format("{0:0.##}", endValue);
    }

    /// <summary>
    /// Decides which league screen, if any, follows the rewards. Locked leagues fall back to
    /// ShowButtons; the first league race shows a sensei note about medals and defers ShowLeague to
    /// the note's end action.
    /// </summary>
    private void CallShowLeague()
    {
        CancelInvoke("CallShowLeague");

        if (!PlayerProfile.IsLeagueUnlocked)
        {
            Debug.LogError("[GameOverScene] Calling show league where league is still not unlocked");
            ShowButtons();
            return;
        }

        // The tutorial flag is saved before anything is shown, so this note appears once.
        if (!PlayerProfile.LeagueFirstRaceTutorialShown)
        {
            PlayerProfile.LeagueFirstRaceTutorialShown = true;
            m_SenseiTutorial.SetActive(true);

            string message = "When you're in a league you also\nwin medals.";
            m_SenseiTutorialMessage.text = message.Replace("<ninja>", string.IsNullOrEmpty(PlayerProfile.PlayerName) ? PlayerProfile.Username : PlayerProfile.PlayerName);

            BringPanelFront(m_Medals, true);

            // Blocking the popup here stops the normal branch from opening the standings while the
            // sensei note is up.
            m_CanLeaguePopupBeShown = false;
            ShowFirstTimeLeagueMessage = true;

            SenseiTutorialEndAction = ShowLeague;
        }
        else if (m_CanLeaguePopupBeShown)
        {
            // An expired league opens the expired popup instead of the standings.
            if (NinjumpAPI.League.HasExpired)
            {
                CreateJoinLeaguePopup();
                m_JoinLeaguePopup.ShowLeagueExpired(NinjumpAPI.League);
            }
            else
            {
                ShowLeague();
            }
        }
        else if (!m_ShowButtonsCalled)
        {
            ShowButtons();
        }
    }

    /// <summary>
    /// Recomputes the owner's old and new rank from this race's chart and fills the league panel;
    /// with no league object the menu buttons are shown instead.
    /// </summary>
    void ShowLeague()
    {
        ResetFrontPanels();

        if (m_SenseiTutorial.activeInHierarchy)
        {
            m_SenseiTutorial.SetActive(false);
        }

        // On the first league race the medals panel was raised to depth 10 for the sensei note; it
        // drops to depth 4 as the standings open.
        if (ShowFirstTimeLeagueMessage)
        {
            UIPanel moveParentpanel = m_Medals.GetComponent<UIPanel>();
            moveParentpanel.depth = 4;
        }

        Debug.Log("Show League:  League object is null: " + (null == NinjumpAPI.League));

        if (NinjumpAPI.League != null)
        {
            League league = NinjumpAPI.League;
            Rank = league.OwnerRank;

            IList<string> playerNames = Util.Select(GameManager.Instance.m_TimeChart, (pd) => pd.m_PlayerInfo.m_sUserName);
            // The chart's usernames let the league add this race's medals and return the owner's
            // new 1-based rank.
            NewRank = league.UpdatedMedalsAndGetRank(playerNames);

            PopulateLeague(league);
        }
        else
        {
            ShowButtons();
        }
    }

    /// <summary>
    /// Opens the league standings from the call-to-action widget for players at level 4 or more
    /// with the league unlocked; an existing panel is reshown, otherwise it is built.
    /// </summary>
    private void CallToActionPrefabOnTap(GameObject go)
    {
        if (NinjumpAPI.League == null || PlayerProfile.Level < 4 || (!PlayerProfile.IsLeagueUnlocked))
        {
            return;
        }

        GameEvents.LogEvent("Podium-LeagueMore", new Dictionary<string, string>() { { "Pos", PlayerFinishedPosition.ToString() } }, false);

        if (m_IsLeaguePopupPopulated)
        {
            m_LeagueRank.SetActive(true);
        }
        else if (NinjumpAPI.League != null)
        {
            ShowLeague();
        }
    }

    /// <summary>
    /// Builds the standings panel, moving the owner from position Rank to NewRank: players [A, B,
    /// Owner, D] with Rank 3 and NewRank 1 become [Owner, A, B, D]. Both ranks are 1-based and must
    /// lie within the player list.
    /// </summary>
    void PopulateLeague(League league)
    {
        if (league == null)
            return;

        LeaguePopupShown = true;
        m_LeagueRank.SetActive(true);
        m_LeagueIcon.spriteName = league.Type.ToLower();
        m_LeagueTitle.text = string.Format(ScriptLocalization.Get("{0} LEAGUE"), league.Type.ToUpper());

        LeaguePlayer ownerPlayer = league.Players[Rank - 1];
        List<LeaguePlayer> tempPlayers = new List<LeaguePlayer>(league.Players);
        tempPlayers.RemoveAt(Rank - 1);
        tempPlayers.Insert(NewRank - 1, ownerPlayer);

        for (int i = 0; i < tempPlayers.Count; i++)
        {
            // Each row is filled from the reordered list. PopulatePlayer then
            // sets Rank again from the row that holds the owner.
            LeaguePlayer player = tempPlayers[i];
            GameObject newWinningLeagueItem = GameObject.Instantiate(m_WinningLeagueItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            newWinningLeagueItem.transform.parent = m_PlayersGrid.transform;
            newWinningLeagueItem.transform.localPosition = Vector3.zero;
            newWinningLeagueItem.transform.localScale = Vector3.one;
            PopulatePlayer(player, newWinningLeagueItem, i + 1);

            if (null != m_PlayersList)
            {
                m_PlayersList.Add(newWinningLeagueItem);
            }

            m_PlayersGrid.GetComponent<UIGrid>().Reposition();
        }
        AlignPlayersDragpanel();

        // The timer is shown by default and swapped for the ended text if the league has expired.
        m_TimerControl.SetActive(true);
        m_LeagueEndedText.SetActive(false);

        if (league.HasExpired)
        {
            m_TimerControl.SetActive(false);
            m_LeagueEndedText.SetActive(true);
        }
        else
        {
            UpdateTime = true;

            // Only one sensei message is shown, in this priority: first league race, a rank gain,
            // the first-race message flag, the first league visit recorded on GameManager, then
            // under 30 minutes left with at least one minute on the clock.
            if (ShowFirstTimeLeagueMessage)
            {
                m_LeagueSensei.SetActive(true);
                m_LeagueSenseiMessage.text = ScriptLocalization.Get("Your rank in a league is\ndetermined by your medals.");
            }
            else if (NewRank < Rank)
            {
                m_LeagueSensei.SetActive(true);
                m_LeagueSenseiMessage.text = ScriptLocalization.Get("Well done!! You just moved\nup the ranks.");
            }
            else if (PlayerProfile.ShowLeagueFirstRaceMessage)
            {
                PlayerProfile.ShowLeagueFirstRaceMessage = false; // reset
                m_LeagueSensei.SetActive(true);
                m_LeagueSenseiMessage.text = ScriptLocalization.Get("This is your current standing\nin your new League.");
            }
            else if (!GameManager.Instance.PodiumLeagueVisited)
            {
                GameManager.Instance.PodiumLeagueVisited = true;
                m_LeagueSensei.SetActive(true);
                m_LeagueSenseiMessage.text = ScriptLocalization.Get("Keep coming back to retain\nyour League ranking.");
            }
            else if (league.TimeRemaining.TotalMinutes < 30)
            {
                if (league.TimeRemaining.Minutes > 0)
                {
                    m_LeagueSensei.SetActive(true);
                    m_LeagueSenseiMessage.text = ScriptLocalization.Get("This league ends soon. Only\nthe top 3 make it to the next.");
                }
            }
        }

        m_IsLeaguePopupPopulated = true;
    }

    public void PopulatePlayer(LeaguePlayer player, GameObject go, int index)
    {
        if (player.IsOwner)
        {
            Rank = index;
        }
        go.GetComponent<WinningLeagueItemPrefab>().Populate(player, index);
    }

    /// <summary>
    /// Scrolls the standings toward the owner, treating ranks 1 to 3 as rank 3: Rank 5 gives y =
    /// 400 and a clip centre of -390, Rank 2 gives y = 240 and -230. The clip centre is set
    /// opposite to the offset, less 10, so the visible window stays where it was.
    /// </summary>
    private void AlignPlayersDragpanel()
    {
        int delta = Rank <= 3 ? 3 : Rank;
        Vector3 v3 = m_PlayersScrollView.gameObject.transform.localPosition;
        v3 = new Vector3(v3.x, delta * 80f, v3.z);
        m_PlayersScrollView.gameObject.transform.localPosition = v3;
        Vector4 range = m_PlayersPanel.clipRange;
        range.y = (v3.y - 10) * -1;
        m_PlayersPanel.clipRange = range;
    }

    /// <summary>
    /// Scrolls the standings by a relative amount after a delay.
    /// </summary>
    private IEnumerator ApplyScroll(Vector3 amount, float delay)
    {
        yield return new WaitForSeconds(delay);
        m_PlayersScrollView.MoveRelative(amount);
    }

    /// <summary>
    /// Returns the first standings row whose player is the owner, or null when no row is.
    /// </summary>
    private GameObject GetOwnerObject()
    {
        for (int i = 0; i < m_PlayersList.Count; i++)
        {
            if (m_PlayersList[i].GetComponent<WinningLeagueItemPrefab>().m_LeaguePlayer.IsOwner)
            {
                return m_PlayersList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Closing the standings: when the countdown is not running the league is treated as over, so
    /// the player leaves multiplayer and sees the expired-league popup; otherwise the panel closes
    /// and the menu buttons appear if not yet shown.
    /// </summary>
    private void LeagueCloseButtonOnTap(GameObject go)
    {
        LeaguePopupShown = false;

        if (!UpdateTime)
        {
            ClearMultiplayerElements();
            GameManager.Instance.ChangeGameState(GameState.Menu);

            if (null == m_JoinLeaguePopup)
            {
                CreateJoinLeaguePopup();
            }
            m_LeagueRank.SetActive(false);
            m_JoinLeaguePopup.ShowLeagueExpired(NinjumpAPI.League);
        }
        else
        {
            m_LeagueRank.SetActive(false);

            if (!m_ShowButtonsCalled)
            {
                ShowButtons();
            }
        }
    }

    private void OnRateUsClick(GameObject go)
    {
        RateMeManager.ShowRateUs();
    }

    /// <summary>
    /// Leaves the podium for the main menu after dropping the room, network manager and invite.
    /// </summary>
    private void OnHomeClick(GameObject go)
    {
        ClearMultiplayerElements();

        GameEvents.LogEvent("Podium-Home", new Dictionary<string, string>() { { "Pos", PlayerFinishedPosition.ToString() } }, false);

        GameManager.Instance.ChangeGameState(GameState.Menu);
        June.SceneManager.PopSceneTo("MainMenu", true);
    }

    /// <summary>
    /// Tears down multiplayer state before leaving the podium: the NetManager object is destroyed,
    /// any pending game invite removed from the scene attributes, and the room left.
    /// </summary>
    private void ClearMultiplayerElements()
    {
        GameObject networkManager = GameObject.Find("NetManager");
        if (networkManager != null)
        {
            Destroy(networkManager);
        }

        if (June.SceneManager.SceneAttributes.ContainsKey("GameInvite"))
        {
            June.SceneManager.SceneAttributes.Remove("GameInvite");
        }

        JuneNetworkingManager.LeaveRoom(null);
    }

    /// <summary>
    /// Opens the store after a session check and multiplayer cleanup.
    /// </summary>
    private void OnShopClick(GameObject go)
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        ClearMultiplayerElements();

        GameEvents.LogEvent("Podium-Shop", "Pos", PlayerFinishedPosition.ToString(), false);
        GameManager.Instance.ChangeGameState(GameState.Menu);
        June.SceneManager.PopScenesTill("MainMenu");
        June.SceneManager.PushScene("Store", true);
    }

    /// <summary>
    /// Handles the replay button. The tutorial race and a first practice race go to the main menu;
    /// later practice races also return there through ProceedToNext; multiplayer replays through
    /// NetManager or, without one, cleans up and goes to the menu.
    /// </summary>
    private void OnPlayAgainClick(GameObject go)
    {
        if (!m_IsTutorialComplete)
        {
            // The finish time is logged with two decimals, e.g. 23.456 as "23.46".
            GameEvents.LogEvent("Tutorial-RaceOnlineTap",
                new Dictionary<string, string> { { "Pos", PlayerFinishedPosition.ToString() }, { "Time", PlayerFinishedTime.ToString("0.00") } }, false);
            LoadMainMenu();
            return;
        }

        GameEvents.LogEvent("Podium-RaceAgain", "Pos", PlayerFinishedPosition.ToString(), false);
        if (GameManager.Instance.m_GameMode == GameMode.SinglePlayer)
        {
            if (PlayerProfile.RacesTotal <= 1)
            {
                June.SceneManager.PopSceneTo("MainMenu", true);
            }
            else
            {
                ProceedToNext();
            }
        }
        else if (null == NetManager.instance)
        { 
            Debug.Log("NetManager Instance is null");
            ClearMultiplayerElements();

            GameManager.Instance.ChangeGameState(GameState.Menu);
            LoadMainMenu();
        }
        else
        {
	        NetManager.instance.Replay();
        }
    }

    /// <summary>
    /// Acts only for race type "p": clears the lobby players and returns to the main menu.
    /// </summary>
    private void OnNextClick(GameObject go)
    {
        if (FindObjectOfType(typeof(GameManager)) != null)
        {
            Debug.Log("[GameOverScene] OnNextClick ");

            if (GameManager.Instance.m_RaceType == "p")
            {
                GameManager.Instance.m_LobbyPlayers.Clear();

                GameManager.Instance.ChangeGameState(GameState.Menu);
                June.SceneManager.PopSceneTo("MainMenu", true);
            }
        }
    }

    /// <summary>
    /// Cancels any pending Invoke of itself, then returns to the main menu.
    /// </summary>
    private void ProceedToNext()
    {
        CancelInvoke("ProceedToNext");
        June.SceneManager.PopSceneTo("MainMenu", true);
    }

    /// <summary>
    /// Poses a podium character: assigns the front skeleton data for its atlas, rebuilds the
    /// skeleton, tints it with the racer's colour code or the character's default, and loops the
    /// Front animation on track 0 for every position.
    /// </summary>
    public void SetAnimationPrefix(GameObject playerGameObject, int pos, string characterAtlas, string characterColor)
    {
        playerGameObject.SetActive(true);
        SkeletonDataAsset sda = AssetManager.Instance.GetSkeletonDataForFrontCharacter(characterAtlas);

        var skeletonAnimation = playerGameObject.GetComponent<SkeletonAnimation>();
        skeletonAnimation.skeletonDataAsset = sda;
        // Reset reinitialises the skeleton from the newly assigned data asset before it is tinted
        // and animated.
        skeletonAnimation.Reset();

        var characterInfo = CharacterManager.GetCharacterByAtlas(characterAtlas);
        if (!string.IsNullOrEmpty(characterColor))
        {
            characterInfo.SetCharacterColor(skeletonAnimation.skeleton, Util.GetColorByCode(characterColor));
        }
        else
        {
            characterInfo.SetCharacterColor(skeletonAnimation.skeleton, Util.GetColorByCode(characterInfo.DefaultCharacterColorValue));
        }

        if(pos > 0 && pos < 4)
        {
            skeletonAnimation.state.SetAnimation(0, "Front", true);
        }
        else
        {
            skeletonAnimation.state.SetAnimation(0, "Front", true);
        }
    }
    
    /// <summary>
    /// Photon calls this when the master client changes; if the local player becomes master, the
    /// replay button is shown to them.
    /// </summary>
    void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (newMasterClient == PhotonNetwork.player)
        { // you are the new master 
            m_MultiplayerReplayButton.SetActive(true);
        }
    }

    void GetMoreCoinsOnTap(bool response)
    {
        if (response)
        {
            OnShopClick(null);
        }
    }

    /// <summary>
    /// Shows the session-invalid popup and flags it so the back button closes it.
    /// </summary>
    private void ShowNoConnectionPopup()
    {
        m_Popup.Show(Messeges.GENERIC_NETWORK_ERROR_HEADER, "DisconnectedIcon", Messeges.SESSION_INVALID, Messeges.OK, string.Empty, SessionInValidPopupCallback);
        NoConnectionPopupShown = true;
    }

    void SessionInValidPopupCallback(bool status)
    {
    }

    #region - Inapp Purchase -

    /// <summary>
    /// Buys Store.PileOfCoins with jade through the in-game purchase path.
    /// </summary>
    private void BuyCoinsFirstPack()
    {
        PurchaseItem(Store.PileOfCoins, "jade", false, PurchaseCoinsPackSuccessfull);
    }

    /// <summary>
    /// Refreshes the coin and jade totals after a successful purchase; a failed one changes
    /// nothing.
    /// </summary>
    private void PurchaseCoinsPackSuccessfull(bool status, string[] coinIds, string id)
    {
        Debug.Log("PurchaseCoinsPackSuccessfull: " + status);
        if(!status)
        {
            return;
        }

        AppEvents.LogEvent("CoinPurchase", id);

        Debug.Log("PurchaseCoinsPackSuccessfull: " + PlayerProfile.Coins);

        m_TotalCoins.text = PlayerProfile.Coins.ToString();
        m_TotalJades.text = PlayerProfile.Jades.ToString();
    }

    /// <summary>
    /// Store purchase path. With a store item the platform purchase runs first and its receipt goes
    /// to the server with the item's default price in usd; a cancel, a failure or an empty receipt
    /// stops with a failure popup.
    /// </summary>
    private void PurchaseItem(StoreItem inAppItem, List<Tuple<string, string, bool>> inGameElements, Action<bool, string[], string> callback)
    {
        if (inAppItem != null)
        {
            ShowPurchaseLoading();
            // m_IsDoingInAppPurchase stays set from here until the platform purchase calls back.
            GameManager.Instance.m_IsDoingInAppPurchase = true;
            PurchaseManager.Instance.PurchaseProduct(inAppItem.ProductId, inAppItem.Id, delegate(PurchaseStatus purchaseStatus, string receipt)
            {
                Debug.Log("[StoreScene] PurchaseItem: " + purchaseStatus);
                GameManager.Instance.m_IsDoingInAppPurchase = false;

                if (purchaseStatus == PurchaseStatus.Cancelled || purchaseStatus == PurchaseStatus.Failure || string.IsNullOrEmpty(receipt))
                {
                    HidePurchaseLoading();
                    ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
                    return;
                }

                MakePurchaseFromServer(inAppItem.Id, inAppItem.ProductId, "usd", (float)inAppItem._DefaultPrice, receipt, true, inGameElements, callback);
            });
        }
        else
        {
            // Without a store item only the in-game elements are sent, with null ids, zero cost
            // and a fixed receipt string.
            string inAppId = inAppItem == null ? null : inAppItem.Id;
            string inAppProductId = inAppItem == null ? null : inAppItem.ProductId;

            string inAppCurrency = "usd";
            float inAppCost = inAppItem == null ? 0 : (float)inAppItem._DefaultPrice;
            string inAppReceipt = "<SKIP_INAPP_VERIFICATION_TOKEN>";
            MakePurchaseFromServer(inAppId, inAppProductId, inAppCurrency, inAppCost, inAppReceipt, true, inGameElements, callback);
        }
    }

    /// <summary>
    /// In-game purchase of one element with a named currency. If a jade-for-coins conversion item
    /// comes back, the player is asked to trade first; otherwise the purchase goes straight to the
    /// server. A missing currency or a price not offered in that currency reports "Unknown Id"
    /// through the callback.
    /// </summary>
    private void PurchaseItem(string itemId, string currency, bool isOffer, Action<bool, string[], string> callback)
    {
        GameElement gameElement = GameElementManager.GetGameElementById(itemId);
        Debug.Log("Purchasing Item Id: " + gameElement.Id + " using " + currency);
        if (!string.IsNullOrEmpty(currency))
        {
            GameElementCurrency cost = gameElement.Currency.GetCurrencyByCurrencyType(currency);

            if (null != cost)
            {
                List<Tuple<string, string, bool>> inGameElementsToPurchase = new List<Tuple<string, string, bool>>();
                inGameElementsToPurchase.Add(new Tuple<string, string, bool>(itemId, currency, isOffer));

                int coinBalance = PlayerProfile.Coins;
                // Both conversion lookups take the current coin balance; the jade-trade item
                // drives the trade popup and the in-app item decides whether the jade store is
                // offered after the trade is accepted.
                StoreItem inAppItem = CurrencyConvertor.GetCoinConversionUsingInAppItem(coinBalance);
                string coinItemId = CurrencyConvertor.GetCoinConversionUsingJade(coinBalance);

                Debug.Log("coinItemId: " + coinItemId + " inAppItem " + inAppItem);

                if (!string.IsNullOrEmpty(coinItemId))
                {
                    StoreItem cii = Store.GetStoreItemById(coinItemId);

                    string message = string.Format(Messeges.TRADE_JADE_FOR_COINS, cii.Quantity);
                    GameEvents.LogEvent("Insufficient-CoinsPopup-Shown", new Dictionary<string, string>() { { "Type", gameElement.Id }, { "Cost", string.Format("{0}Jade", cii._DefaultPrice.ToString()) } }, false);
                    m_CoinsTradePopup.Show(Messeges.NOT_ENOUGH_COINS, message, cii._DefaultPrice, delegate(bool status)
                    {
                        if (status)
                        {
                            // After the trade is accepted, with no in-app item the element is
                            // bought at once; otherwise the jade store is offered, which stops
                            // with an alert when Etcetera.CheckIfAccountPresent fails.
                            if (inAppItem == null)
                            {
                                PurchaseItem(inGameElementsToPurchase, callback);
                            }
                            else
                            {
                                message = "Do you want to get more from the store?";
                                GameEvents.LogEvent("Insufficient-JadePopup-Shown", new Dictionary<string, string>() { { "Type", gameElement.Id }, { "Cost", string.Format("{0}Jade", inAppItem.Quantity.ToString()) } }, false);

                                if (!Etcetera.CheckIfAccountPresent())
                                {
                                    HidePurchaseLoading();
                                    Etcetera.ShowAlert(Messeges.NOT_SIGNED_IN, Messeges.PLEASE_LOGIN_TO_GOOGLE_ACCOUNT_TO_PURCHASE, Messeges.Ok);
                                    return;
                                }

                                ShowNativePopup("Jade", Messeges.NOT_ENOUGH_JADE, message,
                                  Messeges.YES, Messeges.NO, delegate(bool nativePopupStatus)
                                  {
                                      if (nativePopupStatus)
                                      {
                                          GameEvents.LogEvent("Insufficient-JadePopup-Ok-Tapped", new Dictionary<string, string>() { { "Type", gameElement.Id }, { "Cost", string.Format("{0}Jade", inAppItem.Quantity.ToString()) } }, false);
                                          GameManager.StoreType = "Jade";
                                          // Accepting sets StoreType to "Jade" and opens the store
                                          // through the shop path.
                                          GetMoreCoinsOnTap(true);
                                      }
                                      else
                                      {
                                          GameEvents.LogEvent("Insufficient-JadePopup-Cancel-Tapped", new Dictionary<string, string>() { { "Type", gameElement.Id }, { "Cost", string.Format("{0}Jade", inAppItem.Quantity.ToString()) } }, false);
                                          HidePurchaseLoading();
                                      }
                                  });
                            }
                        }
                        else
                        {
                            HidePurchaseLoading();
                        }
                    });
                }
                else
                {
                    PurchaseItem(inGameElementsToPurchase, callback);
                }
            }
            else
            {
                callback(false, null, "Unknown Id");
            }
        }
        else
        {
            callback(false, null, "Unknown Id");
        }
    }

    /// <summary>
    /// Sends only in-game elements to the server, with no store item, zero cost and isOffer false.
    /// </summary>
    private void PurchaseItem(List<Tuple<string, string, bool>> inGameElements, Action<bool, string[], string> callback)
    {
        string inAppCurrency = "usd";
        float inAppCost = 0;
        string inAppReceipt = "<SKIP_INAPP_VERIFICATION_TOKEN>";

        MakePurchaseFromServer(null, null, inAppCurrency, inAppCost, inAppReceipt, false, inGameElements, callback);
    }

    /// <summary>
    /// Posts a purchase to the game server and reports through callback with three outcomes:
    /// success passes the card ids and "Success", failure passes the server's message, and a
    /// partial purchase reports false with "Partial Purchase". The loading overlay is hidden in
    /// each case and callback may be null.
    /// </summary>
    private void MakePurchaseFromServer(string inAppGameElementId, string inAppProductId, string inAppCurrency, float inAppCost,
                                        string inAppReceipt, bool inAppIsOffer, List<Tuple<string, string, bool>> inGameElements,
                                        Action<bool, string[], string> callback)
    {
        ShowPurchaseLoading();

        NinjumpAPI.Purchase(inAppGameElementId, inAppProductId, inAppCurrency, inAppCost,
            inAppReceipt, inAppIsOffer, inGameElements,
            delegate(string[] ids, string[] cardIds)
            {
                HidePurchaseLoading();

                if (callback != null)
                {
                    callback(true, cardIds, "Success");
                }

                // Success is logged with the element's type and the current scene only for store
                // purchases whose element is known.
                if (!string.IsNullOrEmpty(inAppGameElementId))
                {
                    GameElement gameElement = GameElementManager.GetGameElementById(inAppGameElementId);
                    if (gameElement != null)
                    {
                        GameEvents.LogEvent("PurchasesMadeSuccess",
                            new Dictionary<string, string>()
                            {
                              {
                                "GE",
                                gameElement.Id
                              },
                              {
                                "Type",
                                gameElement.Type
                              },
                              {
                                "VIA",
                                June.SceneManager.CurrentScene
                              }
                            },
                        false);
                    }
                }
            },
            delegate(string errorMessage)
            {
                HidePurchaseLoading();

                if (callback != null)
                {
                    callback(false, null, errorMessage);
                }
            },
            delegate(string[] ids)
            {
                HidePurchaseLoading();

                if (callback != null)
                {
                    callback(false, null, "Partial Purchase");
                }
            });
    }

    /// <summary>
    /// Shows the purchase overlay with a localized message, defaulting to the verifying-purchase
    /// text when none is given.
    /// </summary>
    private void ShowPurchaseLoading(string message = null)
    {
        if(string.IsNullOrEmpty(message))
        {
            message = Messeges.VERIFYING_PURCHASE_MESSAGE;
        }

        PurchaseLoadingLabel.text = ScriptLocalization.Get(message);
        PurchaseLoading.SetActive(true);
    }

    private void HidePurchaseLoading()
    {
        PurchaseLoading.SetActive(false);
    }

    /// <summary>
    /// Forwards to GameManager's native popup; a null callback is passed straight through.
    /// </summary>
    private void ShowNativePopup(string icon, string title, string message, string positiveButtonText, string negativeButtonText, Action<bool> callback)
    {
        GameManager.Instance.ShowNativePopup(icon, title, message, positiveButtonText, negativeButtonText, callback);
    }

    #endregion

    /// <summary>
    /// Fills the four result rows from the chart and schedules each row's reveal by finish
    /// position. m_PlayerResultItems must have four entries; rows without a chart entry are hidden.
    /// </summary>
    private void ShowProfilesAndCardsUsed()
    {
        CancelInvoke("ShowProfilesAndCardsUsed");

        var podiumDataList = GameManager.Instance.m_TimeChart;

        float delay = 0.0f;
        // Player Profile Pictures
        for (int i = 0; i < 4; i++)
        {
            PlayerResultItem resultItem = m_PlayerResultItems[i];
            if (i < podiumDataList.Count)
            {
                if (i >= m_PlayersAnimatedSprite.Length)
                {
                    continue;
                }

                PodiumData pd = podiumDataList[i];
                // Racers without a display name show their character atlas name instead.
                resultItem.m_PlayerName.text = string.IsNullOrEmpty(pd.m_PlayerInfo.m_sPlayerName) ? pd.m_PlayerInfo.m_sCharacterAtlas : pd.m_PlayerInfo.m_sPlayerName;
                resultItem.m_Username = pd.m_PlayerInfo.m_sUserName;
                resultItem.ShowFacebookPicture(pd.m_PlayerInfo.m_AvatarURL, pd.m_sPlayerTag == "Player");

                // Multiplayer rows show the icons of up to three power cards used in the race at
                // 30% size; each slot is cleared first so a power of NONE leaves it blank.
                // Practice rows hide the card slots.
                if (GameManager.Instance.m_GameMode == GameMode.Multiplayer)
                {
                    CardInfo cardInfo = null;

                    resultItem.m_CardUsed_01.spriteName = string.Empty;
                    resultItem.m_CardUsed_02.spriteName = string.Empty;
                    resultItem.m_CardUsed_03.spriteName = string.Empty;

                    if (pd.m_SpecialPower_01 != SpecialPowerEnum.NONE)
                    {
                        cardInfo = CardManager.GetCardByPowerType(pd.m_SpecialPower_01);
                        SetSpriteWithScale(resultItem.m_CardUsed_01, cardInfo.Icon, 0.3f);
                    }

                    if (pd.m_SpecialPower_02 != SpecialPowerEnum.NONE)
                    {
                        cardInfo = CardManager.GetCardByPowerType(pd.m_SpecialPower_02);
                        SetSpriteWithScale(resultItem.m_CardUsed_02, cardInfo.Icon, 0.3f);
                    }

                    if (pd.m_SpecialPower_03 != SpecialPowerEnum.NONE)
                    {
                        cardInfo = CardManager.GetCardByPowerType(pd.m_SpecialPower_03);
                        SetSpriteWithScale(resultItem.m_CardUsed_03, cardInfo.Icon, 0.3f);
                    }
                }
                else
                {
                    resultItem.m_CardUsed_01.transform.parent.gameObject.SetActive(false);
                    resultItem.m_CardUsed_02.transform.parent.gameObject.SetActive(false);
                    resultItem.m_CardUsed_03.transform.parent.gameObject.SetActive(false);
                }

                // Rows appear 0.3 s apart by finish position: first place at once, third place
                // after 0.6 s.
                delay = (pd.m_iFinishedPosition - 1) * 0.3f;
                StartCoroutine(ShowPlayerProfile(resultItem, i + 1, delay, pd.m_fFinishedTime));
            }
            else
            {
                resultItem.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Reveals one result row after its delay and counts its finish time up from zero. The row for
    /// the last chart slot starts the results panel.
    /// </summary>
    private IEnumerator ShowPlayerProfile(PlayerResultItem resultItem, int rank, float delay, float finishTime)
    {
        yield return new WaitForSeconds(delay);
        resultItem.gameObject.SetActive(true);

        StartCoroutine(UpdateTextValueFrom(resultItem.m_PlayerTime, 0, finishTime));

        if (rank == GameManager.Instance.m_TimeChart.Count)
        {
            // After the tutorial the results panel slides in first and ShowResultsPanel follows
            // 0.3 s after the slide; the tutorial race goes straight on.
            if (m_IsTutorialComplete)
            {
                m_ResultPanelTween.AddOnFinished(delegate
                {
                    Invoke("ShowResultsPanel", 0.3f);
                });
                m_ResultPanelTween.PlayForward();
            }
            else
            {
                ShowResultsPanel();
            }
        }
    }

    /// <summary>
    /// Starts the reward stage. Multiplayer after the tutorial waits for the server's race-end
    /// results behind a waiting popover unless they are already in; practice races show offers and
    /// the menu buttons 0.6 s later; the tutorial race ends with the next-race button.
    /// </summary>
    private void ShowResultsPanel()
    {
        CancelInvoke("ShowResultsPanel");

        // Set first so ShowSyncedResults, whether called below or by the results message, is
        // allowed to proceed.
        m_ShowResultsPanelCalled = true;

        // Shown after each race initially
        if (m_IsTutorialComplete)
        {
            if (GameManager.Instance.m_GameMode == GameMode.Multiplayer)
            {
                // Results may already have arrived during the reveal; then they are shown now
                // instead of waiting for the message.
                if (GameManager.Instance.m_RaceEndRewardsReceived)
                {
                    ShowSyncedResults(GameManager.Instance.m_RaceEndResultSucceeded);
                }
                else
                {
                    m_WaitingPopover.Show("Waiting for results from all players...");
                }

                Vector3 rt = m_RaceText.transform.localPosition;
                rt.x = 0;
                m_RaceText.transform.localPosition = rt;

                m_MultiplayerRaceCoins.SetActive(false);
            }
            else
            {
                Vector3 rt = m_RaceText.transform.localPosition;
                rt.x = 0;
                m_RaceText.transform.localPosition = rt;

                m_TotalCoins.text = PlayerProfile.Coins.ToString();

                GameManager.Instance.m_GameStats = null;
                m_MultiplayerRaceCoins.SetActive(false);
                ShowOfferButtonsForCurrentUser();
                m_OfferSection.SetActive(true);

                Invoke("ShowButtons", 0.6f);
            }
        }
        else
        {
            GameManager.Instance.m_GameStats = null;
            ShowNextRaceButton();
        }
    }

    /// <summary>
    /// Runs once, after ShowResultsPanel, when the server's race-end results are available. A
    /// failed sync shows a disconnected popup that leads home; otherwise a won first-place card is
    /// shown before the XP animation.
    /// </summary>
    private void ShowSyncedResults(bool status)
    {
        Debug.Log(string.Format("[GameOverScene] ShowSyncedResults RacesTotal: {0} XP: {1} Status: {2}", PlayerProfile.RacesTotal, GameManager.m_PlayerStats.m_iXPEarned, status));
        
        // Early messages are ignored here; ShowResultsPanel picks the results up itself when
        // m_RaceEndRewardsReceived is set.
        if (m_ResultsShown || !m_ShowResultsPanelCalled)
        {
            return;
        }

        m_WaitingPopover.Hide();
        m_ResultsShown = true;

        if (!status)
        {
            ShowNativePopup("DisconnectedIcon", "Disconnected", Messeges.DISCONECTEDFROMSERVER, "OK", string.Empty, DisconnectedPopupCallback);
            return;
        }

        if (ISFirstPlaceCardWon())
        {
            ShowFirstPlaceCard();
        }
        else
        {
            ShowXPIncreasing();
        }
    }

    /// <summary>
    /// A first-place card is won when the player finished first and some gift id containing "IGA"
    /// is not among the race-end unlocked items.
    /// </summary>
    private bool ISFirstPlaceCardWon()
    {
        if (GameManager.Instance.m_RaceEndGifts == null || PlayerFinishedPosition != 1)
        {
            return false;
        }

        foreach (KeyValuePair<string, int> giftElement in GameManager.Instance.m_RaceEndGifts)
        {
            if (giftElement.Key.Contains("IGA") && !GameManager.Instance.m_RaceEndUnlockedItems.Contains(giftElement.Key))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows the first matching gift card with particles and the first-place heading; the XP
    /// animation starts when the heading's scale tween finishes playing forward.
    /// </summary>
    private void ShowFirstPlaceCard()
    {
        m_OfferSection.SetActive(false);
        m_FirstPlaceCardSection.SetActive(true);

        m_RewardsPanelHeading.text = "1st Place Reward";

        PlaySound(m_WinCardSound);

        string firstCardId = string.Empty;
        foreach (KeyValuePair<string, int> giftElement in GameManager.Instance.m_RaceEndGifts)
        {
            if(giftElement.Key.Contains("IGA") && !GameManager.Instance.m_RaceEndUnlockedItems.Contains(giftElement.Key))
            {
                firstCardId = giftElement.Key;
                break;
            }
        }

        m_FirstPlaceCardTexture.mainTexture = AssetManager.Instance.GetCardById(firstCardId);

        m_FirstPlaceCardParticle.gameObject.SetActive(true);
        // Sorting order 10 puts the particles in front of renderers with lower orders.
        m_FirstPlaceCardParticle.GetComponent<ParticleSystemRenderer>().sortingOrder = 10;

        TweenScale tweenScale = m_RewardsPanelHeading.GetComponent<TweenScale>();
        tweenScale.AddOnFinished(delegate
        {
            if (tweenScale.direction == AnimationOrTween.Direction.Forward)
            {
                ShowXPIncreasing();
            }
        });
    }

    /// <summary>
    /// Animates the XP gain into the level bar and handles a level-up. If results were not
    /// received, this race's XP is added to the profile's; a first tutorial race counts only this
    /// race; a later tutorial race adds Tutorial.Race1XP to both values, clamped at zero.
    /// </summary>
    private void ShowXPIncreasing()
    {
        int updatedPlayerXP = PlayerProfile.XP;
        int xpEarned = GameManager.m_PlayerStats.m_iXPEarned;

        if (m_IsTutorialComplete)
        {
            if (!GameManager.Instance.m_RaceEndRewardsReceived)
            {
                updatedPlayerXP = PlayerProfile.XP + GameManager.m_PlayerStats.m_iXPEarned;
                xpEarned = GameManager.m_PlayerStats.m_iXPEarned;
            }
        }
        else
        {
             if (PlayerProfile.RacesTotal == 1)
            {
                updatedPlayerXP = GameManager.m_PlayerStats.m_iXPEarned;
                xpEarned        = GameManager.m_PlayerStats.m_iXPEarned;
            }
            else
            {
                updatedPlayerXP = Tutorial.Race1XP + GameManager.m_PlayerStats.m_iXPEarned;
                xpEarned        = Tutorial.Race1XP + GameManager.m_PlayerStats.m_iXPEarned;
            }

            if (0 > updatedPlayerXP)
            {
                updatedPlayerXP = 0;
            }
        }

        // Nothing earned skips the flying labels and goes straight to the currency counters.
        if (xpEarned > 0)
        {
            Vector3 xpLabelSourcePos = m_PlayersAnimatedSprite[m_PlayerIndex].transform.position;
            Vector3 xpLabelDestPos   = m_LevelProgress.transform.position;

            // Fixed offsets move the labels' start above the character and their end to the right
            // of the bar's origin.
            xpLabelSourcePos.x += 0.1f;
            xpLabelSourcePos.y += 0.45f;

            xpLabelDestPos.x += 0.2f;

            for (int i = 0; i < m_XPLabels.Count; i++)
            {
                UILabel xpLabel = m_XPLabels[i];
                // Earned XP is split by five with the remainder on the last label: 23 xp over five
                // labels reads 4, 4, 4, 4 and 7.
                xpLabel.text = string.Format("{0} xp", xpEarned / 5);
                if (i == m_XPLabels.Count - 1)
                {
                    xpLabel.text = string.Format("{0} xp", ((xpEarned / 5) + (xpEarned % 5)));
                }
                xpLabel.cachedTransform.position = xpLabelSourcePos;
                xpLabel.gameObject.SetActive(true);

                TweenColor colorTween = xpLabel.gameObject.GetComponent<TweenColor>();
                // Each label fades in, then fades back out after a 0.5 s pause with a 0.2 s
                // reverse play.
                colorTween.AddOnFinished(delegate
                {
                    if (colorTween.direction == AnimationOrTween.Direction.Forward)
                    {
                        colorTween.duration = 0.2f;
                        colorTween.delay = 0.5f;
                        colorTween.PlayReverse();
                    }
                });
                // Labels start 0.2 s apart, both their fade and their flight.
                colorTween.delay = 0.2f * i;

                // iTween moves the label to the bar over 1 s and calls OnXPLabelAnimComplete on
                // this object with the label when it lands.
                iTween.MoveTo(xpLabel.gameObject,
                    iTween.Hash("x", xpLabelDestPos.x,
                                "y", xpLabelDestPos.y,
                                "time", 1.0f,
                                "delay", 0.2f * i,
                                "oncomplete", "OnXPLabelAnimComplete",
                                "oncompletetarget", this.gameObject,
                                "easetype", iTween.EaseType.easeOutCubic,
                                "oncompleteparams", xpLabel.gameObject));
            }
        }
        else
        {
            ShowCoinsTrophiesMedalsAnimation();
        }

        TweenScale scaleAnim = m_LevelProgress.GetComponent<TweenScale>();
        // The level-up check compares the pre-race XP, updatedPlayerXP minus this race's XP, with
        // the new total.
        if (PlayerLevelManager.HasLeveledUp(updatedPlayerXP - GameManager.m_PlayerStats.m_iXPEarned, updatedPlayerXP))
        {
            IsUserLeveledUp = true;
            scaleAnim.to = new Vector3(1, 1, 1);
            // The bar first fills to 1; the finish callback then plays the particles, shows the
            // new level and retargets the tween to the new completion. Checking to.x == 1 keeps
            // the second finish from repeating this, because the retargeted to.x is the new
            // completion.
            scaleAnim.AddOnFinished(delegate
            {
                if (scaleAnim.to.x == 1)
                {
                    m_LevelUpParticle.gameObject.SetActive(true);
                    m_LevelUpParticle.GetComponent<ParticleSystemRenderer>().sortingOrder = 10;
                    Vector3 levelUpSourcePos = m_PlayersAnimatedSprite[m_PlayerIndex].transform.position;
                    m_LevelUpParticle.transform.position = levelUpSourcePos;
                    m_LevelUpParticle.Play(true);
                    PlayerLevelInfo plv = PlayerLevelManager.GetPlayerLevelInfoByXP(updatedPlayerXP);
                    m_Level.text = string.Format("{0}", (plv.Level));
                    scaleAnim.to = new Vector3((206f * PlayerLevelManager.GetLevelCompletionPercentage(updatedPlayerXP)) / 206f, 1, 1);
                    scaleAnim.PlayForward();
                }
            });
            scaleAnim.PlayForward();
            GameEvents.LogLevelUpEvent();
        }
        else
        {
            // Without a level-up the bar grows to the new completion fraction and the level label
            // is refreshed.
            scaleAnim.to = new Vector3((206f * PlayerLevelManager.GetLevelCompletionPercentage(updatedPlayerXP)) / 206f, 1, 1);
            scaleAnim.PlayForward();
            PlayerLevelInfo currentPlayerLevelInfo = PlayerLevelManager.GetPlayerLevelInfoByXP(updatedPlayerXP);
            m_Level.text = string.Format("{0}", (currentPlayerLevelInfo.Level));
        }
    }

    /// <summary>
    /// iTween's completion message for each XP label: hides the label, and when it is the last
    /// label starts the coin, trophy and medal counters.
    /// </summary>
    private void OnXPLabelAnimComplete(object obj)
    {
        GameObject go = obj as GameObject;
        go.SetActive(false);

        if (go == m_XPLabels[m_XPLabels.Count - 1].gameObject)
        {
            ShowCoinsTrophiesMedalsAnimation();
        }
    }

    /// <summary>
    /// Starts the currency counters together and schedules ShowOffer a second later; medals animate
    /// only when the league is unlocked.
    /// </summary>
    private void ShowCoinsTrophiesMedalsAnimation()
    {
        CancelInvoke("ShowCoinsTrophiesMedalsAnimation");

        StartCoroutine(UpdateCoins(GameManager.m_PlayerStats.m_iCoinsEarned));
        StartCoroutine(UpdateTrophies(GameManager.m_PlayerStats.m_iTrophiesEarned));

        if (PlayerProfile.IsLeagueUnlocked)
        {
            StartCoroutine(UpdateMedals(GameManager.m_PlayerStats.m_iMedalsEarned));
        }

        Invoke("ShowOffer", 1.0f);
    }

    private void ShowOffer()
    {
        // Cancelling stops a pending duplicate; the 5 s fallback scheduled next makes the menu
        // buttons appear even if the later chain never reaches ShowButtons.
        CancelInvoke("ShowOffer");

        // safe side
        Invoke("CheckAndShowReplayButton", 5);

        // A visible first-place card is reversed out; the offer section replaces it when the alpha
        // tween finishes, and the reward dispatch follows 0.5 s later.
        if (m_FirstPlaceCardTexture.gameObject.activeInHierarchy)
        {
            TweenScale tws1 = m_RewardsPanelHeading.GetComponent<TweenScale>();
            TweenScale tws2 = m_FirstPlaceCardTexture.GetComponent<TweenScale>();

            TweenAlpha tspos = m_FirstPlaceCardSection.GetComponent<TweenAlpha>();

            tspos.AddOnFinished(delegate
            {
                m_FirstPlaceCardSection.SetActive(false);
                m_OfferSection.SetActive(true);
            });

            tws1.PlayReverse();
            tws2.PlayReverse();
            tspos.PlayReverse();

            Invoke("AfterFirstPlaceCardShown", 0.5f);
        }
        else
        {
            m_FirstPlaceCardSection.SetActive(false);
            m_OfferSection.SetActive(true);

            AfterFirstPlaceCardShown();
        }

        // The call-to-action widget is shown once and cleared on GameManager so the next podium
        // does not repeat it.
        if (GameManager.Instance.m_RaceCallToAction != null)
        {
            m_RaceEndCallToActionWidget.gameObject.SetActive(true);
            m_RaceEndCallToActionWidget.PopulateLeague(GameManager.Instance.m_RaceCallToAction);
            GameManager.Instance.m_RaceCallToAction = null; // reseting to show again
        }

        // An exception while choosing offer buttons is logged and caught so the rest of ShowOffer
        // still runs.
        try
        {
        ShowOfferButtonsForCurrentUser();
        }
        catch(Exception e)
        {
            Debug.LogError("Exception in ShowOfferButtons: " + e.Message);
        }
    }

    /// <summary>
    /// Chooses one offer button. Players whose profile has a FacebookId get the big buttons, others
    /// the small ones. Once the first card unlock level is reached and offers exist, a roll picks a
    /// video button when an ad is ready, otherwise the special offer; before that, a video button
    /// appears only when an ad is ready.
    /// </summary>
    private void ShowOfferButtonsForCurrentUser()
    {
        bool isLogedInToFB = false;

        if (NinjumpAPI.Player != null && !string.IsNullOrEmpty(NinjumpAPI.Player.FacebookId))
        {
            isLogedInToFB = true;
        }

        bool cardUnlocked = false;
        bool rewardVideoAvailable = AdManager.Instance.IsAdAvailable;
        var firstFiveCardUnlockLevel = PlayerLevelManager.GetUnlockLevelForFirstCard();

        if (PlayerLevelManager.CurrentPlayerLevel.Level >= firstFiveCardUnlockLevel && NinjumpAPI.Offers != null && NinjumpAPI.Offers.Count > 0)
        {
            cardUnlocked = true;
        }

        if (isLogedInToFB)
        {
            if (cardUnlocked)
            {
                // Random.Range(1, 10) returns 1 to 9, so values 1 to 5 choose the video, 5 times
                // out of 9 when an ad is ready.
                int random = UnityEngine.Random.Range(1, 10); // inclusive start , exclusive end
                if (random <= 5 && rewardVideoAvailable)
                {
                    if (GameManager.Instance.m_GameMode == GameMode.Multiplayer)
                    {
                        m_WatchVideoButton_Big.SetActive(true);
                        GameEvents.LogEvent(
                            "Podium-VideoAdBtnShown", 
                            new Dictionary<string, string>() {
                                { "SIZE", "BIG" },
                                { "Pos", PlayerFinishedPosition.ToString() }
                            }, false);
                    }
                    else
                    {
                        m_WatchVideoPracticeButton_Big.SetActive(true);
                        GameEvents.LogEvent(
                            "Podium-VideoAdBtnShown",
                            new Dictionary<string, string>()
                            {
                                { "SIZE", "BIG" },
                                { "Pos", PlayerFinishedPosition.ToString() }
                            }, false);
                    }
                }
                else
                {
                    //special offer
                    m_SpecialOffersButton_Big.SetActive(true);
                    GameEvents.LogEvent(
                        "Podium-SpecialOfferBtnShown",
                        new Dictionary<string, string>()
                        {
                            { "SIZE", "BIG" },
                            { "Pos", PlayerFinishedPosition.ToString() }
                        }, false);
                }
            }
            else if (rewardVideoAvailable)
            {
                if (GameManager.Instance.m_GameMode == GameMode.Multiplayer)
                {
                    m_WatchVideoButton_Big.SetActive(true);
                    GameEvents.LogEvent(
                        "Podium-VideoAdBtnShown",
                        new Dictionary<string, string>()
                        {
                            { "SIZE", "BIG" },
                            { "Pos", PlayerFinishedPosition.ToString() }
                        }, false);
                }
                else
                {
                    m_WatchVideoPracticeButton_Big.SetActive(true);
                    GameEvents.LogEvent(
                        "Podium-VideoAdBtnShown",
                        new Dictionary<string, string>()
                        {
                            { "SIZE", "BIG" },
                            { "Pos", PlayerFinishedPosition.ToString() }
                        }, false);
                }
            }
        }
        else
        {
            if (cardUnlocked)
            {
                // show video ad OR unlock card na offer
                int random = UnityEngine.Random.Range(1, 10); // inclusive start , exclusive end
                if (random <= 5 && rewardVideoAvailable)
                {
                    if (GameManager.Instance.m_GameMode == GameMode.Multiplayer)
                    {
                        m_WatchVideoButton_Small.SetActive(true);
                        // The small video icon depends on whether the player has unlocked any
                        // cards yet.
                        if (NinjumpAPI.Player.CardsUnlocked.Count <= 0)
                        {
                            m_WatchVideoButton_Small.GetComponentInChildren<UISprite>().spriteName = "bonus_coins_podium_small"; // change podium videoad small icon
                        }
                        else
                        {
                            m_WatchVideoButton_Small.GetComponentInChildren<UISprite>().spriteName = "free_card"; // change podium videoad small icon
                        }
                        GameEvents.LogEvent(
                            "Podium-VideoAdBtnShown",
                            new Dictionary<string, string>()
                        {
                            { "SIZE", "SMALL" },
                            { "Pos", PlayerFinishedPosition.ToString() }
                        }, false);
                    }
                    else
                    {
                        m_WatchVideoPracticeButton_Small.SetActive(true);
                        if (NinjumpAPI.Player.CardsUnlocked.Count <= 0)
                        {
                            m_WatchVideoPracticeButton_Small.GetComponentInChildren<UISprite>().spriteName = "bonus_coins_podium_small"; // change podium videoad small icon
                        }
                        else
                        {
                            m_WatchVideoPracticeButton_Small.GetComponentInChildren<UISprite>().spriteName = "free_card"; // change podium videoad small icon
                        }
                        GameEvents.LogEvent(
                            "Podium-VideoAdBtnShown",
                            new Dictionary<string, string>()
                        {
                            { "SIZE", "SMALL" },
                            { "Pos", PlayerFinishedPosition.ToString() }
                        }, false);
                    }
                }
                else
                {
                    //special offer
                    m_SpecialOffersButton_Small.SetActive(true);
                    GameEvents.LogEvent("Podium-SpecialOfferBtnShown", new Dictionary<string, string>()
                    {
                        { "SIZE", "SMALL" },
                        { "Pos", PlayerFinishedPosition.ToString() }
                    }, false);
                }
            }
            else if (rewardVideoAvailable)
            {
                //watch video
                if (GameManager.Instance.m_GameMode == GameMode.Multiplayer)
                {
                    m_WatchVideoButton_Small.SetActive(true);
                    GameEvents.LogEvent(
                        "Podium-VideoAdBtnShown",
                        new Dictionary<string, string>()
                        {
                            { "SIZE", "SMALL" },
                            { "Pos", PlayerFinishedPosition.ToString() }
                        }, false);
                }
                else
                {
                    m_WatchVideoPracticeButton_Small.SetActive(true);
                    GameEvents.LogEvent(
                        "Podium-VideoAdBtnShown",
                        new Dictionary<string, string>()
                        {
                            { "SIZE", "SMALL" },
                            { "Pos", PlayerFinishedPosition.ToString() }
                        }, false);
                }
            }
        }
    }

    /// <summary>
    /// Dispatches the step after the rewards. The tutorial race shows the first online race
    /// tutorial after TotalRewardsTime; otherwise a league unlock, one or three card unlocks, a
    /// level-up reward summary, an expired league or plain buttons decide what follows.
    /// </summary>
    private void AfterFirstPlaceCardShown()
    {
        CancelInvoke("AfterFirstPlaceCardShown");

        m_FirstPlaceCardTexture.gameObject.SetActive(false);

        // Rewards exist when there is at least one race-end gift or unlocked item.
        bool hasRewards = (GameManager.Instance.m_RaceEndGifts != null && GameManager.Instance.m_RaceEndGifts.Count > 0) || (GameManager.Instance.m_RaceEndUnlockedItems != null && GameManager.Instance.m_RaceEndUnlockedItems.Count > 0);
        if (!m_IsTutorialComplete)
        {
            Debug.Log("[GameOverScene] - Showing FirstTimeReward");

            Invoke("ShowFirstOnlineRaceTutorial", TotalRewardsTime);
        }
        else
        {
            Debug.Log("[GameOverScene] - Not Tutorial, showing rewards");

            if (hasRewards)
            {
                Debug.Log("[GameOver] - Rewards Available - Gifts: " + (GameManager.Instance.m_RaceEndGifts == null ? 0 : GameManager.Instance.m_RaceEndGifts.Count) + " UnlockedItems: " + (GameManager.Instance.m_RaceEndUnlockedItems == null ? 0 : GameManager.Instance.m_RaceEndUnlockedItems.Count));
                int unlockCardCount = GetUnlockCardCount();
                if (GameManager.Instance.m_RaceEndUnlockedItems != null && GameManager.Instance.m_RaceEndUnlockedItems.Count > 0)
                {
                    // Unlocking "GFL-001" makes the league intro the next step.
                    foreach (string unlockedItemId in GameManager.Instance.m_RaceEndUnlockedItems)
                    {
                        if (unlockedItemId == "GFL-001")
                        {
                            IsShowJoinLeague = true;
                        }
                    }
                }

                // Three unlocked cards lead to the level message and then the buy-cards steps,
                // with the league popup suppressed.
                if (unlockCardCount == 3)
                {
                    m_CanLeaguePopupBeShown = false;
                    Invoke("ShowLevel3Message", TotalRewardsTime);
                }
                else if (unlockCardCount == 1)
                {
                    // One unlocked card shows its popup; OnSingleCardClose then continues the
                    // chain.
                    this.IsShowSingleCardUnlocked = true;
                    m_CanLeaguePopupBeShown = false; // if any reward cards are given then the league popup need not to be shown
                    Invoke("ShowSingleCardUnlock", TotalRewardsTime);
                }
                else
                {
                    Debug.Log("[GameOver] - No Cards Unlocked IsShowLeague: " + IsShowLeague + " IsUserLeveledUp: " + IsUserLeveledUp);

                    #region set content
                    // The level-up summary groups gifts by element type, skipping characters, and
                    // totals the quantities per type.
                    if (IsUserLeveledUp && GameManager.Instance.m_RaceEndGifts != null)
                    {
                        const int MAX_REWARD = 3;

                        Dictionary<string, int> rewardDictionar = new Dictionary<string, int>();

                        foreach (KeyValuePair<string, int> kvp in GameManager.Instance.m_RaceEndGifts)
                        {
                            GameElement gameElement = GameElementManager.GetGameElementById(kvp.Key);
                            if (gameElement.Type == "character") // to ensure character not show
                            {
                                continue;
                            }

                            if (!rewardDictionar.ContainsKey(gameElement.Type))
                            {
                                rewardDictionar.Add(gameElement.Type, 0);
                            }

                            rewardDictionar[gameElement.Type] += kvp.Value;
                        }

                        // rewardMax is the number of slots used, capped at MAX_REWARD; types
                        // beyond it are not shown.
                        int rewardMax = Mathf.Min(MAX_REWARD, rewardDictionar.Count);
                        // A first-place finish already showed one card, so one is taken off: a
                        // single card gift leaves the summary and frees its slot.
                        if (PlayerFinishedPosition == 1 && rewardDictionar.ContainsKey("card"))
                        {
                            rewardDictionar["card"]--;
                            if (rewardDictionar["card"] == 0)
                            {
                                rewardDictionar.Remove("card");
                                rewardMax--;
                            }
                        }

                        if (rewardDictionar.Count != 0)
                        {
                            m_RaceEndRewards.SetActive(true);
                            m_RaceEndRewardsContent.GetComponent<TweenScale>().PlayForward();
                            this.RaceEndRewardsShown = true;
                            List<GameObject> rewards = new List<GameObject>() { m_Reward1, m_Reward2, m_Reward3 };
                            UISprite rs1 = m_Reward1.GetComponentInChildren<UISprite>();
                            UISprite rs2 = m_Reward2.GetComponentInChildren<UISprite>();
                            UISprite rs3 = m_Reward3.GetComponentInChildren<UISprite>();

                            UILabel rl1 = m_Reward1.GetComponentInChildren<UILabel>();
                            UILabel rl2 = m_Reward2.GetComponentInChildren<UILabel>();
                            UILabel rl3 = m_Reward3.GetComponentInChildren<UILabel>();

                            List<UISprite> rewardImages = new List<UISprite>() { rs1, rs2, rs3 };
                            List<UILabel> rewardValues = new List<UILabel>() { rl1, rl2, rl3 };

                            HideReward1();
                            HideReward2();
                            HideReward3();

                            // Slots are centred 250 apart: three give x = -250, 0, 250, two give
                            // -125, 125, and one gives 0.
                            float startX = (rewardMax - 1) * -125;
                            int i = 0;
                            foreach (KeyValuePair<string, int> reward in rewardDictionar)
                            {
                                // Only the type is passed, so card packs get the "cardpack3_large"
                                // default.
                                string s = GetRewardSprite(reward.Key);

                                rewards[i].SetActive(true);
                                rewards[i].transform.localPosition = new Vector3(startX, 0, 0);
                                rewardImages[i].spriteName = s;
                                rewardImages[i].MakePixelPerfect();
                                rewardValues[i].text = reward.Value.ToString();

                                ++i;
                                startX = startX + 250;
                                if (i >= rewardMax)
                                {
                                    break;
                                }
                            }
                            GameEvents.LogLevelUpEvent();
                        }
                    }

                    // After the summary, the league intro wins over an expired league, which wins
                    // over the plain buttons.
                    if (IsShowJoinLeague)
                    {
                        Invoke("ShowJoinLeague", TotalRewardsTime);
                    }
                    else if (NinjumpAPI.League != null && NinjumpAPI.League.HasExpired)
                    {
                        // An expired league is handled at once by CallShowLeague.
                        CallShowLeague();
                    }
                    #endregion
                    else
                    {
                        Invoke("ShowButtons", TotalRewardsTime);
                    }
                }
            }
            else if (IsShowLeague)
            {
                // With no rewards, the league panel follows when IsShowLeague is set, otherwise
                // the buttons.
                Invoke("CallShowLeague", TotalRewardsTime);
            }
            else
            {
                Invoke("ShowButtons", TotalRewardsTime);
            }
        }

        GameManager.Instance.m_GameStats = null;

        // This second dispatch runs straight away only after one or three card unlocks, or for an
        // expired league when there are no rewards. Both paths go through the same methods, and
        // several of those check m_ShowButtonsCalled or cancel their own pending Invoke.
        bool showExpiredLeague = !hasRewards && NinjumpAPI.League != null && NinjumpAPI.League.HasExpired;
        if (!m_IsTutorialComplete || (!IsShowSingleCardUnlocked && GetUnlockCardCount() != 3 && !showExpiredLeague))
        {
            return;
        }

        // This order repeats OnSingleCardClose, with an expired-league branch added before the
        // buttons.
        if (IsShowSingleCardUnlocked)
        {
            ShowSingleCardUnlock();
        }
        else if (IsShowJoinLeague)
        {
            ShowJoinLeague();
        }
        else if (IsShowLeague)
        {
            Invoke("CallShowLeague", 0.3f);
        }
        else if (NinjumpAPI.League != null && NinjumpAPI.League.HasExpired)
        {
            CallShowLeague();
        }
        else
        {
            ShowButtons();
        }
    }

    /// <summary>
    /// Hides reward slot 0, 1 or 2; any other index is ignored.
    /// </summary>
    void HideReward(int k)
    {
        switch (k)
        {
            case 0:
                HideReward1();
                break;
            case 1:
                HideReward2();
                break;
            case 2:
                HideReward3();
                break;
            default:
                break;
        }
    }

    void HideReward1()
    {
        m_Reward1.SetActive(false);
    }

    void HideReward2()
    {
        m_Reward2.SetActive(false);
    }

    void HideReward3()
    {
        m_Reward3.SetActive(false);
    }

    string GetRewardType(string geId)
    {
        return GameElementManager.GetGameElementById(geId).Type;
    }

    /// <summary>
    /// Maps a reward type to its large sprite, falling back to coins for unknown types; card packs
    /// choose by key and keep "cardpack3_large" when the key is null or unknown.
    /// </summary>
    string GetRewardSprite(string type, string key = null)
    {
        switch (type)
        {
            case "taunt":
                return "taunt_coin_large";
            case "coin":
                return "coins_large";
            case "jade":
                return "jade_large";
            case "card":
                return "common_cards_large";
            case "cardpacks":
                string icon = "cardpack3_large";
                switch (key)
                {
                    case "IGD-001": icon = "cardpack3_large"; break;
                    case "IGD-002": icon = "cardpack6_large"; break;
                    case "IGD-003": icon = "cardpack9_large"; break;
                }
                return icon;
            default:
                return "coins_large";
        }
    }

    /// <summary>
    /// Final step of the chain: shows the menu buttons and, depending on mode and progress, the
    /// race-online nudge, add-friend buttons, a tutorial, or a rate, share or card pack popup, then
    /// slides the menu in.
    /// </summary>
    void ShowButtons()
    {
        // The tutorial race has no home or shop buttons; the button base is hidden instead.
        if (m_IsTutorialComplete)
        {
            m_HomeButton.SetActive(true);
            m_ShopButton.SetActive(true);
        }
        else
        {
            m_ButtonBase.SetActive(false);
        }

        if (GameManager.Instance.m_GameMode == GameMode.SinglePlayer)
        {
            m_MultiplayerReplayButton.SetActive(true);
            m_SinglePlayerResults.SetActive(true);

            // Every third practice race, e.g. races 3, 6 and 9, replaces the race text with a
            // race-online nudge.
            if (PlayerProfile.RacesTotal % 3 == 0)
            {
                m_SenseiMessageRaceOnline.SetActive(true);
                m_RaceText.SetActive(false);
                m_RaceOnlineLabel.text = "RACE ONLINE";
                m_RaceOnlineLabel.gameObject.SetActive(true);
            }
        }
        else
        {
            ShowAddFriendsButtons();
        }

        // Within the first three online races the first-race and add-friend tutorials take over;
        // returning leaves m_ShowButtonsCalled false, so CheckAndShowReplayButton can still run
        // ShowButtons later, and the tutorial's end action slides the menu in.
        if (GameManager.Instance.m_GameMode == GameMode.Multiplayer && PlayerProfile.OnLineRacesTotal <= 3)
        {
            if (!Tutorial.FirstRaceTutorialShown && !m_SenseiTutorial.activeInHierarchy && TutorialMessageKey != 1)
            {
                ShowFirstOnlineRaceTutorial();
                return;
            }

            // The add-friend tutorial needs more than one online race and does not restart while
            // its message key is active.
            if (!Tutorial.AddFriendTutorialShown && !m_SenseiTutorial.activeInHierarchy && PlayerProfile.OnLineRacesTotal > 1 && TutorialMessageKey != 2)
            {
                ShowAddFriendTutorial();
                return;
            }
        }

        bool _sharePopupShown = false;

        // A rate request armed by an earlier podium is shown now and marked as done for this
        // level.
        if (PlayerProfile.ShowRateUs)
        {
            PlayerProfile.ShowRateUs = false;
            PlayerProfile.HasShownRateUsPopUpForCurrentLevel = true;
            _sharePopupShown = true;
            ShowSharePopup();
        }

        // At levels 4 to 6, a player who has not rated and has not seen the request at this level
        // gets it armed for the next podium.
        if (!PlayerProfile.HasRatedTheApp)
        {
            if (PlayerLevelManager.CurrentPlayerLevel.Level == 4 || PlayerLevelManager.CurrentPlayerLevel.Level == 5 || PlayerLevelManager.CurrentPlayerLevel.Level == 6)
            {
                if (!PlayerProfile.HasShownRateUsPopUpForCurrentLevel)
                {
                    PlayerProfile.ShowRateUs = true;
                }
            }
        }

        // On a level-up with a session, even levels from 8 show the share popup and odd levels
        // from 7 the card pack: level 8 shares, 7 and 9 offer the pack, 6 shows neither.
        if (IsUserLeveledUp && NinjumpAPI.IsSessionValid)
        {
            if (PlayerLevelManager.CurrentPlayerLevel.Level % 2 == 0 && PlayerLevelManager.CurrentPlayerLevel.Level >= 8)
            {
                Debug.Log("[GameOver] - Showing Share Popup");
                _sharePopupShown = true;
                ShowSharePopup();
                m_CanLeaguePopupBeShown = false;
            }
            else if (PlayerLevelManager.CurrentPlayerLevel.Level % 2 != 0 && PlayerLevelManager.CurrentPlayerLevel.Level >= 7)
            {
                Debug.Log("[GameOver] - Showing Card MegaPack Popup");
                _sharePopupShown = true;
                CardPackButtonOnTap(null);
                m_CanLeaguePopupBeShown = false;
            }
        }

        // When no popup was shown above, players at level 6 or more with fewer than three cards
        // are offered the card pack on every third race.
        if (!_sharePopupShown && NinjumpAPI.IsSessionValid && PlayerLevelManager.CurrentPlayerLevel.Level >= 6 && PlayerProfile.CardsOwned != null && PlayerProfile.CardsOwned.TotalCardCount < 3 && PlayerProfile.RacesTotal % 3 == 0)
        {
            Debug.Log("[GameOver] - Showing Card MegaPack Popup as player has less cards");
            CardPackButtonOnTap(null);
            m_CanLeaguePopupBeShown = false;
        }

        m_MenuMoveTween.PlayForward();

        // Marks the chain complete; CheckAndShowReplayButton, CallShowLeague and the tutorial end
        // actions check this before showing the buttons or sliding the menu again.
        m_ShowButtonsCalled = true;
    }

    /// <summary>
    /// Fallback scheduled by ShowOffer: shows the buttons 5 s later if the chain has not done so.
    /// </summary>
    void CheckAndShowReplayButton()
    {
        CancelInvoke("CheckAndShowReplayButton");

        if (!m_ShowButtonsCalled)
        {
            Debug.Log("[GameOver] CheckAndShowReplayButton");
            ShowButtons();
        }
    }

    /// <summary>
    /// Sets a sprite at its native size, then scales it, truncating to whole pixels: a 128 by 96
    /// sprite at 0.3 becomes 38 by 28. An empty name leaves the sprite untouched.
    /// </summary>
    private void SetSpriteWithScale(UISprite sprite, string spriteName, float scale)
    {
        if (string.IsNullOrEmpty(spriteName))
        {
            return;
        }

        sprite.spriteName    = spriteName;
        sprite.MakePixelPerfect();
        sprite.width         = (int)(sprite.width  * scale);
        sprite.height        = (int)(sprite.height * scale);
    }

    #region - Change Profile Pic -

    /// <summary>
    /// Opens the profile edit panel after a session check.
    /// </summary>
    void ChangeProfileButtonOnTap(GameObject go)
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        GameEvents.LogEvent("Podium-ProfileEdit", new Dictionary<string, string>() { { "Pos", PlayerFinishedPosition.ToString() } }, false);

        m_ProfileEditPanel.SetActive(true);
        ProfileEditPopupShown = true;
    }

    void ProfileEditConnectButtonOnTap(GameObject go)
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        GameEvents.LogEvent("Podium-ProfileEditConnect", new Dictionary<string, string>() { { "Pos", PlayerFinishedPosition.ToString() } }, false);

        // Any login state other than Failed or None counts as connected: the change button is
        // hidden, the panel closed and the player sent home; only Success logs the connected
        // event.
        GameHubManager.Facebook.Login(delegate(GameHubState state)
        {
            if (state != GameHubState.Failed && state != GameHubState.None)
            {
                GameEvents.LogEvent("Podium-ProfileEditConnect-Success", new Dictionary<string, string>() { { "Pos", PlayerFinishedPosition.ToString() } }, false);

                m_ChangeProfilePicButton.SetActive(false);
                ProfileEditCloseButtonOnTap(null);
                OnHomeClick(null);

                if (state == GameHubState.Success)
                {
                    GameEvents.LogEvent("Facebook-Connected-Successfully", new Dictionary<string, string>() { { "VIA", June.SceneManager.CurrentScene } }, false);
                }
            }
        });
    }

    void ProfileEditCloseButtonOnTap(GameObject go)
    {
        m_ProfileEditPanel.SetActive(false);
        ProfileEditPopupShown = false;
    }

    #endregion

    #region - Share Popup -

    /// <summary>
    /// Opens the share popup and flags it for the back button; the event logged is the rate-us
    /// popup event.
    /// </summary>
    void ShowSharePopup()
    {
        m_SharePopup.SetActive(true);
        SharePopupShown = true;
        GameEvents.LogEvent("RateUsPopupShown", false);
    }

    void HideSharePopup()
    {
        m_SharePopup.SetActive(false);
        SharePopupShown = false;
    }

    void ShareCloseButtonOnTap(GameObject go)
    {
        HideSharePopup();
    }

    /// <summary>
    /// Opens the rate-us flow after a session check.
    /// </summary>
    void RateButtonOnTap(GameObject go)
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        GameEvents.ViaScreen = "Podium";
        GameEvents.LogEvent("Podium-RateUs", false);
        GameEvents.LogEvent("RateUsPopup-RateBtnTap", false);
        ShareManager.ShowRateUs();
    }

    /// <summary>
    /// Opens the card pack panel; the buy button shows the store's current price when the offer is
    /// found and keeps its label otherwise.
    /// </summary>
    void CardPackButtonOnTap(GameObject go)
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        GameEvents.LogEvent("Podium-CardPack", new Dictionary<string, string>() { { "Pos", PlayerFinishedPosition.ToString() } }, false);
        m_CardPackPanel.SetActive(true);
        CardPurchasePopupShown = true;
        GameEvents.ViaScreen = "Podium";
        UILabel cardPackPriceLabel = m_CardPackBuyButton.GetComponentInChildren<UILabel>();
        StoreItem storeItem = Store.GetStoreItemByIdentifier(OFFER_CARD_PACK_ID);
        if (storeItem != null)
        {
             cardPackPriceLabel.text = storeItem.CurrentPriceStr;
        }
    }

    /// <summary>
    /// Buys the card pack offer. The store item is built here with a fixed id, name, default price
    /// and the offer's product id, then bought with no in-game elements; success closes the panel,
    /// and an alert reports either outcome.
    /// </summary>
    void CardPackBuyButtonOnTap(GameObject go)
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        StoreItem storeItem = new StoreItem();
        storeItem.Id = "OFF-007";
        storeItem.Name = "Bonus Pack";
        storeItem._DefaultPrice = 0.99f;
        storeItem.ProductId = OFFER_CARD_PACK_ID;
        storeItem.Quantity = 1;

        GameEvents.ViaScreen = "Podium";

        GameEvents.LogEvent("Podium-CardPack-Buy", false);
        ShowPurchaseLoading();
        PurchaseItem(storeItem, null, delegate(bool status, string[] arg1, string arg2)
        {
            string msg = Messeges.CARD_MEGA_PACK_PURCHASE_ERROR;
            HidePurchaseLoading();
            if (status)
            {
                GameEvents.LogEvent("Podium-CardPack-Buy-Success", new Dictionary<string, string>() { { "Pos", PlayerFinishedPosition.ToString() } }, false);
                GameEvents.LogEvent("CardsDollarPurchaseSuccess", false);
                msg = "The Card MegaPack was purchased successfully.";
                CardPackCloseButtonOnTap(null);
            }
            Etcetera.ShowAlert(Messeges.Card_MegaPack, msg, Messeges.Okay);
        });
    }

    /// <summary>
    /// Closes the card pack panel and clears its back-button flag.
    /// </summary>
    void CardPackCloseButtonOnTap(GameObject go)
    {
        m_CardPackPanel.SetActive(false);
        CardPurchasePopupShown = false;
    }

    #endregion

    #region - AUDIO -

    /// <summary>
    /// Plays a clip on the scene's single audio source when sound effects are on; a new clip
    /// replaces the one playing.
    /// </summary>
    void PlaySound(AudioClip clip)
    {
        if (Settings.IsSoundFxOn && null != m_AudioSource)
        {
            m_AudioSource.clip = clip;
            m_AudioSource.Play();
        }
    }

    #endregion

    // sensei message
    int TutorialMessageKey = 0;

    /// <summary>
    /// Run by HideSenseiTutorial when the sensei closes, to continue the step the message
    /// interrupted.
    /// </summary>
    Action SenseiTutorialEndAction;

    /// <summary>
    /// Sensei messages per TutorialMessageKey: key 1 is used by the first online race tutorial, key
    /// 2 by the add-friend tutorial.
    /// </summary>
    Dictionary<int, List<string>> SenseiTutorialMessages = new Dictionary<int, List<string>>()
    {
        {   1, new List<string>()
            {
                "Your trophy count will determine\nyour leaderboard rankings.",
                "Keep leveling up to unlock\ncool new stuff as you progress."
            }
        },
        {   2, new List<string>()
            {
                "Add a friend with just one tap."
            }
        }
    };

    /// <summary>
    /// Index of the next message to show, shared by every key and reset only in Start.
    /// </summary>
    int SenseiTutorialMessageIndex = 0;

    public GameObject m_SinglePlayerResults;
    public GameObject m_SenseiMessageRaceOnline;

    public GameObject m_RaceEndRewards;
    public GameObject m_RaceEndRewardsContent;
    public GameObject m_Reward1;
    public GameObject m_Reward2;
    public GameObject m_Reward3;
    public UISprite m_Character1;
    public UISprite m_Character2;
    public UISprite m_Character3;
    public GameObject m_AwesomeButton;

    public GameObject m_MissionToast;
    public GameObject m_AchievementToast;

    /// <summary>
    /// Checked by SenseiTutorialHideButtonOnTap before closing the tutorial after its last message.
    /// </summary>
    bool m_HideTutorialOnTap = true;
    /// <summary>
    /// Cleared whenever another popup or sensei note should take the place of the league standings;
    /// CallShowLeague reads it.
    /// </summary>
    private bool m_CanLeaguePopupBeShown = true;
    /// <summary>
    /// Local racer's finish position, logged as Pos with podium events and used for rank sounds and
    /// the first-place card check.
    /// </summary>
    int PlayerFinishedPosition;
    float PlayerFinishedTime = 0;

    /// <summary>
    /// Set when exactly one card was unlocked; drives the single-card branch of both reward
    /// dispatches.
    /// </summary>
    bool IsShowSingleCardUnlocked = false;

    /// <summary>
    /// Whether the tutorial was already complete when this scene started, captured before Start
    /// sets the global flag true.
    /// </summary>
    bool m_IsTutorialComplete = false;

    #region -- Tuto 1 --
    /// <summary>
    /// Starts the first online race tutorial: records the count and the shown flag, shows key 1's
    /// next message with the rewards panel raised, and slides the menu in when it ends.
    /// </summary>
    private void ShowFirstOnlineRaceTutorial()
    {
        PlayerInteractionEvents.IncrementTutorialQuickrace1FinishedCount();

        Tutorial.FirstRaceTutorialShown = true;
        TutorialMessageKey = 1;
        m_HideTutorialOnTap = true;
        ShowSenseiMessage(TutorialMessageKey);
        BringPanelFront(m_MultiplayerRewardsContent, true);
        SenseiTutorialEndAction = OnFrontPanelTutorialEnd;
    }

    #endregion

    #region -- Tuto 2 --
    /// <summary>
    /// Picks the add-friend button to highlight: the first row that is neither the local player nor
    /// a friend, replaced by the first such row with an avatar URL.
    /// </summary>
    private void ShowAddFriendTutorial()
    {
        GameObject addFriendButton = null;

        foreach (PlayerResultItem item in m_PlayerResultItems)
        {
            if (string.Compare(PlayerProfile.Username, item.m_Username, true) == 0)
            {
                continue; // local player
            }

            if (NinjumpAPI.Friends != null && NinjumpAPI.Friends.IsFriendsWith(item.m_Username))
            {
                continue;
            }

            if (null == addFriendButton)
            {
                // first player shown
                addFriendButton = item.m_AddFriendButton;
            }

            if (!string.IsNullOrEmpty(item.m_AvatarURL))
            {
                // player whose avatar is shown
                addFriendButton = item.m_AddFriendButton;
                break;
            }
        }

        // With a button found, the tutorial is marked shown and the button pulses between 1 and
        // 1.3 scale every second until SendFriendRequest disables the pulse.
        if (null != addFriendButton)
        {
            Tutorial.AddFriendTutorialShown = true;
            TutorialMessageKey = 2;
            m_HideTutorialOnTap = true;
            ShowSenseiMessage(TutorialMessageKey);
            m_SenseiTutorial.GetComponent<SenseiTutorialScript>().SetPositionForAddFriends();

            BringPanelFront(addFriendButton, true);

            SenseiTutorialEndAction = OnFrontPanelTutorialEnd;

            TweenScale ts = addFriendButton.AddComponent<TweenScale>();
            ts.duration = 1;
            ts.style = UITweener.Style.PingPong;
            ts.from = new Vector3(1.0f, 1.0f, 1.0f);
            ts.to = new Vector3(1.3f, 1.3f, 1.0f);
            ts.Play();

            GameEvents.LogEvent("FriendAddTutorialSeen", false);
        }
        else
        {
            // With nobody to add, the menu is slid in directly unless ShowButtons has already done
            // it.
            if (!m_ShowButtonsCalled)
            {
                m_MenuMoveTween.PlayForward();
            }
        }
    }

    #endregion

    #region -- Level Upgrade Message --

    /// <summary>
    /// Congratulates the level gain after three card unlocks, raising the rewards and level panels,
    /// and leads to ShowBuyCards when the sensei closes.
    /// </summary>
    private void ShowLevel3Message()
    {
        CancelInvoke("ShowLevel3Message");

        m_SenseiTutorial.SetActive(true);

        string message = "Well done <ninja>! You just\nreached a new level.";
        m_SenseiTutorialMessage.text = message.Replace("<ninja>", string.IsNullOrEmpty(PlayerProfile.PlayerName) ? PlayerProfile.Username : PlayerProfile.PlayerName);

        ResetFrontPanels();

        BringPanelFront(m_MultiplayerRewardsContent, true);
        BringPanelFront(m_PlayerLevelContent, true);

        SenseiTutorialEndAction = ShowBuyCards;
    }

    #endregion

    /// <summary>
    /// End action of the front-panel tutorials: restores panel depths, clears itself and slides the
    /// menu in if ShowButtons has not.
    /// </summary>
    void OnFrontPanelTutorialEnd()
    {
        ResetFrontPanels();

        SenseiTutorialEndAction = null;

        if (!m_ShowButtonsCalled)
        {
            m_MenuMoveTween.PlayForward();
        }
    }

    /// <summary>
    /// Shows the sensei and the next unread message for messageKey, with &lt;ninja&gt; replaced by
    /// the display name or, without one, the username; when none is left the previous text stays.
    /// </summary>
    private void ShowSenseiMessage(int messageKey)
    {
        m_SenseiTutorial.SetActive(true);
        m_SenseiTutorial.GetComponent<SenseiTutorialScript>().ResetPosition();

        List<string> messages = SenseiTutorialMessages[messageKey];
        if (SenseiTutorialMessageIndex < messages.Count)
        {
            m_SenseiTutorialMessage.text = messages[SenseiTutorialMessageIndex++].Replace("<ninja>", string.IsNullOrEmpty(PlayerProfile.PlayerName) ? PlayerProfile.Username : PlayerProfile.PlayerName);
        }
    }

    /// <summary>
    /// End of the tutorial race: only the race-online button remains, and the completion message
    /// appears once the menu has slid in.
    /// </summary>
    private void ShowNextRaceButton()
    {
        m_ButtonBase.SetActive(false);
        m_MultiplayerReplayButton.SetActive(true);
        m_MultiplayerRaceCoins.SetActive(false);
        m_RaceText.SetActive(false);
        m_RaceOnlineLabel.text = "RACE ONLINE";
        m_RaceOnlineLabel.gameObject.SetActive(true);
        m_MenuMoveTween.AddOnFinished(delegate
        {
            m_TutorialCompletetionSection.SetActive(true);
            m_TutorialCompletetionMessage.text = string.Format("{0} your training is now complete", PlayerProfile.Username);
        });
        m_MenuMoveTween.PlayForward();
    }

    /// <summary>
    /// Each sensei tap shows the next message for the current key and closes the tutorial when none
    /// is left. For key 1 the focus moves from the rewards panel to the level panel: the first
    /// message shows at open, the first tap shows the second, the next tap closes.
    /// </summary>
    void SenseiTutorialHideButtonOnTap(GameObject go)
    {
        List<string> messages = null;
        if(SenseiTutorialMessages.ContainsKey(TutorialMessageKey))
        {
            messages = SenseiTutorialMessages[TutorialMessageKey];
        }

        if (TutorialMessageKey == 1)
        {
            BringPanelFront(m_MultiplayerRewardsContent, false);
            BringPanelFront(m_PlayerLevelContent, true);
        }

        if (null != messages && SenseiTutorialMessageIndex < messages.Count)
        {
            m_SenseiTutorialMessage.text = messages[SenseiTutorialMessageIndex++];
        }
        else if (m_HideTutorialOnTap)
        {
            HideSenseiTutorial();
        }
    }

    /// <summary>
    /// Closes the sensei, runs its end action and then restores panel depths.
    /// </summary>
    private void HideSenseiTutorial()
    {
        m_HideTutorialOnTap = true;
        m_SenseiTutorial.SetActive(false);

        if (null != SenseiTutorialEndAction)
        {
            SenseiTutorialEndAction();
        }

        // Depths are restored after the end action, so any panel that action raised is reset as
        // well.
        ResetFrontPanels();
    }

    #region -- reset front panel to 10 --

    /// <summary>
    /// Panels raised to depth 10 with their previous depths, so ResetFrontPanels can put them back.
    /// </summary>
    List<FrontPanel> m_PanelsInFront;

    /// <summary>
    /// Bring panel which contains the game object inn front or back
    /// </summary>
    /// <param name="panelGO">game object holding the panel; a panel is added if it has none</param>
    /// <param name="status">front or back</param>
    void BringPanelFront(GameObject panelGO, bool status)
    {
        // Raising records the panel's current depth once; a panel already at 10 is not recorded
        // again, so a reset cannot restore it to 10. Lowering sets depth 3 without recording. A
        // missing panel is added at depth 3, and the object is switched off and on again.
        if (null == m_PanelsInFront)
        {
            m_PanelsInFront = new List<FrontPanel>();
        }

        UIPanel panel = panelGO.GetComponent<UIPanel>();

        if (null == panel)
        {
            panel = panelGO.AddComponent<UIPanel>();
            panel.depth = 3;
            panelGO.SetActive(false);
        }

        if (status && panel.depth == 10)
        {
            return;
        }

        if (status)
        {
            m_PanelsInFront.Add(new FrontPanel(panel, panel.depth));
        }

        panel.depth = status ? 10 : 3;

        panelGO.SetActive(true);
    }

    /// <summary>
    /// Restores each raised panel to its recorded depth and empties the list; a null or empty list
    /// does nothing.
    /// </summary>
    void ResetFrontPanels()
    {
        if (null == m_PanelsInFront || m_PanelsInFront.Count == 0)
        { return; }

        foreach (FrontPanel fp in m_PanelsInFront)
        {
            Debug.Log("Old depth: " + fp.m_PanelsOldDepth);
            fp.m_Panel.depth = fp.m_PanelsOldDepth;
        }

        m_PanelsInFront.Clear();
    }

    #endregion


    #region - Railing projector related-

    /// <summary>
    /// Set when PopulateLeague has built the standings; CallToActionPrefabOnTap then reshows them
    /// instead of rebuilding, and a new league clears it.
    /// </summary>
    bool m_IsLeaguePopupPopulated = false;

    #endregion

    #region Member(s)

    /// <summary>
    /// Set by ShowResultsPanel; ShowSyncedResults waits for it before acting on results.
    /// </summary>
    bool m_ShowResultsPanelCalled = false;

    /// <summary>
    /// Set at the end of ShowButtons; guards repeat calls and the menu slides done by the tutorial
    /// end actions.
    /// </summary>
    bool m_ShowButtonsCalled = false;
    #endregion

    #region Power up Panel

    /// <summary>
    /// Popup flags read by BackButtonPressed to decide which popup to close first; they are set
    /// when their popups open and cleared by their close handlers.
    /// </summary>
    bool LeaguePopupShown = false;
    bool LeagueIntroPopupShown = false;
    bool JoinLeaguePopupShown = false;
    bool RaceEndRewardsShown = false;
    bool CardPurchasePopupShown = false;
    bool NoConnectionPopupShown = false;
    bool SharePopupShown = false;
    bool ProfileEditPopupShown = false;

    /// <summary>
    /// The two steps of the buy-cards popup; BoostCardsOkButtonOnTap moves the flag from step 1 to
    /// step 2.
    /// </summary>
    bool BuyCardsMenu1Shown = false;
    bool BuyCardsMenu2Shown = false;

    #endregion
}

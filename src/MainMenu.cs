/*
 * Runs the game's main-menu scene. It wires the menu's buttons, decides which startup popup claims
 * the screen, and reacts to Google Play and Facebook login states. It also runs the purchase
 * pipeline for characters, colours, coin packs, special offers and ad removal, and manages the
 * settings, friends, share and league popups. Start runs right away, but button handlers and most
 * static-event subscriptions are added half a second later in AddEventListeners, and OnDestroy
 * removes them. Popups coordinate through per-popup flags, which BackButtonPressed reads in
 * priority order, and through m_IsShowingPopup, which stops automatic popups from stacking.
 * Purchases go from a PurchaseItem overload through an optional store purchase to
 * MakePurchaseFromServer, which reports back through a (status, cardIds, message) callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameHub;
public class MainMenu: MonoBehaviour
{
	public UITexture m_BackgroundTexture;
	public GameObject m_StoreButton;
	public GameObject m_SotreButtonBadge;
	public GameObject m_SettingsButton;
	public GameObject m_HelpButton;
	/// <summary>
	/// Base layout dimensions exposed to the inspector; the layout code in this class sizes buttons
	/// from the background texture width instead.
	/// </summary>
	public float m_fBaseWidth;
	public float m_fBaseHeight;
	public UILabel m_VersionNumber;
	public AlertPopupScript m_Popup;
	public GameObject m_MismatchPopup;
	public PlayerInfoWidget m_PlayerInfoWidget;
	public GameObject m_AddCurrencyButton;
	public GameObject m_FriendsCenter;
	public GameObject m_FriendsCenterCloseButton;
	public GameObject m_FriendInvitesButton;
	public GameObject m_InvitesCount;
	
	public UILabel m_InvitesCountLabel;
	
	public GameInvitesPopupScript m_GameInvitesPopup;
	public GameObject m_MyCardsButton;
	/// <summary>
	/// Full-screen loading overlay and its caption, toggled by ShowLoading and HideLoading and
	/// shared by every network or purchase step in this class.
	/// </summary>
	public GameObject PurchaseLoading;
	public UILabel PurchaseLoadingLabel;
	public GameObject m_ShareButton;
	public AudioSource m_AudioSource;
	public GameObject m_SharePopup;
	public GameObject m_RateButton;
	public GameObject m_ShareCloseButton;
	public GameObject m_ShareFBButton;
	public GameObject m_ShareTwitterButton;
	public GameObject m_ShareSMSButton;
	public GameObject m_ShareEmailButton;
	public GameObject m_SettingsGroup;
	public UILabel m_PlayerName;
	public GameObject m_SoundButton;
	public GameObject m_SoundButtonStrikethrough;
	public GameObject m_SoundFxButton;
	public GameObject m_SoundFxButtonStrikethrough;
	public GameObject m_DoneButton;
	public GameObject m_GameCenterButton;
	public GameObject m_PrivacyPolicy;
	public GameObject m_CreditsButton;
	public GameObject m_RemoveAdsButton;
	public GameObject m_RestorePurchasesButton;
	public GameObject m_LowerButtons;
	public GameObject m_EmailSupportButton;
	public FacebookLoginButton m_FacebookButton;
	public GameObject m_LogoutButton;
	/// <summary>
	/// Spinner shown while a Facebook login started from settings is in progress; FacebookOnLogin
	/// hides it again.
	/// </summary>
	public UISprite m_Loader;
	public UICamera m_Camera;
	/// <summary>
	/// Settings toggle bound to GameManager.PlayAsAI; OnSettingsClicked copies the current value in
	/// and OnBotCheckBoxTap writes changes back.
	/// </summary>
	public UIToggle m_BotCheckBox;
	public CoinsHudScript m_CoinsHud;
	public GameObject m_SettingsContent;
	public GameObject m_SettingsBottomAnchor;
	public GameObject m_Credits;
	
	private IDictionary<string, object> m_ProfileObject;
	/// <summary>
	/// Provider name inserted into the logout warning texts through string.Format in
	/// LogoutButtonOnTap.
	/// </summary>
	public const string m_SocialProvider = "Google Play";
	
	public GameObject m_FriendsButton;
	public FriendsEditPopupScript m_FriendsPanel;
	public UIGrid m_FriendsGrid;
	/// <summary>
	/// Per-popup visibility flags. BackButtonPressed checks them in a fixed order so the back key
	/// closes the topmost known popup. Several of them also stop automatic popups, such as the
	/// league-expired prompt, from opening over another one.
	/// </summary>
	private bool SettingsPopupShown = false;
	public bool CreditsPopupShown = false;
	private bool FriendsPopupShown = false;
	private bool SharePopupShown = false;
	private bool HelpPopupShown = false;
	public bool MultiplayerUnlockedPopupShown = false;
	public bool UpdateNotesPopupShown = false;
	private bool NoConnectionPopupShown = false;
	private bool MismatchPopupShown = false;
	public bool AccountLinkedPopupShown = false;
	public bool ExistingUserPopupShown = false;
	public bool DailyRewardsPopupShown = false;
	public bool FBConnectedPopupShown = false;
	/// <summary>
	/// Set to true whenever a popup claims the screen, whether at startup, for the special offer or
	/// for daily missions. Automatic popups check it so that only one opens at a time. Within this
	/// class only HideSpecialOffer sets it back to false.
	/// </summary>
	public bool m_IsShowingPopup = false;
	public GameObject m_LeaguesButton;
	public GameObject m_OnlineFriendsSection;
	public UILabel m_OnlineFriendsCount;
	
	public HelpTutorialPopupScript m_HelpScript;
	public UserRegistrationPopupScript m_UserLoginPopup;
	public GameObject m_UpdateNotes;
	public GameObject m_MultiplayerUnlockedPopup;
	public GameObject m_DailyRewardsPanel;
	public GameObject m_DailyRewardsButton;
	public DailyRewardsScript m_DailyRewardsScript;
	/// <summary>
	/// When true, RefreshScreen skips its automatic daily-rewards fetch and the daily-missions
	/// auto-open that depends on it.
	/// </summary>
	public bool m_IsDailyRewardsShown = false;
	/// <summary>
	/// Cached by CheckPandaIsBought just before Facebook linking. Whether it is true decides if
	/// linking shows the connected popup, and it is passed into that popup.
	/// </summary>
	private bool HasBoughtPanda = false;
	public GameObject m_FBConnectedPopup;
	public GameObject m_WatchVideoButton;
	public GameObject m_WatchVideoLoading;
	
	public GameObject m_QuickRaceButton;
	public UILabel m_QuickRaceFee;
	public GameObject m_PracticeButton;
	public GameObject m_FBRaceButton;
	public UILabel m_FBRaceFee;
	public UISprite m_QuickRaceBG;
	public MapSelectorScript m_MapSelector;
	public JoinLeaguePopup m_JoinLeaguePopup;
	public GameObject m_CharacterSection;
	public CharacterSelectCarouselControl m_CharacterSelectionControl;
	
	/// <summary>
	/// Pending purchase target, set by OnCharacterBuyTap and read by the purchase callbacks.
	/// MakePurchaseFromServer clears both fields after it invokes the callback, so the callbacks
	/// must read them synchronously and not from later async continuations.
	/// </summary>
	private Character CharacterToPurchase;
	private CharacterColor CharacterColorToPurchase;
	
	public AudioClip m_CharacterPurchaseSound;
	public GameObject m_PlayerHudParticle;
	public UILabel m_CharacterName;
	public UILabel m_CharacterMessage;
	public GameObject m_CharacterMessagePanel;
	public GameObject m_CharacterColorPanel;
	public GameObject m_CharacterTipPanel;
	public UILabel m_CharacterTip;
	public UILabel m_CharacterCon;
	public CoinsTradePopupScript m_CoinsTradePopup;
	public AudioClip m_PlayerSpawnSound;
	
	public GameObject m_DailyMissionsButton;
	public GameObject m_DailyMissionsPanel;
	public DailyMissionsScript m_DailyMissionsScript;
	public GameObject m_DailyMissionsCount;
	public UILabel m_DailyMissionsCountLabel;

	public GameObject m_DMDailyRewardButton;
	
	public GameObject m_RewardsSpinner;

	// Time limited offer
	public GameObject m_SpecialOfferButton;
	public GameObject m_SpecialOfferPopup;
	public GameObject m_SpecialOfferPopupCloseButton;
	public GameObject m_SpecialOfferContent;
	public GameObject m_SpecialOfferPurchaseSuccess;
	public GameObject m_SpecialOfferPurchaseSuccessOkButton;
	public SkeletonAnimation m_SpecialOfferPurchaseSuccessCharacter;
	public UITexture m_SpecialOfferPopupImage;
	public GameObject m_SpecialOfferBuyButton;
	public GameObject m_SpecialOfferCancelButton;
	public UILabel m_SpecialOfferButtonTime;
	public UISprite m_SpecialOfferCharacterIcon;
	public HomeSpecialOffer m_HomeSpecialOffer;
	
	void Start()
	{
		// Handler registration is deferred by 0.5 s, so the menu's buttons do not respond to taps
		// during that first half second.
		Invoke("AddEventListeners",0.5f);
		
		GameManager.Instance.m_GameState = GameState.Menu;
		// The race type is a one-letter code that the other handlers overwrite: "t" for tutorial,
		// "q" for quick race, "f" for friends race and "p" for practice.
		GameManager.Instance.m_RaceType = "n";
		GameManager.Instance.m_AloneFriendRaceAttemptCount = 0;
		// Routes the platform back key to BackButtonPressed for as long as this scene is active.
		GameManager.SetBackButtonPressedCallback(BackButtonPressed);
		
		GameManager.Instance.StartMenuMusic();
		m_AudioSource = gameObject.GetComponent<AudioSource>();
		
		// Runs once with the current Google Play state so the settings button and any pending link
		// or mismatch are handled before the login event below fires.
		ProcessGameCenterLogin();
		
		// Both handlers just re-run the matching Process*Login method; OnDestroy removes them so
		// the static hubs do not call into a destroyed menu.
		GameHubManager.GooglePlay.OnLogin += HandleGCOnLogin;	
		GameHubManager.Facebook.OnLogin += HandleFBOnLogin;
		
		// With no username stored, the registration popup is shown instead of the normal menu. If
		// the tutorial is complete the player is asked for a name directly; otherwise the popup's
		// own menu is shown first.
		if (!GameHubManager.IsUsernamePresentInKeyChain)
		{
			Util.Log ("[MainMenu] - User not registered");
			if(Tutorial.IsComplete)
			{
				m_UserLoginPopup.m_Target = gameObject;
				m_UserLoginPopup.ShowUsernamePopup();
			}
			else
			{
				m_UserLoginPopup.m_Target = gameObject;
				m_UserLoginPopup.ShowMenu();
			}
		}
		else
		{
			// Returning-user path. It checks for new update notes, then opens at most one startup
			// popup in this order: mismatch, multiplayer-unlocked, Facebook-connect prompt. Each
			// one sets m_IsShowingPopup.
			CheckIfVersionUdpateShown();
			
			//NOTE : It should always have minor preference. Dont change this order.
			if (PlayerProfile.IsGameCenterMismatchAvailable)
			{
				m_IsShowingPopup = true;
				ShowMismatchPopupForGameCenter();
			}
			else if(PlayerProfile.IsFacebookMismatchAvailable)
			{
				m_IsShowingPopup = true;
				ShowMismatchPopupForFacebook();
			}
			
			// The multiplayer-unlocked popup is not an else branch of the mismatch checks, so it
			// can open on top of a mismatch popup; the Facebook prompt below cannot, because it
			// requires m_IsShowingPopup to be false.
			if(PlayerProfile.ShowMultiplayerUnlocked)
			{
				m_IsShowingPopup = true;
				ShowMultiplayerUnlocked();
			}
			else if (NinjumpAPI.IsSessionValid && !m_IsShowingPopup && PlayerProfile.Level >= 2 && !FacebookSDK.Instance.IsLoggedIn && FacebookSDK.Instance.FBConnectShownLevel != PlayerProfile.Level && FacebookSDK.Instance.FBConnectShownCount <= 10 && GameConfig.IsFacebookEnabled)
			{
				m_CharacterSelectionControl.ShowFBConnectPopup();
				m_IsShowingPopup = true;
				FacebookSDK.Instance.FBConnectShownLevel = PlayerProfile.Level;
				FacebookSDK.Instance.FBConnectShownCount ++;
			}
			InitMainMenu();
			
			// Read before the write below, so on the very first launch hasInstalledBefore is
			// false. Every launch after that reads true. In this code the result is only logged.
			bool hasInstalledBefore = LocalStorage.Instance.GetBoolOrDefault("app_is_installed");
			
			
			Util.Log("inter?? level = " + PlayerProfile.Level + " and was installed = " + hasInstalledBefore);
			if(hasInstalledBefore == true)
			{
				Util.Log("Show start inter" + PlayerProfile.Level);
				if(PlayerProfile.Level >= 7){
					Util.Log("Show start inter");
				}
			}
			
			LocalStorage.Instance.SetBool("app_is_installed", true);
			
			// Launch routing runs only if no startup popup was opened. A pending push notification
			// wins; otherwise a "Friends" scene attribute opens the friends center once, removing
			// the key first; otherwise the store badge is scheduled.
			if(!m_IsShowingPopup)
			{
				if(PushNotificationManager.LaunchNotification != null)
				{
					June.SceneManager.CheckLaunchOptionsAndLoadScene();
				}
				else if(June.SceneManager.SceneAttributes.ContainsKey("sceneSection") &&  June.SceneManager.SceneAttributes["sceneSection"] == (object)"Friends")
				{
					June.SceneManager.SceneAttributes.Remove("sceneSection");
					if(NinjumpAPI.IsSessionValid)
					{
						// A null sender makes the call look programmatic, but FriendsButtonOnTap
						// still runs CanProceedToGame and logs the tap event.
						FriendsButtonOnTap(null);
					}
				}
				else
				{
					Invoke("ShowStoreBadge",0.6f);
				}
			}
		}
		
		// Tapping the version label repeatedly turns on runtime logging; see OnVersionNumberTap.
		UIEventListener.Get(m_VersionNumber.gameObject).onClick = OnVersionNumberTap;
		
		m_CharacterSelectionControl.OnCharacterBuyTap += OnCharacterBuyTap;
		m_CharacterSelectionControl.OnCharacterSelectTap += OnCharacterSelectTap;
		m_CharacterSelectionControl.OnCharacterScrollEnd += OnCharacterScrollEnd;
		m_CharacterSelectionControl.RefreshHud += RefreshHud;
		
		// Carousel cells are 30% of the background width. For example, a 1200-unit-wide background
		// gives 360-unit cells.
		m_CharacterSelectionControl.cellWidth = m_BackgroundTexture.width * 0.3f;
		m_CharacterSelectionControl.gameObject.SetActive(true);
		
		// Starts the ad-availability poll, which keeps rescheduling itself until an ad can be
		// played.
		CheckIfAddAvailableAndShowButton();
		AdjustButtons();
	}
	
	/// <summary>
	/// Counts version-label taps for this scene instance only; it resets whenever the scene
	/// reloads.
	/// </summary>
	int VersionNumberTaps = 0;
	void OnVersionNumberTap(GameObject go)
	{
		// The counter stops at 6. Taps one to six only increment it, and the seventh and every
		// later tap turns on GameManager.IsRuntimeLogEnabled.
		if(VersionNumberTaps > 5)
		{
			Debug.LogError("OnVersionNumberTap - Log Enabled");
			GameManager.IsRuntimeLogEnabled = true;
		}
		else
		{
			VersionNumberTaps++;
			Debug.LogError("OnVersionNumberTap - " + VersionNumberTaps);
		}
	}
	
	/// <summary>
	/// Scales and spreads the three race buttons and the leagues and store buttons relative to the
	/// background width. With a 1400-unit background and a 200-unit quick-race bar, scaleFactor =
	/// 1400 / 3.5 / 200 = 2 and uiPos = 350. Practice moves to x = -350 and the friends race to x =
	/// 350. Leagues shifts right by 350 * (2 / 20) = 35 and the store shifts left by 35. All five
	/// buttons move up 7 units.
	/// </summary>
	void AdjustButtons()
	{
		int backgroundWidth = m_BackgroundTexture.width;
		int quickBarWidth = m_QuickRaceBG.width;
		
		// backgroundWidth is an int, but dividing by the float 3.5f promotes the expression to
		// float division, so no truncation happens here.
		float scaleFactor = backgroundWidth / 3.5f / quickBarWidth;
		
		Vector3 uiScale = m_PracticeButton.transform.localScale;
		
		// Only x and y are scaled; z keeps the practice button's existing value and is copied to
		// every button that receives uiScale.
		uiScale.x = uiScale.y = scaleFactor;
		
		m_PracticeButton.transform.localScale = uiScale;
		m_QuickRaceButton.transform.localScale = uiScale;
		m_FBRaceButton.transform.localScale = uiScale;
		
		float uiPos = backgroundWidth  / 4f;
		
		Vector3 btnPos = m_PracticeButton.transform.localPosition;
		
		// Practice and friends race are placed symmetrically at ±uiPos. The quick-race button
		// keeps its authored x and only moves up.
		btnPos.x = (uiPos) * -1;
		btnPos.y += 7;
		
		m_PracticeButton.transform.localPosition = btnPos;
		
		btnPos = m_FBRaceButton.transform.localPosition;
		btnPos.y += 7;
		btnPos.x = uiPos;
		
		m_FBRaceButton.transform.localPosition = btnPos;
		
		btnPos = m_QuickRaceButton.transform.localPosition;
		btnPos.y += 7;
		
		m_QuickRaceButton.transform.localPosition = btnPos;
		
		quickBarWidth = 134;
		m_LeaguesButton.transform.localScale = uiScale;
		btnPos = m_LeaguesButton.transform.localPosition;
		// Leagues and store are offset from their authored positions instead of being set
		// absolutely, so running AdjustButtons twice would shift them twice.
		btnPos.x += uiPos * (scaleFactor / 20);
		btnPos.y += 7;
		
		m_LeaguesButton.transform.localPosition = btnPos;
		
		m_StoreButton.transform.localScale = uiScale;
		btnPos = m_StoreButton.transform.localPosition;
		btnPos.x += (uiPos * (scaleFactor / 20)) * -1;
		btnPos.y += 7;
		
		m_StoreButton.transform.localPosition = btnPos;
	}
	
	void RefreshHud()
	{
		m_CoinsHud.Refresh();
	}
	
	/// <summary>
	/// Polls every 0.3 s until AdManager reports an ad, then shows the watch-video button once and
	/// stops polling. The CancelInvoke at the top ensures that an external call, such as the one
	/// after an ad finishes, does not leave two polls scheduled.
	/// </summary>
	void CheckIfAddAvailableAndShowButton()
	{
		CancelInvoke("CheckIfAddAvailableAndShowButton");
		if(AdManager.Instance.IsAdAvailable)
		{
			m_WatchVideoButton.SetActive(true);
			GameEvents.LogEvent("Home-WatchVideoBtnShown", false);
		}
		else
		{
			m_WatchVideoButton.SetActive(false);
			Invoke("CheckIfAddAvailableAndShowButton", 0.3f);
		}
	}
	
	/// <summary>
	/// Only cancels its own pending Invoke; it is scheduled from Start when no popup is showing.
	/// </summary>
	void ShowStoreBadge()
	{
		CancelInvoke("ShowStoreBadge");
	}
	
	/// <summary>
	/// True when the running build's version is greater than the last version stored in the
	/// player's profile. For example, 2.5 against a stored 2.4 is true.
	/// </summary>
	public bool IsUpdatedFirstRun
	{
		get
		{
			return NinjumpAPI.APP_VERSION > PlayerProfile.LastAppVersion;
		}
	}
	
	/// <summary>
	/// Resets the update-notes flag when the app version is newer than the stored one, then, if the
	/// notes are not yet marked as shown, records the current version, marks them shown and raises
	/// UpdateNotesPopupShown. For example, stored 2.4 and app 2.5 resets the flag and stores 2.5. A
	/// second launch on 2.5 finds UpdateNotesShown true and does nothing.
	/// </summary>
	private void CheckIfVersionUdpateShown()
	{
		if(NinjumpAPI.APP_VERSION > PlayerProfile.LastAppVersion)
		{
			PlayerProfile.UpdateNotesShown = false;
		}
		
		if(NinjumpAPI.APP_VERSION >= PlayerProfile.LastAppVersion && PlayerProfile.UpdateNotesShown == false)
		{
			PlayerProfile.LastAppVersion = NinjumpAPI.APP_VERSION;
			PlayerProfile.UpdateNotesShown = true;
			GameEvents.LogEvent("NewStuff-PopupShown", false);
			UpdateNotesPopupShown = true;
			GameEvents.LogEvent("UpdateNotesShown", false);
		}
	}
	

	/// <summary>
	/// Returns true when Facebook is disabled in config, or when the player is logged into Facebook
	/// without owning the character checked in CheckPandaIsBought. In the second case it also
	/// pushes the Facebook link to the server and shows the connected popup on success if the main
	/// menu is still loaded. It returns false otherwise.
	/// </summary>
	public bool RewardFBConnect()
	{
		if (!GameConfig.IsFacebookEnabled) {
			return true;
		}

		CheckPandaIsBought();
		
		if(GameHubManager.Facebook.IsLoggedIn && !HasBoughtPanda)
		{
			NinjumpAPI.UpdateFacebook(this.VerifyCallback<bool, string>
				((bool status, string errorMessage) =>
				{
					if(status && Application.loadedLevelName == "MainMenu")
					{
						ShowFBConnectedPopup();
					}
				}));
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Back-key dispatcher. Help and mismatch popups are checked first; each clears its own flag
	/// before closing and returns. The remaining popups form one else-if chain in priority order.
	/// Only when none is open does a quit confirmation appear, and confirming it saves the profile
	/// through ApplicationOnSuspending before quitting.
	/// </summary>
	void BackButtonPressed()
	{
		if(HelpPopupShown == true)
		{
			HelpPopupShown = false;
			
			if(null != m_HelpScript)
			{
				m_HelpScript.CloseButtonOnTap(null);
			}
			else
			{
				Debug.Log("[MainMenu] - HelpScript was null");
			}
			return;
		}
		
		if(MismatchPopupShown == true)
		{
			MismatchPopupShown = false;
			
			if(null != m_Popup)
			{
				m_Popup.OnNegativeButtonTap(null);
			}
			return;
		}
		
		if(DailyRewardsPopupShown == true)
		{
			m_DailyRewardsScript.BackButtonPressed();
		}
		else if(SettingsPopupShown == true)
		{
			HideSettingsPopup();
		}
		else if(CreditsPopupShown == true)
		{
			if(null != m_Credits)
			{
				m_Credits.GetComponent<CreditsScript>().Close();
			}
		}else if (FBConnectedPopupShown) {
			if(null != m_FBConnectedPopup)
			{
				m_FBConnectedPopup.GetComponent<FBConnectedPopupScript>().Close();
			}
		}
		else if(FriendsPopupShown == true)
		{
			// Inside the friends center, the back key first closes the nested add-friend popup and
			// only closes the center itself on a later press.
			if(m_FriendsPanel.IsAddFriendPopupShown())
				m_FriendsPanel.CloseAddFriendPopup();
			else
				FriendCenterCloseButtonOnTap(null);
		}
		else if(SharePopupShown == true)
		{
			ShareCloseButtonOnTap(null);
		}
		else if(m_UserLoginPopup.gameObject.activeInHierarchy && PlayerProfile.IsRegistered == false)
		{
			m_UserLoginPopup.BackButtonOnTap(null);
		}
		else if(MultiplayerUnlockedPopupShown == true)
		{
			MultiplayerUnlockedPopupShown = false;
			
			if(null != m_MultiplayerUnlockedPopup)
			{
				m_MultiplayerUnlockedPopup.SetActive(false);
			}
		}
		else if(UpdateNotesPopupShown == true)
		{
			if(null != m_UpdateNotes)
			{
				m_UpdateNotes.GetComponent<UpdateNotesScript>().Close();
			}
		}
		else if(NoConnectionPopupShown == true)
		{
			HideNoConnectionPopup();
		}
		else if(AccountLinkedPopupShown == true)
		{
			if(null != m_UserLoginPopup)
			{
				m_UserLoginPopup.AccountLinkedOkButtonOnTap(null);
			}
		}
		else if(null != m_MapSelector && m_MapSelector.gameObject.activeSelf == true)
		{
			m_MapSelector.Hide();
		}
		else
		{
			Etcetera.ShowAlert(Messeges.QUIT, Messeges.QUIT_GAME_MESSAGE, Messeges.No, Messeges.Yes, (buttonName) =>
			                   {
				if(buttonName == Messeges.Yes)
				{
					PlayerProfile.ApplicationOnSuspending();
					Application.Quit();
				}
			});
		}
	}
	
	private void HandleFBOnLogin(bool arg1, string arg2)
	{
		ProcessFacebookLogin();
	}
	
	/// <summary>
	/// Re-evaluates the Google Play state after any login event; both event arguments are ignored.
	/// </summary>
	private void HandleGCOnLogin(bool arg1, string arg2)
	{
		IGameHub gc = GameHubManager.GooglePlay;
		ProcessGameCenterLogin();
	}
	
	/// <summary>
	/// Starts a single-player tutorial race directly. The level chosen depends on whether the
	/// profile has recorded any races yet: level 8 with none, level 9 otherwise.
	/// </summary>
	private void StartTutorialRace()
	{
		GameManager.Instance.m_RaceType = "t";
		GameManager.Instance.m_GameMode = GameMode.SinglePlayer;
		
		GameManager.Instance.ChangeGameState(GameState.GamePlay);
		GameManager.Instance.ChangeLevel(PlayerProfile.RacesTotal == 0 ? 8 : 9);
	}
	
	/// <summary>
	/// The button is first activated and then hidden again if Google Play is disabled in config.
	/// Nothing changes if the button has no child label. When logged in and not ignored, the label
	/// shows the player's alias, or "Logged In" if the alias is empty; otherwise it shows the login
	/// prompt. Each string passes through the localization lookup.
	/// </summary>
	void UpdateGameCenterButtonInSettings()
	{
		if(null != m_GameCenterButton)
		{
			m_GameCenterButton.SetActive(true);
			
			UILabel gcButtonLabel = m_GameCenterButton.GetComponentInChildren<UILabel>();
			
			if(null != gcButtonLabel)
			{
				if(GameConfig.IsGooglePlayEnabled == false)
				{
					m_GameCenterButton.SetActive(false);
				}
				else
				{
					gcButtonLabel.text =  ScriptLocalization.Get((GameHubManager.GooglePlay.IsLoggedIn && GameHubManager.IgnoreGameCenter == false)? (string.IsNullOrEmpty(GameHubManager.GooglePlay.Alias) ? "Logged In" : GameHubManager.GooglePlay.Alias): "Log in to Google Play");
					
					UISprite gcButtonIconLogo = m_GameCenterButton.GetComponentInChildren<UISprite>();
					
					if(null != gcButtonIconLogo)
					{
						gcButtonIconLogo.spriteName = "gp_login";
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Reacts to the current Google Play hub state. The guard skips everything unless the loaded
	/// scene is MainMenu (compared case-insensitively) and this component still exists. Unity's
	/// overloaded null check catches a destroyed object that is still subscribed to the hub.
	/// </summary>
	void ProcessGameCenterLogin()
	{
		if(string.Compare(Application.loadedLevelName, "MainMenu", true) != 0 || null == this)
		{
			return;
		}
		
		UpdateGameCenterButtonInSettings();
		
		switch (GameHubManager.GooglePlay.State) 
		{
		case GameHubState.Success:
			InitMainMenu();
			break;
		// Found means the Google Play account belongs to an existing server user. The profile name
		// is taken from that player, the tutorial is marked complete, and the API is
		// re-initialised before the returning-user refresh.
		case GameHubState.Found:
			PlayerProfile.SetUserDetails(GameHubManager.GooglePlay.AssociatedPlayer.Name);
			Tutorial.State = TutorialState.TutotrialComplete;
			Tutorial.IsComplete = true;
			NinjumpAPI.Init(this.VerifyCallback<bool>((status)=>
			                {
				OnReturningUser();
			}));
			break;
		// GameManager.IsFacebookProcessed is set before calling ProcessFacebookLogin, so Facebook
		// is processed at most once per GameManager lifetime even if Google Play events keep
		// arriving.
		case GameHubState.NewUser:
			if (!GameManager.Instance.IsFacebookProcessed) {
				GameManager.Instance.IsFacebookProcessed = true;
				ProcessFacebookLogin();
			}
			break;
		// Unlinked means the device account is signed in but not attached to the server user. Its
		// id and alias are sent to the server, and only on success is the hub state promoted to
		// Success and the account-linked popup shown.
		case GameHubState.Unlinked:
			Util.Log("[Settings] - GCLoginCallback - Unlinked");
			ShowLoading("Loading...");
			NinjumpAPI.UpdateGooglePlayId(GameHubManager.GooglePlay.Id, GameHubManager.GooglePlay.Alias, this.VerifyCallback<bool>(status =>
			                                                                                                                       {
				HideLoading();
				if(status)
				{
					GameHubManager.GooglePlay.UpdateState(GameHubState.Success);
					HideSettingsPopup();
					m_UserLoginPopup.ShowAccountLinked(true);
				}
				
			}));
			break;
		case GameHubState.Mismatch:
			Util.Log("[MainMenu] ProcessGameCenter MISMATCH");
			ShowMismatchPopupForGameCenter();
			break;
		// Any state where Google Play did not produce a usable session re-enables input and falls
		// back to Facebook, again only once through IsFacebookProcessed. NoAccounts only
		// re-enables input.
		case GameHubState.LoggedOut:
		case GameHubState.LoggingIn:
		case GameHubState.LoginViewPresent:
		case GameHubState.Failed:
		case GameHubState.Disabled:
			ToggleTouch(true);
			
			if(!GameManager.Instance.IsFacebookProcessed)
			{
				GameManager.Instance.IsFacebookProcessed = true;
				ProcessFacebookLogin();
			}
			
			break;
		case GameHubState.NoAccounts:
			ToggleTouch(true);
			break;
		}
	}
	
	/// <summary>
	/// Facebook counterpart of ProcessGameCenterLogin without the scene guard. Success refreshes
	/// the menu; Found adopts the linked player and re-initialises the API; Unlinked links the
	/// account on the server; Mismatch opens the mismatch popup. Any other state does nothing.
	/// </summary>
	void ProcessFacebookLogin()
	{
		if (GameHubManager.Facebook.State == GameHubState.Success) 
		{
			InitMainMenu();
		}
		else if (GameHubManager.Facebook.State == GameHubState.Found) 
		{
			Util.Log ("[MainMenu] - FB Found - Setting User");
			PlayerProfile.SetUserDetails(GameHubManager.Facebook.AssociatedPlayer.Name);
			Tutorial.State = TutorialState.TutotrialComplete;
			Tutorial.IsComplete = true;
			
			NinjumpAPI.Init(this.VerifyCallback<bool>((status)=>
			                {
				OnReturningUser();
			}));
		}
		else if (GameHubManager.Facebook.State == GameHubState.Unlinked) 
		{
			Util.Log ("[Settings] - ProcessFBLogin - Unlinked");
			ShowLoading("Loading...");
			// Refreshes HasBoughtPanda before linking, although the result below only decides on
			// IsUpdatedFirstRun whether the connected popup appears.
			CheckPandaIsBought();
			NinjumpAPI.UpdateFacebook(this.VerifyCallback<bool, string>((status, error) =>
			                                                            {
				HideLoading();
				if(status)
				{
					GameHubManager.Facebook.UpdateState(GameHubState.Success);
					HideSettingsPopup();
					m_UserLoginPopup.ShowAccountLinked(false);
					if(IsUpdatedFirstRun)
					{
						ShowFBConnectedPopup();
					}
					
				}
			}));
		}
		else if (GameHubManager.Facebook.State == GameHubState.Mismatch) 
		{
			ShowMismatchPopupForFacebook ();
		}
	}
	
	/// <summary>
	/// Builds the menu once a session is available. It may run more than once per scene, from Start
	/// and again from each Success login state, so the steps below need to tolerate repeated calls.
	/// </summary>
	void InitMainMenu()
	{
		CheckContentUnlocked();
		
		if(GameConfig.IsFacebookEnabled && GameHubManager.Facebook.IsLoggedIn)
		{
			CheckPandaIsBought();
			
			// The server is always told about the Facebook link. Only players who do not yet own
			// the checked character get the connected popup; for the others the update is sent
			// with no callback.
			if(!HasBoughtPanda)
			{
				NinjumpAPI.UpdateFacebook(this.VerifyCallback<bool, string>((status, errorMessage) =>
				                                                            {
					if(status)
					{
						ShowFBConnectedPopup();
					}
					
				}));
			}
			else
			{
				NinjumpAPI.UpdateFacebook(null);
			}
			
		}
		
		RefreshScreen();
		
		// Remove before Add because Dictionary.Add throws when the key already exists, as it does
		// on a second InitMainMenu call.
		June.SceneManager.SceneAttributes.Remove("viaScene");
		June.SceneManager.SceneAttributes.Add("viaScene", "Home");
		// Hands screen dimming back to the OS setting for the menu.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		
		if(PhotonNetwork.connectionState == ConnectionState.Connected)
			JuneNetworking.FindFriends();
		
		m_InvitesCount.SetActive(false);
		
		GameManager.Instance.RequestManagerInstance.OnNewRequests += OnRequestsReceived;
		Messenger.AddListener("RequestAnswered", RefreshCounts);
		RefreshCounts();
		
		// The empty callback only warms the daily-reward cache. If rewards are already cached,
		// FetchDailyRewards still triggers a background refresh.
		FetchDailyRewards((rewards) =>
		                  {
		});
	}
	
	private void AnimateDailyBonusButton()
	{
		StartCoroutine(JuneFX.SingleBounceAndSqueeze(m_DailyRewardsButton));
	}
	
	/// <summary>
	/// Keeps the special-offer button's countdown current every frame while the button is visible.
	/// Once the remaining time reaches zero, the button and any open offer panel are hidden. Timed
	/// offers display as minutes and seconds; for example, 125 s remaining shows "2m 5s". Offers
	/// without a timer show the offer's TimeString instead.
	/// </summary>
	void LateUpdate()
	{
		if(m_SpecialOfferButton.activeInHierarchy && null != TimeLimitedOffer.CurrentOffer)
		{
			if(TimeLimitedOffer.CurrentOffer.OfferTimeRemaining.TotalSeconds <= 0)
			{
				m_SpecialOfferButton.SetActive(false);
				if(null != m_HomeSpecialOffer && m_HomeSpecialOffer.gameObject.activeInHierarchy)
				{
					m_HomeSpecialOffer.gameObject.SetActive(false);
				}
			}
			else if(TimeLimitedOffer.CurrentOffer.IsShowTimer)
			{
				if(TimeLimitedOffer.CurrentOffer.OfferTimeRemaining.TotalMinutes > 0)
				{
					m_SpecialOfferButtonTime.text= string.Format("{0}m {1}s", TimeLimitedOffer.CurrentOffer.OfferTimeRemaining.Minutes, TimeLimitedOffer.CurrentOffer.OfferTimeRemaining.Seconds);
				}
				if(TimeLimitedOffer.CurrentOffer.OfferTimeRemaining.TotalMinutes < 0)
				{
					if(TimeLimitedOffer.CurrentOffer.OfferTimeRemaining.TotalSeconds > 0)
					{
						m_SpecialOfferButtonTime.text = string.Format("{0}s", TimeLimitedOffer.CurrentOffer.OfferTimeRemaining.Seconds);
					}
				}
			}
			else
			{
				m_SpecialOfferButtonTime.text = TimeLimitedOffer.CurrentOffer.TimeString;
			}
		}
		
	}
	
	private void StartTutorial()
	{
		m_UserLoginPopup.m_Target = gameObject;
		m_UserLoginPopup.ShowLetsGoRaceScreen();
	}
	
	public void RefreshCoinsHud()
	{
		m_CoinsHud.Refresh();
	}
	
	public void AddAddCurrencyWithAnimation(string currencyType, int amount)
	{
		m_CoinsHud.AddCurrencyWithAnimation(currencyType, amount);
	}
	
	/// <summary>
	/// Redraws the player widget, version label, name, currency HUD and missions badge. Everything
	/// after that needs a valid session with a loaded player feature set.
	/// </summary>
	private void RefreshScreen()
	{
		m_PlayerInfoWidget.Refresh();
		// The version label packs status flags after "#1": "e" when the keychain is not
		// accessible, "p" when a push token is stored, "m" plus the matchmaking level when
		// matchmaking is on, and finally the best region code. For example, version 2.5 with an
		// accessible keychain, a stored token, matchmaking off and region R prints "V 2.5 #1pR".
		m_VersionNumber.text = String.Format("V {0:0.0#} #{1}{2}{3}{4}{5}",
		                                     NinjumpAPI.APP_VERSION,
		                                     1,
		                                     JuneKeyChain.IsKeyChainAccessible ? string.Empty : "e",
		                                     LocalStorage.Instance.HasKey("gcm_token") ? "p" : string.Empty,
		                                     Settings.IsMatchmakingEnabled ? "m" + NinjumpAPI.DeviceSettings.MatchMakingLevel : string.Empty,
		                                     JuneNetworkUtil.BestRegionCode
		                                     );
		m_PlayerName.text = PlayerProfile.PlayerName;
		RefreshCoinsHud();
		
		PopulateDailyMissionsCount();
		
		if(NinjumpAPI.IsSessionValid && NinjumpAPI.Player != null && NinjumpAPI.Player.GameFeaturesUnlocked != null)
		{
			if(PlayerProfile.IsLeagueUnlocked)
			{
				m_LeaguesButton.SetActive(true);
				CheckLeague();
			}
			
			// Daily missions open automatically only when the update notes and the
			// multiplayer-unlocked popup are both hidden. The rewards must also be claimable
			// today, must not already have opened this run (GameManager.DailyMissionsShow), the
			// scene must still be MainMenu, and no other popup may be showing.
			if(null == m_UpdateNotes || m_UpdateNotes.activeInHierarchy == false)
			{
				if(null == m_MultiplayerUnlockedPopup || m_MultiplayerUnlockedPopup.activeInHierarchy == false)
				{
					if(m_IsDailyRewardsShown == false)
					{
						FetchDailyRewards(this.VerifyCallback<DailyReward>((rewards) =>
						                                             {
							if (rewards != null && rewards.CanClaimToday && GameManager.DailyMissionsShow == false && Application.loadedLevelName == "MainMenu" && m_IsShowingPopup == false) 
							 {
							   GameManager.DailyMissionsShow = true;
							   DailyMissionsButtonOnTap(null);
							   
							   // Starts the scale tween on the daily-reward button inside the
							   // missions panel, if it has one.
							   TweenScale t = m_DMDailyRewardButton.GetComponent<TweenScale>();
							   if(null != t)
							   {
								 t.enabled = true;
								 t.PlayForward();
							   }
							 }
							
						}));
					}
				}
			}
			
			// A cached offer is shown while it still has time left. An expired or missing offer
			// triggers a fresh fetch, whose callback shows the button if an offer comes back.
			if(TimeLimitedOffer.CurrentOffer != null)
			{
				Debug.Log("Offer is not null");
				if(TimeLimitedOffer.CurrentOffer.OfferTimeRemaining.TotalSeconds > 0)
				{
					Debug.Log("Offer is valid: "+TimeLimitedOffer.CurrentOffer.LastOfferShownTime.ToString());
					ShowSpecialOfferButton();
				}
				else
				{
					Debug.Log("Offer time over. Fetching offer.");
					FetchHomeOffer();
				}
			}
			else
			{
				Debug.Log("Offer is null. Fetching new.");
				FetchHomeOffer();
			}
		}
	}
	
	void FetchHomeOffer()
	{
		NinjumpAPI.GetOfferForHome(this.VerifyCallback<TimeLimitedOffer>((offer) =>
		                                                           {
			if(Application.loadedLevelName == "MainMenu" && offer != null)
			{
				ShowSpecialOfferButton();
			}
		}));
	}
	
	/// <summary>
	/// Shows the special-offer button only for an unpurchased offer that has a character. The icon
	/// sprite name is the character's atlas name, with "Red" appended when the offer also carries a
	/// colour, and it is scaled to 1.5x after pixel-perfect sizing.
	/// </summary>
	void ShowSpecialOfferButton()
	{
		if(TimeLimitedOffer.IsPurchased)
		{
			return;
		}
		
		if(TimeLimitedOffer.CurrentOffer == null)
		{
			return;
		}
		
		if(TimeLimitedOffer.CurrentOffer.OfferCharacter == null)
		{
			return;
		}
		
		m_SpecialOfferButton.SetActive (true);
		
		string characterIconAtlas = TimeLimitedOffer.CurrentOffer.OfferCharacter.CharacterAtlas;
		
		if(TimeLimitedOffer.CurrentOffer.OfferCharacterColor != null)
		{
			characterIconAtlas +="Red";
		}
		
		m_SpecialOfferCharacterIcon.spriteName = characterIconAtlas;
		m_SpecialOfferCharacterIcon.MakePixelPerfect();
		
		m_SpecialOfferCharacterIcon.gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
		
		// The full offer popup opens automatically only once (TimeLimitedOffer.IsFullPopupShown)
		// and only when no other popup has the screen. m_IsShowingPopup is set first so that
		// competing automatic popups stay away.
		if(TimeLimitedOffer.IsFullPopupShown == false && m_IsShowingPopup == false && MultiplayerUnlockedPopupShown == false)
		{
			m_IsShowingPopup = true;
			SpecialOfferButtonOnTap(null);
		}
		
		GameEvents.LogEvent("HomeTimeLimitedOfferButtonShown", new Dictionary<string, string> {{"Offer-Id", TimeLimitedOffer.CurrentOffer.Title}}, false);
	}
	
	/// <summary>
	/// The missions badge shows the unclaimed reward count and is hidden at zero.
	/// </summary>
	public void PopulateDailyMissionsCount()
	{
		if(MissionManager.UnclaimedRewardsCount > 0)
		{
			m_DailyMissionsCount.SetActive(true);
			m_DailyMissionsCountLabel.text = MissionManager.UnclaimedRewardsCount.ToString();
		}
		else
		{
			m_DailyMissionsCount.SetActive(false);
		}
	}
	
	/// <summary>
	/// A null sender marks an automatic open from RefreshScreen, which only requires a valid
	/// session. A real tap goes through CanProceedToGame, which also blocks when a new version is
	/// available. Either way the panel stays closed while the multiplayer-unlocked popup or the
	/// special-offer panel is visible, and only real taps are logged.
	/// </summary>
	public void DailyMissionsButtonOnTap(GameObject go)
	{
		if(null == go)
		{
			if(NinjumpAPI.IsSessionValid == false)
			{
				return;
			}
		}
		else
		{
			if(CanProceedToGame() == false)
			{
				return;
			}
		}
		
		if(null != m_MultiplayerUnlockedPopup && m_MultiplayerUnlockedPopup.activeInHierarchy)
		{
			return;
		}
		
		if(null != m_HomeSpecialOffer && m_HomeSpecialOffer.gameObject.activeInHierarchy)
		{
			return;
		}
		
		m_DailyMissionsScript.m_Target = this;
		m_DailyMissionsPanel.SetActive(true);
		m_DailyMissionsScript.Refresh();
		m_DailyMissionsScript.PopulateCounts();
		
		m_IsShowingPopup = true;
		
		if(null != go)
		{
			GameEvents.LogEvent("Home-SenseiTap", false);
		}
	}
	
	public void ShowRewardSpinner(string rewardType, string rewardValue)
	{
		m_RewardsSpinner.SetActive(true);
		RewardSpinnerScript rScript = m_RewardsSpinner.GetComponent<RewardSpinnerScript>();
		rScript.RewardType = rewardType;
		rScript.RewardValue = rewardValue;
		rScript.Show();
	}
	
	public void DailyRewardsButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		GameEvents.LogEvent("Home-DailyRewardTap", false);
		FetchDailyRewards(ShowDailyRewards);
	}
	
	/// <summary>
	/// Serves cached rewards immediately and refreshes the cache in the background without a
	/// callback. With no cache, or with a null callback, it fetches from the server and routes the
	/// result through VerifyCallback.
	/// </summary>
	void FetchDailyRewards(Action<DailyReward> callback)
	{
		if (NinjumpAPI.DailyRewards != null && callback != null) {
			callback(NinjumpAPI.DailyRewards);
			NinjumpAPI.GetDailyRewardsCalendar(null);
		} else {
			NinjumpAPI.GetDailyRewardsCalendar(this.VerifyCallback<DailyReward>(callback));
		}
	}
	
	/// <summary>
	/// Opens the daily-rewards panel only if the scene is still MainMenu, this component is alive,
	/// no update notes or multiplayer popup is visible, and rewards are not null.
	/// DailyRewardsScript receives the data and this menu as its target through static fields.
	/// </summary>
	void ShowDailyRewards(DailyReward rewards)
	{
		if(Application.loadedLevelName == "MainMenu" && (null != this))
		{
			if(null == m_UpdateNotes || m_UpdateNotes.activeInHierarchy == false)
			{
				if(null == m_MultiplayerUnlockedPopup || m_MultiplayerUnlockedPopup.activeInHierarchy == false)
				{
					if(rewards != null)
					{
						DailyRewardsScript.Rewards = rewards;
						DailyRewardsScript.m_Target = this.gameObject.GetComponent<MainMenu>();
						m_DailyRewardsPanel.SetActive(true);
						DailyRewardsPopupShown = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Plays a rewarded ad. After it finishes, the availability poll restarts whether or not the ad
	/// completed. Only a completed ad reports to the server, which answers with a currency type and
	/// amount; that reward is animated into the HUD unless the player has left MainMenu or the type
	/// is empty.
	/// </summary>
	private void VideoAdsButtonOnTap(GameObject go)
	{
		if (CanProceedToGame() == false) 
		{
			return ;
		}
	
		GameEvents.LogEvent("Home-WatchVideoTap", false);
		
		if(AdManager.Instance.IsAdAvailable)
		{
			Util.Log("[MainMenu] VideoAdButtonOnTap");
			AdManager.Instance.PlayAd((status) =>
			                          {
				Util.Log("[MainMenu] VideoAdManager.Show Callback hasCompleted:" +status);
				
				CheckIfAddAvailableAndShowButton();
				if(status)
				{
					m_WatchVideoLoading.SetActive(true);
					NinjumpAPI.VideoAdWatched(0, this.VerifyCallback<string, int>((CurrencyType, amount) =>
				                                                  {
						if(June.SceneManager.CurrentScene != "MainMenu")
						{
							return;
						}
						
						m_WatchVideoLoading.SetActive(false);
				      
						Util.Log("[MainMenu] received " + CurrencyType + " : " + amount);
						
						if(string.IsNullOrEmpty(CurrencyType) == false)
						{
							m_CoinsHud.AddCurrencyWithAnimation(CurrencyType, amount);
						}
				      
					}));
				   
				    GameEvents.LogEvent("Home-WatchVideoShown", false);
				}
			});
		}
	}
	
	/// <summary>
	/// Removes every static-event subscription so managers that outlive the scene do not call into
	/// this destroyed component. The GameCenter unsubscribe is harmless when no handler was added,
	/// because removing an absent delegate does nothing in C#.
	/// </summary>
	void OnDestroy()
	{
		GameManager.Instance.RequestManagerInstance.OnNewRequests -= OnRequestsReceived;
		NinjumpAPI.OnSessionReceived -= RefreshScreen;
		GameHubManager.GameCenter.OnLogin -= HandleGCOnLogin;
		GameHubManager.GooglePlay.OnLogin -= HandleGCOnLogin;
		GameHubManager.Facebook.OnLogin -= HandleFBOnLogin;
		NinjumpAPI.OnFriendsStatusUpdated -= OnFriendsStatusUpdated;
		MissionManager.AchievementCompleted -= OnAchievementCompleted;
		MissionManager.DailyMissionCompleted -= OnMissionCompleted;
		
	}
	
	/// <summary>
	/// Runs once, 0.5 s after Start. It records the background size as the scene manager's screen
	/// size and attaches every button handler with +=, so a second call would double each handler.
	/// It also subscribes to the session, friends-status and mission events that OnDestroy removes.
	/// </summary>
	void AddEventListeners()
	{
		CancelInvoke("AddEventListeners");
		June.SceneManager.m_ScreenSize = new Vector2(m_BackgroundTexture.width, m_BackgroundTexture.height);
		UIEventListener.Get(m_StoreButton).onClick += OnStoreClicked;
		UIEventListener.Get(m_SettingsButton).onClick += OnSettingsClicked;
		UIEventListener.Get(m_DoneButton).onClick += DoneClicked;
		UIEventListener.Get(m_SoundButton).onClick += SoundButtonClicked;
		UIEventListener.Get(m_SoundFxButton).onClick += SoundFXButtonClicked;
		UIEventListener.Get(m_FacebookButton.gameObject).onClick += FacebookButtonOnTap;
		UIEventListener.Get(m_LeaguesButton.gameObject).onClick += LeaguesButtonOnTop;
		EventDelegate.Add(m_BotCheckBox.onChange, OnBotCheckBoxTap);
		
		UIEventListener.Get(m_FriendInvitesButton).onClick += FriendsButtonOnTap;
		UIEventListener.Get(m_MyCardsButton).onClick += MyCardsButtonOnTap;
		UIEventListener.Get(m_FriendsCenterCloseButton).onClick += FriendCenterCloseButtonOnTap;
		
		UIEventListener.Get(m_GameCenterButton).onClick += GameCenterButtonOnTap;
		UIEventListener.Get(m_PrivacyPolicy).onClick += PrivacyPolicyOnTap;
		UIEventListener.Get(m_CreditsButton).onClick += CreditsButtonOnTap;
		UIEventListener.Get(m_RemoveAdsButton).onClick += RemoveAdsButtonOnTap;
		UIEventListener.Get(m_RestorePurchasesButton).onClick += RestorePurchasesButtonOnTap;
		UIEventListener.Get(m_HelpButton).onClick += HelpButtonOnTap;
		UIEventListener.Get(m_LogoutButton).onClick += LogoutButtonOnTap;
		UIEventListener.Get(m_EmailSupportButton).onClick += EmailButtonClicked;
		
		UIEventListener.Get(m_ShareButton).onClick += ShareButtonOnTap;
		UIEventListener.Get(m_ShareCloseButton).onClick += ShareCloseButtonOnTap;
		UIEventListener.Get(m_RateButton).onClick += RateButtonOnTap;
		UIEventListener.Get(m_ShareFBButton).onClick += ShareFBButtonOnTap;
		UIEventListener.Get(m_ShareTwitterButton).onClick += ShareTwitterButtonOnTap;
		UIEventListener.Get(m_ShareSMSButton).onClick += ShareSMSButtonOnTap;
		UIEventListener.Get(m_ShareEmailButton).onClick += ShareEmailButtonOnTap;
		UIEventListener.Get(m_DailyMissionsButton).onClick += DailyMissionsButtonOnTap;
		UIEventListener.Get(m_WatchVideoButton).onClick += VideoAdsButtonOnTap;
		
		UIEventListener.Get(m_SpecialOfferButton).onClick += SpecialOfferButtonOnTap;
		UIEventListener.Get(m_SpecialOfferBuyButton).onClick += SpecialOfferBuyButtonOnTap;
		UIEventListener.Get(m_SpecialOfferCancelButton).onClick += SpecialOfferCancelButtonOnTap;
		UIEventListener.Get(m_SpecialOfferPurchaseSuccessOkButton).onClick += SpecialOfferPurchaseSuccessOkButtonOnTap;
		
		UIEventListener.Get(m_QuickRaceButton).onClick += QuickRaceButtonOnTap;
		UIEventListener.Get(m_FBRaceButton).onClick += FriendsRaceButtonOnTap;
		UIEventListener.Get(m_PracticeButton).onClick += PracticeButtonOnTap;
		
		m_MapSelector.OnMapSelected += HandleOnMapSelected;
		NinjumpAPI.OnSessionReceived += RefreshScreen;
		
		m_CoinsHud.m_Target = this.gameObject;
		
		NinjumpAPI.OnFriendsStatusUpdated += OnFriendsStatusUpdated;
		
		MissionManager.AchievementCompleted += OnAchievementCompleted;
		MissionManager.DailyMissionCompleted += OnMissionCompleted;
	}
	
	/// <summary>
	/// Mission events are static, so the Unity null check skips the badge update if this menu has
	/// already been destroyed.
	/// </summary>
	private void OnMissionCompleted(DailyMission mission)
	{
		if(null != this)
		{
			PopulateDailyMissionsCount();
		}
	}
	
	private void OnAchievementCompleted(Achievement achievement)
	{
		if(null != this)
		{
			PopulateDailyMissionsCount();
		}
	}
	
	/// <summary>
	/// Buys the current time-limited offer. It requires a device account first, then shows the
	/// loading overlay and hides the offer popup. Offers paid with real money become a one-quantity
	/// StoreItem and go through the store purchase. Other offers are wrapped as an "offer" game
	/// element and bought with the offer's in-game currency. Both routes finish in
	/// PurchaseSpecialOfferSuccessfull.
	/// </summary>
	void SpecialOfferBuyButtonOnTap(GameObject go)
	{
		if(TimeLimitedOffer.CurrentOffer == null)
		{
			return;
		}
		
		if(Etcetera.CheckIfAccountPresent() == false)
		{
			Etcetera.ShowAlert(Messeges.Login, Messeges.Please_login_to_a_Google_Account_via_your_device_settings_, Messeges.Ok);
			return;
		}
		
		ShowLoading("Purchasing Offer...");
		
		m_SpecialOfferPopup.SetActive(false);
		StoreItem specialOffer = null;
		
		Debug.Log("[StoreScene] - SpecialOfferBuyButtonOnTap - " + TimeLimitedOffer.CurrentOffer.GameElementId + " " + TimeLimitedOffer.CurrentOffer.ProductId+ " IsInApp "+TimeLimitedOffer.CurrentOffer.IsInAppPurchase);
		
		GameEvents.ViaScreen = "Store";
		
		if (TimeLimitedOffer.CurrentOffer.IsInAppPurchase) 
		{
			Debug.Log("[StoreScene] - Special Offer with InApp - " + TimeLimitedOffer.CurrentOffer.GameElementId + " " + TimeLimitedOffer.CurrentOffer.ProductId);
			specialOffer = new StoreItem ();
			specialOffer.Id = TimeLimitedOffer.CurrentOffer.GameElementId;
			specialOffer.Name = TimeLimitedOffer.CurrentOffer.Title;
			specialOffer._DefaultPrice = TimeLimitedOffer.CurrentOffer.Cost;
			specialOffer.ProductId = TimeLimitedOffer.CurrentOffer.ProductId;
			specialOffer.Quantity = 1;
			PurchaseItem (specialOffer, null, true, PurchaseSpecialOfferSuccessfull);
		} 
		else 
		{
			GameElement gameElement = GameElement.GetElementBy (TimeLimitedOffer.CurrentOffer.GameElementId, "offer", 1, TimeLimitedOffer.CurrentOffer.Currency, TimeLimitedOffer.CurrentOffer.Cost);
			PurchaseItem (gameElement, TimeLimitedOffer.CurrentOffer.Currency, true, PurchaseSpecialOfferSuccessfull);
		}
		GameEvents.LogEvent("HomeTimeLimitedPopupBuyButtonTap", new Dictionary<string, string> {{"Offer-Id", TimeLimitedOffer.CurrentOffer.Title}}, false);
	}
	
	/// <summary>
	/// On success, shows the purchase-success view, hides the offer button, marks the offer
	/// purchased and focuses the carousel on the offer's character. On failure, the offer popup
	/// hidden by the buy tap comes back with a failure message.
	/// </summary>
	void PurchaseSpecialOfferSuccessfull(bool status, string[] cardIds, string errorMessage)
	{
		if (status) 
		{
			RefreshCoinsHud ();
			HideLoading ();
			ShowSpecialOfferPurchaseSuccessPopup();
			
			m_SpecialOfferButton.SetActive(false);
			TimeLimitedOffer.IsPurchased = true;
			// Cost.ToString("#.##") drops a leading zero and trailing zeros, so 0.99 logs as ".99"
			// and 5 logs as "5".
			GameEvents.LogEvent("OffersPurchaseSucces", new Dictionary<string, string> {{"OfferId", TimeLimitedOffer.CurrentOffer.GameElementId}, {"OfferName", TimeLimitedOffer.CurrentOffer.Description}, {"OfferCurrency", TimeLimitedOffer.CurrentOffer.Currency}, {"OfferValue", TimeLimitedOffer.CurrentOffer.Cost.ToString ("#.##")}}, false);
			GameEvents.LogEvent("HomeTimeLimitedPopupBuySuccess", new Dictionary<string, string> {{"Offer-Id", TimeLimitedOffer.CurrentOffer.Title}}, false);
			
			if(TimeLimitedOffer.CurrentOffer != null && TimeLimitedOffer.CurrentOffer.OfferCharacter != null )
			{
				m_CharacterSelectionControl.SetCharacterInFocus(TimeLimitedOffer.CurrentOffer.OfferCharacter, false);
			}
		} 
		else 
		{
			m_SpecialOfferPopup.SetActive(true);
			ShowNativePopup (string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
		}
	}
	
	/// <summary>
	/// Swaps the success view's Spine character to the offer character's front skeleton and loops
	/// the "Front" animation on track 0. If no skeleton data exists, the view stays shown without
	/// changing the character. The character's default colour code is applied when one is set.
	/// </summary>
	void ShowSpecialOfferPurchaseSuccessPopup()
	{
		m_SpecialOfferContent.SetActive(false);
		m_SpecialOfferPurchaseSuccess.SetActive(true);
		
		SkeletonDataAsset skeletonDataAsset = AssetManager.Instance.GetSkeletonDataForFrontCharacter(TimeLimitedOffer.CurrentOffer.OfferCharacter.CharacterAtlas);
		
		if(skeletonDataAsset == null)
		{
			Util.Log("[HomeSpecialOffer] Front Skeleton data not found");
			return;
		}
		
		m_SpecialOfferPurchaseSuccessCharacter.skeletonDataAsset = skeletonDataAsset;
		// Reset rebuilds the skeleton after its data asset changes, so it must come before the
		// animation is set.
		m_SpecialOfferPurchaseSuccessCharacter.Reset();
		
		m_SpecialOfferPurchaseSuccessCharacter.state.SetAnimation(0, "Front", true);
		
		if(!string.IsNullOrEmpty(TimeLimitedOffer.CurrentOffer.OfferCharacter.DefaultCharacterColorValue))
		{
			TimeLimitedOffer.CurrentOffer.OfferCharacter.SetCharacterColor(m_SpecialOfferPurchaseSuccessCharacter.skeleton, Util.GetColorByCode(TimeLimitedOffer.CurrentOffer.OfferCharacter.DefaultCharacterColorValue));
		}
	}
	
	void SpecialOfferPurchaseSuccessOkButtonOnTap(GameObject go)
	{
		m_SpecialOfferContent.SetActive(true);
		m_SpecialOfferPurchaseSuccess.SetActive(false);
		HideSpecialOffer();
	}
	
	void SpecialOfferCancelButtonOnTap(GameObject go)
	{
		HideSpecialOffer();
		GameEvents.LogEvent("HomeTimeLimitedPopupCancelButtonTap", new Dictionary<string, string> {{"Offer-Id", TimeLimitedOffer.CurrentOffer.Title}}, false);
	}
	
	void HideSpecialOffer()
	{
		m_SpecialOfferPopup.SetActive(false);
		m_IsShowingPopup = false;
	}
	
	/// <summary>
	/// Shows the loading overlay, then populates from the cached home offer or fetches one.
	/// PopulateOffer hides the overlay in both cases.
	/// </summary>
	void SpecialOfferButtonOnTap(GameObject go)
	{
		ShowLoading("Fetching Special Offer");
		if(NinjumpAPI.HomeSpecialOffer == null)
		{
			NinjumpAPI.GetOfferForHome(this.VerifyCallback<TimeLimitedOffer>(PopulateOffer));
		}
		else
		{
			PopulateOffer(NinjumpAPI.HomeSpecialOffer);
		}
	}
	
	/// <summary>
	/// A null offer shows a "no offers" alert. Otherwise the offer panel opens and
	/// TimeLimitedOffer.IsFullPopupShown is set, which stops ShowSpecialOfferButton from opening it
	/// again automatically.
	/// </summary>
	void PopulateOffer(Offer offer)
	{
		HideLoading();
		
		if(null == offer)
		{
			Etcetera.ShowAlert ("Special Offer", "No offers found!", "Ok");
			return;
		}
		
		m_HomeSpecialOffer.gameObject.SetActive(true);
		m_HomeSpecialOffer.Populate(offer);
		
		TimeLimitedOffer.IsFullPopupShown = true;
		
		GameEvents.LogEvent("HomeTimeLimitedPopupShown", new Dictionary<string, string> {{"Offer-Id", TimeLimitedOffer.CurrentOffer.Title}}, false);
	}
	
	void QuickRaceButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		if(NinjumpAPI.IsSessionValid == false)
		{
			ShowNoConnectionPopup();
			return;
		}
		
		GameManager.Instance.m_RaceType = "q";
		
		GameManager.Instance.m_GameMode = GameMode.Multiplayer;
		
		// If the Photon region differs from the best measured region, a reconnect to that region
		// starts before the lobby loads.
		if(JuneNetworking.IsRegionMismatch(JuneNetworkUtil.BestRegionCode))
		{
			JuneNetworking.ConnectToPhotonRegion(JuneNetworkUtil.BestRegionCode);
		}
		
		bool loading = false;
		// While still in a room, or joining or leaving one, the lobby is pushed with its loading
		// screen and Loading.m_WaitForRoomExit is set so the loading step waits for the room to be
		// left.
		if(PhotonNetwork.inRoom || PhotonNetwork.connectionStateDetailed == ClientState.Joining || PhotonNetwork.connectionStateDetailed == ClientState.Leaving)
		{
			loading = true;
			Loading.m_WaitForRoomExit = true;
		}
		June.SceneManager.PushScene("Lobby", loading);
		
	}
	
	/// <summary>
	/// Same flow as QuickRaceButtonOnTap, but tags the race as "f" (friends).
	/// </summary>
	void FriendsRaceButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		if(NinjumpAPI.IsSessionValid == false)
		{
			ShowNoConnectionPopup();
			return;
		}
		
		GameManager.Instance.m_RaceType = "f";
		
		GameManager.Instance.m_GameMode = GameMode.Multiplayer;
		
		if(JuneNetworking.IsRegionMismatch(JuneNetworkUtil.BestRegionCode))
		{
			JuneNetworking.ConnectToPhotonRegion(JuneNetworkUtil.BestRegionCode);
		}
		
		bool loading = false;
		if(PhotonNetwork.inRoom || PhotonNetwork.connectionStateDetailed == ClientState.Joining || PhotonNetwork.connectionStateDetailed == ClientState.Leaving)
		{
			loading = true;
			Loading.m_WaitForRoomExit = true;
		}
		
		June.SceneManager.PushScene("Lobby", loading);
		
	}
	
	void PracticeButtonOnTap(GameObject go)
	{
		GameEvents.LogEvent("RaceType-PracticeTap", false);
		// Opens the map selector; the chosen level comes back through HandleOnMapSelected, which
		// starts a single-player practice race.
		m_MapSelector.Show(true, 0);
	}
	
	void HandleOnMapSelected(int selectedLevelNumber)
	{
		GameManager.Instance.m_RaceType = "p";
		GameManager.Instance.m_GameMode = GameMode.SinglePlayer;
		GameManager.Instance.ChangeGameState(GameState.GamePlay);
		GameManager.Instance.ChangeLevel(selectedLevelNumber);
	}
	
	/// <summary>
	/// Remembers the character for the purchase callbacks. An unowned character is bought itself.
	/// An owned character means the selected colour is being bought, and that colour is stored as
	/// well. Currency types are lowercased because PurchaseItem compares them against "coin",
	/// "jade" and "usd".
	/// </summary>
	void OnCharacterBuyTap(Character character, string selectedColor)
	{
		if(NinjumpAPI.IsSessionValid == false)
		{
			ShowNoConnectionPopup();
			return;
		}
		
		CharacterToPurchase = character;
		
		if(!character.IsPurchased)
		{
			GameEvents.ViaScreen = "RaceScreen";
			PurchaseItem(character.Id, character.CurrencyTypeStr.ToLower(), false, PurchaseCharacterSuccessfull);
		}
		else
		{
			CharacterColor colorToBePurchased = character.GetCharacterColorByValue(selectedColor);
			CharacterColorToPurchase = colorToBePurchased;
			
			PurchaseItem(colorToBePurchased.Id, colorToBePurchased.CurrencyTypeStr.ToLower(), false, PurchaseColorSuccessfull);
		}
	}
	
	void OnCharacterSelectTap(Character character, string selectedColor)
	{
		if(NinjumpAPI.IsSessionValid == false)
		{
			ShowNoConnectionPopup();
			return;
		}
		
		// Re-selecting the character and colour already equipped is a no-op, so no server call or
		// loading overlay appears.
		if(character.Name == PlayerProfile.CurrentCharacter.Name && selectedColor == PlayerProfile.CurrentCharacterColor)
		{
			return;
		}
		
		SetCurrentCharacterAndColor(character, selectedColor);
	}
	
	/// <summary>
	/// Runs when the carousel settles on a character. It plays the spawn sound and particles, fills
	/// in the name and message, and restarts the message and colour-panel tweens from the
	/// beginning. The tip panel is shown only when both the pro and the con text exist, prefixed "+
	/// " and "- ".
	/// </summary>
	void OnCharacterScrollEnd(Character character)
	{
		PlaySound(m_PlayerSpawnSound);
		
		ShowCharacterParticleAnimation(character.CharacterAtlas);
		
		m_CharacterName.text = character.Name;
		m_CharacterMessage.text = character.Message;
		
		TweenScale ts = m_CharacterMessagePanel.GetComponent<TweenScale>();
		ts.ResetToBeginning();
		ts.PlayForward();
		
		TweenPosition tp = m_CharacterColorPanel.GetComponent<TweenPosition>();
		tp.ResetToBeginning();
		tp.PlayForward();
		
		TweenScale ts_ = m_CharacterColorPanel.GetComponent<TweenScale>();
		ts_.ResetToBeginning();
		ts_.PlayForward();
		
		if (string.IsNullOrEmpty(character.CharacterAttributes.Summary.CharacterTip) || string.IsNullOrEmpty(character.CharacterAttributes.Summary.CharacterCon))
		{
			m_CharacterTipPanel.SetActive(false);
		}
		else
		{
			m_CharacterTipPanel.SetActive(true);
			m_CharacterTip.text = String.Format("+ {0}", character.CharacterAttributes.Summary.CharacterTip);
			m_CharacterCon.text = String.Format("- {0}", character.CharacterAttributes.Summary.CharacterCon);
		}
	}
	
	/// <summary>
	/// Equips a character and colour on the server. The colour id stays empty when no code is given
	/// or the code matches none of the character's colours, and the empty id is then sent as is.
	/// The loading overlay is hidden whether or not the update succeeded.
	/// </summary>
	void SetCurrentCharacterAndColor(Character character, string colorCode)
	{
		string colorId = string.Empty;
		
		if(!string.IsNullOrEmpty(colorCode))
		{
			CharacterColor colorToBeSelected = character.GetCharacterColorByValue(colorCode);
			
			if(colorToBeSelected != null)
			{
				colorId = colorToBeSelected.Id;
			}
		}
		
		ShowLoading("Updating Costume...");
		
		NinjumpAPI.UpdateCharacter (character.Id, colorId, this.VerifyCallback<bool> ((status) =>  {
			if (status) {
				m_CoinsHud.Refresh ();
				m_PlayerInfoWidget.Refresh ();
				// Raises the HUD particle's sorting order to 10 before playing it so it draws
				// above the HUD.
				m_PlayerHudParticle.GetComponent<Renderer> ().sortingOrder = 10;
				m_PlayerHudParticle.GetComponent<ParticleSystem> ().Play ();
				ShowCharacterParticleAnimation (character.CharacterAtlas);
				
				GameEvents.LogEvent("Store-AvatarEquipped", new Dictionary<string, string> {{"Type", character.ShortName}}, false);
				
				m_CharacterSelectionControl.SetPosition(true, true);
				// The local key is built from the colour id, so an empty id writes
				// "purchased_color_". The stored value is the character's purchase flag.
				LocalStorage.Instance.SetBool(string.Format("purchased_color_{0}", colorId), character.IsPurchased);
				
			}
			
			HideLoading();
			
		}) );
	}
	
	void ShowCharacterParticleAnimation(string characterAtlas)
	{
		GameObject characterAppearParticle = CharacterAppearParticleManager.Instance.GetAppearParticleFor(characterAtlas);
		characterAppearParticle.GetComponent<ParticleSystem>().Play(true);
	}
	
	/// <summary>
	/// Covers a race-fee shortfall. For example, a fee of 100 with 40 coins needs 60. If jade can
	/// be traded for coins, a trade popup offers the conversion first; otherwise the coin pile is
	/// bought with jade straight away.
	/// </summary>
	void BuyCoinsFirstPack()
	{
		int requiredCoins = PlayerLevelManager.CurrentPlayerLevel.RaceFee - PlayerProfile.Coins;
		string coinsInAppId =  CurrencyConvertor.GetCoinConversionUsingJade(requiredCoins);
		
		if(!string.IsNullOrEmpty(coinsInAppId))
		{
			StoreItem jadesToCoinsInApp = Store.GetStoreItemById(coinsInAppId);
			
			string message = string.Format(Messeges.TRADE_JADE_FOR_COINS, jadesToCoinsInApp.Quantity);
			
			m_CoinsTradePopup.Show(Messeges.NOT_ENOUGH_COINS, message, jadesToCoinsInApp._DefaultPrice, (status) => 
			                     {
				if(status)
				{
					PurchaseItem(Store.PileOfCoins, "jade", false, PurchaseCoinsPackSuccessfull);
				}
			});
		}
		else
		{
			PurchaseItem(Store.PileOfCoins, "jade", false, PurchaseCoinsPackSuccessfull);
		}
	}
	
	void PurchaseItem(string itemId, string currency, bool isOffer, Action<bool, string[], string> callback)
	{
		Util.Log ("PurchaseItem: Getting element by id: " + itemId);

		GameElement gameElement = GameElementManager.GetGameElementById(itemId);
		PurchaseItem (gameElement, currency, isOffer, callback);
	}

	/// <summary>
	/// Builds the list of in-game elements to buy and works out whether extra currency must be
	/// bought first. Each tuple holds the element id, the currency and the offer flag. A missing
	/// currency, or a currency the element has no price in, fails immediately with "Unknown Id".
	/// </summary>
	void PurchaseItem(GameElement gameElement, string currency, bool isOffer, Action<bool, string[], string> callback)
	{
		string itemId = gameElement.Id;
		
		Util.Log ("Purchasing Item Id: " + gameElement.Id + " using "+currency);
		
		if (!string.IsNullOrEmpty (currency)) {

			GameElementCurrency gameElementCurrency = gameElement.Currency.GetCurrencyByCurrencyType (currency);

			if (gameElementCurrency != null) {
		
				
				List<Tuple<string, string, bool>> inGameElementsToPurchase = new List<Tuple<string, string, bool>> ();
				inGameElementsToPurchase.Add (new Tuple<string, string, bool> (itemId, currency, isOffer));
				
				// An "offer" element not priced in usd clears isOffer after its tuple has already
				// been added. The tuple keeps the original flag, while any store item bought below
				// for the shortfall is sent as not an offer.
				if ("offer" == gameElement.Type && "usd" != gameElement.Currency [0].Type) 
				{
					isOffer = false;
				}
				
				// Buying a character that has colours also buys its default colour in the same
				// request, paid in that colour's own currency.
				if (gameElement.Type == "character") {
					Character character = CharacterManager.GetCharacterById(itemId);
					if (character.HasColors) {
						inGameElementsToPurchase.Add (new Tuple<string, string, bool> (character.DefaultCharacterColor.Id, character.DefaultCharacterColor.CurrencyTypeStr.ToLower (), false));
					}
				}
				
				// Coin path. required = price − current coins; for example, a 500-coin item with
				// 200 coins needs 300. A jade-to-coin conversion, if offered, is inserted at index
				// 0 so it comes first in the list ahead of the item. If the conversion item can be
				// bought outright, the purchase goes through; otherwise the player is asked to buy
				// jade with real money before continuing.
				if (gameElementCurrency.Type == "coin") {
					
					int requiredCoins = Convert.ToInt32 (gameElementCurrency.Value) - PlayerProfile.Coins;
					StoreItem coinsInAppItem = CurrencyConvertor.GetCoinConversionUsingInAppItem(requiredCoins);
					
					string coinsInAppId =  CurrencyConvertor.GetCoinConversionUsingJade(requiredCoins);
					
					if(!string.IsNullOrEmpty(coinsInAppId))
					{
						StoreItem jadesToCoinsInApp = Store.GetStoreItemById(coinsInAppId);
						inGameElementsToPurchase.Insert(0, new Tuple<string, string, bool>(jadesToCoinsInApp.Id, "jade", false));
					
						Util.Log ("Purchasing Item Id: " + gameElement.Id + " using "+currency);
					
						GameEvents.LogEvent("Insufficient-CoinsPopup-Shown", new Dictionary<string, string> {{"Type", gameElement.Id}, {"Cost", string.Format("{0}Jade",jadesToCoinsInApp._DefaultPrice.ToString())}}, false);
						string message = string.Format(Messeges.TRADE_JADE_FOR_COINS, jadesToCoinsInApp.Quantity);
						m_CoinsTradePopup.Show (Messeges.NOT_ENOUGH_COINS, message, jadesToCoinsInApp._DefaultPrice, (status) => 
						                      {
							if(status)
							{
								// A null coinsInAppItem means no real-money top-up is needed, so
								// the purchase goes straight to the server path of the StoreItem
								// overload.
								if(coinsInAppItem == null)
								{
									PurchaseItem(coinsInAppItem, inGameElementsToPurchase, isOffer, callback);
								}
								else
								{
									message = string.Format(Messeges.BUY_JADE_FOR, coinsInAppItem.Quantity, coinsInAppItem.CurrentPriceStr);
									GameEvents.LogEvent("Insufficient-JadePopup-Shown", new Dictionary<string, string> {{"Type", gameElement.Id}, {"Cost", string.Format("{0}Jade",coinsInAppItem.Quantity.ToString())}}, false);
									
									// Buying jade needs a device account. Without one, the loading
									// overlay is hidden and an alert explains the requirement.
									if(Etcetera.CheckIfAccountPresent() == false)
									{
										HideLoading();
										Etcetera.ShowAlert(Messeges.NOT_SIGNED_IN, Messeges.PLEASE_LOGIN_TO_GOOGLE_ACCOUNT_TO_PURCHASE, Messeges.OK);
										return;
									}
									
									ShowConversionPopup (Messeges.NOT_ENOUGH_JADE, "Coin", message, (nativePopupStatus) => 
									                     {
										if(nativePopupStatus)
										{
											GameEvents.LogEvent("Insufficient-JadePopup-Ok-Tapped", new Dictionary<string, string> {{"Type", gameElement.Id}, {"Cost", string.Format("{0}Jade",coinsInAppItem.Quantity.ToString())}}, false);
											PurchaseItem(coinsInAppItem, inGameElementsToPurchase, isOffer, callback);
										}
										else
										{
											GameEvents.LogEvent("Insufficient-JadePopup-Cancel-Tapped", new Dictionary<string, string> {{"Type", gameElement.Id}, {"Cost", string.Format("{0}Jade",coinsInAppItem.Quantity.ToString())}}, false);
											HideLoading();
										}
									});
								}
							}
							else
							{
								HideLoading();
							}
						});
					}
					else
					{
						PurchaseItem(coinsInAppItem, inGameElementsToPurchase, isOffer, callback);
					}
				}
				else if (gameElementCurrency.Type == "jade") {
					
					int requiredJades = Convert.ToInt32 (gameElementCurrency.Value) - PlayerProfile.Jades;
					StoreItem jadesInAppItem = CurrencyConvertor.GetJadeConversionUsingInAppItem(requiredJades);
					
					if(jadesInAppItem != null)
					{
						GameEvents.LogEvent("Insufficient-JadePopup-Shown", new Dictionary<string, string> {{"Type", gameElement.Id}, {"Cost",string.Format("{0}Jade", jadesInAppItem.Quantity.ToString())}}, false);
						ShowConversionPopup (Messeges.NOT_ENOUGH_JADE, "Jade", string.Format(Messeges.BUY_JADE_FOR, jadesInAppItem.Quantity, jadesInAppItem.CurrentPriceStr), (status) => 
						                     {
							if(status)
							{
								GameEvents.LogEvent("Insufficient-JadePopup-Ok-Tapped", new Dictionary<string, string> {{"Type", gameElement.Id}, {"Cost", string.Format("{0}Jade",jadesInAppItem.Quantity.ToString())}}, false);
								PurchaseItem(jadesInAppItem, inGameElementsToPurchase, isOffer, callback);
							}
							else
							{
								GameEvents.LogEvent("Insufficient-JadePopup-Cancel-Tapped", new Dictionary<string, string> {{"Type", gameElement.Id}, {"Cost", string.Format("{0}Jade",jadesInAppItem.Quantity.ToString())}}, false);
								HideLoading();
							}
						});
					}
					else
					{
						PurchaseItem(jadesInAppItem, inGameElementsToPurchase, isOffer, callback);
					}
					
				} else if (gameElementCurrency.Type == "usd") {
					StoreItem product = Store.GetStoreItemById(itemId);
					PurchaseItem(product, null, isOffer, callback);
				}
			} else {
				callback (false, null, "Unknown Id");
			}
		} else {
			callback (false, null, "Unknown Id");
		}
	}

	/// <summary>
	/// A non-null item is bought through the store first. m_IsDoingInAppPurchase is set for the
	/// duration, and a cancelled, failed or receipt-less result shows the failure popup without
	/// calling the callback. A completed purchase and its receipt go to the server together with
	/// the in-game list.
	/// </summary>
	void PurchaseItem(StoreItem inAppItem, List<Tuple<string, string, bool>> inGameElements, bool inAppIsOffer, Action<bool, string[], string> callback)
	{
		if (inAppItem != null) {
			ShowLoading(Messeges.CONNECTING_MESSAGE);
			GameManager.Instance.m_IsDoingInAppPurchase = true;
			PurchaseManager.Instance.PurchaseProduct (inAppItem.ProductId, (purchaseStatus, receipt) => {
				Util.Log ("[MainMenu] PurchaseItem: " + purchaseStatus);
				GameManager.Instance.m_IsDoingInAppPurchase = false;
				if (purchaseStatus == PurchaseStatus.Cancelled || purchaseStatus == PurchaseStatus.Failure || string.IsNullOrEmpty (receipt)) {
					HideLoading ();
					ShowNativePopup (string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
				} else {
					MakePurchaseFromServer (inAppItem.Id, inAppItem.ProductId, "usd", inAppItem._DefaultPrice, receipt, inAppIsOffer, inGameElements, callback);
				}
				
			});
		} else {
			// With no store item, the server call is made with a null id and product, cost 0, a
			// fixed receipt string and the in-game list alone.
			string id = inAppItem == null ? null : inAppItem.Id;
			string productId = inAppItem == null ? null : inAppItem.ProductId;
			string currency = "usd";
			float cost = inAppItem == null ? 0 : inAppItem._DefaultPrice;
			string receipt = "SKIP_INAPP_VERIFICATION_PUHLEESE!!!";
			MakePurchaseFromServer (id, productId, currency, cost, receipt, inAppIsOffer, inGameElements, callback);
		}
	}

	/// <summary>
	/// Sends the purchase to the server and maps its three outcomes to the callback: success gives
	/// (true, cardIds, "Success"), error gives (false, null, message), and partial gives (false,
	/// null, "Partial Purchase"). The pending character fields are cleared only after the callback
	/// returns.
	/// </summary>
	private void MakePurchaseFromServer(string inAppGameElementId, string inAppProductId, string inAppCurrency, float inAppCost, string inAppReceipt, bool inAppIsOffer, List<Tuple<string, string, bool>> inGameElements, Action<bool, string[], string> callback) {
		ShowLoading();
		NinjumpAPI.Purchase (inAppGameElementId, inAppProductId, inAppCurrency, inAppCost, inAppReceipt, inAppIsOffer, inGameElements, (gameElementIds, cardIds) => {
			HideLoading ();
			if (callback != null) {
				callback (true, cardIds, "Success");
			}
			// The success analytics event fires only when a store item was part of the purchase
			// and it resolves to a known game element.
			if(!string.IsNullOrEmpty(inAppGameElementId))
			{
				GameElement elementPurchased = GameElementManager.GetGameElementById(inAppGameElementId);
				if (elementPurchased != null) {
					GameEvents.LogEvent("PurchasesMadeSuccess", new Dictionary<string, string> {{"GE", elementPurchased.Id}, {"Type", elementPurchased.Type}, {"VIA", June.SceneManager.CurrentScene}}, false);
				}
			}
			CleanUpPurchaseItems();
		}, (errorMessage) => {
			HideLoading ();
			if (callback != null) {
				callback (false, null, errorMessage);
			}
			
			CleanUpPurchaseItems();
			
		}, (gameElementIds) => {
			HideLoading ();
			if (callback != null) {
				callback (false, null, "Partial Purchase");
			}
			CleanUpPurchaseItems();
		});
	}

	void CleanUpPurchaseItems() {
		CharacterToPurchase = null;
		CharacterColorToPurchase = null;
	}
	
	/// <summary>
	/// Refreshes the coin HUD after a successful coin-pack purchase and logs the callback's third
	/// argument with the event.
	/// </summary>
	void PurchaseCoinsPackSuccessfull( bool status, string [] coinIds, string id)
	{
		if(!status)
		{
			return;
		}
		
		AppEvents.LogEvent ("CoinPurchase", id);
		m_CoinsHud.Refresh ();
	}

	/// <summary>
	/// Captures the pending character before anything else. On success it plays the purchase sound,
	/// equips the character in its default colour and updates non-race missions; on failure it
	/// shows a failure popup. In both cases the HUD refreshes and the carousel is notified, and the
	/// notification must run before MakePurchaseFromServer clears CharacterToPurchase.
	/// </summary>
	void PurchaseCharacterSuccessfull(bool status, string [] cardIds, string message)
	{
		Character purchasedCharacter = CharacterToPurchase;
		HideLoading ();
		m_CoinsHud.Refresh ();
		m_PlayerInfoWidget.Refresh ();
		
		if (status) 
		{
			if (Settings.IsSoundFxOn)
			{
				m_AudioSource.PlayOneShot(m_CharacterPurchaseSound);
			}
			
			SetCurrentCharacterAndColor(purchasedCharacter, purchasedCharacter.DefaultCharacterColorValue); //Set to Default Color
			
			m_CharacterSelectionControl.SetPosition(true, true);
		
			GameEvents.LogEvent("AvatarPurchaseSuccess", new Dictionary<string, string>{{"Type",purchasedCharacter.ShortName}, {"VIA", June.SceneManager.CurrentScene}}, false);
					
			MissionManager.UpdateNonRaceMissionStatus();
		} 
		else 
		{
			ShowNativePopup (string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
		}
		
		// Buying a character flagged as new suppresses the store badge from then on through a
		// local flag, whether or not the purchase succeeded.
		if(null != purchasedCharacter && purchasedCharacter.IsNew == true)
		{			
			LocalStorage.Instance.SetBool("dont_show_store_badge", true);
		}
		
		m_CharacterSelectionControl.OnCharacterPurchaseSuccess(CharacterToPurchase);
	}
	
	/// <summary>
	/// Colour counterpart of PurchaseCharacterSuccessfull. On success it equips the pending
	/// character with the colour stored by OnCharacterBuyTap.
	/// </summary>
	void PurchaseColorSuccessfull(bool status, string [] cardIds, string message)
	{
		Character purchasedCharacter = CharacterToPurchase;
		HideLoading ();
		m_CoinsHud.Refresh ();
		m_PlayerInfoWidget.Refresh ();
		
		if (status) 
		{
			if (Settings.IsSoundFxOn) 
			{
				m_AudioSource.PlayOneShot(m_CharacterPurchaseSound);
			}

			SetCurrentCharacterAndColor(CharacterToPurchase, CharacterColorToPurchase.ColorValue);
			
			m_CharacterSelectionControl.SetPosition(true, true);
			
			MissionManager.UpdateNonRaceMissionStatus();
		} 
		else 
		{
			ShowNativePopup (string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
		}
	}

	void ShowConversionPopup (string title, string icon, string message, Action<bool> action)
	{

		ShowNativePopup (icon, title, message, Messeges.YES, Messeges.NO, action);
	}
	
	private void ShowNativePopup(string icon, string title, string message,  string positiveButtonText, string negativeButtonText, Action<bool> callback)
	{
		GameManager.Instance.ShowNativePopup (icon, title, message,  positiveButtonText, negativeButtonText, callback);
	}
	
	/// <summary>
	/// Shared gate for most buttons. An available update takes priority and hands control to
	/// GameManager; otherwise an invalid session shows the no-connection popup. It returns true
	/// only when neither applies.
	/// </summary>
	private bool CanProceedToGame()
	{
		if(NinjumpAPI.IsNewVersionAvailable)
		{
			GameManager.Instance.OnNewVersionAvailable();
			return false;
		}
		
		if(NinjumpAPI.IsSessionValid == false)
		{
			ShowNoConnectionPopup();
			return false;
		}
		
		return true;
	}
	
	private void ShowSharePopup()
	{
		GameEvents.ViaScreen = "Home";
		GameEvents.LogEvent("Home-RateUsTap", false);
		SharePopupShown = true;
		m_SharePopup.SetActive(true);
	}
	
	void HideSharePopup()
	{
		SharePopupShown = false;
		m_SharePopup.SetActive(false);
	}
	
	void ShareButtonOnTap(GameObject go)
	{
		ShowSharePopup();
	}
	
	void ShareCloseButtonOnTap(GameObject go)
	{
		GameEvents.LogEvent("RateUs-CloseTap", false);
		HideSharePopup();
	}
	
	void RateButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		GameEvents.LogEvent("RateUs-LoveGameTap", false);
		ShareManager.ShowRateUs();
	}
	
	void ShareFBButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		GameEvents.LogEvent("RateUs-FbTap", false);
		ShareManager.ShareViaFB();
	}
	
	void ShareTwitterButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		GameEvents.LogEvent("RateUs-TwitterTap", false);
		ShareManager.ShareViaTwitter();
	}
	
	void ShareSMSButtonOnTap(GameObject go)
	{
		GameEvents.LogEvent("RateUs-SMSTap", false);
		ShareManager.ShareViaSMS();
	}
	
	void ShareEmailButtonOnTap(GameObject go)
	{
		GameEvents.LogEvent("RateUs-EmailTap", false);
		ShareManager.ShareViaEmail();
	}
	
	
	/// <summary>
	/// Chooses the warning text by login state. Google Play wins over Facebook. When neither
	/// GameCenter nor Facebook is logged in, the warning uses the provider text and its confirm
	/// button reads OK, which leads to a second confirmation that names the player before logging
	/// out. Otherwise confirming LOGOUT logs out at once.
	/// </summary>
	void LogoutButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		string alertMessege = "Are you sure you want to log out?";
		string yesButton = Messeges.LOGOUT;
		
		if (GameHubManager.GooglePlay.IsLoggedIn)
		{
			alertMessege = Messeges.LOG_OUT_MESSAGE_GOOGLE_PLAY_LOGGEDIN;
		}
		else if (GameHubManager.Facebook.IsLoggedIn)
		{
			alertMessege = Messeges.LOG_OUT_MESSAGE_FOR_FACEBOOK_LOGGED_IN;
		}
		else if (!GameHubManager.GameCenter.IsLoggedIn && !GameHubManager.Facebook.IsLoggedIn)
		{
			alertMessege = string.Format(Messeges.LOG_OUT_MESSAGE_FOR_FACEBOOK_OR_OTHER_LOGGEDIN, m_SocialProvider);
			yesButton = Messeges.OK;
		}
		
		Etcetera.ShowAlert(Messeges.WARNING, alertMessege, Messeges.Cancel, yesButton, (buttonText) => {
			// Both comparisons ignore case. They match the tapped button label against the OK and
			// LOGOUT texts, so any other button, such as Cancel, does nothing.
			if (string.Compare (Messeges.OK, buttonText, true) == 0)
			{
				string logoutWarningMessage = string.Format (Messeges.LOGOUT_MESSEGE_WITHOUT_SYNCHING, m_SocialProvider, PlayerProfile.PlayerName);
				yesButton = Messeges.LOGOUT;
				
				Etcetera.ShowAlert(Messeges.WARNING, logoutWarningMessage, Messeges.Cancel, yesButton, (buttonText2) => {
					if (string.Compare(Messeges.LOGOUT, buttonText2, true) == 0)
					{
					  Logout();
					}
				});
			}
			else if(string.Compare(Messeges.LOGOUT, buttonText, true) == 0)
			{
			  Logout();
			}
		});
	}
	
	/// <summary>
	/// Keeps the GameCenter-ignore flag, the last app version and the update-notes flag across the
	/// full profile wipe and writes them back afterwards. This stops the update notes from
	/// reappearing for the next user. The scene stack is then unwound to MainMenu and the splash
	/// scene reloads to restart the login flow.
	/// </summary>
	void Logout()
	{
		bool ignoreGameCenter = GameHubManager.IgnoreGameCenter;
		float lastAppVersion = PlayerProfile.LastAppVersion;
		bool updateNotesShown = PlayerProfile.UpdateNotesShown;
		
		PlayerProfile.LogoutAndClearAll();
		
		TimeLimitedOffer.ClearCurrentOffer();
		
		PlayerProfile.LastAppVersion = lastAppVersion;
		PlayerProfile.UpdateNotesShown = updateNotesShown;
		
		GameHubManager.IgnoreGameCenter = ignoreGameCenter;
		MissionManager.ClearAll();
		m_CoinsHud.Clear();
		June.SceneManager.PopScenesTill("MainMenu");
		Application.LoadLevel("SplashScene");
	}
	
	void MyCardsButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		// My Cards is locked until the player reaches the level at which the first card unlocks;
		// below it, only an alert showing that level appears.
		int unlockLevel = PlayerLevelManager.GetUnlockLevelForFirstCard();
		
		if (unlockLevel > PlayerLevelManager.CurrentPlayerLevel.Level) {
			Etcetera.ShowAlert (Messeges.MY_CARDS, Messeges.This_feature_unlocks_at_level_+unlockLevel, Messeges.OK);
		} else {
			GameManager.StoreType = "MyCards";
			June.SceneManager.VIA_SCENE = "MainMenu";
			June.SceneManager.PushScene("Store", false);
			GameEvents.ViaScreen = "MyCards";
			GameEvents.LogEvent("Home-MyCards", false);
		}
	}
	
	void LeaguesButtonOnTop(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		GameManager.Instance.CreateLeagueTries = 0;
		
		GameEvents.LogEvent("Home-LeaguesTap", false);
		June.SceneManager.PushScene("Leagues", false);
	}
	
	/// <summary>
	/// Closes the friends center, clears the Facebook analytics source, and recounts invites so the
	/// home badges reflect requests answered inside the center.
	/// </summary>
	void FriendCenterCloseButtonOnTap(GameObject go)
	{
		FriendsPopupShown = false;
		m_FBLoginEventParamVia = string.Empty;
		m_FriendsPanel.OnCloseButtonTap(null);
		m_FriendsCenter.SetActive(false);
		RefreshCounts();
		
	}
	
	string m_FBLoginEventParamVia = string.Empty;
	
	/// <summary>
	/// Opens the friends center with the friends list and game invites, marks it for the back key
	/// and tags Facebook logins from here as "FriendCenter". It also asks the request manager to
	/// refresh if one exists.
	/// </summary>
	void FriendsButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		GameEvents.LogEvent("Home-AddFriendsTap", false);
		m_FBLoginEventParamVia = "FriendCenter";
		
		m_FriendsCenter.SetActive(true);
		FriendsPopupShown = true;
		m_FriendsPanel.m_Target = gameObject;
		m_FriendsPanel.m_Deactivated = false;
		m_FriendsPanel.PopulateFriends();
		m_FriendsPanel.RefreshFriendsList();
		
		m_GameInvitesPopup.ShowGameInvitesScreen();
		
		if(null != GameManager.Instance && null != GameManager.Instance.RequestManagerInstance)
		{
			GameManager.Instance.RequestManagerInstance.Refresh ();
		}
	}
	
	void OnStoreClicked(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		June.SceneManager.PushScene("Store", false);
		GameEvents.ViaScreen = "HomeBtn";
		GameEvents.LogEvent("Home-Store", false);
	}
	
	private void OnSubmit(string playerName)
	{
	}
	
	private void DoneClicked(GameObject go)
	{
		m_FBLoginEventParamVia = string.Empty;
		OnSubmit(m_PlayerName.text);
		HideSettingsPopup();
	}
	
	private void OnCollectionClicked(bool isChecked)
	{
		if (isChecked)
			Settings.IsBackgroundMusicOn = true;
		else
			Settings.IsBackgroundMusicOn = false;
	}
	
	private void OnRetainingClicked(bool isChecked)
	{
		if (isChecked)
			GameManager.Instance.m_bRetainPower = true;
		else
			GameManager.Instance.m_bRetainPower = false;
	}
	
	private void OnPlayerLevelSubmit(string level)
	{
		if (!String.IsNullOrEmpty(level)) {
			GameManager.Instance.playerLevel = level;
		}
	}
	
	void HelpButtonOnTap(GameObject go)
	{
		HelpPopupShown = true;
		GameEvents.ViaScreen = "HomeHelpBtn";
		GameEvents.LogEvent("Home-Tutorial", false);
		ShowGameTutorial();
	}
	
	/// <summary>
	/// Loads the help prefab from Resources, parents it under the menu at zero position and unit
	/// scale, and keeps its script so the back key can close it.
	/// </summary>
	void ShowGameTutorial()
	{
		var popup = (GameObject)Resources.Load("Prefabs/GameHelpPrefab");
		
		var newPopup = Instantiate(popup, Vector3.zero, Quaternion.identity) as GameObject;
		newPopup.transform.parent = gameObject.transform;
		newPopup.transform.localPosition = Vector3.zero;
		newPopup.transform.localScale = Vector3.one;
		
		m_HelpScript = newPopup.GetComponent<HelpTutorialPopupScript>();
	}
	
	/// <summary>
	/// Advances a tutorial that has not started to its first step, counts the start and changes to
	/// the lobby with race type "t".
	/// </summary>
	void StartGameTutorialRace()
	{
		if(Tutorial.State == TutorialState.NoTutorial)
		{
			Tutorial.State = TutorialState.Comic1Shown;
		}
		
		PlayerInteractionEvents.IncrementTutorialInitCount();
		GameManager.Instance.m_RaceType = "t";
		June.SceneManager.ChangeScene("Lobby", false);
	}
	
	void StartSinglePlayerRace(int levelNumber)
	{
		GameManager.Instance.m_RaceType = "t";
		GameManager.Instance.m_GameMode = GameMode.SinglePlayer;
		
		GameManager.Instance.ChangeGameState(GameState.GamePlay);
		GameManager.Instance.ChangeLevel(levelNumber);
	}
	
	
	
	/// <summary>
	/// Keeps the invites badge and the online-friends section mutually exclusive. For example, 3
	/// new requests show "3" and hide the online section; 0 requests hide the badge and fall
	/// through to ShowOnlineFriendsCount. The request list argument is ignored, so the count is
	/// always read from the request manager.
	/// </summary>
	private void OnRequestsReceived(List<Request> obj) {
		if(null == m_InvitesCount)
		{
			return;
		}
		int newRequestCount = GameManager.Instance.RequestManagerInstance.NewRequestCount;
		
		if(newRequestCount == 0)
		{
			m_InvitesCountLabel.text ="0";
			m_InvitesCount.SetActive(false);
		}
		else
		{
			m_InvitesCountLabel.text =newRequestCount.ToString();
			m_InvitesCount.SetActive(true);
		}
		
		if(m_InvitesCount.activeInHierarchy)
		{
			m_OnlineFriendsSection.SetActive(false);
		}
		else
		{
			ShowOnlineFriendsCount();
		}
	}
	
	/// <summary>
	/// Friend status changes only refresh the same badge logic; the user name is not used.
	/// </summary>
	void OnFriendsStatusUpdated(string userName)
	{
		OnRequestsReceived(null);
	}
	
	
	void RefreshCounts() {
		OnRequestsReceived(null);
	}
	
	private void FriendsPopupOnClose() {
		RefreshCounts();
	}
	
	/// <summary>
	/// Shows the online-friends count only when there are no new requests, the session is valid and
	/// friends data exists, and hides the section at 0 online. The invites badge is shown only when
	/// the online section is hidden and requests exist.
	/// </summary>
	void ShowOnlineFriendsCount()
	{
		int newRequestCount = GameManager.Instance.RequestManagerInstance.NewRequestCount;
		
		if(newRequestCount == 0 && NinjumpAPI.IsSessionValid && NinjumpAPI.Friends != null)
		{
			int count = NinjumpAPI.Friends.OnlineCount;
			
			m_OnlineFriendsCount.text = String.Format("{0}", count);
			m_OnlineFriendsSection.SetActive(count > 0);
		} else {
			m_OnlineFriendsSection.SetActive(false);
		}
		
		if(m_OnlineFriendsSection.activeInHierarchy)
		{
			m_InvitesCount.SetActive(false);
		} else if(newRequestCount > 0) {
			m_InvitesCountLabel.text =newRequestCount.ToString();
			m_InvitesCount.SetActive(true);
		}
		
		
	}
	
	/// <summary>
	/// Opens settings only when they are closed. It slides the group in and syncs the AI toggle,
	/// name, sound strikethroughs and login buttons. When ads are already disabled, the remove-ads
	/// button is hidden and the lower buttons jump to their tween's end position so the gap closes
	/// without animating.
	/// </summary>
	void OnSettingsClicked(GameObject go)
	{
		Util.Log ("OnSettingsClicked");
		
		if (!m_SettingsGroup.activeInHierarchy) {
			m_SettingsGroup.SetActive(true);
			
			SettingsPopupShown = true;
			m_BotCheckBox.isChecked = GameManager.Instance.PlayAsAI;
			
			TweenPosition tp = m_SettingsGroup.GetComponentInChildren<TweenPosition>();
			tp.PlayForward();
			
			m_PlayerName.text = PlayerProfile.PlayerName;
			
			m_SoundButtonStrikethrough.SetActive(!Settings.IsBackgroundMusicOn);
			m_SoundFxButtonStrikethrough.SetActive(!Settings.IsSoundFxOn);
			
			UpdateGameCenterButtonInSettings();
			
			if(GameConfig.IsFacebookEnabled)
			{
				m_FacebookButton.IsLoggedIn = GameHubManager.Facebook.IsLoggedIn;
				m_FacebookButton.IsEnabled = true;
			}
			m_PrivacyPolicy.BroadcastMessage("PlayForward");
			
			Util.Log("[MainMenu] - GameHubManager.Facebook.IsLoggedIn: " + GameHubManager.Facebook.IsLoggedIn);
			Util.Log("[MainMenu] - FacebookSDK.Instance.IsLoggedIn: " + FacebookSDK.Instance.IsLoggedIn);
		
			m_Loader.gameObject.SetActive(false);
			Util.Log("[MainMenu] - SettingsIsAdDis: " + Settings.IsAdDisabled);
			
			m_RemoveAdsButton.SetActive(!Settings.IsAdDisabled);
			
			Util.Log("[MainMenu] - RemoveAds: " + m_RemoveAdsButton.activeInHierarchy);
			if(m_RemoveAdsButton.activeInHierarchy == false)
			{
				m_LowerButtons.transform.localPosition = m_LowerButtons.GetComponent<TweenPosition>().to;
			}
		}
	}
	
	/// <summary>
	/// Slides settings out and switches the back-key flag to credits, then shows credits after 0.7
	/// s, the same delay HideSettingsPopup waits before deactivating the group.
	/// </summary>
	void CreditsButtonOnTap(GameObject go)
	{
		TweenPosition tp = m_SettingsGroup.GetComponentInChildren<TweenPosition>();
		tp.PlayReverse();
		SettingsPopupShown = false;
		CreditsPopupShown = true;
		
		Invoke("ShowCreditsScreen", 0.7f);
	}

	/// <summary>
	/// The credits prefab is instantiated once on first use and reused afterwards.
	/// </summary>
	void ShowCreditsScreen()
	{
		if(null == m_Credits)
		{
			var popup = (GameObject)Resources.Load("Prefabs/CreditsPopup");
			
			m_Credits = Instantiate(popup, Vector3.zero, Quaternion.identity) as GameObject;
			m_Credits.transform.parent = gameObject.transform;
			m_Credits.transform.localScale = Vector3.one;
			m_Credits.GetComponent<CreditsScript>().m_Target = this;
		}

		m_Credits.GetComponent<CreditsScript>().ShowCreditsScreen();


	}
	
	
	/// <summary>
	/// Updates the settings button after a GameCenter login. Success and Found check the state
	/// argument and the live GameCenter hub state respectively; Found also offers to continue as
	/// the existing player. Unlinked links the account on the server. Every other listed state
	/// shows the login prompt, except Mismatch, which opens the mismatch popup instead.
	/// </summary>
	void GameCenterLoginCallback(GameHubState state)
	{
		ToggleTouch(true);
		
		if (state == GameHubState.Success)  
		{ 
			Util.Log ("[Settings] - GCLoginCallback - Success");
			m_GameCenterButton.SetActive(true);
			m_GameCenterButton.GetComponentInChildren<UILabel>().text =  ScriptLocalization.Get(Messeges.LOGOUT);
		}
		else if (GameHubManager.GameCenter.State == GameHubState.Found) 
		{
			Util.Log ("[Settings] - GCLoginCallback - Found");
			m_GameCenterButton.SetActive(true);
			m_GameCenterButton.GetComponentInChildren<UILabel>().text =  ScriptLocalization.Get(Messeges.LOGOUT);
			m_UserLoginPopup.ShowContinue(true);
		}
		else if (GameHubManager.GameCenter.State == GameHubState.Unlinked) 
		{
			Util.Log ("[Settings] - GCLoginCallback - Unlinked");
			
			m_GameCenterButton.SetActive(true);
			m_GameCenterButton.GetComponentInChildren<UILabel>().text =  ScriptLocalization.Get(Messeges.LOGOUT);
			
			ShowLoading("Loading...");
			NinjumpAPI.UpdateGameCenterId (GameHubManager.GameCenter.Id, GameHubManager.GameCenter.Alias, this.VerifyCallback<bool>(status => {
				
				HideLoading();
				
				if(status)
				{
					GameHubManager.GameCenter.UpdateState(GameHubState.Success);
					
					HideSettingsPopup();

					m_UserLoginPopup.ShowAccountLinked(true);
				}
			}));
		}
		else if (state == GameHubState.Mismatch) 
		{
			Util.Log ("[Settings] - GCLoginCallback - MisMatch");
			ShowMismatchPopupForGameCenter();
		}
		else if (state == GameHubState.LoggedOut) 
		{
			Util.Log ("[Settings] - GCLoginCallback - LoggedOut");
			m_GameCenterButton.SetActive(true);
			m_GameCenterButton.GetComponentInChildren<UILabel>().text =  ScriptLocalization.Get("Log in to Gamecenter");
		} 
		else if (state == GameHubState.Failed)
		{
			Util.Log ("[Settings] - GCLoginCallback - Failed");
			m_GameCenterButton.SetActive(true);
			m_GameCenterButton.GetComponentInChildren<UILabel>().text =  ScriptLocalization.Get("Log in to Gamecenter");
		} 
		else if (state == GameHubState.Disabled)
		{
			Util.Log ("[Settings] - GCLoginCallback - Disabled");
			m_GameCenterButton.SetActive(true);
			m_GameCenterButton.GetComponentInChildren<UILabel>().text =  ScriptLocalization.Get("Log in to Gamecenter");
		}
		else if (state == GameHubState.LoginViewPresent)
		{
			Util.Log ("[Settings] - GCLoginCallback - LoginViewPresent");
			m_GameCenterButton.SetActive(true);
			m_GameCenterButton.GetComponentInChildren<UILabel>().text =  ScriptLocalization.Get("Log in to Gamecenter");
		}
	}
	
	/// <summary>
	/// Starts a Google Play login when logged out, clearing the ignore flag first so mismatch
	/// handling runs again. When logged in with Success, it opens the achievements view instead. A
	/// login that is in progress does neither.
	/// </summary>
	void GameCenterButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}

		Util.Log("[MainMenu] *** GameCenterButtonOnTap " + GameHubManager.GooglePlay.ToString());

		if (GameHubManager.GooglePlay.IsLoggedIn == false)
		{
			GameHubManager.IgnoreGameCenter = false;
			GameHubManager.GooglePlay.Login(state =>
			                                {
				ProcessGameCenterLogin();
			                                });
		}
		else if (GameHubManager.GooglePlay.IsLoggedIn && GameHubManager.GooglePlay.State == GameHubState.Success)
		{
			GameHubManager.GooglePlay.ShowAchievementsView();
		}
	}
	
	void OnSetPasswordClose() {
		m_SettingsGroup.SetActive (true);
		m_GameCenterButton.GetComponentInChildren<UILabel>().text = string.IsNullOrEmpty (NinjumpAPI.Player.Email) ? Messeges.SET_PASSWORD  : Messeges.LOGOUT;
	}
	
	/// <summary>
	/// A confirmed logout wipes local data and restarts from the splash scene; a declined one
	/// reopens settings with the matching button label.
	/// </summary>
	void OnLogoutConfirm(bool status) {
		if (status) {
			ResetUserData();
			June.SceneManager.PopScenesTill("MainMenu");			
			Application.LoadLevel("SplashScene");
			
		} else {
			m_SettingsGroup.SetActive (true);
			
			m_GameCenterButton.GetComponentInChildren<UILabel>().text = string.IsNullOrEmpty (NinjumpAPI.Player.Email) ? Messeges.SET_PASSWORD  : Messeges.LOGOUT;
		}
	}
	
	/// <summary>
	/// Deletes all local data but carries the store-badge flag across the wipe and forces
	/// "has_shown_inapp" to true. It then logs out of the API and clears the HUD. A paused
	/// timescale of 0 is restored to the default, and any leftover "NetManager" object and pending
	/// game invite are removed so nothing from the old session survives.
	/// </summary>
	void ResetUserData() {
		
		bool hasShownStoreBadgePopup = LocalStorage.Instance.GetBoolOrDefault("dont_show_store_badge");
		
		GameManager.Instance.m_bDeleteSaveData = true;
		GameManager.Instance.DeleteAllLocalData();
		
		LocalStorage.Instance.SetBool ("has_shown_inapp", true);
		LocalStorage.Instance.SetBool ("dont_show_store_badge", hasShownStoreBadgePopup);

		m_SettingsGroup.SetActive(false);
		NinjumpAPI.Logout ();
		m_CoinsHud.Clear();
		m_PlayerInfoWidget.Clear();
		
		if(Time.timeScale == 0)
		{
			Time.timeScale = GameManager.m_fDefaultTimeScale;
		}
		
		var netManager = GameObject.Find("NetManager");
		
		if(netManager != null)
		{
			Destroy(netManager);
		}

		if (June.SceneManager.SceneAttributes.ContainsKey("GameInvite")) {
			June.SceneManager.SceneAttributes.Remove("GameInvite");
		}
	}
	
	/// <summary>
	/// Flips background music, updates the strikethrough, and starts or stops the menu music to
	/// match the new setting at once.
	/// </summary>
	void SoundButtonClicked(GameObject go) {
		Settings.IsBackgroundMusicOn = !Settings.IsBackgroundMusicOn;
		m_SoundButtonStrikethrough.SetActive(!Settings.IsBackgroundMusicOn);
		
		if (Settings.IsBackgroundMusicOn)
		{
			GameManager.Instance.StartMenuMusic();
		}
		else
		{
			GameManager.Instance.StopMenuMusic();
		}
	}
	
	
	void SoundFXButtonClicked(GameObject go) {
		Settings.IsSoundFxOn = !Settings.IsSoundFxOn;
		m_SoundFxButtonStrikethrough.SetActive(!Settings.IsSoundFxOn);
	}
	
	void EmailButtonClicked(GameObject go) {
		Util.Log("NOTE: Email only works on device");
		
		if (Etcetera.IsEmailAvailable) {
			Etcetera.SendSupportRequest();
		} else {
			Etcetera.ShowAlert(Messeges.Email_not_configured, Messeges.You_need_to_have_Email_configured_on_your_device_, Messeges.OK);
		}
	}
	
	void ResetClicked(GameObject go) {
		m_Popup.Show("Reset Progress", string.Empty, "Are you sure you want to reset all your progress?", Messeges.OK, Messeges.Cancel, OnConfirmResetClicked);
	}
	
	void OnConfirmResetClicked(bool status)
	{
		if(status)
		{
			GameManager.RestoreToFactoryDefaults();
			m_PlayerName.text = PlayerProfile.PlayerName;
			
			if(GameConfig.IsFacebookEnabled)
			{
			  m_FacebookButton.IsLoggedIn = FacebookSDK.Instance.IsLoggedIn;
			}
		}
	}
	
	/// <summary>
	/// Reverses the slide-in and clears the flag immediately, but leaves the group active for 0.7 s
	/// so the reverse tween can play before MakeSettingsInvisible hides it.
	/// </summary>
	void HideSettingsPopup()
	{
		if (m_SettingsGroup.activeInHierarchy) {
			m_PrivacyPolicy.BroadcastMessage("PlayReverse");
			m_SettingsGroup.GetComponentInChildren<TweenPosition>().PlayReverse();
			SettingsPopupShown = false;
			Invoke("MakeSettingsInvisible", 0.7f);
		}
	}
	
	void MakeSettingsInvisible()
	{
		m_SettingsGroup.SetActive (false);
	}
	
	/// <summary>
	/// UIToggle.current is the toggle whose change fired this handler, so its value is the new AI
	/// setting.
	/// </summary>
	public void OnBotCheckBoxTap()
	{
		GameManager.Instance.PlayAsAI = UIToggle.current.value;
	}
	
	/// <summary>
	/// If the store has a remove-ads purchase to restore, its stored receipt JSON is sent to the
	/// server without a new store purchase. Otherwise the store products must already be fetched;
	/// if none are, they are requested and a failure alert is shown. With products available, a new
	/// remove-ads purchase starts and continues in RemoveAdsCallback.
	/// </summary>
	void RemoveAdsButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		if(null == PurchaseManager.Instance)
		{
			return;
		}
		
		StoreItem removeAdItem = Store.GetRemoveAdsItem();
		
		if(Store.RemoveAdRestoreItem != null)
		{
			ShowLoading(Messeges.CONNECTING_MESSAGE);
			NinjumpAPI.Purchase(removeAdItem.Id, Store.RemoveAdRestoreItem.productId, removeAdItem.CurrencyCode, (float)removeAdItem.CurrentPrice, Store.RemoveAdRestoreItem.originalJson, false, null, (gameElementIds, cards) => {
				Util.Log ("[MainMenu] onSuccess: " + gameElementIds);
				Settings.IsAdDisabled = true;
				HideLoading();
				
				m_RemoveAdsButton.SetActive(false);
				// A successful removal hides the button and plays the lower-button tween forward
				// to close the gap it leaves.
				m_LowerButtons.GetComponent<TweenPosition>().PlayForward();
				
				GameEvents.LogEvent("SettingsRemoveAdsSuccess", false);
				
			}, (errMsg) => {
				Util.Log ("[MainMenu] onError: " + errMsg);
				HideLoading ();
				// m_IsShowingNativePopup is set while the native alert is up, and
				// NativeAlertPopupCallback clears it when the alert is dismissed.
				Etcetera.m_IsShowingNativePopup = true;
				Etcetera.ShowAlert (Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK,NativeAlertPopupCallback);
			}, (gameElementIds) => {
				Util.Log ("[MainMenu] onPartialSuccess: " + gameElementIds);
				HideLoading ();
				Etcetera.m_IsShowingNativePopup = true;
				Etcetera.ShowAlert (Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK,NativeAlertPopupCallback);
			});
		}else{
			
			if (PurchaseManager.Instance.ProductFetchedCount <=0) {
				Util.Log ("[MainMenu] In app products have not been fetched yet. Calling RequestProductData()");
				HideLoading ();
				PurchaseManager.Instance.RequestProductData();
				Etcetera.m_IsShowingNativePopup = true;
				Etcetera.ShowAlert(Messeges.PURCHASE_FAILED_HEADER, Messeges.INAPP_PURCHASE_FAILED_MESSAGE, Messeges.OK,NativeAlertPopupCallback);
				return;
			}

			GameEvents.LogEvent("Settings-RemoveAds-Tap", false);
			
			ShowLoading(Messeges.CONNECTING_MESSAGE);
			GameManager.Instance.m_IsDoingInAppPurchase = true;
			PurchaseManager.Instance.PurchaseProduct (removeAdItem.ProductId, RemoveAdsCallback);
		}
		
	}
	
	/// <summary>
	/// Handles the store result for remove-ads. A cancel just hides the overlay. A failure or empty
	/// receipt shows an alert and logs the failure. Otherwise the receipt goes to the server, and
	/// only a server success disables ads and hides the button.
	/// </summary>
	void RemoveAdsCallback (PurchaseStatus purchaseStatus, string receipt)
	{
		Util.Log ("[MainMenu] RemoveAdsCallback: " + purchaseStatus);
		GameManager.Instance.m_IsDoingInAppPurchase = false;
		if (purchaseStatus == PurchaseStatus.Cancelled)
		{
			HideLoading ();
			return;
		}
		else if (purchaseStatus == PurchaseStatus.Failure || string.IsNullOrEmpty (receipt))
		{
			HideLoading ();
			Etcetera.m_IsShowingNativePopup = true;
			Etcetera.ShowAlert (Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK,NativeAlertPopupCallback);
			StoreItem removeAdsProduct = Store.GetRemoveAdsItem();
			GameEvents.LogPurchaseFailed(removeAdsProduct.Id, false);
			return;
		}
		
		StoreItem removeAdsItem = Store.GetRemoveAdsItem();
		ShowLoading(Messeges.VERIFYING_PURCHASE_MESSAGE);
		NinjumpAPI.Purchase (removeAdsItem.Id, removeAdsItem.ProductId, "usd", removeAdsItem._DefaultPrice, receipt, false, null, (gameElementIds, cards) => {
			Util.Log ("[MainMenu] onSuccess: " + gameElementIds);
			Settings.IsAdDisabled = true;
			HideLoading ();
			
			m_RemoveAdsButton.SetActive(false);
			m_LowerButtons.GetComponent<TweenPosition>().PlayForward();
			
			GameEvents.LogEvent("SettingsRemoveAdsSuccess", false);
			
			if(removeAdsItem != null)
			{
				GameEvents.LogEvent("PurchasesMadeSuccess", new Dictionary<string, string> {{"GE", removeAdsItem.Id}, {"Type", "RemoveAds"}, {"VIA", June.SceneManager.CurrentScene}}, false);	
			}
			
			
		}, (errMsg) => {
			Util.Log ("[MainMenu] onError: " + errMsg);
			HideLoading ();
			Etcetera.m_IsShowingNativePopup = true;
			Etcetera.ShowAlert (Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK,NativeAlertPopupCallback);
		}, (gameElementIds) => {
			Util.Log ("[MainMenu] onPartialSuccess: " + gameElementIds);
			HideLoading ();
			Etcetera.m_IsShowingNativePopup = true;
			Etcetera.ShowAlert (Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK,NativeAlertPopupCallback);
		});
	}
	
	/// <summary>
	/// Restore reuses the remove-ads flow and schedules a 30 s timeout that hides the loading
	/// overlay if no restore result arrives first.
	/// </summary>
	void RestorePurchasesButtonOnTap(GameObject go)
	{
		if(CanProceedToGame() == false)
		{
			return;
		}
		RemoveAdsButtonOnTap(go);
		Invoke("TimeoutRestorePurchase", 30);
	}
	
	void TimeoutRestorePurchase()
	{
		CancelInvoke("TimeoutRestorePurchase");
		HideLoading();
	}
	
	/// <summary>
	/// Verifies one restored product with the server. The timeout is cancelled first. Ads are
	/// disabled only when the restored product id matches the remove-ads product id, compared
	/// ignoring case; other products are verified, but nothing further is done on success.
	/// </summary>
	void RestorePurchaseItemCallback (PurchaseStatus purchaseStatus, string receipt, string productID)
	{
		Util.Log ("[MainMenu] RestorePurchaseItemCallback: " + purchaseStatus + " Product ID: "+productID);
		GameManager.Instance.m_IsDoingInAppPurchase = false;
		CancelInvoke("TimeoutRestorePurchase");
		if (purchaseStatus == PurchaseStatus.Cancelled)
		{
			HideLoading ();
			return;
		}
		else if (purchaseStatus == PurchaseStatus.Failure || string.IsNullOrEmpty (receipt))
		{
			HideLoading ();
			Etcetera.m_IsShowingNativePopup = true;
			Etcetera.ShowAlert (Messeges.PURCHASE_FAILED_HEADER, Messeges.RESTORE_PURCHASE_FAILED, Messeges.OK,NativeAlertPopupCallback);
			GameEvents.LogPurchaseFailed(productID, false);
			return;
		}
		
		StoreItem removeAdsItem = Store.GetStoreItemByIdentifier(productID);
		ShowLoading(Messeges.VERIFYING_PURCHASE_MESSAGE);
		NinjumpAPI.Purchase (removeAdsItem.Id, productID, "usd", removeAdsItem._DefaultPrice, receipt, false, null, (gameElementIds, cards) => {
			HideLoading ();
			StoreItem removeAdItem = Store.GetRemoveAdsItem();
			string removeAdProductId = removeAdItem.ProductId;
			
			
			if (string.Compare(removeAdProductId, productID, true) == 0)
			{
				Util.Log ("[MainMenu] onSuccess: " + productID);
				Settings.IsAdDisabled = true;
				HideLoading ();
				
				if(m_RemoveAdsButton.activeInHierarchy)
				{
					m_RemoveAdsButton.SetActive(false);
					m_LowerButtons.GetComponent<TweenPosition>().PlayForward();
				}
				
				GameEvents.LogEvent("SettingsRemoveAdsSuccess", false);
				RestorePurchaseCompleteCallback(PurchaseStatus.Success);
			}
			
		}, (errMsg) => {
			Util.Log ("[MainMenu] onError: " + errMsg);
			HideLoading ();
			RestorePurchaseCompleteCallback(PurchaseStatus.Failure);
		}, (gameElementIds) => {
			Util.Log ("[MainMenu] onPartialSuccess: " + productID);
			HideLoading ();
			RestorePurchaseCompleteCallback(PurchaseStatus.Failure);
		});
	}
	
	/// <summary>
	/// Reports the overall restore result. A cancel shows nothing, success shows the completion
	/// message, and anything else shows the restore-failed message.
	/// </summary>
	void RestorePurchaseCompleteCallback(PurchaseStatus status)
	{
		CancelInvoke("TimeoutRestorePurchase");
		HideLoading ();
		if (status == PurchaseStatus.Cancelled)
		{
			return;
		}
		
		string message = string.Empty; 
		if (status == PurchaseStatus.Success)
		{
			GameEvents.LogEvent("SettingsRestorePurchasesTap", false);
			message = Messeges.Restore_Purchase_complete;
		}
		else
		{
			message = Messeges.RESTORE_PURCHASE_FAILED;
		}
		Etcetera.ShowAlert (Messeges.Restore_Purchases, message, Messeges.OK, NativeAlertPopupCallback);
		Etcetera.m_IsShowingNativePopup = true;
	}
	
	void NativeAlertPopupCallback(string pressedButton)
	{
		Etcetera.m_IsShowingNativePopup = false;
	}
	
	void PrivacyPolicyOnTap(GameObject go)
	{
		if(NinjumpAPI.IsSessionValid == false)
		{
			ShowNoConnectionPopup();
			return;
		}
		
		Etcetera.ShowWebView( Settings.PrivacyPolicyURL);
	}
	
	public void ToggleTouch(bool isEnabled) {
		m_Camera.useMouse = isEnabled;
		m_Camera.useTouch = isEnabled;
	}
	
	/// <summary>
	/// Asks the server for the active league unless the session is invalid or two league-creation
	/// tries have already been used (CreateLeagueTries, reset when the leagues button is tapped).
	/// </summary>
	void CheckLeague()
	{
		if(NinjumpAPI.IsSessionValid == false)
		{
			Util.Log("[MainMenu] CheckLeague : Discarding because session is in valid");
			return;
		}
		
		if(GameManager.Instance.CreateLeagueTries >= 2)
		{
			return;
		}
		
		NinjumpAPI.GetActiveLeague(this.VerifyCallback<League>(CheckIfLeagueIsExpired));
	}
	
	/// <summary>
	/// Shows the league-expired popup only if the player is still on the MainMenu scene in menu
	/// state, the league has expired, no update notes are visible, no mismatch or daily-rewards
	/// popup is flagged and the session is still valid. The popup is instantiated and subscribed to
	/// OnLeagueCreated only once.
	/// </summary>
	private void CheckIfLeagueIsExpired(League league )
	{
		if(June.SceneManager.CurrentScene != "MainMenu" || GameManager.Instance.m_GameState != GameState.Menu)
		{
			return;
		}
		
		if(league != null && league.HasExpired)
		{
			if(null == m_UpdateNotes || m_UpdateNotes.activeInHierarchy == false)
			{
				if(MismatchPopupShown == false && DailyRewardsPopupShown == false && NinjumpAPI.IsSessionValid)
				{
					Util.Log("[MainMenu] - Current League expired");
					
					if(null == m_JoinLeaguePopup)
					{
						var popup = (GameObject)Resources.Load("Prefabs/JoinLeaguePopup");
						
						var newPopup = Instantiate(popup, Vector3.zero, Quaternion.identity) as GameObject;
						
						newPopup.transform.parent = gameObject.transform;
						
						newPopup.transform.localScale = Vector3.one;
						m_JoinLeaguePopup = newPopup.GetComponent<JoinLeaguePopup>();
						m_JoinLeaguePopup.OnLeagueCreated += OnLeagueCreated;
					}
					
					m_JoinLeaguePopup.ShowLeagueExpired(league);
				}
			}
		}
	}
	
	/// <summary>
	/// Only a null league is handled. After two or more creation tries, the player gets a final
	/// "not found" message and the popup closes. Below that, a retry message is shown and
	/// confirming it re-runs the join action.
	/// </summary>
	private void OnLeagueCreated(League league)
	{
		if(null == league)
		{
			Util.Log("[MainMenu] League null");
			if(GameManager.Instance.CreateLeagueTries >= 2)
			{
				ShowNativePopup("info", "League not found", "We were unable to find league. Please try again later.", "OK", null, status =>
				{
				m_JoinLeaguePopup.HideJoinLeaguePopup();
				});
				
				return;
			}
			
			ShowNativePopup(Messeges.info, Messeges.League_not_found, Messeges.League_was_not_found_trying_to_fetch_again, Messeges.OK, null, status => {
			m_JoinLeaguePopup.gameObject.SetActive(true);
			m_JoinLeaguePopup.OnJoinButtonClicked(null);
			});
		}
	}
	
	/// <summary>
	/// Does nothing while Google Play is being ignored. Yes adopts the account's existing user: the
	/// mismatch name is saved before ResetUserData wipes the profile, then restored, Facebook is
	/// logged out if enabled, and the game restarts from the splash scene. No clears the mismatch,
	/// logs out of Google Play and sets IgnoreGameCenter so the prompt does not return.
	/// </summary>
	void ShowMismatchPopupForGameCenter()
	{
		Util.Log("[MainMenu] ShowMismatchPopupForGameCenter Ignore:" + GameHubManager.IgnoreGameCenter);
		if(GameHubManager.IgnoreGameCenter)
		{
			return;
		}
		
		if(null != m_UserLoginPopup)
		{
			m_UserLoginPopup.Close();
		}
		
		MismatchPopupShown = true;
		
		Util.Log("[MainMenu] ShowMismatchPopupForGameCenter Show");
		
		m_MismatchPopup.GetComponent<MismatchPopupScript>().Show("GOOGLE PLAY ID IN USE", "gp_icon", "This googleplay ID is associated\nwith a different username.", new PlayerInfoWidgetData(GameHubManager.GooglePlay.AssociatedPlayer), "YES", "NO", status => {
			MismatchPopupShown = false;

			if (status)
			{
				string name = PlayerProfile.MismatchName;
				ResetUserData();
				PlayerProfile.SetUserDetails(name);
				PlayerProfile.MismatchName = string.Empty;
				PlayerProfile.IsGameCenterMismatchAvailable = false;

				if(GameConfig.IsFacebookEnabled)
				{
				  GameHubManager.Facebook.Logout(); //NOTE : Logout from facebook to switch IDS
				}

				GameHubManager.GooglePlay.UpdateState(GameHubState.Success);

				June.SceneManager.PopScenesTill("MainMenu");			
				Application.LoadLevel("SplashScene");
			}
			else 
			{
				Util.Log("[MainMenu] ShowMismatchPopupForGC setting IgnoreGC and calling Logout");
				PlayerProfile.MismatchName = string.Empty;
				PlayerProfile.IsGameCenterMismatchAvailable = false;
				GameHubManager.GooglePlay.Logout();
				GameHubManager.IgnoreGameCenter = true;

				UpdateGameCenterButtonInSettings();
			}
		});
	}
	
	/// <summary>
	/// Facebook counterpart of ShowMismatchPopupForGameCenter. The popup needs a logged-in Facebook
	/// hub with a named associated player. Yes adopts the Facebook user and logs out of and ignores
	/// Google Play before restarting. No logs out of Facebook and resets the settings button.
	/// </summary>
	void ShowMismatchPopupForFacebook()
	{
		if(null != m_UserLoginPopup)
		{
			m_UserLoginPopup.Close();
		}
		
		MismatchPopupShown = true;
		
		Util.Log("[MainMenu] Mismatch FB.State - " + GameHubManager.Facebook.State.ToString() + " IsMismatch - " + PlayerProfile.IsFacebookMismatchAvailable);
		if(GameHubManager.Facebook.State == GameHubState.LoggedOut || GameHubManager.Facebook.AssociatedPlayer == null || string.IsNullOrEmpty(GameHubManager.Facebook.AssociatedPlayer.Name))  
		{ 
			return;
		}
		PlayerInfoWidgetData playerInfoWidget = new PlayerInfoWidgetData(GameHubManager.Facebook.AssociatedPlayer);
		Util.Log("[MainMenu] playerinfowidget == null: " + (null == playerInfoWidget));
		Util.Log("[MainMenu] mismatch == null: " + ( null == m_MismatchPopup.GetComponent<MismatchPopupScript>() ));
		m_MismatchPopup.GetComponent<MismatchPopupScript>().Show("FACEBOOK ID IN USE", "fb_icon", "This facebook ID is associated\nwith a different username.", playerInfoWidget, "YES", "NO", status => {
			MismatchPopupShown = false;
			
			if (status)
			{
				string name = PlayerProfile.MismatchName;
				ResetUserData();
				PlayerProfile.SetUserDetails(name);
				PlayerProfile.MismatchName = string.Empty;
				PlayerProfile.IsFacebookMismatchAvailable = false;
				GameHubManager.GooglePlay.Logout(); //NOTE : Logout from GooglePlay to switch IDS
				GameHubManager.IgnoreGameCenter = true;
				PlayerProfile.IsGameCenterMismatchAvailable = false;
				UpdateGameCenterButtonInSettings();
				GameHubManager.Facebook.UpdateState(GameHubState.Success);

				June.SceneManager.PopScenesTill("MainMenu");			
				Application.LoadLevel("SplashScene");

				
			}
			else
			{
				PlayerProfile.MismatchName = string.Empty;
				PlayerProfile.IsFacebookMismatchAvailable = false;
				GameHubManager.Facebook.Logout();

				m_FacebookButton.IsLoggedIn = false;
				m_FacebookButton.IsEnabled = true;

			}
		});
	}
	
	/// <summary>
	/// Finishes the menu after first-time registration. It refreshes unlocked content and the
	/// screen, marks the tutorial complete, shows the multiplayer popup if pending, and prefetches
	/// daily missions and achievements with no callbacks.
	/// </summary>
	void OnRegistrationComplete()
	{
		CheckContentUnlocked();		
		RefreshScreen();
		Tutorial.State = TutorialState.TutotrialComplete;
		Tutorial.IsComplete = true;
		
		if(PlayerProfile.ShowMultiplayerUnlocked)
		{
			ShowMultiplayerUnlocked();
		}
		
		NinjumpAPI.GetDailyMissions(null);
		
		NinjumpAPI.GetAchievementsData(null);
	}
	
	/// <summary>
	/// Used after the API re-initialises for a player found through Google Play or Facebook. It
	/// closes the registration popup if open, then refreshes content and the screen and marks the
	/// tutorial complete.
	/// </summary>
	void OnReturningUser()
	{
		Util.Log("[MainMenu] - OnReturningUser");
		
		if(m_UserLoginPopup.gameObject.activeInHierarchy)
		{
		  Util.Log("[MainMenu] - OnReturningUser Closing UserRegistration popup");
		  m_UserLoginPopup.Close();
		}
		
		CheckContentUnlocked();		
		RefreshScreen();
		Tutorial.State = TutorialState.TutotrialComplete;
		Tutorial.IsComplete = true;
	}
	
	/// <summary>
	/// Clears the persisted flag first so the popup shows only once per unlock. The prefab is
	/// instantiated on first use, and its scale tween plays forward to open it.
	/// </summary>
	void ShowMultiplayerUnlocked()
	{
		MultiplayerUnlockedPopupShown = true;
		PlayerProfile.ShowMultiplayerUnlocked = false;
		
		if(null == m_MultiplayerUnlockedPopup)
		{
			var popup = (GameObject)Resources.Load("Prefabs/MultiplayerUnlockedPrefab");
			
			m_MultiplayerUnlockedPopup = Instantiate(popup, Vector3.zero, Quaternion.identity) as GameObject;
			m_MultiplayerUnlockedPopup.transform.parent = gameObject.transform;
			m_MultiplayerUnlockedPopup.transform.localScale = Vector3.one;
		}
		m_MultiplayerUnlockedPopup.SetActive(true);
		MultiplayerUnlockPopupScript mScript = m_MultiplayerUnlockedPopup.GetComponent<MultiplayerUnlockPopupScript>();
		mScript.m_Target = this;
		mScript.SetPlayerName("Hey "+PlayerProfile.PlayerName+"!");
		
		TweenScale popupScale = m_MultiplayerUnlockedPopup.GetComponentInChildren<TweenScale>();
		popupScale.PlayForward();
		
		GameEvents.LogEvent("MultiplayerUnlockedPopUp", false);
	}
	
	/// <summary>
	/// Walks every card and adds the id of each one whose unlock level is at or below the player's
	/// current level to the array read from PlayerProfile.CardsUnlocked.
	/// </summary>
	void CheckContentUnlocked()
	{
		string[] contentUnlocked = PlayerProfile.CardsUnlocked;
		
		foreach(var card in CardManager.AllCards)
		{
			if(card.UnlockLevel <= PlayerLevelManager.CurrentPlayerLevel.Level)
			{
				Util.AddElementToArray(ref contentUnlocked, card.Id);
			}
		}
	}
	
	/// <summary>
	/// Acts on the mismatch between the hub's login state and the button's state. If the hub is
	/// logged in but the button is not, the link is pushed to the server. If both are logged in,
	/// the tap logs out of Facebook. Otherwise a login starts, with the spinner shown, the button
	/// and all touch input disabled until FacebookOnLogin, and the analytics source tagged
	/// "Settings".
	/// </summary>
	public void FacebookButtonOnTap (GameObject go)
	{
		
		if(!GameConfig.IsFacebookEnabled)
		{
			return;
		}
		
		if(CanProceedToGame() == false)
		{
			return;
		}
		
		if(GameHubManager.Facebook.IsLoggedIn && m_FacebookButton.IsLoggedIn == false)
		{
			ShowLoading("Loading...");
			NinjumpAPI.UpdateFacebook(this.VerifyCallback<bool, string>((status, error) =>
			{
			  if (status)
			  {
				m_FacebookButton.IsEnabled = true;
				m_FacebookButton.IsLoggedIn = true;
				GameHubManager.Facebook.UpdateState(GameHubState.Success);
				
				HideSettingsPopup();
				m_UserLoginPopup.ShowAccountLinked(false);
				
				m_FBLoginEventParamVia = "Settings";
				
				RefreshCoinsHud();
			  }
			  else 
			  {
				m_FacebookButton.IsEnabled = true;
				string errMessage = string.IsNullOrEmpty(error) ? Messeges.Failed_to_update_Facebook_details_Please_try_again : error;
				Etcetera.ShowAlert(Messeges.Facebook_Login, errMessage, Messeges.OK);
			  }
				
			HideLoading();
				
			}));
		}
		else if(GameHubManager.Facebook.IsLoggedIn && m_FacebookButton.IsLoggedIn)
		{
			GameHubManager.Facebook.Logout();
			m_FacebookButton.IsLoggedIn = false;
			m_FacebookButton.IsEnabled = true;
		}
		else 
		{
			m_Loader.gameObject.SetActive(true);
			m_FacebookButton.IsEnabled = false;
			
			CheckPandaIsBought();
			GameHubManager.Facebook.Login(FacebookOnLogin);
			m_FBLoginEventParamVia = "Settings";
			ToggleTouch (false);
		}
	}
	
	/// <summary>
	/// Caches whether the character with the fixed id "IGR-005" is owned; the lookup result must
	/// not be null.
	/// </summary>
	private void CheckPandaIsBought()
	{
		Character panda = CharacterManager.GetCharacterById("IGR-005");
		
		HasBoughtPanda = panda.IsPurchased;
	}
	
	/// <summary>
	/// Completion handler for the settings Facebook login. It always hides the spinner and
	/// re-enables touch, then sets the button to match the state. Unlinked links the account on the
	/// server and shows the connected popup on success. Mismatch hands off to the mismatch popup,
	/// and Found offers to continue as the existing player.
	/// </summary>
	public void FacebookOnLogin(GameHubState state)
	{
		Util.Log("[MainMenu] - FBLogin Callback state: " + state);
		Util.Log("[MainMenu] - GameHubManager.Facebook.IsLoggedIn: " + GameHubManager.Facebook.IsLoggedIn);
		Util.Log("[MainMenu] - FacebookSDK.Instance.IsLoggedIn: " + FacebookSDK.Instance.IsLoggedIn);
		
		m_Loader.gameObject.SetActive(false);
		ToggleTouch(true);
		
		if (state == GameHubState.Success) 
		{
			m_FacebookButton.IsEnabled = true;
			m_FacebookButton.IsLoggedIn = true;
			
			// Falls back to the current scene name when no source was tagged before the login
			// started.
			m_FBLoginEventParamVia = string.IsNullOrEmpty(m_FBLoginEventParamVia) ? June.SceneManager.CurrentScene : m_FBLoginEventParamVia;
			GameEvents.LogEvent("Facebook-Connected-Successfully", new Dictionary<string, string> {{"VIA", m_FBLoginEventParamVia}}, false);
		} 
		else if (state == GameHubState.Found) 
		{
			m_FacebookButton.IsEnabled = true;
			m_FacebookButton.IsLoggedIn = true;
			
			m_UserLoginPopup.ShowContinue(false);
		}
		else if (state == GameHubState.Unlinked) 
		{
			ShowLoading("Loading...");
			NinjumpAPI.UpdateFacebook(this.VerifyCallback<bool, string>((status, error) =>
			{
			  if (status)
			  {
				m_FacebookButton.IsEnabled = true;
				m_FacebookButton.IsLoggedIn = true;
				GameHubManager.Facebook.UpdateState(GameHubState.Success);
				
				HideSettingsPopup();
				m_UserLoginPopup.ShowAccountLinked(false);
				
				ShowFBConnectedPopup();
				
			  }
			  else 
			  {
				string errMessage = string.IsNullOrEmpty(error) ? Messeges.Failed_to_update_Facebook_details_Please_try_again : error;
				Etcetera.ShowAlert(Messeges.Facebook_Login, errMessage, Messeges.OK);
			  }
				
			HideLoading();
				
			}));
		} 
		else if (state == GameHubState.LoggedOut)
		{
			m_FacebookButton.IsEnabled = true;
			m_FacebookButton.IsLoggedIn = false;
		}
		else if (state == GameHubState.Mismatch)
		{
			m_FacebookButton.IsEnabled = true;
			m_FacebookButton.IsLoggedIn = false;
			ShowMismatchPopupForFacebook();
		}
		else if (state == GameHubState.Failed)
		{
			m_FacebookButton.IsEnabled = true;
			m_FacebookButton.IsLoggedIn = false;
		}
	}
	
	/// <summary>
	/// Instantiates the connected prefab once under the menu, then shows it with the cached
	/// ownership flag, so CheckPandaIsBought must have run earlier for the value to be current.
	/// </summary>
	private void ShowFBConnectedPopup()
	{
		if(null == m_FBConnectedPopup)
		{
			var popup = (GameObject)Resources.Load("Prefabs/FBConnectedPrefab");
			
			m_FBConnectedPopup = Instantiate(popup, Vector3.zero, Quaternion.identity) as GameObject;
			
			m_FBConnectedPopup.transform.parent = gameObject.transform;
			
			m_FBConnectedPopup.transform.localScale = Vector3.one;			
		}
		
		FBConnectedPopupScript fbPopup = m_FBConnectedPopup.GetComponent<FBConnectedPopupScript>();
		fbPopup.m_Target = this;
		fbPopup.ShowPopup(HasBoughtPanda);
	}
	
	/// <summary>
	/// Flags the popup for the back key and shows the session-invalid message through the shared
	/// alert popup, whose callback does nothing.
	/// </summary>
	private void ShowNoConnectionPopup()
	{
		NoConnectionPopupShown = true;
		m_Popup.Show(Messeges.GENERIC_NETWORK_ERROR_HEADER, "DisconnectedIcon", Messeges.SESSION_INVALID, Messeges.OK, string.Empty, SessionInValidPopupCallback);
	}
	
	void HideNoConnectionPopup()
	{
		NoConnectionPopupShown = false;
		m_Popup.ClosePopup();
	}
	

	
	void SessionInValidPopupCallback(bool status)
	{
	}
	
	/// <summary>
	/// An empty or null message falls back to the verifying-purchase text. Every message passes
	/// through the localization lookup before it is displayed.
	/// </summary>
	private void ShowLoading(string message = null)
	{
		if(string.IsNullOrEmpty(message))
		{
			message = Messeges.VERIFYING_PURCHASE_MESSAGE;
		}
		
		PurchaseLoadingLabel.text = ScriptLocalization.Get(message);
		PurchaseLoading.SetActive(true);
	}
	
	private void HideLoading()
	{
		if(null != PurchaseLoading)
		{
			PurchaseLoading.SetActive(false);
		}
	}
	
	/// <summary>
	/// Plays through the menu's single AudioSource, replacing any clip already playing, and only
	/// when sound effects are on.
	/// </summary>
	public void PlaySound(AudioClip clip)
	{
		if(Settings.IsSoundFxOn && null != m_AudioSource)
		{
			m_AudioSource.clip = clip;
			m_AudioSource.Play();
		}
	}
	
	/// <summary>
	/// Showing the character section is refused while the multiplayer-unlocked popup is visible or
	/// still pending. Hiding is always allowed. The carousel object is activated if it has not been
	/// populated yet.
	/// </summary>
	public void ToggleCharacterSelection(bool show)
	{
		if(show)
		{
			if((null != m_MultiplayerUnlockedPopup && m_MultiplayerUnlockedPopup.activeInHierarchy) || PlayerProfile.ShowMultiplayerUnlocked)
			{
				return;
			}
		}
		
		m_CharacterSection.SetActive(show);
		
		if(show)
		{
			if(!m_CharacterSelectionControl.m_IsPopulated)
			{
				m_CharacterSelectionControl.gameObject.SetActive(true);
			}
		}
	}
}

// Part of the host: the menu scenes Loading, MainMenu (its panels under their openers, closed ones
// inactive) and Leagues (its join popup closed).
using UnityEngine;

public static partial class SceneTable
{
	static partial void RegisterMenus()
	{
		// Unused by MainMenu's code: a blank child would shadow the coins HUD's button of that name.
		NoFill.Add("MainMenu.m_AddCurrencyButton");
		AddScene("Loading", () =>
		{
			// The loading screen is a Loading script under a UI root, and its character is a
			// SkeletonAnimation child.
			var loading = Add("Loading", Add("UI Root", typeof(UIPanel)), typeof(Loading)).GetComponent<Loading>();
			loading.m_Character = Add("m_Character", loading.gameObject, typeof(SkeletonAnimation));
		});
		AddScene("MainMenu", BuildMainMenu);
		AddPrefab("Prefabs/Items/MissionItem", () =>
		{
			GameObject go = Add("MissionItem", typeof(MissionItemPrefab));
			// The claim button is a child carrying a BoxCollider; the prefab's other null public
			// fields are given blanks when BuildPrefab fills it.
			go.GetComponent<MissionItemPrefab>().m_ClaimButton = Add("m_ClaimButton", go, typeof(BoxCollider));
			return go;
		});
		AddPrefab("Prefabs/Items/AchievementItem", () => Add("AchievementItem", typeof(AchievementItemPrefab)));
		AddPrefab("Prefabs/Items/DailyRewardItem", () => Add("DailyRewardItem", typeof(DailyRewardItemPrefab)));
		AddPrefab("Prefabs/Items/DailyRewardCharacter", () =>
		{
			// A claimed character hides its button and its price's parent.
			GameObject go = Add("DailyRewardCharacter", typeof(DailyRewardItemCharacterScript));
			var item = go.GetComponent<DailyRewardItemCharacterScript>();
			// Put nests only one level: the label, price and price icon of the button are children
			// of m_Button.
			Put(item, go, "m_Button", "m_ButtonLabel", "m_ButtonPrice", "m_ButtonPriceIcon");
			// A plain holder gives m_Price and m_PriceIcon a shared parent.
			GameObject price = Add("Price", go);
			Put(item, price, "m_Price");
			Put(item, price, "m_PriceIcon");
			return go;
		});
		AddScene("Leagues", () =>
		{
			GameObject go = Add("Leagues", Add("UI Root", typeof(UIPanel)), typeof(LeaguesScene));
			var leagues = go.GetComponent<LeaguesScene>();
			// The timer and the ended text show once a league is shown.
			Put(leagues, go, "m_TimerControl", "m_TimeRemaining").SetActive(false);
			Put(leagues, go, "m_LeagueEndedText").SetActive(false);
			leagues.m_WinningLeagueItemPrefab = Resources.Load<GameObject>("Prefabs/Items/WinningLeagueItem");
			leagues.m_JoinLeaguePopup = Item<JoinLeaguePopup>("Prefabs/JoinLeaguePopup", go);
			// The join popup starts inactive, so Find and tap skip it until the game shows it.
			leagues.m_JoinLeaguePopup.gameObject.SetActive(false);
		});
	}

	static void BuildMainMenu()
	{
		GameObject root = Add("UI Root", typeof(UIPanel), typeof(UICamera));
		GameObject go = Add("MainMenu", root, typeof(AudioSource), typeof(MainMenu));
		var mm = go.GetComponent<MainMenu>();
		// These two fields take components already on the menu objects; Put would make new
		// children instead.
		mm.m_AudioSource = go.GetComponent<AudioSource>();
		mm.m_Camera = root.GetComponent<UICamera>();
		Put(mm, go, "m_BackgroundTexture", "m_QuickRaceBG");
		mm.m_BackgroundTexture.width = 800;
		mm.m_BackgroundTexture.height = 480;
		// The background is 800 by 480, and the quick race background is 134 wide.
		mm.m_QuickRaceBG.width = 134;

		// Every listed field becomes a sibling child of m_SettingsGroup. The group is what is
		// returned, and it is closed further down.
		GameObject settings = Put(mm, go, "m_SettingsGroup", "m_SettingsContent", "m_SettingsBottomAnchor", "m_PlayerName", "m_SoundButton", "m_SoundButtonStrikethrough",
			"m_SoundFxButton", "m_SoundFxButtonStrikethrough", "m_DoneButton", "m_BotCheckBox", "m_EmailSupportButton", "m_GameCenterButton", "m_FacebookButton",
			"m_Loader", "m_PrivacyPolicy", "m_CreditsButton", "m_LogoutButton", "m_RemoveAdsButton", "m_RestorePurchasesButton", "m_LowerButtons");
		// StillTween adds each tween turned off, so nothing moves until the game's code starts it.
		StillTween(settings.AddComponent<TweenPosition>());
		StillTween(mm.m_LowerButtons.AddComponent<TweenPosition>());
		StillTween(mm.m_PrivacyPolicy.AddComponent<TweenPosition>());
		Add("Label", mm.m_GameCenterButton, typeof(UILabel));
		Add("Icon", mm.m_GameCenterButton, typeof(UISprite));

		GameObject characters = Put(mm, go, "m_CharacterSection", "m_CharacterSelectionControl", "m_CharacterName", "m_CharacterMessage", "m_CharacterTipPanel");
		Put(mm, mm.m_CharacterTipPanel, "m_CharacterTip", "m_CharacterCon");
		StillTween(Put(mm, characters, "m_CharacterMessagePanel").AddComponent<TweenScale>());
		GameObject colors = Put(mm, characters, "m_CharacterColorPanel");
		StillTween(colors.AddComponent<TweenPosition>());
		StillTween(colors.AddComponent<TweenScale>());
		// The selection control is filled now, because the next line needs its m_FBConnect. The
		// fill after the build skips fields that are already set.
		Fill(mm.m_CharacterSelectionControl.gameObject);
		mm.m_CharacterSelectionControl.m_FBConnect.gameObject.SetActive(false);
		// The particle object gets both the system and its renderer.
		Put(mm, go, "m_PlayerHudParticle").AddComponent<ParticleSystem>().gameObject.AddComponent<ParticleSystemRenderer>();
		StillTween(Put(mm, go, "m_CoinsHud").AddComponent<TweenScale>());
		Put(mm, go, "m_Popup");
		// The coins HUD and the menu share one popup.
		mm.m_CoinsHud.m_Popup = mm.m_Popup;

		// The panel is the object that carries the missions script, so showing one shows the
		// other.
		mm.m_DailyMissionsPanel = Put(mm, go, "m_DailyMissionsScript");
		// The menu's m_DMDailyRewardButton and the missions script's m_DRButton are the same
		// object.
		mm.m_DailyMissionsScript.m_DRButton = Put(mm, mm.m_DailyMissionsPanel, "m_DMDailyRewardButton");
		StillTween(mm.m_DMDailyRewardButton.AddComponent<TweenScale>());
		DailyMissionsScript missions = mm.m_DailyMissionsScript;
		missions.m_MissionItemPrefab = Resources.Load<GameObject>("Prefabs/Items/MissionItem");
		missions.m_AchievementItemPrefab = Resources.Load<GameObject>("Prefabs/Items/AchievementItem");
		Add("Label", Put(missions, mm.m_DailyMissionsPanel, "m_SenseiMessage"), typeof(UILabel));
		// Each tab's rows under its own content, which the tabs show in turn; each count under its badge.
		Put(missions, mm.m_DailyMissionsPanel, "m_MissionsContent", "m_MissionsGrid", "m_MissionsCompleted", "m_MissionsLoading");
		Put(missions, mm.m_DailyMissionsPanel, "m_AchievementsContent", "m_AchievementsCompleted", "m_AchievementLoading");
		// Put returns the scroll, not the grid under it, so the UIPanel goes on the scroll.
		Put(missions, missions.m_AchievementsContent, "m_AchievementsScroll", "m_AchievementsGrid").AddComponent<UIPanel>();
		Put(missions, mm.m_DailyMissionsPanel, "m_MissionsCount", "m_MissionsCountLabel");
		Put(missions, mm.m_DailyMissionsPanel, "m_AchievementsCount", "m_AchievementsCountLabel");
		// As with missions, the rewards panel is the object of the rewards script.
		mm.m_DailyRewardsPanel = Put(mm, go, "m_DailyRewardsScript");
		DailyRewardsScript rewards = mm.m_DailyRewardsScript;
		rewards.m_DailyRewardItemPrefab = Resources.Load<GameObject>("Prefabs/Items/DailyRewardItem");
		rewards.m_DRCharacterPrefab = Resources.Load<GameObject>("Prefabs/Items/DailyRewardCharacter");
		Put(rewards, mm.m_DailyRewardsPanel, "m_CharactersScrollView").AddComponent<UIPanel>();

		// The special offer popup is the HomeSpecialOffer's object: showing the one shows the other.
		mm.m_SpecialOfferPopup = Put(mm, go, "m_HomeSpecialOffer", "m_SpecialOfferPopupCloseButton", "m_SpecialOfferContent", "m_SpecialOfferPurchaseSuccess");
		// The image, buy and cancel buttons sit under the offer content; the success OK button and
		// character sit under the purchase success object.
		foreach (string f in new[] { "m_SpecialOfferPopupImage", "m_SpecialOfferBuyButton", "m_SpecialOfferCancelButton" }) Put(mm, mm.m_SpecialOfferContent, f);
		foreach (string f in new[] { "m_SpecialOfferPurchaseSuccessOkButton", "m_SpecialOfferPurchaseSuccessCharacter" }) Put(mm, mm.m_SpecialOfferPurchaseSuccess, f);
		// The image object gets an ImageDownloader, and the HomeSpecialOffer script points to that
		// same image.
		mm.m_SpecialOfferPopupImage.gameObject.AddComponent<ImageDownloader>();
		mm.m_HomeSpecialOffer.m_OfferImage = mm.m_SpecialOfferPopupImage;

		GameObject friendsCenter = Put(mm, go, "m_FriendsCenter", "m_FriendsPanel", "m_FriendsCenterCloseButton", "m_GameInvitesPopup", "m_FriendsGrid");
		// The refresh button is a field of the friends panel's script, and it is made as a child
		// of the panel with a BoxCollider.
		Put(mm.m_FriendsPanel, mm.m_FriendsPanel.gameObject, "m_RefreshButton").AddComponent<BoxCollider>();
		mm.m_FriendsPanel.m_AddFriendPopupPrefab = Resources.Load<GameObject>("Prefabs/Items/AddFriendPopup");
		mm.m_FriendsPanel.m_IsEditable = true;

		// The Put calls in the array run, in order, before any SetActive, so each closed object
		// already has its children. Closing a parent hides its children too, so GameObject.Find
		// and NAME#N miss them until the game opens it.
		foreach (GameObject closed in new[] { settings, mm.m_SpecialOfferPopup, mm.m_SpecialOfferPurchaseSuccess, mm.m_DailyMissionsPanel, mm.m_DailyRewardsPanel, mm.m_Popup.gameObject,
			Put(mm, go, "m_SpecialOfferButton", "m_SpecialOfferButtonTime", "m_SpecialOfferCharacterIcon"),
			Put(mm, go, "m_SharePopup", "m_ShareCloseButton", "m_RateButton", "m_ShareFBButton", "m_ShareTwitterButton", "m_ShareSMSButton", "m_ShareEmailButton"),
			friendsCenter,
			Put(mm, go, "m_InvitesCount", "m_InvitesCountLabel"), Put(mm, go, "m_OnlineFriendsSection", "m_OnlineFriendsCount"),
			Put(mm, go, "m_DailyMissionsCount", "m_DailyMissionsCountLabel"), Put(mm, go, "PurchaseLoading", "PurchaseLoadingLabel"), Put(mm, go, "m_WatchVideoLoading"), Put(mm, go, "m_LeaguesButton"),
			Put(mm, go, "m_UserLoginPopup"), Put(mm, go, "m_MapSelector"), Put(mm, go, "m_CoinsTradePopup"),
			Put(mm, go, "m_MismatchPopup").AddComponent<MismatchPopupScript>().gameObject, Put(mm, go, "m_UpdateNotes").AddComponent<UpdateNotesScript>().gameObject,
			Put(mm, go, "m_RewardsSpinner").AddComponent<RewardSpinnerScript>().gameObject })
			closed.SetActive(false);

		// The welcome screen's buttons besides its OK button, with their texts.
		foreach (string[] button in new[] { new[] { "m_ExistingUserButton", "Existing user" }, new[] { "m_ForgotPasswordButton", "Forgot password" },
			new[] { "m_FacebookLoginButton", "Facebook" }, new[] { "m_GooglePlayLoginButton", "Google Play" }, new[] { "m_BackButton", "Back" } })
			Add("Label", Put(mm.m_UserLoginPopup, mm.m_UserLoginPopup.gameObject, button[0]), typeof(UILabel)).GetComponent<UILabel>().text = button[1];
	}

	/// <summary>
	/// A child of parent for the named field of script, carrying the field's type and set in the field; the
	/// children's fields get children of it the same way. Returns the new object.
	/// </summary>
	static GameObject Put(MonoBehaviour script, GameObject parent, string field, params string[] children)
	{
		// GetField sees only public fields, so the names passed must be public fields of the
		// script's type.
		var f = script.GetType().GetField(field);
		GameObject go = Add(field, parent);
		// A GameObject field gets the new child itself; any other field gets a component of the
		// field's type added to that child.
		f.SetValue(script, f.FieldType == typeof(GameObject) ? go : (object)go.AddComponent(f.FieldType));
		// Children go under the new object and are set on the same script, but get no children of
		// their own. Put(mm, go, "A", "B") makes go/A/B and sets both mm.A and mm.B.
		foreach (string child in children) Put(script, go, child);
		return go;
	}
}

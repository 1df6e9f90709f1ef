// Part of the host: WinningScreen, the results of a race (GameOverScene), for single-player and
// multiplayer races: the podium of four, the rewards and level panels, the menu buttons and the
// popups it opens, closed ones inactive.
using System.Collections.Generic;
using UnityEngine;

public static partial class SceneTable
{
	/// <summary>
	/// The scene is registered under the name WinningScreen, while the object that carries
	/// GameOverScene is built inside it.
	/// </summary>
	static partial void RegisterResults()
	{
		AddScene("WinningScreen", BuildWinningScreen);
	}

	static void BuildWinningScreen()
	{
		// Everything visible hangs under this UI Root, and the results object sits below it.
		GameObject root = Add("UI Root", typeof(UIPanel));
		GameObject go = Add("WinningScreen", root, typeof(AudioSource), typeof(GameOverScene));
		var gos = go.GetComponent<GameOverScene>();
		// The AudioSource is the one added to the same object as GameOverScene.
		gos.m_AudioSource = go.GetComponent<AudioSource>();
		Put(gos, go, "m_BackgroundTexture").GetComponent<UITexture>().width = 1092;

		// The podium: each racer's figure, the own-racer marker, speech bubble and result row.
		GameObject podium = Put(gos, go, "m_BottomPodiumContainer");
		// The four podium arrays share one index: element i belongs to place i + 1.
		gos.m_PlayersAnimatedSprite = new GameObject[4];
		gos.m_PlayerIndicators = new GameObject[4];
		gos.m_PlayerSpeechBubbles = new LobbySpeechBubble[4];
		gos.m_PlayerResultItems = new PlayerResultItem[4];
		// For i = 0 the loop builds Place1, and its result row's labels are named Racer1 and
		// Racer1Time.
		for (int i = 0; i < 4; i++)
		{
			GameObject place = Add("Place" + (i + 1), podium);
			gos.m_PlayersAnimatedSprite[i] = Add("Racer", place, typeof(SkeletonAnimation));
			(gos.m_PlayerIndicators[i] = Add("YouIndicator", place)).SetActive(false);
			// Both the bubble and the result row are clones of the item templates, reparented
			// under this place.
			gos.m_PlayerSpeechBubbles[i] = Item<LobbySpeechBubble>("Prefabs/Items/LobbySpeechBubble", place);
			PlayerResultItem row = gos.m_PlayerResultItems[i] = Item<PlayerResultItem>("Prefabs/Items/PlayerResultItem", place);
			// The row's name and time labels must already exist on the cloned template, because
			// here they are only renamed.
			row.m_PlayerName.name = "Racer" + (i + 1);
			row.m_PlayerTime.name = "Racer" + (i + 1) + "Time";
			// Rows start hidden, so unused places show nothing.
			row.gameObject.SetActive(false);
		}

		// Level, rewards of the race and totals.
		Put(gos, go, "m_PlayerLevelContent", "m_PlayerName", "m_Level", "m_LevelCharacter", "m_LevelProgress");
		StillTween(gos.m_LevelProgress.gameObject.AddComponent<TweenScale>());
		GameObject rewards = Put(gos, go, "m_MultiplayerRewardsContent", "m_MultiplayerRaceCoins");
		// Each counter is paired with a label named after it. For example, m_Coins gets
		// m_CoinsLabel; each counter also gets a TweenScale and starts inactive.
		foreach (string counter in new[] { "m_Coins", "m_Trophies", "m_Medals" })
		{
			GameObject c = Put(gos, rewards, counter, counter + "Label");
			StillTween(c.AddComponent<TweenScale>());
			c.SetActive(false);
		}
		Put(gos, go, "m_CoinsJadesHud", "m_TotalCoins", "m_TotalCoinsIcon", "m_TotalJades");
		gos.m_XPLabels = new List<UILabel>();
		// The labels are added in order, so m_XPLabels[0] is XPLabel1 and m_XPLabels[4] is
		// XPLabel5. All sit directly under the results object, each holding a still TweenColor and
		// starting inactive.
		for (int i = 0; i < 5; i++)
		{
			GameObject xp = Add("XPLabel" + (i + 1), go, typeof(UILabel), typeof(TweenColor));
			StillTween(xp.GetComponent<TweenColor>());
			xp.SetActive(false);
			gos.m_XPLabels.Add(xp.GetComponent<UILabel>());
		}
		// The level-up particle object gets a renderer added on top of whatever Put creates.
		Put(gos, go, "m_LevelUpParticle").AddComponent<ParticleSystemRenderer>();

		// The results panel slides in; the menu (home, shop, play again) slides in after it.
		gos.m_ResultPanelTween = StillTween(Add("ResultPanel", go, typeof(TweenPosition)).GetComponent<TweenPosition>());
		// The home and shop buttons start inactive, while the replay button stays active.
		GameObject menu = Put(gos, go, "m_MenuMoveTween", "m_ButtonBase", "m_MultiplayerReplayButton", "m_RaceText", "m_RaceOnlineLabel");
		StillTween(gos.m_MenuMoveTween);
		Put(gos, gos.m_ButtonBase, "m_HomeButton", "m_ShopButton");
		gos.m_HomeButton.SetActive(false);
		gos.m_ShopButton.SetActive(false);
		// Race again is active, as in the scene: GameOverScene only ever shows it again.
		gos.m_MultiplayerReplayButton.AddComponent<BoxCollider>();
		Put(gos, go, "m_TauntsGrid", "m_TauntButtons");
		StillTween(gos.m_TauntsGrid.AddComponent<TweenPosition>());
		// Each of the four taunt buttons under m_TauntButtons gets a BoxCollider.
		foreach (string taunt in new[] { "m_GreetingsTauntButton", "m_SaveFaceTauntButton", "m_InsultTauntButton", "m_FarewellTauntButton" })
			Put(gos, gos.m_TauntButtons, taunt).AddComponent<BoxCollider>();

		// The first place card, then the offers of the race end.
		StillTween(Put(gos, go, "m_RewardsPanelHeading").AddComponent<TweenScale>());
		GameObject firstCard = Put(gos, go, "m_FirstPlaceCardSection", "m_FirstPlaceCardTexture", "m_FirstPlaceCardParticle");
		StillTween(firstCard.AddComponent<TweenAlpha>());
		StillTween(gos.m_FirstPlaceCardTexture.gameObject.AddComponent<TweenScale>());
		gos.m_FirstPlaceCardParticle.gameObject.AddComponent<ParticleSystemRenderer>();
		GameObject offers = Put(gos, go, "m_OfferSection", "m_SpecialOffersButton_Small", "m_SpecialOffersButton_Big", "m_WatchVideoButton_Small", "m_WatchVideoButton_Big",
			"m_WatchVideoPracticeButton_Big", "m_WatchVideoPracticeButton_Small", "m_FetchingCoinsMessage");
		// Only direct children of the offer section are deactivated here. The Icon sprites added
		// next sit inside the small video buttons, so they stay hidden with them.
		foreach (Transform button in offers.transform) button.gameObject.SetActive(false);
		Add("Icon", gos.m_WatchVideoButton_Small, typeof(UISprite));
		Add("Icon", gos.m_WatchVideoPracticeButton_Small, typeof(UISprite));

		// The rewards of a level up.
		GameObject levelUp = Put(gos, go, "m_RaceEndRewards", "m_RaceEndRewardsContent", "m_AwesomeButton");
		StillTween(gos.m_RaceEndRewardsContent.AddComponent<TweenScale>());
		foreach (string reward in new[] { "m_Reward1", "m_Reward2", "m_Reward3" })
		{
			GameObject r = Put(gos, gos.m_RaceEndRewardsContent, reward);
			Add("Icon", r, typeof(UISprite));
			Add("Value", r, typeof(UILabel));
		}

		// Cards: the three-card boost, buying cards, the card pack offer.
		GameObject boost = Put(gos, go, "m_BoostCards", "m_BoostCardsContent", "m_BoostCardsOkButton", "m_BoostCard1", "m_BoostCard2", "m_BoostCard3");
		StillTween(gos.m_BoostCardsContent.AddComponent<TweenScale>());
		GameObject buy = Put(gos, go, "m_BuyCards", "m_BuyCardsContent", "m_BuyCardsStep1", "m_BuyCardsStep2", "m_BuyCardsOkButton", "m_BCCard1", "m_BCCard2", "m_BCCard3",
			"m_BCCard1Count", "m_BCCard2Count", "m_BCCard3Count", "m_BCSenseiMessage");
		StillTween(gos.m_BuyCardsContent.AddComponent<TweenScale>());
		// The buy button's label text is set to BUY FREE.
		Add("Label", gos.m_BuyCardsOkButton, typeof(UILabel)).GetComponent<UILabel>().text = "BUY FREE";
		GameObject cardPack = Put(gos, go, "m_CardPackPanel", "m_CardPackCloseButton", "m_CardPackBuyButton");
		Add("Label", gos.m_CardPackBuyButton, typeof(UILabel));

		// The league: the intro, the standings and the call to action.
		GameObject intro = Put(gos, go, "m_LeagueIntroPopup", "m_LeagueIntroButton");
		StillTween(Add("Content", intro, typeof(TweenScale)).GetComponent<TweenScale>());
		GameObject league = Put(gos, go, "m_LeagueRank", "m_LeagueIcon", "m_LeagueTitle", "m_LeagueCloseButton", "m_LeagueSensei", "m_LeagueSenseiMessage",
			"m_TimerControl", "m_LeagueEndedText", "m_PlayersPanel");
		Put(gos, gos.m_TimerControl, "m_TimeRemaining");
		// The nesting is m_PlayersPanel, then m_PlayersScrollView, then m_PlayersGrid.
		Put(gos, Put(gos, gos.m_PlayersPanel.gameObject, "m_PlayersScrollView"), "m_PlayersGrid");
		// The standings list starts empty; its rows are clones of the WinningLeagueItem template.
		gos.m_PlayersList = new List<GameObject>();
		gos.m_WinningLeagueItemPrefab = Resources.Load<GameObject>("Prefabs/Items/WinningLeagueItem");
		GameObject callToAction = Put(gos, go, "m_RaceEndCallToActionWidget");

		// Tutorial messages, the profile, sharing, video rewards and the popups.
		GameObject sensei = Put(gos, go, "m_SenseiTutorial", "m_SenseiTutorialContent", "m_SenseiTutorialHideButton", "m_SenseiTutorialMessage");
		sensei.AddComponent<SenseiTutorialScript>();
		GameObject tutorialEnd = Put(gos, go, "m_TutorialCompletetionSection", "m_TutorialCompletetionMessage");
		// The toasts are built in place rather than cloned, and are then reparented under the
		// results object with their local transform kept.
		gos.m_MissionToast = ToastTemplate("MissionToast", typeof(MissionToastScript));
		gos.m_AchievementToast = ToastTemplate("AchievementToast", typeof(AchievementToastScript));
		foreach (GameObject toast in new[] { gos.m_MissionToast, gos.m_AchievementToast }) toast.transform.SetParent(go.transform, false);
		// Toasts of missions completed here; GameOverScene marks the ones it showed itself.
		Add("ToastManager", go, typeof(AchievementMissionToastManager)).GetComponent<AchievementMissionToastManager>().m_ToastParentTransform = go.transform;
		// Closing runs last, after every child has been created, and it covers the offer section
		// and both toasts along with the popups.
		foreach (GameObject closed in new[] { gos.m_RaceOnlineLabel.gameObject, gos.m_LevelUpParticle.gameObject, firstCard, gos.m_FirstPlaceCardParticle.gameObject,
			offers, levelUp, boost, buy, cardPack, intro, league, gos.m_LeagueSensei, callToAction, sensei, tutorialEnd, gos.m_MissionToast, gos.m_AchievementToast,
			Put(gos, go, "m_SinglePlayerResults"), Put(gos, go, "m_SenseiMessageRaceOnline"),
			Put(gos, go, "m_WatchVideoReward", "m_WatchVideoRewardTexture", "m_WatchVideoRewardCoins", "m_WatchVideoRewardCoinsIcon", "m_WatchVideoRewardButton"),
			Put(gos, go, "m_ProfileEditPanel", "m_ProfileEditConnectButton", "m_ProfileEditCloseButton"),
			Put(gos, go, "m_SharePopup", "m_RateButton", "m_ShareCloseButton"),
			Put(gos, go, "PurchaseLoading", "PurchaseLoadingLabel"),
			Put(gos, go, "m_Popup"), Put(gos, go, "m_WaitingPopover"), Put(gos, go, "m_CoinsTradePopup") })
			closed.SetActive(false);
	}

	/// <summary>A live copy of the list item template at path under parent.</summary>
	static T Item<T>(string path, GameObject parent) where T : Component
	{
		// The template is cloned, the clone is reparented with its local transform kept, and Item
		// returns the clone's component of type T, or null if the clone has none.
		var item = Object.Instantiate(Resources.Load<GameObject>(path));
		item.transform.SetParent(parent.transform, false);
		return item.GetComponent<T>();
	}
}

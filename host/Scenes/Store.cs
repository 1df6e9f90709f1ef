// Part of the host: the Store scene: StoreScene's selection buttons and its screens (characters,
// cards, coins, jade, taunts, offers, my cards), the lists its code indexes by the data, and the
// popups that start closed. Tappable list entries get names of their own (CoinItem1, JadeItem1,
// ManualPack1, ColorPicker1, MyCard1, ...).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class SceneTable
{
	static partial void RegisterStore()
	{
		AddPrefab("Prefabs/Items/StoreCharacter", StoreCharacterTemplate);
		AddScene("Store", BuildStore);
	}

	static void BuildStore()
	{
		GameObject go = Add("StoreScene", Add("UI Root", typeof(UIPanel)), typeof(AudioSource), typeof(StoreScene));
		var s = go.GetComponent<StoreScene>();
		s.m_AudioSource = go.GetComponent<AudioSource>();
		Put(s, go, "m_BackgroundTexture");
		s.m_BackgroundTexture.width = 800;
		s.m_BackgroundTexture.height = 480;
		Put(s, go, "m_StoreSelection", "m_JadesButton", "m_CoinsButton", "m_CostumesButton", "m_CardsButton", "m_TauntsButton", "m_SpecialOfferButton");
		s.m_CardsButton.AddComponent<BoxCollider>();
		s.m_SpecialOfferButton.AddComponent<BoxCollider>();
		Put(s, s.m_StoreSelection, "m_CardsLockedButton", "m_CardsLockedButtonText").SetActive(false);
		Put(s, s.m_StoreSelection, "m_OffersLockedButton", "m_OffersLockedButtonText").SetActive(false);

		// Characters: the scrolled list of StoreCharacter clones, the details, three colour pickers.
		// A scroll view and its clipping panel are one object, as in NGUI.
		Put(s, go, "m_CharacterScreen", "m_CharacterBG", "m_CharacterNameAndButton", "m_ColorSelection", "m_CharacterItemsList");
		Put(s, s.m_CharacterItemsList, "m_CharacterDragablePanel", "m_CharacterItemsGrid");
		s.m_CharacterClippedPanel = s.m_CharacterDragablePanel.gameObject.AddComponent<UIPanel>();
		s.m_CharacterItemsGrid.gameObject.AddComponent<UICenterOnChild>();
		s.m_MyCharacterPrefab = Resources.Load<GameObject>("Prefabs/Items/StoreCharacter");
		Put(s, s.m_CharacterNameAndButton, "m_CharacterSelectButton");
		Put(s, s.m_CharacterScreen, "m_CharacterDetails");
		s.m_CharacterDetails.m_Target = go;
		s.m_CharacterDetails.m_CharacterSprite = Add("m_CharacterSprite", s.m_CharacterDetails.gameObject, typeof(SkeletonAnimation));
		s.m_ColorPickers = Items(s.m_ColorSelection, "ColorPicker", 3, null, typeof(BoxCollider), typeof(ColorPickerScript));

		// Cards: the packs bought with coins, the card list, a card's details that scale in.
		Put(s, go, "m_CardsScreen", "m_CardPacks", "m_MyCardsButton", "m_CardItemsList");
		Put(s, s.m_CardItemsList, "m_CardDragablePanel", "m_CardItemsGrid");
		s.m_CardClippedPanel = s.m_CardDragablePanel.gameObject.AddComponent<UIPanel>();
		foreach (int n in new[] { 3, 6, 9 }) Put(s, Put(s, s.m_CardPacks, "m_PackOf" + n), "m_CardPack" + n + "CoinsButton");
		Put(s, s.m_PackOf6, "m_CardPack6RareMessage");
		Put(s, s.m_PackOf9, "m_CardPack9RareMessage");
		StillTween(Put(s, s.m_CardsScreen, "m_CardDetails", "m_CardDetailsTexture").AddComponent<TweenScale>()).gameObject.SetActive(false);
		s.m_CardsItemPrefab = Resources.Load<GameObject>("Prefabs/Items/LobbyCardItem");
		s.m_CardsAnimationPrefab = Resources.Load<GameObject>("Prefabs/Items/CardsAnimation");

		// Coins (three local packs for jade) and jade (six packs bought in the app store).
		s.m_CoinItems = Items(Put(s, Put(s, go, "m_CoinsScreen"), "m_CoinItemsGrid"), "CoinItem", Store.LocalItems.Count, "Prefabs/Items/StoreItem");
		s.m_JadeItems = Items(Put(s, Put(s, go, "m_JadesScreen"), "m_JadeItemsGrid"), "JadeItem", Store.ConsumableInAppItems.Count, "Prefabs/Items/StoreItem");

		// Taunts: a tab each for the manual and the automatic packs, the taunts of the chosen pack.
		GameObject taunts = Put(s, go, "m_TauntsScreen", "m_CharacterAndTauntContent", "m_TauntsCharacter", "m_Speech", "m_TauntPackArrow", "m_EquipTauntButton", "m_ManualTabButton", "m_AutoTabButton");
		Put(s, s.m_EquipTauntButton, "m_TauntPrice", "m_TauntPriceIcon");
		Add("Tab", s.m_ManualTabButton, typeof(UISprite));
		Add("Tab", s.m_AutoTabButton, typeof(UISprite));
		Put(s, Put(s, taunts, "m_TauntsPanel"), "m_TauntsScroll", "m_TauntsGrid");
		s.m_TauntItemPrefab = Resources.Load<GameObject>("Prefabs/Items/TauntItem");
		s.m_ManualTauntPacks = Items(Put(s, taunts, "m_ManualTauntPacksContent"), "ManualPack", TauntPackManager.ManualPacks.Count, "Prefabs/Items/TauntPackItem");
		s.m_AutoTauntPacks = Items(Put(s, taunts, "m_AutoTauntPacksContent"), "AutoPack", TauntPackManager.AutoPacks.Count, "Prefabs/Items/TauntPackItem");
		s.m_AutoTauntPacksContent.SetActive(false);

		// Offers: the list, one offer's details (a picture, which loads before the details open, or a composed offer),
		// loading and success panels.
		Put(s, go, "m_SpecialOffersScreen", "m_SpecialOffersScrollPanel", "m_SpecialOfferContent", "m_SpecialOfferImage", "m_SpecialOfferCharacterPanel", "m_SpecialOfferLoadingPanel",
			"m_SpecialOfferSuccessPanel", "m_NoOffersScreen");
		Put(s, s.m_SpecialOffersScrollPanel.gameObject, "m_SpecialOffersScrollView", "m_SpecialOffersGrid");
		Put(s, s.m_SpecialOfferContent, "m_SpecialOfferImageOverlay", "m_SpecialOfferBuyButton", "m_SpecialOfferCancelButton", "m_SpecialOfferTitle",
			"m_SpecialOfferTitleBG", "m_SpecialOfferPrice", "m_SpecialOfferPriceIcon", "m_SpecialOfferComposableContent");
		s.m_SpecialOfferImage.gameObject.AddComponent<ImageDownloader>();
		s.m_SpecialOfferComposableContent.AddComponent<ComposableOfferScript>().m_TargetStore = s;
		Put(s, s.m_SpecialOfferCharacterPanel, "m_SpecialOfferCharacter");
		Put(s, s.m_SpecialOfferLoadingPanel, "m_SpecialOfferLoading");
		s.m_SpecialOfferLoadingPanel.AddComponent<BoxCollider>();
		Put(s, s.m_SpecialOfferSuccessPanel, "m_SpecialOfferSuccessMessage", "m_SpecialOfferSuccessCharacter", "m_SpecialOfferSuccessButton", "m_SpecialOfferCard1", "m_SpecialOfferCard2");
		Add("SkeletonAnimation", s.m_SpecialOfferSuccessCharacter, typeof(SkeletonAnimation));
		Add("Label", s.m_SpecialOfferSuccessButton, typeof(UILabel));
		s.m_SpecialOfferItemPrefab = Resources.Load<GameObject>("Prefabs/Items/SpecialOfferItem");
		s.m_SpecialOfferObjects = new List<GameObject>();

		// My cards: one entry per card of the data, its texture named after the card's image.
		GameObject myCards = Put(s, go, "m_MyCardsScreen", "m_MyCardDetails", "m_MyCardLabelDetails", "m_MyCardsBuyButton");
		Put(s, s.m_MyCardDetails, "m_MyCard", "m_MyCardLabel");
		s.m_MyCards = Items(myCards, "MyCard", CardManager.AllCards.Count, "Prefabs/Items/MyCardItem");
		for (int i = 0; i < s.m_MyCards.Count; i++) s.m_MyCards[i].GetComponent<UITexture>().mainTexture = new Texture2D(1, 1) { name = CardManager.AllCards[i].CardImage };

		Put(s, go, "PurchaseLoading", "PurchaseLoadingLabel");
		Fill(go);
		foreach (GameObject closed in new[] { s.m_SpecialOfferContent, s.m_SpecialOfferComposableContent, s.m_SpecialOfferCharacterPanel,
			s.m_SpecialOfferLoadingPanel, s.m_SpecialOfferSuccessPanel, s.m_NoOffersScreen, s.PurchaseLoading, s.m_CoinsTradePopup.gameObject, s.m_Popup.gameObject, s.m_FBConnect.gameObject })
			closed.SetActive(false);
	}

	/// <summary>count entries under parent named name1.., clones of the template at path or new objects with the scripts.</summary>
	static List<GameObject> Items(GameObject parent, string name, int count, string path, params System.Type[] scripts)
	{
		return Enumerable.Range(1, count).Select(i =>
		{
			GameObject item = path == null ? Add(name + i, parent, scripts) : Object.Instantiate(Resources.Load<GameObject>(path));
			item.name = name + i;
			item.transform.SetParent(parent.transform, false);
			return item;
		}).ToList();
	}

	/// <summary>A character of the store's list: its picture, the selected and new/free marks, a still tween that grows the centred one.</summary>
	static GameObject StoreCharacterTemplate()
	{
		GameObject go = Add("StoreCharacter", typeof(BoxCollider), typeof(StoreUIMyCharacter), typeof(CenterOnObject));
		var c = go.GetComponent<StoreUIMyCharacter>();
		c.m_CharacterSprite = Add("m_CharacterSprite", go, typeof(UISprite), typeof(TweenScale));
		StillTween(c.m_CharacterSprite);
		c.m_NewTag = Add("m_NewTag", go);
		c.m_FreeTag = Add("m_FreeTag", go);
		c.m_NewTag.SetActive(false);
		c.m_FreeTag.SetActive(false);
		return go;
	}
}

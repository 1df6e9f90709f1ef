/*
 * Runs the in-game store scene: a selection menu that opens one of several tab screens (costumes,
 * card packs, coins, jade, taunts, special offers and owned cards), each built the first time it
 * is opened and then guarded by its own Is...Populated flag. Start lays out widgets from the
 * background texture width, jumps straight to a tab named by GameManager.StoreType, and attaches
 * button handlers half a second later through AddEventListeners. Coin, card pack, taunt, costume
 * and offer purchases pass through the PurchaseItem overloads, which look up the game element,
 * offer a jade or in-app top-up when the balance is short, and end in MakePurchaseFromServer. The
 * tab's callback then refreshes balances and UI, after which CleanUpPurchaseItems clears the
 * pending purchase fields. Loading overlays lower the sorting order of the on-screen skeleton
 * characters so they sit behind the overlay, and raise it again when the overlay closes.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using June;

public class StoreScene : MonoBehaviour
{
    // Sounds
    public AudioClip m_SwishSound;

    /// <summary>
    /// Clips for the owned-cards screen: played on its first entry, on each card tap, and when the
    /// fanned-out cards collapse to the bottom row.
    /// </summary>
    public AudioClip m_MyCardsEnterSound;
    public AudioClip m_MyCardsSelectCardSound;
    public AudioClip m_MyCardsCollapseSound;
    /// <summary>
    /// Played in PurchaseCardPackSuccessfull before the status is checked, so a failed pack
    /// purchase plays it too.
    /// </summary>
    public AudioClip m_BoostCardPurchaseSound;

    /// <summary>
    /// Balance labels. They are rewritten from PlayerProfile after purchases and pulsed by playing
    /// forward every TweenScale attached to the label.
    /// </summary>
    public UILabel m_Coins;
    public UILabel m_Jades;

    /// <summary>
    /// Shared source for PlaySound and for one-shot clips; PlaySound replaces its clip, so a new
    /// sound cuts off the previous one.
    /// </summary>
    public AudioSource m_AudioSource;
    public AlertPopupScript m_Popup;
    public CoinsTradePopupScript m_CoinsTradePopup;
    public GameObject m_BackButton;
    public UITexture m_BackgroundTexture;

    public UISprite m_Arrow;
    public UILabel m_PlayerName;
    /// <summary>
    /// Overlay driven by ShowLoading and HideLoading. It is separate from
    /// m_SpecialOfferLoadingPanel, which is the panel the ShowingLoading property reports on.
    /// </summary>
    public GameObject PurchaseLoading;
    public UILabel PurchaseLoadingLabel;
    public GameObject m_StoreSelection;

    public GameObject m_JadesButton;
    public GameObject m_CoinsButton;
    public GameObject m_CostumesButton;
    public GameObject m_CardsButton;
    public GameObject m_TauntsButton;

    /// <summary>
    /// Locked overlays sit over the Cards and Special Offer buttons while the player's level is
    /// below the first card unlock level; their labels read "Lv N".
    /// </summary>
    public GameObject m_SpecialOfferButton;
    public GameObject m_CardsLockedButton;
    public GameObject m_CostumesButtonBadge;
    public UILabel m_CardsLockedButtonText;
    public GameObject m_OffersLockedButton;
    public UILabel m_OffersLockedButtonText;

    /// <summary>
    /// One root object per tab. HideAllScreens switches all of them off, and the back button
    /// returns to m_StoreSelection.
    /// </summary>
    public GameObject m_CharacterScreen;
    public GameObject m_CardsScreen;
    public GameObject m_CoinsScreen;
    public GameObject m_JadesScreen;
    public GameObject m_TauntsScreen;
    public GameObject m_SpecialOffersScreen;
    public GameObject m_MyCardsScreen;

    public UIGrid m_CharacterItemsGrid;
    public GameObject m_MyCharacterPrefab;
    /// <summary>
    /// Start sets its clip width to the background width minus two arrow widths, so the strip ends
    /// where the side arrows begin.
    /// </summary>
    public UIPanel m_CharacterClippedPanel;
    public UIScrollView m_CharacterDragablePanel;
    public GameObject m_CharacterItemsList;
    public StoreUICharacterDetails m_CharacterDetails;
    public GameObject m_CharacterNameAndButton;
    public GameObject m_CharacterSelectButton;
    public AudioClip m_CharacterPurchaseSound;

    /// <summary>
    /// When true, LoadCharacterDetails returns at once and CharacterDragFinished skips the swish
    /// sound. Nothing in this class sets it to true.
    /// </summary>
    public bool IsCharacterClicked = false;
    /// <summary>
    /// Set by SetSelectButton when an unpurchased character is previewed in a non-default color;
    /// while it is true, CharacterSelectButtonOnTap does nothing.
    /// </summary>
    public bool CharacterPurchaseLocked = false;

    public UISprite m_CharacterGlowAndShadow;

    /// <summary>
    /// Grid items in the same order as m_Characters; GetCurrentCharacterIndex and the centering
    /// calls depend on that order matching.
    /// </summary>
    private List<GameObject> m_MyCharactersList = null;
    private List<Character> m_Characters = null;
    /// <summary>
    /// The grid item whose details are on screen. LoadCharacterDetails and OnCharacterSelect
    /// compare character names against it to skip reloading the same character.
    /// </summary>
    private GameObject m_SelectedCharacterObj = null;

    private bool refreshMyCharactersGrid = false;
    bool isFirstCharacterPurchase = true;

    /// <summary>
    /// These two track which strip item is enlarged: when centering moves, the previous one plays
    /// its scale tween backwards and the new one forwards.
    /// </summary>
    GameObject m_PreviousCenteredObject = null;
    GameObject m_CenteredObject = null;
    /// <summary>
    /// Skeleton shown in the details panel; Hide/ShowCharacterBehindPopup flip its renderer sorting
    /// order between 0 and 5.
    /// </summary>
    SkeletonAnimation m_CurrentCharacterSkeletonAnimation = null;
    string m_CurrentAnimationState = string.Empty;
    /// <summary>
    /// Captured once from the details skeleton on first entry to the costume tab and shifted left
    /// by screen width; every LoadCharacterDetails puts the skeleton back at it.
    /// </summary>
    Vector3 m_CharacterDefaultPosition;

    bool IsCharactersPopulated = false;

    public GameObject m_CoinItemsGrid;
    /// <summary>
    /// Three coin tiles. PopulateCoinsScreen sorts them by their x position before pairing them
    /// with Store.LocalItems by index.
    /// </summary>
    public List<GameObject> m_CoinItems;

    bool IsCoinsPopulated = false;

    public GameObject m_JadeItemsGrid;
    /// <summary>
    /// Six jade tiles in two rows of three; AlignJadesDragpanel moves indexes 0 and 3 left and 2
    /// and 5 right, leaving 1 and 4 in the middle.
    /// </summary>
    public List<GameObject> m_JadeItems;

    bool IsJadesPopulated = false;

    /// <summary>
    /// Jade tile being bought. OnJadeSelect sets it, the async callbacks read it, and every outcome
    /// clears it.
    /// </summary>
    StoreItemPrefab m_SelectedStoreItemPrefab = null;

    public GameObject m_CardsItemPrefab;
    public UIGrid m_CardItemsGrid;
    public UIPanel m_CardClippedPanel;
    public UIScrollView m_CardDragablePanel;
    public GameObject m_CardItemsList;
    public GameObject m_CardPacks;
    public GameObject m_CardsAnimation;
    public GameObject m_CardsAnimationPrefab;

    public GameObject m_CardPack3CoinsButton;
    public GameObject m_CardPack6CoinsButton;
    public GameObject m_CardPack9CoinsButton;

    public GameObject m_CardPack6RareMessage;
    public GameObject m_CardPack9RareMessage;

    public GameObject m_CardDetails;
    public UITexture m_CardDetailsTexture;

    public GameObject m_PackOf3;
    public GameObject m_PackOf6;
    public GameObject m_PackOf9;

    /// <summary>
    /// Card data and the matching grid items. List order gives each card's slot for the fly-in
    /// tween; the dictionary finds a grid item by card name and throws on a duplicate name when
    /// filled.
    /// </summary>
    private List<CardInfo> m_CardItems;
    private List<GameObject> m_UICardItemsList;
    private Dictionary<string, GameObject> m_UICardItemsDictionary;

    bool IsCardsPopulated = false;

    Vector3 m_ScreenSize;

    /// <summary>
    /// False until AddEventListeners runs; OnCharacterSelect ignores taps meanwhile.
    /// </summary>
    bool m_IsTouchEnabled = false;

    /// <summary>
    /// Reports the special-offer loading panel, not the PurchaseLoading overlay; the image download
    /// callback and the back button both read it.
    /// </summary>
    public bool ShowingLoading
    {
        get
        {
            return m_SpecialOfferLoadingPanel.activeInHierarchy;
        }
    }

    public GameObject m_ColorSelection;
    public List<GameObject> m_ColorPickers;

    /// <summary>
    /// Sprite names for the character select button background: equipped, selectable or buyable,
    /// and locked.
    /// </summary>
    const string SELECTED_BUTTON_IMAGE = "selected_button";
    const string SELECT_BUTTON_IMAGE = "green_button";
    const string DISABLED_BUTTON_IMAGE = "disabled_button";

    /// <summary>
    /// Color code previewed in the character details. It is empty when the character has no
    /// colorable attachments, and SetSelectButton treats empty as the default color.
    /// </summary>
    string SelectedColor = string.Empty;

    public UISprite m_PlayerLevelCharacter;
    public UILabel m_PlayerLevel;
    public UISprite m_PlayerLevelProgress;

    public UIScrollView m_TauntPacksScroll;
    public UIPanel m_TauntPacksPanel;
    public UIGrid m_TauntPacksGrid;

    public UIScrollView m_TauntsScroll;
    public UIPanel m_TauntsPanel;
    public UIGrid m_TauntsGrid;

    public SkeletonAnimation m_TauntsCharacter;
    public UILabel m_Speech;

    public GameObject m_TauntPackItemPrefab;
    public GameObject m_TauntItemPrefab;
    /// <summary>
    /// Fixed taunt pack buttons. PopulateTauntsScreen pairs them by index with
    /// TauntPackManager.ManualPacks and AutoPacks, so those lists need at least as many entries as
    /// there are buttons.
    /// </summary>
    public List<GameObject> m_ManualTauntPacks;
    public List<GameObject> m_AutoTauntPacks;
    /// <summary>
    /// Taunt rows of the open pack; ClearTaunts and PopulateTaunts rebuild them on every pack
    /// click.
    /// </summary>
    List<GameObject> m_Taunts;
    List<TauntInfo> m_TauntObjects;

    public GameObject m_EquipTauntButton;
    public UISprite m_TauntPriceIcon;
    public UILabel m_TauntPrice;

    /// <summary>
    /// Row last tapped; SetTauntButtonText and EquipTauntButtonOnTap act on it.
    /// </summary>
    TauntInfoPrefab m_SelectedTaunt = null;

    bool IsTauntsPopulated = false;

    public GameObject m_TauntsScrollContent;
    public GameObject m_CharacterAndTauntContent;
    public GameObject m_CharacterBG;

    public GameObject m_ManualTabButton;
    public GameObject m_AutoTabButton;
    public GameObject m_ManualTauntPacksContent;
    public GameObject m_AutoTauntPacksContent;

    public GameObject m_TauntPackArrow;

    public GameObject m_MyCardsButton;
    /// <summary>
    /// Owned-card tiles. Each tile's texture name is the key passed to
    /// CardManager.GetCardByImageName.
    /// </summary>
    public List<GameObject> m_MyCards;
    bool IsMyCardsPopulated = false;
    public UITexture m_MyCard;
    public UILabel m_MyCardLabel;
    public GameObject m_MyCardDetails;
    public GameObject m_MyCardLabelDetails;
    public GameObject m_MyCardsBuyButton;

    // Purchase
    bool m_CardAnimationInProgress = false;
    /// <summary>
    /// Pending purchase context read by the callbacks after an async purchase.
    /// MakePurchaseFromServer calls the callback before CleanUpPurchaseItems resets these, so
    /// callbacks can still read them.
    /// </summary>
    Character CharacterToPurchase;
    CharacterColor CharacterColorToPurchase;
    /// <summary>
    /// Card pack id, kept only so the success callback can log which pack was bought.
    /// </summary>
    string CardPackId;
    /// <summary>
    /// Coin tile being bought; PurchaseCoinsSuccessfull reads its item for logging and for the
    /// particle count.
    /// </summary>
    StoreItemPrefab m_CoinItemPrefab = null;


    public GameObject m_SpecialOfferContent;
    public GameObject m_SpecialOfferComposableContent;
    public GameObject m_SpecialOfferImageOverlay;
    public UITexture m_SpecialOfferImage;
    public GameObject m_SpecialOfferBuyButton;
    public GameObject m_SpecialOfferCancelButton;
    public UILabel m_SpecialOfferTitle;
    public GameObject m_SpecialOfferTitleBG;
    public UILabel m_SpecialOfferPrice;
    public UISprite m_SpecialOfferPriceIcon;

    public GameObject m_SpecialOfferCharacterPanel;
    public SkeletonAnimation m_SpecialOfferCharacter;

    public GameObject m_SpecialOfferLoadingPanel;
    public UILabel m_SpecialOfferLoading;

    /// <summary>
    /// True once at least one offer item has been styled. PopulateSpecialOffer runs only while it
    /// is false.
    /// </summary>
    bool IsSpecialOfferPopulated = false;
    /// <summary>
    /// Offers after FilterOffers; null until the first fetch or cache read finishes.
    /// </summary>
    List<Offer> SpecialOffers = null;

    public UIScrollView m_SpecialOffersScrollView;
    public UIGrid m_SpecialOffersGrid;
    public UIPanel m_SpecialOffersScrollPanel;
    public GameObject m_SpecialOfferItemPrefab;

    /// <summary>
    /// Instantiated offer items; GetOfferObjectById searches it, and purchases or expiry remove
    /// from it.
    /// </summary>
    public List<GameObject> m_SpecialOfferObjects;

    public GameObject m_SpecialOfferSuccessPanel;
    public UILabel m_SpecialOfferSuccessMessage;
    public GameObject m_SpecialOfferSuccessCharacter;
    public GameObject m_SpecialOfferSuccessButton;

    public GameObject m_SpecialOfferCard1;
    public GameObject m_SpecialOfferCard2;

    public GameObject m_NoOffersScreen;

    Action<bool> _AlertPopupCallback;

    private string _PositiveButtonText = string.Empty;
    private string _NegativeButtonText = string.Empty;

    public FBConnectScript m_FBConnect;

    /// <summary>
    /// Set when the FB connect popup opens; while it is true, the back button hands off to
    /// m_FBConnect.
    /// </summary>
    public bool FBConnectPopupShown = false;
    /// <summary>
    /// Kept equal to the offer details state by ToggleSpecialOfferContent; the back button closes
    /// the details before anything else.
    /// </summary>
    public bool SpecialOfferDetailsShown = false;

    private bool NotEnoughPopupShown = false;

    private void Start()
    {
        // Routes the device back key to the same handler as the on-screen back button.
        GameManager.SetBackButtonPressedCallback(this.BackButtonPressed);
        PlayerProfile.StartSessionConflictCheck = true;
        m_IsTouchEnabled = false;
        AnimateButtons();
        m_Coins.text = PlayerProfile.Coins.ToString();
        m_Jades.text = PlayerProfile.Jades.ToString();
        // Handlers are attached 0.5 s later. Until then, taps on the store buttons have no
        // listener and character taps are refused by m_IsTouchEnabled.
        Invoke("AddEventListeners", 0.5f);

        // Starts on the selection menu; a StoreType jump below may switch to a tab.
        m_StoreSelection.gameObject.SetActive(true);
        m_CharacterScreen.gameObject.SetActive(false);
        m_CardsScreen.gameObject.SetActive(false);
        m_CoinsScreen.gameObject.SetActive(false);
        m_JadesScreen.gameObject.SetActive(false);
        m_TauntsScreen.gameObject.SetActive(false);
        m_SpecialOffersScreen.gameObject.SetActive(false);
        m_MyCardsScreen.gameObject.SetActive(false);

        // Character clip width example: a 1280-wide background with 60-wide arrows gives 1280 -
        // 120 = 1160.
        float tempWidth = m_BackgroundTexture.width - (m_Arrow.width * 2);
        m_CharacterClippedPanel.baseClipRegion = new Vector4(0, 0, tempWidth, m_CharacterClippedPanel.baseClipRegion.w);

        m_CardClippedPanel.baseClipRegion = new Vector4(0, 0, m_BackgroundTexture.width, m_CardClippedPanel.baseClipRegion.w);

        // Menu buttons sit in two columns at plus or minus width/3. Backgrounds 1400 or wider
        // first lose 300 so the columns do not spread as far: 1600 gives 1300 and plus or minus
        // 433, while 1200 gives plus or minus 400.
        int width = m_BackgroundTexture.width;

        if (width >= 1400)
        {
            width = width - 300;
        }

        int xOffsetForFour = width / 3;

        int leftX = xOffsetForFour * -1;
        int rightX = xOffsetForFour;

        Vector3 localPos = m_JadesButton.transform.localPosition;
        m_JadesButton.transform.localPosition = new Vector3(leftX, localPos.y, localPos.z);

        localPos = m_TauntsButton.transform.localPosition;
        m_TauntsButton.transform.localPosition = new Vector3(rightX, localPos.y, localPos.z);

        localPos = m_CostumesButton.transform.localPosition;
        m_CostumesButton.transform.localPosition = new Vector3(leftX, localPos.y, localPos.z);

        localPos = m_SpecialOfferButton.transform.localPosition;
        m_SpecialOfferButton.transform.localPosition = new Vector3(rightX, localPos.y, localPos.z);

        // localPos still holds the Special Offer button's position from the line above, so the
        // locked overlay lands exactly on that button.
        m_OffersLockedButton.transform.localPosition = new Vector3(rightX, localPos.y, localPos.z);

        // Four equal slots hold the My Cards button and the three packs. From 1400 up, a 200
        // margin is taken out and half of it added back to each x: at 1600, packWidth is 350 and
        // the x values are 275, 625, 975 and 1325; at 1200 they are 150, 450, 750 and 1050.
        int cardPackWidth = 200;

        if (m_BackgroundTexture.width < 1400)
        {
            cardPackWidth = 0;
        }

        int packWidth = (m_BackgroundTexture.width - cardPackWidth) / 4;

        localPos = m_MyCardsButton.transform.localPosition;
        m_MyCardsButton.transform.localPosition = new Vector3((packWidth / 2) + (cardPackWidth / 2), localPos.y, localPos.z);

        localPos = m_PackOf3.transform.localPosition;
        m_PackOf3.transform.localPosition = new Vector3(packWidth + (packWidth / 2) + (cardPackWidth / 2), localPos.y, localPos.z);

        localPos = m_PackOf6.transform.localPosition;
        m_PackOf6.transform.localPosition = new Vector3((packWidth * 2) + (packWidth / 2) + (cardPackWidth / 2), localPos.y, localPos.z);

        localPos = m_PackOf9.transform.localPosition;
        m_PackOf9.transform.localPosition = new Vector3((packWidth * 3) + (packWidth / 2) + (cardPackWidth / 2), localPos.y, localPos.z);

        // Provisional cell width; PopulateCardsPanel sets it again to (background width - 300) / 6
        // before the grid is filled.
        m_CardItemsGrid.cellWidth = width / 10;

        // Cards and offers stay locked until the player's level reaches the first card unlock
        // level. Disabling the colliders stops taps; the overlays show the required level.
        int unlockLevel = PlayerLevelManager.GetUnlockLevelForFirstCard();

        if (unlockLevel > PlayerLevelManager.CurrentPlayerLevel.Level)
        {
            m_CardsButton.GetComponent<BoxCollider>().enabled = false;
            m_CardsLockedButton.SetActive(true);
            m_CardsLockedButtonText.text = string.Format("Lv {0}", unlockLevel);

            m_SpecialOfferButton.GetComponent<BoxCollider>().enabled = false;
            m_OffersLockedButton.SetActive(true);
            m_OffersLockedButtonText.text = string.Format("Lv {0}", unlockLevel);
        }

        // Another scene can set GameManager.StoreType to open a tab directly. Each branch clears
        // the value first, so coming back later shows the menu, and calls the tab handler with
        // null because listeners are not attached yet.
        if ("Coins" == GameManager.StoreType)
        {
            GameManager.StoreType = string.Empty;
            CoinsButtonOnTap(null);
        }

        if ("Jade" == GameManager.StoreType)
        {
            GameManager.StoreType = string.Empty;
            JadesButtonOnTap(null);
        }

        if ("Costumes" == GameManager.StoreType)
        {
            GameEvents.ViaScreen = "RaceType";
            GameManager.StoreType = string.Empty;
            CharactersButtonOnTap(null);
        }

        if ("Cards" == GameManager.StoreType)
        {
            GameManager.StoreType = string.Empty;
            CardsButtonOnTap(null);
        }

        if ("Offers" == GameManager.StoreType)
        {
            GameManager.StoreType = string.Empty;
            SpecialOffersButtonOnTap(null);
        }

        if ("MyCards" == GameManager.StoreType)
        {
            GameEvents.ViaScreen = "MyCards";
            GameManager.StoreType = string.Empty;
            MyCardsButtonOnTap(null);
        }

        // Cached offers are used if the API already holds them; otherwise the fetch is async and
        // SpecialOffers stays null until it returns. If the offers tab opens first,
        // PopulateSpecialOffer starts its own fetch.
        if (null != NinjumpAPI.Offers)
        {
            FilterOffers(NinjumpAPI.Offers);
        }
        else
        {
            NinjumpAPI.GetAllOffers(this.VerifyCallback<List<Offer>>(delegate (List<Offer> offers) 
            {
                FilterOffers(offers);
            }));
        }

        // Asks for in-app product data up front; OnJadeSelect refuses to buy while
        // ProductFetchedCount is still zero.
        PurchaseManager.Instance.RequestProductData();

        GameEvents.LogEvent("StoreShown");

        // Fire-and-forget status call with no callback.
        NinjumpAPI.Status(null);

        ShowCostumeBadge();
    }

    void FilterOffers(List<Offer> offers)
    {
        // The "OFF-007" offer is dropped while fewer than 6 cards are unlocked. Remove works on
        // the given list itself, and SpecialOffers then refers to that same list object. A null
        // input stores null, which PopulateSpecialOffer treats as having no offers.
        if (null != offers && NinjumpAPI.Player.CardsUnlocked.Count < 6)
        {
            Offer crateOfferNoCards = offers.FirstOrDefault(o => o.Id == "OFF-007");
            if (crateOfferNoCards != null)
            {
                offers.Remove(crateOfferNoCards);
            }
        }

        SpecialOffers = offers;
    }

    void ShowCostumeBadge()
    {
        CancelInvoke("ShowCostumeBadge");
    }

    void BackButtonPressed()
    {
        // Adapter for GameManager's parameterless back callback.
        this.BackButtonOnTap(null);
    }

    private void AnimateButtons()
    {
        // Six menu buttons are scaled in one after another by JuneFX.PianoEffect; each object
        // handed to the completion callback is destroyed.
        List<GameObject> items = new List<GameObject>();
        items.Add(m_JadesButton);
        items.Add(m_CoinsButton);
        items.Add(m_CostumesButton);
        items.Add(m_CardsButton);
        items.Add(m_TauntsButton);
        items.Add(m_SpecialOfferButton);

        JuneFX.PianoEffect(items, 0.0f, 1.1f, 1.0f, 0.15f, 0.075f, go =>
        {
            Destroy(go);
        });
    }

    private void Update()
    {
        if (Application.isPlaying)
        {
            // While the character strip is dragged, both the centered and the previous item play
            // their scale tween backwards, so no item stays enlarged mid-drag;
            // CharacterDragFinished enlarges the new centered item.
            if (m_CharacterDragablePanel.isDragging)
            {
                if (null != m_PreviousCenteredObject)
                {
                    m_PreviousCenteredObject.GetComponentInChildren<TweenScale>().Play(false);
                }
                if (null != m_CenteredObject)
                {
                    m_CenteredObject.GetComponentInChildren<TweenScale>().Play(false);
                }
            }
        }
    }
    private void AddEventListeners()
    {
        // Runs once from Start's Invoke. Handlers are added with +=, so a second call would attach
        // every handler twice.
        CancelInvoke("AddEventListeners");

        UIEventListener.Get(m_BackButton).onClick += this.BackButtonOnTap;
        UIEventListener.Get(m_CostumesButton).onClick += this.CharactersButtonOnTap;
        UIEventListener.Get(m_CardsButton).onClick += this.CardsButtonOnTap;
        UIEventListener.Get(m_CoinsButton).onClick += this.CoinsButtonOnTap;
        UIEventListener.Get(m_JadesButton).onClick += this.JadesButtonOnTap;
        UIEventListener.Get(m_TauntsButton).onClick += this.TauntsButtonOnTap;
        UIEventListener.Get(m_SpecialOfferButton).onClick += this.SpecialOffersButtonOnTap;
        UIEventListener.Get(m_CardPack3CoinsButton).onClick += this.CardPack3CoinsOnTap;
        UIEventListener.Get(m_CardPack6CoinsButton).onClick += this.CardPack6CoinsOnTap;
        UIEventListener.Get(m_CardPack9CoinsButton).onClick += this.CardPack9CoinsOnTap;
        UIEventListener.Get(m_CardDetailsTexture.gameObject).onClick += this.OnCardDetailsTap;
        UIEventListener.Get(m_EquipTauntButton).onClick += this.EquipTauntButtonOnTap;
        UIEventListener.Get(m_MyCardsButton).onClick += this.MyCardsButtonOnTap;

        UIEventListener.Get(m_SpecialOfferBuyButton).onClick += this.SpecialOfferBuyButtonOnTap;

        UIEventListener.Get(m_MyCardsBuyButton).onClick += this.MyCardsBuyButtonOnTap;

        UIEventListener.Get(m_AutoTabButton).onClick += AutoTabButtonOnTap;
        UIEventListener.Get(m_ManualTabButton).onClick += ManualTabButtonOnTap;

        UIEventListener.Get(m_SpecialOfferImageOverlay).onClick += this.HideSpecialOffer;
        UIEventListener.Get(m_SpecialOfferCancelButton).onClick += this.HideSpecialOffer;

        UIEventListener.Get(m_SpecialOfferSuccessButton).onClick += this.SpecialOfferSuccessButtonOnTap;

        UIEventListener.Get(m_CharacterSelectButton).onClick += this.CharacterSelectButtonOnTap;

        // Each color picker shares one handler, which reads the color from the tapped picker's own
        // ColorPickerScript.
        foreach (GameObject go in m_ColorPickers)
        {
            UIEventListener.Get(go).onClick += OnColorPickerTap;
        }

        // The strip reports drag end through juneOnDragFinished, which drives centering and detail
        // loading.
        m_CharacterDragablePanel.juneOnDragFinished += CharacterDragFinished;

        // Enabled last, so character taps only count once every handler is in place.
        m_IsTouchEnabled = true;
    }

    private bool CanProceedToGame()
    {
        // Returns true unconditionally, so the check in each tab handler never stops anything.
        return true;
    }

    void OnDestroy()
    {
    }

    private void CharactersButtonOnTap(GameObject go)
    {
        // Every tab handler first checks the API session and shows the disconnected popup instead
        // of switching screens.
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        if (!CanProceedToGame())
        {
            return;
        }

        // Opening the costume tab stores a flag under "dont_show_store_badge".
        LocalStorage.Instance.SetBool("dont_show_store_badge", true);

        m_StoreSelection.gameObject.SetActive(false);
        m_CharacterScreen.gameObject.SetActive(true);

        GameEvents.LogEvent("Store-Avatar");

        m_CharacterBG.SetActive(true);

        // First open only. The skeleton's default position is measured and shifted by background
        // width: under 1100 it moves 50 left; above 1100 up to 1200 it moves 70 left and the name
        // block 50 right; anything else, including exactly 1100, moves 130 left and 100 right.
        if (!IsCharactersPopulated)
        {
            m_CharacterDefaultPosition = m_CharacterDetails.m_CharacterSprite.GetComponent<SkeletonAnimation>().transform.localPosition;

            if (m_BackgroundTexture.localSize.x < 1100)
            {
                m_CharacterDefaultPosition.x -= 50;
            }
            else if (m_BackgroundTexture.localSize.x > 1100 && m_BackgroundTexture.localSize.x <= 1200)
            {
                m_CharacterDefaultPosition.x -= 70;

                Vector3 pos = m_CharacterNameAndButton.transform.localPosition;
                pos.x += 50;

                m_CharacterNameAndButton.transform.localPosition = pos;
            }
            else
            {
                m_CharacterDefaultPosition.x -= 130;

                Vector3 pos = m_CharacterNameAndButton.transform.localPosition;
                pos.x += 100;

                m_CharacterNameAndButton.transform.localPosition = pos;
            }

            // Both panels are hidden before filling; PopulateCharacterScreen shows the list again,
            // and LoadCharacterDetails shows the details.
            m_CharacterDetails.gameObject.SetActive(false);
            m_CharacterItemsList.SetActive(false);

            PopulateCharacterScreen();

            if (string.IsNullOrEmpty(PlayerProfile.CurrentCharacterName))
            {
                isFirstCharacterPurchase = true;
            }
            else
            {
                isFirstCharacterPurchase = false;
            }
        }
    }

    private void CardsButtonOnTap(GameObject go)
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        if (!CanProceedToGame())
        {
            return;
        }

        m_StoreSelection.gameObject.SetActive(false);
        m_CardsScreen.gameObject.SetActive(true);

        GameEvents.LogEvent("Store-Cards");

        if (!IsCardsPopulated)
        {
            // The panel is aligned after filling because AlignCardDragpanel reads the cellWidth
            // that PopulateCardsPanel sets.
            PopulateCardsScreen();
            AlignCardDragpanel();

            // The rare-card messages for the 6 and 9 packs are hidden below level 5, checked only
            // on the first open.
            if (PlayerLevelManager.CurrentPlayerLevel.Level < 5)
            {
                m_CardPack6RareMessage.SetActive(false);
                m_CardPack9RareMessage.SetActive(false);
            }
        }
    }

    private void CoinsButtonOnTap(GameObject go)
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        if (!CanProceedToGame())
        {
            return;
        }

        m_StoreSelection.gameObject.SetActive(false);
        m_CoinsScreen.gameObject.SetActive(true);

        GameEvents.LogEvent("Store-Coins");

        // PopulateCoinsScreen runs before AlignCoinDragpanel, so the tiles are sorted by their
        // scene positions, not the aligned ones.
        if (!IsCoinsPopulated)
        {
            PopulateCoinsScreen();
            AlignCoinDragpanel();
        }
        else
        {
            // On reopen, particle effects left on from a previous purchase are switched off before
            // the entrance animation replays.
            foreach (GameObject go1 in m_CoinItems)
            {
                go1.GetComponent<StoreItemPrefab>().ParticleEffect.SetActive(false);
            }
        }

        AnimateCoinButtons();
    }

    private void JadesButtonOnTap(GameObject go)
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        if (!CanProceedToGame())
        {
            return;
        }

        m_StoreSelection.gameObject.SetActive(false);
        m_JadesScreen.gameObject.SetActive(true);

        GameEvents.LogEvent("Store-Jade");

        if (!IsJadesPopulated)
        {
            PopulateJadesScreen();
            AlignJadesDragpanel();
        }
        else
        {
            // Same reset as the coin tab: particles from an earlier jade purchase are switched
            // off.
            foreach (GameObject go1 in m_JadeItems)
            {
                go1.GetComponent<StoreItemPrefab>().ParticleEffect.SetActive(false);
            }
        }

        AnimateJadeButtons();
    }

    private void TauntsButtonOnTap(GameObject go)
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        if (!CanProceedToGame())
        {
            return;
        }

        m_StoreSelection.gameObject.SetActive(false);
        m_TauntsScreen.gameObject.SetActive(true);

        GameEvents.LogEvent("Store-Taunts");

        if (!IsTauntsPopulated)
        {
            //for 16:9 bg
            int width = m_BackgroundTexture.width;
            // Backgrounds wider than 1400 shift the character and taunt content left: at 1600,
            // offset = (800 - 250) / 2 = 275, so x becomes -137.5.
            if (width > 1400)
            {
                int offset = ((width / 2) - 250) / 2;
                m_CharacterAndTauntContent.transform.localPosition = new Vector3(((offset / 2f) * -1f), 0, 0);
            }

            PopulateTauntsScreen();
            AlignTauntsScroll();
        }
        else
        {
            // Reopening only reloads the character, because the equipped costume may have changed
            // since the tab was built.
            SetCharacterForTaunts();
        }
    }

    private void SpecialOffersButtonOnTap(GameObject go)
    {
        if (!NinjumpAPI.IsSessionValid)
        {
            ShowNoConnectionPopup();
            return;
        }

        if (!CanProceedToGame())
        {
            return;
        }

        m_StoreSelection.gameObject.SetActive(false);
        m_SpecialOffersScreen.gameObject.SetActive(true);

        GameEvents.LogEvent("Store-SpecialOfferTap", new Dictionary<string, string>(){
                                                                                { "VIA", "Store" }
        });

        if (!IsSpecialOfferPopulated)
        {
            PopulateSpecialOffer();
        }
    }

    private void HideAllScreens()
    {
        // Also hides m_CharacterBG, which CharactersButtonOnTap turns on separately from the
        // costume screen.
        m_StoreSelection.gameObject.SetActive(false);
        m_CharacterScreen.gameObject.SetActive(false);
        m_CharacterBG.SetActive(false);
        m_CardsScreen.gameObject.SetActive(false);
        m_CoinsScreen.gameObject.SetActive(false);
        m_JadesScreen.gameObject.SetActive(false);
        m_TauntsScreen.gameObject.SetActive(false);
        m_SpecialOffersScreen.gameObject.SetActive(false);
        m_MyCardsScreen.gameObject.SetActive(false);
    }

    private void BackButtonOnTap(GameObject go)
    {
        // The first matching case wins: FB popup, offer loading panel, offer details, owned cards
        // reached from the main menu, a pending "Cards" store type, the selection menu, the cards
        // tab, and then any other tab.
        if (FBConnectPopupShown)
        {
            m_FBConnect.BackButtonPressed();
            return;
        }

        if (ShowingLoading)
        {
            HideLoading();
            return;
        }

        if (SpecialOfferDetailsShown)
        {
            HideSpecialOffer(null);
            return;
        }

        // VIA_SCENE is "MainMenu" only if another scene set it; MyCardsButtonOnTap sets "Store",
        // so owned cards opened inside the store go back to the menu instead.
        if (SceneManager.VIA_SCENE == "MainMenu" && m_MyCardsScreen.activeInHierarchy)
        {
            SceneManager.VIA_SCENE = string.Empty;
            SceneManager.PopSceneTo("MainMenu", false);
            return;
        }

        if ("Cards" == GameManager.StoreType)
        {
            GameManager.StoreType = string.Empty;
            SceneManager.PopSceneTo("MainMenu", false);
        }
        else if (m_StoreSelection.gameObject.activeInHierarchy)
        {
            // From the selection menu, back leaves the store scene.
            SceneManager.PopScene(false);
        }
        else if (m_CardsScreen.activeInHierarchy)
        {
            // Stopping coroutines halts card fly-ins mid-way, and HideCardsAnimation destroys the
            // animation object and restores the pack buttons and back button.
            StopAllCoroutines();
            HideCardsAnimation();
            HideAllScreens();

            m_StoreSelection.SetActive(true);
        }
        else if (m_MyCardsScreen.activeInHierarchy)
        {
            HideAllScreens();
            m_StoreSelection.SetActive(true);
        }
        else
        {
            HideAllScreens();
            m_StoreSelection.SetActive(true);
        }
    }

    private void ShowLoading(string message = null)
    {
        // A null or empty message falls back to the purchase-verification text.
        if (string.IsNullOrEmpty(message))
        {
            message = Messeges.VERIFYING_PURCHASE_MESSAGE;
        }

        PurchaseLoadingLabel.text = message;
        PurchaseLoading.SetActive(true);

        // Characters are pushed behind the overlay so they do not draw over it.
        HideCharacterBehindPopup();
    }

    private void HideLoading()
    {
        PurchaseLoading.SetActive(false);

        ShowCharacterBehindPopup();
    }

    private void ShowConversionPopup(string title, string icon, string message, Action<bool> action)
    {
        // The title and icon swap places here to match ShowNativePopup's parameter order; the
        // buttons are always YES and NO.
        ShowNativePopup(icon, title, message, "YES", "NO", action);
    }

    #region Special Offers

    private void PopulateSpecialOffer()
    {
        // If offers are known, the grid is built at once. Otherwise the details are hidden,
        // "Checking..." is shown and offers are fetched again; an empty or null result shows the
        // no-offers screen.
        if (null != SpecialOffers && 0 < SpecialOffers.Count)
        {
            Util.Log("[Store] Calling AddOffersToGrid");
            AddOffersToGrid();
            m_NoOffersScreen.SetActive(false);
        }
        else
        {
            ToggleSpecialOfferContent(false);
            ShowOfferLoading("Checking...");

            Util.Log("Offers not loaded. Fetching.");

            Util.Log("[Store] Fetching offers");
            NinjumpAPI.GetAllOffers(this.VerifyCallback<List<Offer>>(delegate(List<Offer> offers){
                FilterOffers(offers);

                if (null != SpecialOffers && 0 < SpecialOffers.Count)
                {
                    Util.Log("[Store] Calling AddOffersToGrid");
                    AddOffersToGrid();
                    m_NoOffersScreen.SetActive(false);
                }
                else
                {
                    ToggleSpecialOfferContent(false);
                    HideOfferLoading();

                    m_NoOffersScreen.SetActive(true);
                }
            }));

            
        }
    }

    private void AddOffersToGrid()
    {
        Util.Log("[Store] Adding offers to grid");

        // One grid item per offer, parented to the grid with its scale reset.
        foreach (Offer current in SpecialOffers)
        {
            GameObject go = Instantiate(m_SpecialOfferItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.parent = m_SpecialOffersGrid.transform;
            go.transform.localScale = Vector3.one;

            SpecialOfferItemPrefab prefab = go.GetComponent<SpecialOfferItemPrefab>();
            prefab.OfferItem = current;
            prefab.m_Target = this.gameObject.GetComponent<StoreScene>();

            // Image offers download a thumbnail. The callback gets the item's own prefab back, so
            // each closure styles the item it belongs to: on success the thumbnail is enlarged to
            // 1.2 and shows the view-offer text; on failure the price and icon are hidden.
            if (!current.IsComposable)
            {
                prefab.ComposableContent.SetActive(false);
                
                Util.Log("[Store] downloading: " + current.ThumbnailImage);

                prefab.OfferThumbnail.GetComponent<ImageDownloader>().LoadImage(current.ThumbnailImage, prefab, delegate(bool status, SpecialOfferItemPrefab _prefab) {
                    Util.Log("[Store] setting: " + _prefab.OfferItem.ThumbnailImage);
                    if (status)
                    {
                        _prefab.OfferThumbnail.transform.localScale = new Vector3(1.2f, 1.2f, 1.0f);
                        _prefab.OfferPrice.text = Messeges.View_Offer;
                        _prefab.OfferPriceIcon.gameObject.SetActive(false);
                    }
                    else
                    {
                        _prefab.OfferPrice.gameObject.SetActive(false);
                        _prefab.OfferPriceIcon.gameObject.SetActive(false);
                    }

                    HideOfferLoading();
                    // For image offers the populated flag is set only once a download callback
                    // returns, whichever way it went.
                    IsSpecialOfferPopulated = true;
                });
            }
            else
            {
                // Composable offers are built from their template: a card-pack template shows the
                // cardpack9 icon, and the second icon is the coin bag when Currency is "coin",
                // otherwise the jade bag.
                prefab.ComposableContent.SetActive(true);

                prefab.OfferTitle.text = current.Title;
                prefab.OfferDiscount.text = current.Template.Discount;
                prefab.OfferPrice.text = Messeges.View_Offer;
                prefab.OfferPriceIcon.gameObject.SetActive(false);

                if (current.Template.IsCardPack)
                {
                    prefab.OfferIcon1.spriteName = "cardpack9";
                    prefab.OfferIcon1.MakePixelPerfect();
                    prefab.OfferIcon1.transform.localScale = new Vector3(1.3f, 1.3f, 1.0f);
                }
                else
                {
                    prefab.OfferIcon1.gameObject.SetActive(false);
                }

                prefab.OfferIcon2.spriteName = ("coin" == current.Currency) ? "BagOfCoins" : "BagOfJade";
                prefab.OfferIcon2.MakePixelPerfect();
                prefab.OfferIcon2.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);

                prefab.SetCharacter();

                prefab.SetTime();

                HideOfferLoading();
                IsSpecialOfferPopulated = true;
            }

            UIEventListener.Get(go).onClick += this.ShowSpecialOffer;

            m_SpecialOfferObjects.Add(go);
            // The grid is repositioned after each add, and the scroll is aligned once after the
            // loop.
            m_SpecialOffersGrid.Reposition();
        }

        AlignOffersScroll();
    }

    void AlignOffersScroll()
    {
        // The scroll view moves to x -250 while the clip offset moves +250, so the content shifts
        // without moving the visible window; the clip range y is set to 250.
        Vector3 pos = m_SpecialOffersScrollView.gameObject.transform.localPosition;
        pos = new Vector3(-250, pos.y, pos.z);

        m_SpecialOffersScrollView.gameObject.transform.localPosition = pos;

        Vector4 clipRange = m_SpecialOffersScrollPanel.clipRange;
        clipRange.y = 250;
        m_SpecialOffersScrollPanel.clipRange = clipRange;

        m_SpecialOffersScrollPanel.clipOffset = new Vector2(250, 0);
    }

    private void ToggleSpecialOfferContent(bool isActive)
    {
        // Showing does not turn the composable part on, because callers do that only for
        // composable offers; hiding always turns it off as well.
        m_SpecialOfferContent.SetActive(isActive);
        if (!isActive)
        {
            m_SpecialOfferComposableContent.SetActive(isActive);
        }

        SpecialOfferDetailsShown = isActive;

        // The character panel follows the flag only when the selected offer has a character that
        // animates.
        if (null != m_SelectedOffer && null != m_SelectedOffer.OfferCharacter && m_SelectedOffer.IsAnimateCharacter)
        {
            m_SpecialOfferCharacterPanel.SetActive(isActive);
        }
    }

    GameObject m_SelectedOfferGameObject = null;

    Offer m_SelectedOffer = null;

    private void ShowSpecialOffer(GameObject go)
    {
        // Kept so that a failed image download can restore the previous selection.
        Offer previousOffer = m_SelectedOffer;
        m_SelectedOfferGameObject = go;

        Offer current = go.GetComponent<SpecialOfferItemPrefab>().OfferItem;

        // No Change
        if (current == m_SelectedOffer)
        {
            ToggleSpecialOfferContent(true);
            if (current.IsComposable)
            {
                m_SpecialOfferComposableContent.SetActive(true);
            }

            SetSOCharacterSpinesVisible(false);
            return;
        }

        m_SelectedOffer = current;

        // Set Character if its supposed to be animated
        if (m_SelectedOffer.IsAnimateCharacter && null != m_SelectedOffer.OfferCharacter)
        {
            // The character panel stays hidden until the content is ready. If the front skeleton
            // data is missing, the method returns with m_SelectedOffer already changed but before
            // price, content or the loading panel are touched.
            m_SpecialOfferCharacterPanel.SetActive(false);
            SkeletonDataAsset skeleton = AssetManager.Instance.GetSkeletonDataForFrontCharacter(m_SelectedOffer.OfferCharacter.CharacterAtlas);

            if (null == skeleton)
            {
                Util.Log("[SpecialOffers] Front Skeleton data not found");
                return;
            }

            m_SpecialOfferCharacter.skeletonDataAsset = skeleton;
            m_SpecialOfferCharacter.Reset();
            m_SpecialOfferCharacter.state.SetAnimation(0, "Front", true);
            m_SpecialOfferCharacter.state.TimeScale = 0.8f;


            if (!string.IsNullOrEmpty(m_SelectedOffer.OfferCharacter.DefaultCharacterColorValue))
            {
                m_SelectedOffer.OfferCharacter.SetCharacterColor(m_SpecialOfferCharacter.skeleton, Util.GetColorByCode(m_SelectedOffer.OfferCharacter.DefaultCharacterColorValue));
            }
        }
        else
        {
            m_SpecialOfferCharacterPanel.SetActive(false);
        }

        m_SpecialOfferTitle.text = m_SelectedOffer.Title;

        // USD offers show the store's localized price when the product is known, otherwise the
        // currency and cost, for example "USD 4.99". The label is centered at 270 wide with no
        // icon.
        if (m_SelectedOffer.Currency == "usd")
        {
            StoreItem storeItem = Store.GetStoreItemByIdentifier(m_SelectedOffer.ProductId);
            
            //totally defnsive code. Better way is to somehow maintain equal number of offers on client and server.
            Util.Log("[SpecialOffer] " + m_SelectedOffer.ProductId + " isNull:" + (null == storeItem));

            Debug.Log(m_SelectedOffer.ToString());

            if (null == storeItem)
            {
                m_SpecialOfferPrice.text = string.Format("{0} {1}", m_SelectedOffer.Currency.ToUpper(), m_SelectedOffer.Cost);
            }
            else
            {
                m_SpecialOfferPrice.text = storeItem.CurrentPriceStr;
            }

            Vector3 pos = m_SpecialOfferPrice.gameObject.transform.localPosition;
            m_SpecialOfferPrice.pivot = UIWidget.Pivot.Center;

            m_SpecialOfferPrice.width = 270;

            m_SpecialOfferPrice.gameObject.transform.localPosition = new Vector3(0, pos.y, pos.z);
            m_SpecialOfferPriceIcon.gameObject.SetActive(false);
        }
        else
        {
            // Coin and jade offers use a left-pivoted 156-wide label at x -20 next to an icon
            // sprite named after the currency.
            Vector3 pos = m_SpecialOfferPrice.gameObject.transform.localPosition;
            m_SpecialOfferPrice.pivot = UIWidget.Pivot.Left;
            m_SpecialOfferPrice.width = 156;

            m_SpecialOfferPrice.gameObject.transform.localPosition = new Vector3(-20, pos.y, pos.z);
            m_SpecialOfferPrice.text = m_SelectedOffer.Cost.ToString();
            m_SpecialOfferPriceIcon.gameObject.SetActive(true);
            m_SpecialOfferPriceIcon.spriteName = m_SelectedOffer.Currency;
            m_SpecialOfferPriceIcon.MakePixelPerfect();
        }
        
        // The loading panel covers the details until they are ready: composable offers clear it at
        // once, image offers when the download returns.
        ShowOfferLoading("Loading...");

        if (m_SelectedOffer.IsComposable)
        {
            ToggleSpecialOfferContent(true);
            m_SpecialOfferComposableContent.SetActive(true);
            m_SpecialOfferImage.gameObject.SetActive(false);

            ComposeOffer();

            HideOfferLoading();
            SetSOCharacterSpinesVisible(false);

            if (m_SelectedOffer.OfferCharacter != null && m_SelectedOffer.IsAnimateCharacter)
            {
                m_SpecialOfferCharacterPanel.SetActive(true);

                if (m_SelectedOffer.OfferCharacterColor != null)
                {
                    m_SelectedOffer.OfferCharacter.SetCharacterColor(m_SpecialOfferCharacter.skeleton, Util.GetColorByCode(m_SelectedOffer.OfferCharacterColor.ColorValue));
                }
            }
            else
            {
                m_SpecialOfferCharacterPanel.SetActive(false);
            }
        }
        else
        {
            m_SpecialOfferComposableContent.SetActive(false);
            m_SpecialOfferImage.gameObject.SetActive(true);
            SetSOCharacterSpinesVisible(false);

            m_SpecialOfferImage.GetComponent<ImageDownloader>().LoadImage(m_SelectedOffer.ImageURL, delegate(bool status) {
                // The download is applied only if it succeeded while the offer loading panel is
                // still active. Otherwise the previous selection is restored, the details are
                // hidden, the list is shown again and a weak-network alert appears.
                if (status && ShowingLoading)
                {
                    m_SpecialOfferImage.MakePixelPerfect();
                    ToggleSpecialOfferContent(true);

                    HideOfferLoading();

                    if (m_SelectedOffer.OfferCharacter != null && m_SelectedOffer.IsAnimateCharacter)
                    {
                        m_SpecialOfferCharacterPanel.SetActive(true);

                        if (m_SelectedOffer.OfferCharacterColor != null)
                        {
                            m_SelectedOffer.OfferCharacter.SetCharacterColor(m_SpecialOfferCharacter.skeleton, Util.GetColorByCode(m_SelectedOffer.OfferCharacterColor.ColorValue));
                        }
                    }
                    else
                    {
                        m_SpecialOfferCharacterPanel.SetActive(false);
                    }

                    GameEvents.LogEvent("Store-SpecificOfferTap", new Dictionary<string, string>()
                    {
                        { "OF", m_SelectedOffer.Id },
                        { "Cost", string.Format("{0}{1}", m_SelectedOffer.Cost, m_SelectedOffer.Currency) }
                    });
                }
                else
                {
                    HideOfferLoading();
                    m_SelectedOffer = previousOffer;
                    ToggleSpecialOfferContent(false);
                    SetSOCharacterSpinesVisible(true);
                    Etcetera.ShowAlert(Messeges.Weak_network, Messeges.Weak_network__Cannot_load_offer_, Messeges.Okay);
                }
            });
        }

        // Logged for every tap that reaches this point, whatever the download's outcome.
        GameEvents.LogEvent("Store-SpecificOfferTap", new Dictionary<string, string>()
        {
            { "OF", m_SelectedOffer.Title },
            { "Cost", m_SelectedOffer.Cost.ToString("#.##")},
            { "VIA", "Store" }
        });
    }

    void SetSOCharacterSpinesVisible(bool isVisible)
    {
        // Despite the name, this shows or hides the whole offer scroll view, so the item list
        // disappears while details are open.
        m_SpecialOffersScrollView.gameObject.SetActive(isVisible);
    }

    void ComposeOffer()
    {
        // ComposableOfferScript builds the composable layout from the selected offer.
        m_SpecialOfferComposableContent.GetComponent<ComposableOfferScript>().Compose(m_SelectedOffer);
    }

    void HideSpecialOffer(GameObject go)
    {
        // The state is read before hiding, so the cancel event is logged only when the details
        // were actually open and an offer was selected.
        bool so = m_SpecialOfferContent.activeInHierarchy;
        ToggleSpecialOfferContent(false);
        SetSOCharacterSpinesVisible(true);
        if (so && null != m_SelectedOffer)
        {
            GameEvents.LogEvent("Store-SpecialOfferCancelled", new Dictionary<string, string>()
            {
                { "OF", m_SelectedOffer.Title },
                { "Cost", m_SelectedOffer.Cost.ToString("#.##")},
                { "VIA", "Store" }
            });
        }
    }

    void ShowOfferLoading(string message)
    {
        m_SpecialOfferLoading.text = message;
        m_SpecialOfferLoadingPanel.SetActive(true);
        // Re-enabling the collider makes the panel block taps on the widgets beneath it.
        m_SpecialOfferLoadingPanel.GetComponent<Collider>().enabled = true;
    }

    void HideOfferLoading()
    {
        m_SpecialOfferLoadingPanel.SetActive(false);
    }

    void SpecialOfferBuyButtonOnTap(GameObject go)
    {
        // The account check comes first; without a device account no purchase starts.
        if (null == m_SelectedOffer)
            return;

        if (!Etcetera.CheckIfAccountPresent())
        {
            Etcetera.ShowAlert(Messeges.Login, Messeges.Please_login_to_a_Google_Account_via_your_device_settings_, Messeges.Ok);
            return;
        }

        ShowLoading("Purchasing Offer...");

        // The details panel is hidden while buying; the failure path in
        // PurchaseSpecialOfferSuccessfull shows it again.
        m_SpecialOfferContent.SetActive(false);
        StoreItem inAppItem = null;
        Debug.Log("[StoreScene] - SpecialOfferBuyButtonOnTap - " + m_SelectedOffer.GameElementId + " " + m_SelectedOffer.ProductId + " IsInApp " + m_SelectedOffer.IsInAppPurchase);
        
        GameEvents.ViaScreen = "Store";

        // Real-money offers become a one-unit StoreItem built from the offer's fields. The others
        // become a GameElement of type "offer" priced in the offer's currency. Both pass isOffer
        // true.
        if (m_SelectedOffer.IsInAppPurchase)
        {
            Debug.Log("[StoreScene] - Special Offer with InApp - " + m_SelectedOffer.GameElementId + " " + m_SelectedOffer.ProductId);

            inAppItem = new StoreItem();
            inAppItem.Id = m_SelectedOffer.GameElementId;
            inAppItem.Name = m_SelectedOffer.Title;
            inAppItem._DefaultPrice = m_SelectedOffer.Cost;
            inAppItem.ProductId = m_SelectedOffer.ProductId;
            inAppItem.Quantity = 1;

            PurchaseItem(inAppItem, null, true, PurchaseSpecialOfferSuccessfull);
        }
        else
        {
            GameElement gameElement = GameElement.GetElementBy(m_SelectedOffer.GameElementId, "offer", 1, m_SelectedOffer.Currency, m_SelectedOffer.Cost);
            PurchaseItem(gameElement, m_SelectedOffer.Currency, true, PurchaseSpecialOfferSuccessfull);
        }
    }

    void PurchaseSpecialOfferSuccessfull(bool status, string[] cardIds, string errorMessage)
    {
        // On success, both balances refresh, the details close, and a character offer is removed
        // from the data and the grid before the success panel shows.
        if (status)
        {
            m_Coins.text = PlayerProfile.Coins.ToString();
            AnimateCoinsCount();
            m_Jades.text = PlayerProfile.Jades.ToString();
            AnimateJadesCount();

            ToggleSpecialOfferContent(false);
            m_SpecialOfferCharacterPanel.SetActive(false);

            HideLoading();
            // Any offer with a character counts as a costume purchase, which changes the success
            // panel and removes the offer.
            bool isCharacterPurchase = (null != m_SelectedOffer.OfferCharacter);


            if (isCharacterPurchase)
            {
                RemovePurchasedOffer(m_SelectedOffer.GameElementId);
                m_SpecialOfferObjects.Remove(m_SelectedOfferGameObject);
                NGUITools.Destroy(m_SelectedOfferGameObject);
                m_SpecialOffersGrid.repositionNow = true;
                m_SpecialOffersGrid.Reposition();
                m_SelectedOfferGameObject = null;
            }

            ShowSpecialOfferSuccessful(isCharacterPurchase, m_SelectedOffer.OfferCharacter);

            // Purchases of "OFF-007" log their own event; every other offer logs its id, name,
            // currency and value.
            if (null != m_SelectedOffer && "OFF-007" == m_SelectedOffer.GameElementId)
            {
                GameEvents.LogEvent("CardsDollarPurchaseSuccess");
            }
            else
            {
                GameEvents.LogEvent("OffersPurchaseSucces", new Dictionary<string, string>() {
                    { "OfferId", m_SelectedOffer.GameElementId },
                    { "OfferName", m_SelectedOffer.Title },
                    { "OfferCurrency", m_SelectedOffer.Currency },
                    { "OfferValue", m_SelectedOffer.Cost.ToString("#.##")}
                });
            }

            GameEvents.LogEvent("Store-SpecialOfferPurchased", new Dictionary<string, string>(){
                                                                                { "OF", m_SelectedOffer.Title },
                                                                                { "Cost", m_SelectedOffer.Cost.ToString("#.##")},
                                                                                { "VIA", "Store" }
            });

            // Clearing the selection makes a later tap on any item load fresh details.
            m_SelectedOffer = null;
        }
        else
        {
            // On failure the details come back with the selection kept, so the player can try
            // again.
            m_SpecialOfferContent.SetActive(true);
            ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
        }
    }

    private void RemovePurchasedOffer(string offerId)
    {
        if (null != SpecialOffers && !string.IsNullOrEmpty(offerId))
        {
            // Matches on GameElementId and removes only the first match. A null list or an empty
            // id is ignored.
            Offer removeable = SpecialOffers.FirstOrDefault(o => o.GameElementId == offerId);
            if (removeable != null)
            {
                SpecialOffers.Remove(removeable);
            }
        }
    }

    /// <summary>
    /// Matches on Offer.Id, unlike RemovePurchasedOffer; returns null when no item holds that
    /// offer.
    /// </summary>
    private GameObject GetOfferObjectById(string offerId)
    {
        GameObject offerObject = null;
        foreach (GameObject go in m_SpecialOfferObjects)
        {
            if (go.GetComponent<SpecialOfferItemPrefab>().OfferItem.Id == offerId)
            {
                return go;
            }
        }

        return null;
    }

    public void ExpireOffer(string offerId)
    {
        // Public removal of an offer by Offer.Id from both the data and the grid. offerId must
        // exist in SpecialOffers, because the lookup result is dereferenced.
        Offer offer = SpecialOffers.FirstOrDefault(o => o.Id == offerId);
        
        RemovePurchasedOffer(offer.GameElementId);

        GameObject offerObject = GetOfferObjectById(offerId);
        if (null != offerObject)
        {
            m_SpecialOfferObjects.Remove(offerObject);
            NGUITools.Destroy(offerObject);
            m_SpecialOffersGrid.repositionNow = true;
            m_SpecialOffersGrid.Reposition();
            m_SelectedOfferGameObject = null;
        }
    }

    private void ShowSpecialOfferSuccessful(bool isCharacterPurchase, Character character)
    {
        m_SpecialOfferSuccessPanel.SetActive(true);

        // Non-character purchases show two card images and a MY CARDS button; character purchases
        // show the costume and a Race Now button.
        if (!isCharacterPurchase)
        {
            m_SpecialOfferSuccessCharacter.SetActive(false);
            m_SpecialOfferSuccessMessage.text = Messeges.Purchase_successfull_see_new_cards_in_your_collection;

            m_SpecialOfferCard1.SetActive(true);
            m_SpecialOfferCard2.SetActive(true);

            m_SpecialOfferSuccessButton.GetComponentInChildren<UILabel>().text = Messeges.MY_CARDS;
        }
        else
        {
            m_SpecialOfferSuccessCharacter.SetActive(true);
            m_SpecialOfferSuccessMessage.text = string.Format(Messeges.Your_purchase_was_successful_go_race_with_your_new_costume, character.Name);

            m_SpecialOfferCard1.SetActive(false);
            m_SpecialOfferCard2.SetActive(false);

            m_SpecialOfferSuccessButton.GetComponentInChildren<UILabel>().text = Messeges.Race_Now;

            SkeletonDataAsset skeleton = AssetManager.Instance.GetSkeletonDataForFrontCharacter(character.CharacterAtlas);

            if (null == skeleton)
            {
                Util.Log("[SpecialOffers] Front Skeleton data not found");
                return;
            }

            SkeletonAnimation specialOfferSuccessCharacter = m_SpecialOfferSuccessCharacter.GetComponentInChildren<SkeletonAnimation>();
            specialOfferSuccessCharacter.skeletonDataAsset = skeleton;
            specialOfferSuccessCharacter.Reset();
            specialOfferSuccessCharacter.state.SetAnimation(0, "Front", true);

            if (!string.IsNullOrEmpty(m_SelectedOffer.OfferCharacter.DefaultCharacterColorValue))
            {
                m_SelectedOffer.OfferCharacter.SetCharacterColor(specialOfferSuccessCharacter.skeleton, Util.GetColorByCode(m_SelectedOffer.OfferCharacter.DefaultCharacterColorValue));
            }

            // The success panel is hidden while the new costume is equipped on the server and
            // reappears when UpdateCharacter answers, whatever its status.
            m_SpecialOfferSuccessPanel.SetActive(false);
            ShowLoading("Updating Character");

            // An empty color id is sent when the character has no default color.
            string colorId = string.Empty;
            if (character.DefaultCharacterColor != null)
            {
                colorId = character.DefaultCharacterColor.Id;
            }

            NinjumpAPI.UpdateCharacter(character.Id, colorId, this.VerifyCallback<bool>(delegate(bool status) {
                HideLoading();
                m_SpecialOfferSuccessPanel.SetActive(true);
            }));
        }
    }

    void SpecialOfferSuccessButtonOnTap(GameObject go)
    {
        // The branch is chosen by the button's label, compared without case, as set in
        // ShowSpecialOfferSuccessful.
        if (m_SpecialOfferSuccessButton.GetComponentInChildren<UILabel>().text.ToLower() == Messeges.Race_Now.ToLower())
        {
            SceneManager.PopSceneTo("MainMenu", false);
        }
        else
        {
            m_SpecialOfferSuccessPanel.SetActive(false);
            HideAllScreens();
            MyCardsButtonOnTap(null);
        }
    }

    void HideSpecialOffersSuccess()
    {
        HideLoading();
    }

    #endregion

    #region My Cards
    
    void MyCardsButtonOnTap(GameObject go)
    {
        HideAllScreens();
        m_MyCardsScreen.SetActive(true);
        // Marks the screen as entered from the store, so the back button's main-menu shortcut does
        // not apply.
        SceneManager.VIA_SCENE = "Store";

        // The first visit plays the fan-out animation; later visits only refresh the counts.
        if (!IsMyCardsPopulated)
        {
            PlaySound(m_MyCardsEnterSound);

            PopulateMyCards();
        }
        else
        {
            RepopulateMyCards();
        }
    }

    void RepopulateMyCards()
    {
        foreach (GameObject go in m_MyCards)
        {
            MyCardItemPrefab prefab = go.GetComponent<MyCardItemPrefab>();
            // Counts are read fresh from CardManager, keyed by each tile's texture name.
            prefab.Count.text = CardManager.GetCardByImageName((go.GetComponent<UITexture>().mainTexture).name).Count.ToString();
        }
    }

    void PopulateMyCards()
    {
        // Tiles ignore taps during the animation; ShowCardCounts enables them again.
        ToggleMyCards(false);

        // Cards fan out across six columns in a zigzag. With a 1250-wide background, width = 200
        // and sX = 125, so card i lands at x = 125 + 200i, y alternates 480 and 320, and each
        // starts 0.2i s after the first.
        float width = (m_BackgroundTexture.width - 50) / 6.0f;
        int i = 0;
        float sX = width / 2.0f + 25;
        
        foreach (GameObject go in m_MyCards)
        {
            Job job = Job.Create(AnimateMyCardTop(go, (sX + (width * i)), ((i % 2 == 0) ? 480.0f : 320.0f), 0.2f * i));
            // Assigned with = rather than +=, so a repeated populate replaces the handler instead
            // of stacking it.
            UIEventListener.Get(go).onClick = this.MyCardOnTap;
            i++;
        }

        // The timers line up with the fan-out: collapse at 2.5 s, counts and the first card's
        // details at 3.0 s.
        Invoke("AnimateMyCardsToBottom", 2.5f);
        Invoke("ShowCardCounts", 3.0f);

        IsMyCardsPopulated = true;
    }

    void ToggleMyCards(bool isEnabled)
    {
        foreach (GameObject go in m_MyCards)
        {
            go.GetComponent<BoxCollider>().enabled = isEnabled;
        }
    }

    void ShowCardCounts()
    {
        foreach (GameObject go in m_MyCards)
        {
            MyCardItemPrefab prefab = go.GetComponent<MyCardItemPrefab>();
            CardInfo card = CardManager.GetCardByImageName((go.GetComponent<UITexture>().mainTexture).name);
            
            // Unlocked cards get a count badge that bounces in from zero; locked ones show their
            // unlock level instead.
            if (card.IsUnlocked)
            {
                prefab.Count.text = card.Count.ToString();

                TweenScale tweenScale = prefab.CountDetails.AddComponent<TweenScale>();
                tweenScale.from = Vector3.zero;
                tweenScale.to = Vector3.one;
                tweenScale.duration = 0.2f;
                tweenScale.method = UITweener.Method.BounceIn;
                tweenScale.PlayForward();

                prefab.Locked.SetActive(false);
            }
            else
            {
                prefab.Locked.SetActive(true);
                string unlockMessage = string.Format("{0}", card.UnlockLevel);
                prefab.LockedMessage.text = unlockMessage; 
            }
        }

        ToggleMyCards(true);
        // Opens the first card's details so the panel is never empty; m_MyCards must not be empty.
        MyCardOnTap(m_MyCards[0]);
    }

    void MyCardsBuyButtonOnTap(GameObject go)
    {
        // VIA_SCENE is cleared so back from the cards tab follows normal store rules.
        SceneManager.VIA_SCENE = string.Empty;
        HideAllScreens();
        CardsButtonOnTap(null);
    }

    void MyCardOnTap(GameObject go)
    {
        string cardName = go.GetComponent<UITexture>().mainTexture.name;
        PlaySound(m_MyCardsSelectCardSound);

        m_MyCardDetails.SetActive(true);
        m_MyCardsBuyButton.SetActive(true);

        SetCardDetails(cardName);
    }

    void SetCardDetails(string cardName)
    {
        m_MyCard.mainTexture = AssetManager.Instance.GetCardByName(cardName);
        m_MyCardLabel.text = CardManager.GetCardByImageName(cardName).Description;
    }

    void AnimateMyCardsToBottom()
    {
        int i = 0;

        PlaySound(m_MyCardsCollapseSound);
        
        foreach (GameObject go in m_MyCards)
        {
            // Each card starts 0.075 s after the previous one, so the collapse ripples across the
            // row.
            Job job = Job.Create(AnimateMyCardBottom(go, (0.075f * i)));
            i++;
        }
    }

    IEnumerator AnimateMyCardTop(GameObject card, float x, float y, float delay)
    {
        // Tweens are added as new components each time, scaling from 0 to 0.7, spinning a full
        // turn, and flying from the center to their slot in 0.2 s.
        yield return new WaitForSeconds(delay);

        if (null != card)
        {
            TweenScale scale = card.AddComponent<TweenScale>();
            scale.from = Vector3.zero;
            scale.to = new Vector3(0.7f, 0.7f, 0.7f);
            scale.duration = 0.2f;

            TweenRotation rotation = card.AddComponent<TweenRotation>();
            rotation.from = Vector3.zero;
            rotation.to = new Vector3(360, 360, 360);
            rotation.duration = 0.2f;
            
            TweenPosition position = card.AddComponent<TweenPosition>();
            position.from = Vector3.zero;
            position.to = new Vector3(x, y, 0);
            position.duration = 0.2f;

            scale.PlayForward();
            rotation.PlayForward();
            position.PlayForward();
        }
    }

    IEnumerator AnimateMyCardBottom(GameObject card, float delay)
    {
        yield return new WaitForSeconds(delay);

        // Shrinks from 0.7 to 0.6 and drops to y 150 in 0.1 s, keeping each card's x.
        TweenScale scale = card.AddComponent<TweenScale>();
        scale.from = new Vector3(0.7f, 0.7f, 0.7f);
        scale.to = new Vector3(0.6f, 0.6f, 0.6f);
        scale.duration = 0.1f;

        Vector3 pos = card.transform.localPosition;
        
        TweenPosition position = card.AddComponent<TweenPosition>();
        position.from = pos;
        position.to = new Vector3(pos.x, 150f, pos.z);
        position.duration = 0.1f;

        scale.PlayForward();
        position.PlayForward();
    }
    #endregion

    #region Taunts
    void ManualTabButtonOnTap(GameObject go)
    {
        // Active and inactive tabs differ by depth and sprite; the Auto tab mirrors both sprites
        // horizontally.
        UISprite child = m_ManualTabButton.GetComponentInChildren<UISprite>();
        child.depth = 1;
        child.spriteName = "active_tab";
        child.flip = UISprite.Flip.Nothing;
        
        child = m_AutoTabButton.GetComponentInChildren<UISprite>();
        child.depth = -1;
        child.spriteName = "inactive_tab";
        child.flip = UISprite.Flip.Nothing;

        m_ManualTauntPacksContent.SetActive(true);
        m_AutoTauntPacksContent.SetActive(false);

        // Switching tabs always opens the first pack of that tab.
        TauntPackClicked(m_ManualTauntPacks[0]);
    }

    void AutoTabButtonOnTap(GameObject go)
    {
        UISprite child = m_ManualTabButton.GetComponentInChildren<UISprite>();
        child.depth = -1;
        child.spriteName = "inactive_tab";
        child.flip = UISprite.Flip.Horizontally;

        child = m_AutoTabButton.GetComponentInChildren<UISprite>();
        child.depth = 1;
        child.spriteName = "active_tab";
        child.flip = UISprite.Flip.Horizontally;

        m_ManualTauntPacksContent.SetActive(false);
        m_AutoTauntPacksContent.SetActive(true);

        TauntPackClicked(m_AutoTauntPacks[0]);
    }

    void AlignTauntsScroll()
    {
        Vector3 pos = m_TauntsScroll.gameObject.transform.localPosition;
        // The taunt scroll moves to y 180 while its clip range moves to -180, so the list shifts
        // without moving the visible window.
        pos = new Vector3(pos.x, 180f, pos.z);

        m_TauntsScroll.gameObject.transform.localPosition = pos;

        Vector4 clipRange = m_TauntsPanel.clipRange;
        clipRange.y = -180;
        m_TauntsPanel.clipRange = clipRange;
    }

    void SetCharacterForTaunts()
    {
        // Shows the equipped character and color; if the front skeleton data is missing, the
        // preview is left as it was.
        SkeletonDataAsset skeleton = AssetManager.Instance.GetSkeletonDataForFrontCharacter(PlayerProfile.CurrentCharacter.CharacterAtlas);

        if (null == skeleton)
        {
            Util.Log("[StoreScene] Front Skeleton data not found");
            return;
        }

        m_TauntsCharacter.skeletonDataAsset = skeleton;
        m_TauntsCharacter.Reset();
        PlayerProfile.CurrentCharacter.SetCharacterColor(m_TauntsCharacter.skeleton, Util.GetColorByCode(PlayerProfile.CurrentCharacterColor));
        m_TauntsCharacter.state.SetAnimation(0, "Front", true);
    }

    void PopulateTauntsScreen()
    {
        SetCharacterForTaunts();

        // Taunt Packs
        List<TauntPackInfo> TauntPacks = TauntPackManager.ManualPacks;
        // Pack buttons are bound to pack data by index, and click handlers are added once, guarded
        // by IsTauntsPopulated.
        int i = 0;

        foreach (GameObject go in m_ManualTauntPacks)
        {
            TauntPackItemPrefab prefab = go.GetComponent<TauntPackItemPrefab>();
            TauntPackInfo pack = TauntPacks[i];

            prefab.Button.spriteName = "button";
            prefab.Name.text = pack.Name;
            prefab.TauntPack = pack;

            UIEventListener.Get(go).onClick += this.TauntPackClicked;

            i++;
        }

        TauntPacks = TauntPackManager.AutoPacks;

        i = 0;

        foreach (GameObject go in m_AutoTauntPacks)
        {
            TauntPackItemPrefab prefab = go.GetComponent<TauntPackItemPrefab>();
            TauntPackInfo pack = TauntPacks[i];

            prefab.Button.spriteName = "button";
            prefab.Name.text = pack.Name;
            prefab.TauntPack = pack;

            UIEventListener.Get(go).onClick += this.TauntPackClicked;

            i++;
        }

        m_ManualTauntPacksContent.SetActive(true);
        TauntPackClicked(m_ManualTauntPacks[0]);
        IsTauntsPopulated = true;

        // Runs after a 0.1 s delay and pushes the first manual pack to x 20, the offset that marks
        // a selected pack.
        Invoke("PositionFirstTauntPackButton", 0.1f);
    }

    void AddListenersForTaunts()
    {
        foreach(GameObject go in m_Taunts)
        {
            // The rows are freshly instantiated each time, so += never stacks handlers on one row.
            UIEventListener.Get(go).onClick += this.TauntClicked;
        }
    }

    void TauntPackClicked(GameObject go)
    {
        Vector3 pos;
        pos = m_TauntPackArrow.transform.localPosition;
        // The arrow follows the clicked pack's y before the taunts are rebuilt.
        m_TauntPackArrow.transform.localPosition = new Vector3(pos.x, go.transform.localPosition.y, pos.z);

        PopulateTaunts(go);
    }

    void PositionFirstTauntPackButton()
    {
        Vector3 pos = m_ManualTauntPacks[0].transform.localPosition;
        m_ManualTauntPacks[0].transform.localPosition = new Vector3(20, pos.y, pos.z);
    }

    private void ResetTauntPackButtons()
    {
        foreach (GameObject go in m_ManualTauntPacks)
        {
            go.GetComponent<TauntPackItemPrefab>().Button.spriteName = "button";
            Vector3 pos = go.transform.localPosition;

            go.transform.localPosition = new Vector3(0, pos.y, pos.z);
        }

        foreach (GameObject go in m_AutoTauntPacks)
        {
            go.GetComponent<TauntPackItemPrefab>().Button.spriteName = "button";
            Vector3 pos = go.transform.localPosition;

            go.transform.localPosition = new Vector3(0, pos.y, pos.z);
        }
    }

    void PopulateTaunts(GameObject go)
    {
        ResetTauntPackButtons();

        Vector3 pos = go.transform.localPosition;
        // The chosen pack is pushed to x 20 and given the selected sprite.
        go.transform.localPosition = new Vector3(20, pos.y, pos.z);

        TauntPackItemPrefab prefab = go.GetComponent<TauntPackItemPrefab>();
        prefab.Button.spriteName = "button_selected";

        ClearTaunts();

        TauntPackInfo pack = prefab.TauntPack;
        // The pack's equipped taunt is matched by its text; when none matches, checkedIndex stays
        // 0 and the first row is selected.
        string checkedTauntValue = NinjumpAPI.Player.GetTauntByPackName(pack.Name);

        int checkedIndex = 0;
        int index = 0;

        foreach (TauntInfo taunt in pack.Taunts)
        {
            GameObject noteGo = Instantiate(m_TauntItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            noteGo.transform.parent = m_TauntsGrid.transform;
            noteGo.transform.localScale = Vector3.one;


            TauntInfoPrefab notePrefab = noteGo.GetComponent<TauntInfoPrefab>();
            // The localized text has "<ninja>" turned into "{ninja}" before display.
            notePrefab.TauntLabel.text = ScriptLocalization.Get(taunt.Taunt).Replace("<ninja>", "{ninja}");
            notePrefab.Taunt = taunt;

            if (checkedTauntValue == taunt.Taunt)
            {
                notePrefab.Checked.SetActive(true);
                checkedIndex = index;
            }

            m_Taunts.Add(noteGo);

            m_TauntsGrid.Reposition();

            index++;
        }

        AddListenersForTaunts();

        // Selects the equipped or first row; a pack with no taunts would fail here because
        // m_Taunts would be empty.
        TauntClicked(m_Taunts[checkedIndex]);
    }

    void ClearTaunts()
    {
        // The list is created on first use. Later calls detach each row before Destroy, because
        // Destroy only takes effect at the end of the frame and the grid's Reposition would
        // otherwise still count it.
        if (null == m_Taunts)
        {
            m_Taunts = new List<GameObject>();
        }
        else
        {
            foreach (GameObject go in m_Taunts)
            {
                go.transform.parent = null;
                Destroy(go);
            }
            
            m_Taunts.Clear();
        }
    }

    void ClearCheckedTaunts()
    {
        foreach (GameObject go in m_Taunts)
        {
            TauntInfoPrefab prefab = go.GetComponent<TauntInfoPrefab>();
            prefab.Checked.SetActive(false);
        }
    }

    void TauntClicked(GameObject go)
    {
        m_SelectedTaunt = go.GetComponent<TauntInfoPrefab>();
        // The speech bubble shows the row's displayed text, after localization and placeholder
        // replacement.
        m_Speech.text = m_SelectedTaunt.TauntLabel.text;

        SetTauntButtonText();

        foreach (GameObject tauntGo in m_Taunts)
        {
            tauntGo.GetComponent<TauntInfoPrefab>().TauntLabel.color = Color.black;
        }

        // The selected row is colored by a code; all others are reset to black first.
        m_SelectedTaunt.TauntLabel.color = Util.GetColorByCode("006f01");

        GameEvents.LogEvent("Store-Taunts-Tap", new Dictionary<string, string>
        {
            {"Uid", m_SelectedTaunt.Taunt.Id},
            {"Cost", m_SelectedTaunt.Taunt.CurrencyType == "coin" ? "50C" : "1J"},
            
        });
    }

    void EquipTauntButtonOnTap(GameObject go)
    {
        // The button's state is read back from its label text: SELECTED does nothing, SELECT
        // equips through the API, and anything else (a price or Free) buys and then equips.
        if (m_TauntPrice.text == Messeges.SELECTED)
        {
            return;
        }

        if (m_TauntPrice.text == Messeges.SELECT)
        {
            ShowLoading(Messeges.Updating_taunt);
            NinjumpAPI.UpdateTaunt(m_SelectedTaunt.Taunt.Id, this.VerifyCallback<bool>(TauntUpdateSuccessfull));
        }
        else
        {
            ShowLoading(null);

            GameEvents.ViaScreen = "Store";
            PurchaseItem(m_SelectedTaunt.Taunt.Id, m_SelectedTaunt.Taunt.CurrencyType, false, TauntPurchaseSuccesfull);
        }
    }

    void SetTauntButtonText()
    {
        string icon = m_SelectedTaunt.Taunt.CurrencyType;
        string cost = m_SelectedTaunt.Taunt.CurrencyValue.ToString();
        bool showPrice = false;

        Vector3 pos = m_TauntPrice.transform.localPosition;

        if (m_SelectedTaunt.Taunt.IsPurchased)
        {
            // A bought taunt reads SELECTED if it is the pack's equipped one, and then also shows
            // its check mark; otherwise it reads SELECT.
            string sTaunt = NinjumpAPI.Player.GetTauntByPackName(m_SelectedTaunt.Taunt.PackInfo.Name);

            if (sTaunt == m_SelectedTaunt.Taunt.Taunt)
            {
                cost = Messeges.SELECTED;
                m_SelectedTaunt.Checked.SetActive(true);
            }
            else
            {
                cost = Messeges.SELECT;
            }

            pos.x = 0;
        }
        else
        {
            // An unbought taunt that costs 0 reads Free; one with a price shows the value with a
            // currency icon, and the label moves to x 25 to make room.
            if (m_SelectedTaunt.Taunt.CurrencyValue == 0)
            {
                cost = Messeges.Free;
                pos.x = 0;
            }
            else
            {
                showPrice = true;
                pos.x = 25;
            }
        }

        if (showPrice)
        {
            m_TauntPriceIcon.gameObject.SetActive(true);
        }
        else
        {
            m_TauntPriceIcon.gameObject.SetActive(false);
        }

        // The icon sprite is set to the currency type even when hidden, so it is ready when a
        // priced taunt is shown.
        m_TauntPriceIcon.spriteName = icon.ToLower();
        m_TauntPriceIcon.MakePixelPerfect();
        m_TauntPrice.text = cost;

        m_TauntPrice.transform.localPosition = pos;
    }

    void TauntPurchaseSuccesfull(bool status, string[] cardIds, string errorMessage)
    {
        if (status)
        {
            // A bought taunt is equipped straight away with the same loading overlay, and
            // TauntUpdateSuccessfull closes it.
            ShowLoading(Messeges.Updating_taunt);
            m_Coins.text = PlayerProfile.Coins.ToString();
            AnimateCoinsCount();
            m_Jades.text = PlayerProfile.Jades.ToString();
            AnimateJadesCount();
            NinjumpAPI.UpdateTaunt(m_SelectedTaunt.Taunt.Id, this.VerifyCallback<bool>(TauntUpdateSuccessfull));

            GameEvents.LogEvent("TauntsPurchaseSuccess");
        }
        else
        {
            ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
        }
    }

    void TauntUpdateSuccessfull(bool status)
    {
        HideLoading();
        if (status)
        {
            // After equipping, the button label is rebuilt and the check marks are cleared,
            // leaving only the selected row checked.
            SetTauntButtonText();
            ClearCheckedTaunts();
            m_SelectedTaunt.Checked.SetActive(true);
        }
        else
        {
            ShowNativePopup(string.Empty, Messeges.Error, string.Format(Messeges.Error_while_updating_taunt), Messeges.OK, string.Empty, null);
        }
    }
    #endregion

    #region Cards
    private void AlignCardDragpanel()
    {
        int width = m_BackgroundTexture.width;

        Vector3 pos = m_CardDragablePanel.gameObject.transform.localPosition;
        // Shifts the panel left by 2.5 cells and the clip right by the same amount. For example,
        // with a 200 cell width the panel goes to x -500 and the clip x to 500.
        pos = new Vector3(-1.0f * (m_CardItemsGrid.cellWidth / 2.0f * 5.0f), pos.y, pos.z);

        m_CardDragablePanel.gameObject.transform.localPosition = pos;

        Vector4 clipRange = m_CardClippedPanel.clipRange;
        clipRange.x = pos.x * - 1.0f;

        m_CardClippedPanel.clipRange = clipRange;
    }

    private void PopulateCardsScreen()
    {
        CancelInvoke("PopulateCardsScreen");

        IsCardsPopulated = true;

        // A copy of CardManager.AllCards, so grid order cannot change under the index lookups
        // while the screen is open.
        m_CardItems = new List<CardInfo>(CardManager.AllCards);

        m_UICardItemsList = new List<GameObject>();
        m_UICardItemsDictionary = new Dictionary<string, GameObject>();

        PopulateCardsPanel();
    }

    private void PopulateCardsPanel()
    {
        int width = m_BackgroundTexture.width;
        // Six cells fit the background minus a 300 margin: 1500 gives 200 per cell. Items are
        // drawn at full scale above 1400 and at 0.8 otherwise.
        m_CardItemsGrid.cellWidth = (width - 300) / 6;

        foreach (CardInfo current in m_CardItems)
        {
            GameObject go = Instantiate(m_CardsItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.parent = m_CardItemsGrid.transform;
            go.transform.localPosition = Vector3.zero;

            if (width > 1400)
            {
                go.transform.localScale = Vector3.one;
            }
            else
            {
                go.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            }

            UIEventListener.Get(go).onClick += this.OnCardSelect;

            PopulateCardItems(current, go);

            if (null != m_UICardItemsList)
                m_UICardItemsList.Add(go);

            if (null != m_UICardItemsDictionary)
                m_UICardItemsDictionary.Add(current.Name, go);

            m_CardItemsGrid.GetComponent<UIGrid>().Reposition();
        }

        // The card grid stays hidden until a pack animation shows it.
        m_CardDragablePanel.gameObject.SetActive(false);
    }

    public static void PopulateCardItems(CardInfo cardInfo, GameObject go)
    {
        LobbyCardItem lobbyCardItem = go.GetComponent<LobbyCardItem>();
        // Static, so other screens can fill a LobbyCardItem the same way.
        lobbyCardItem.m_CardBG.mainTexture = AssetManager.Instance.GetCardByName(cardInfo.CardImage);
        lobbyCardItem.m_CardCount.text = cardInfo.Count.ToString();
        
        lobbyCardItem.m_CardInfo = cardInfo;
    }

    IEnumerator RePopulateCardsGrid(List<CardInfo> cards)
    {
        // Waits 4 s so the counts change about when the flown cards land; a pack can hold the same
        // card more than once.
        yield return new WaitForSeconds(4);

        List<string> cardIds = cards.Select<CardInfo, string>(c => c.Id).ToList();
        
        foreach (GameObject go in m_UICardItemsList)
        {
            LobbyCardItem lobbyCardItem = go.GetComponent<LobbyCardItem>();
            int count = System.Convert.ToInt32(lobbyCardItem.m_CardCount.text);
            // For example, a label reading "2" whose card appears twice in the pack becomes "4".
            // The label must hold a whole number for Convert.ToInt32.
            count = count + cardIds.Count(c => c == lobbyCardItem.m_CardInfo.Id);
            lobbyCardItem.m_CardCount.text = count.ToString();
        }
    }

    private void OnCardSelect(GameObject go)
    {
        // Card details cannot open while a pack animation is playing.
        if (m_CardAnimationInProgress)
        {
            return;
        }

        m_CardDetails.SetActive(true);
        string spriteName = go.GetComponent<LobbyCardItem>().m_CardInfo.CardImage;

        m_CardDetailsTexture.mainTexture = AssetManager.Instance.GetCardByName(spriteName);
        m_CardDetails.GetComponentInChildren<TweenScale>().PlayForward();
    }

    private void OnCardDetailsTap(GameObject go)
    {
        m_CardDetails.GetComponentInChildren<TweenScale>().PlayReverse();
        // The details shrink back first and are switched off 1 s later, once the reverse tween has
        // had time to play.
        Invoke("HideCardDetails", 1.0f);
    }

    private void HideCardDetails()
    {
        m_CardDetails.SetActive(false);
    }

    private void GetMoreCoinsOnTap(bool response)
    {
        if (response)
        {
            HideAllScreens();
            CoinsButtonOnTap(null);
        }

        ShowCharacterBehindPopup();
    }

    private void GetMoreJadesOnTap(bool response)
    {
        if (response)
        {
            HideAllScreens();
            JadesButtonOnTap(null);
        }

        ShowCharacterBehindPopup();
    }

    private void HideCardPacksAndButtons()
    {
        m_CardPacks.SetActive(false);
        m_MyCardsButton.SetActive(false);
    }

    private void ShowCardPacksAndButtons()
    {
        m_CardPacks.SetActive(true);
        m_MyCardsButton.SetActive(true);
    }

    private void PurchaseCardPackSuccessfull(bool status, string[] cardIds, string message)
    {
        HideLoading();
        PlaySound(m_BoostCardPurchaseSound);

        if (status)
        {
            // CardPackId is still set here because MakePurchaseFromServer runs this callback
            // before CleanUpPurchaseItems.
            AppEvents.LogEvent("CardPurchase", CardPackId);
            m_Coins.text = PlayerProfile.Coins.ToString();
            m_Jades.text = PlayerProfile.Jades.ToString();

            HideCardPacksAndButtons();

            // A new animation object is made for each purchase under the cards screen;
            // HideCardsAnimation destroys it.
            m_CardsAnimation = Instantiate(m_CardsAnimationPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            m_CardsAnimation.transform.parent = m_CardsScreen.transform;
            m_CardsAnimation.transform.localScale = Vector3.one;

            List<CardInfo> cards = CardManager.GetCardsFromIds(cardIds);
            PopulateCardsInAnimation(cards);

            GameEvents.LogEvent("CardsPurchaseSuccess");
        }
        else
        {
            ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
        }
    }

    private void PurchaseCardPack(string id, string currencyType)
    {
        // Card packs are always bought with coins, so a short balance brings up the jade trade
        // popup in PurchaseItem.
        CardPackId = id;

        PurchaseItem(id, currencyType, false, PurchaseCardPackSuccessfull);
    }
    
    void CardPack3CoinsOnTap(GameObject go)
    {
        Util.Log("CardPack3 coins");
        PurchaseCardPack(Store.PackOf3Cards, "coin");
    }

    void CardPack6CoinsOnTap(GameObject go)
    {
        PurchaseCardPack(Store.PackOf6Cards, "coin");
    }

    void CardPack9CoinsOnTap(GameObject go)
    {
        PurchaseCardPack(Store.PackOf9Cards, "coin");
    }

    void PopulateCardsInAnimation(List<CardInfo> cards)
    {
        m_CardAnimationInProgress = true;

        m_CardDragablePanel.gameObject.SetActive(true);
        CardsAnimation cardsAnimation = m_CardsAnimation.GetComponent<CardsAnimation>();

        // The first batch's pack sprite comes from the total count, for example "9cards" for nine
        // cards.
        cardsAnimation.m_CardPack.spriteName = string.Format("{0}cards", cards.Count);

        // One batch per three cards, each starting 4.5 s after the previous one. With 9 cards,
        // count = 3, so later batches show the "6cards" and then "3cards" sprites and the scene
        // resets after 5 x 3 = 15 s.
        int count = (cards.Count / 3);
        string[][] images = 
        {
            new string[]{"3cards"},
            new string[]{"6cards", "3cards"},
            new string[]{"9cards", "6cards", "3cards"}
        };

        // Back is hidden during the animation; HideCardsAnimation restores it.
        m_BackButton.SetActive(false);

        for (int i = 0; i < count; i++)
        {
            StartCoroutine(Animate3Cards(cardsAnimation, m_BackgroundTexture.width, i * 4.5f, images[count - 1][i], cards.Skip(i * 3).Take(3).ToList()));
        }

        Invoke("HideCardsAnimation", 5 * count);
    }

    IEnumerator Animate3Cards(CardsAnimation cardsAnimation, int width, float delay, string packImage, List<CardInfo> cards)
    {
        yield return new WaitForSeconds(delay);

        // Only later batches rewind the three card tweens and change the pack sprite; the first
        // batch uses the state the prefab starts in.
        if (delay > 0)
        {
            ResetCards(cardsAnimation);
            cardsAnimation.m_CardPack.spriteName = packImage;
        }

        // Cards land at thirds of the screen: at width 1200, perCardWidth = 400 and offset = 100,
        // so x = 100, 500 and 900, each starting 0.5 s after the last.
        int perCardWidth = width / 3;
        int offset = perCardWidth / 4;


        GameObject[] uiCards = new GameObject[] { cardsAnimation.m_Card1, cardsAnimation.m_Card2, cardsAnimation.m_Card3 };
        UITexture[] uiCardFronts = new UITexture[] { cardsAnimation.m_Card1Front, cardsAnimation.m_Card2Front, cardsAnimation.m_Card3Front };
        UITexture[] uiCardBacks = new UITexture[] { cardsAnimation.m_Card1Back, cardsAnimation.m_Card2Back, cardsAnimation.m_Card3Back };
        
        
        for (int i = 0; i < 3; i++)
        {
            StartCoroutine(AnimateCard(uiCards[i], uiCardFronts[i], uiCardBacks[i], cards[i].CardImage, cards[i].Name, offset + (i * perCardWidth), (i * 0.5f), cardsAnimation.m_CardsFlySound));
        }

        // Each batch schedules its own count update for the three cards it shows.
        StartCoroutine(RePopulateCardsGrid(cards));
    }

    IEnumerator AnimateCard(GameObject card, UITexture cardFront, UITexture cardBack, string image, string name, int offset, float initialDelay, AudioClip sound)
    {
        yield return new WaitForSeconds(initialDelay);

        // Timeline per card: fly out to y 370, then 0.7 s later flip the back, 0.1 s later turn
        // the front, 1.5 s later shrink into the grid slot, and 0.3 s later pulse the small grid
        // card.
        if (Settings.IsSoundFxOn)
        {
            m_AudioSource.PlayOneShot(sound);
        }

        cardFront.mainTexture = AssetManager.Instance.GetCardByName(image);

        Vector3 card1Pos = new Vector3(offset, 370, 0);

        card.GetComponent<TweenPosition>().from = Vector3.zero;
        card.GetComponent<TweenPosition>().to = card1Pos;

        card.GetComponent<TweenPosition>().PlayForward();
        card.GetComponent<TweenScale>().PlayForward();

        yield return new WaitForSeconds(0.7f);
        cardBack.GetComponent<TweenRotation>().PlayForward();

        yield return new WaitForSeconds(0.1f);
        cardFront.GetComponent<TweenRotation>().PlayForward();

        yield return new WaitForSeconds(1.5f);
        cardFront.GetComponent<TweenScale>().PlayForward();
        PositionCardToScrollList(card, name, card1Pos);

        yield return new WaitForSeconds(0.3f);
        // The card name must be a key in m_UICardItemsDictionary or this throws.
        AnimateSmallCard(m_UICardItemsDictionary[name]);
    }

    private void ResetCards(CardsAnimation cardsAnimation)
    {
        // Rewinds every tween used by the three card slots so they can play again for the next
        // batch.
        cardsAnimation.m_Card1.GetComponent<TweenScale>().ResetToBeginning();
        cardsAnimation.m_Card2.GetComponent<TweenScale>().ResetToBeginning();
        cardsAnimation.m_Card3.GetComponent<TweenScale>().ResetToBeginning();

        cardsAnimation.m_Card1.GetComponent<TweenPosition>().ResetToBeginning();
        cardsAnimation.m_Card2.GetComponent<TweenPosition>().ResetToBeginning();
        cardsAnimation.m_Card3.GetComponent<TweenPosition>().ResetToBeginning();

        cardsAnimation.m_Card1Front.GetComponent<TweenScale>().ResetToBeginning();
        cardsAnimation.m_Card2Front.GetComponent<TweenScale>().ResetToBeginning();
        cardsAnimation.m_Card3Front.GetComponent<TweenScale>().ResetToBeginning();

        cardsAnimation.m_Card1Front.GetComponent<TweenRotation>().ResetToBeginning();
        cardsAnimation.m_Card2Front.GetComponent<TweenRotation>().ResetToBeginning();
        cardsAnimation.m_Card3Front.GetComponent<TweenRotation>().ResetToBeginning();

        cardsAnimation.m_Card2Back.GetComponent<TweenRotation>().ResetToBeginning();
        cardsAnimation.m_Card1Back.GetComponent<TweenRotation>().ResetToBeginning();
        cardsAnimation.m_Card3Back.GetComponent<TweenRotation>().ResetToBeginning();
    }

    private void PositionCardToScrollList(GameObject go, string cardName, Vector3 fromPos)
    {
        int width = m_BackgroundTexture.width;
        // Target x = start offset + cellWidth x slot index. With a 200 cell, 1200 width and slot
        // 3, x = 220 + 600 = 820; above 1400 the start offset is 250.
        int offset = 220;

        if (width > 1400)
        {
            offset = 250;
        }

        float toPos = (offset + (m_CardItemsGrid.cellWidth * GetCardIndex(cardName)));
        Vector3 pos = new Vector3(toPos, 0f, 0f);

        TweenPosition tween = go.AddComponent<TweenPosition>();
        tween.from = fromPos;
        tween.to = pos;
        tween.delay = 0.0f;
        tween.duration = 0.5f;
        tween.method = UITweener.Method.EaseIn;
        tween.PlayForward();
    }

    private int GetCardIndex(string cardName)
    {
        int index = 0;
        // Returns the slot of the first grid card with that name, or the list count when none
        // matches.
        for (index = 0; index < m_UICardItemsList.Count; index++)
        {
            if (m_UICardItemsList[index].GetComponent<LobbyCardItem>().m_CardInfo.Name == cardName)
            {
                return index;
            }
        }

        return index;
    }

    private void HideCardsAnimation()
    {
        m_CardAnimationInProgress = false;
        Destroy(m_CardsAnimation);

        ShowCardPacksAndButtons();
        m_CardDragablePanel.gameObject.SetActive(false);

        m_BackButton.SetActive(true);
    }

    private void AnimateSmallCard(GameObject go)
    {
        int width = m_BackgroundTexture.width;

        // The grid card scales up and back down over 0.4 s between its rest scale (0.8, or 1 above
        // 1400) and one step larger. Both tweens destroy themselves when done, so repeated pulses
        // do not pile up components.
        Vector3 from = new Vector3(0.8f, 0.8f, 0.8f);
        Vector3 to = Vector3.one;

        if (width > 1400)
        {
            from = Vector3.one;
            to = new Vector3(1.2f, 1.2f, 1.2f);
        }

        TweenScale scaleUp = go.AddComponent<TweenScale>();
        scaleUp.from = from;
        scaleUp.to = to;
        scaleUp.method = UITweener.Method.EaseIn;
        scaleUp.delay = 0f;
        scaleUp.duration = 0.2f;
        scaleUp.AddOnFinished(
            () =>
            {
                Destroy(scaleUp);
            }
        );

        TweenScale scaleDown = go.AddComponent<TweenScale>();
        scaleDown.from = to;
        scaleDown.to = from;
        scaleDown.method = UITweener.Method.EaseIn;
        scaleDown.delay = 0.2f;
        scaleDown.duration = 0.2f;
        scaleDown.AddOnFinished(
            () =>
            {
                Destroy(scaleDown);
            }
        );

        scaleUp.PlayForward();
        scaleDown.PlayForward();

        go.GetComponent<LobbyCardItem>().m_CardBGGlow.gameObject.SetActive(true);
        StartCoroutine(HideSmallCardGlow(go));
    }

    IEnumerator HideSmallCardGlow(GameObject go)
    {
        // The glow stays on for 0.5 s, long enough to cover the pulse.
        yield return new WaitForSeconds(0.5f);
        go.GetComponent<LobbyCardItem>().m_CardBGGlow.gameObject.SetActive(false);
    }
    #endregion

    #region Coins
    private void AnimateCoinButtons()
    {
        // Staggered entrance for the coin tiles, as on the menu buttons.
        JuneFX.PianoEffect(m_CoinItems, 0, 1.1f, 1.0f, 0.15f, 0.075f, go =>
        {
            Destroy(go);
        });
    }

    private void AlignCoinDragpanel()
    {
        int width = m_BackgroundTexture.width;

        // The same column math as the menu: tile 0 goes to -width/3 and tile 2 to +width/3, and
        // tile 1 keeps its place.
        if (width >= 1400)
        {
            width = width - 300;
        }

        int xOffsetForThree = width / 3;

        Vector3 pos = m_CoinItems[0].transform.localPosition;
        m_CoinItems[0].transform.localPosition = new Vector3(xOffsetForThree * -1, pos.y, pos.z);

        pos = m_CoinItems[2].transform.localPosition;
        m_CoinItems[2].transform.localPosition = new Vector3(xOffsetForThree, pos.y, pos.z);
    }

    private void PopulateCoinsScreen()
    {
        CancelInvoke("PopulateCoinsScreen");

        IsCoinsPopulated = true;

        List<StoreItem> coinItems = Store.LocalItems;

        // Tiles are sorted left to right by x and then given Store.LocalItems in order, so that
        // list needs at least as many items as there are tiles.
        m_CoinItems.Sort(
            Util.GetComparisonAscending<GameObject, float>((GameObject go) => { return go.transform.localPosition.x; })
        );

        for (int i = 0; i < m_CoinItems.Count; i++)
        {
            PopulateCoinsItem(coinItems[i], m_CoinItems[i]);
        }
    }

    public void PopulateCoinsItem(StoreItem coinItem, GameObject go)
    {
        // Handlers are added here, and this runs once per tile because IsCoinsPopulated guards the
        // caller.
        UIEventListener.Get(go).onClick += this.OnCoinSelect;

        StoreItemPrefab prefab = go.GetComponent<StoreItemPrefab>();

        prefab.Icon.spriteName = coinItem.Image;
        prefab.Amount.text = coinItem.Quantity.ToString();
        prefab.AmountIcon.spriteName = "coin";
        prefab.Price.text = coinItem.CurrentPrice.ToString();
        prefab.Item = coinItem;
    }

    void PurchaseCoinsSuccessfull(bool status, string[] cardIds, string message)
    {
        HideLoading();
        if (status)
        {
            m_Coins.text = PlayerProfile.Coins.ToString();
            m_Jades.text = PlayerProfile.Jades.ToString();
            AppEvents.LogEvent("CoinPurchase", m_CoinItemPrefab.Item.Id);
            m_CoinItemPrefab.ParticleEffect.SetActive(true);

            ParticleSystem particleSystem = m_CoinItemPrefab.ParticleEffect.GetComponent<ParticleSystem>();
            // The number of coins bought sets the particle cap, so bigger packs burst with more
            // coins.
            particleSystem.maxParticles = m_CoinItemPrefab.Item.Quantity;
            particleSystem.Play();

            if (Settings.IsSoundFxOn)
            {
                m_CoinItemPrefab.ParticleEffect.GetComponent<AudioSource>().Play();
            }

            AnimateCoinsCount();
            AnimateJadesCount();
        }
        else
        {
            ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
        }
    }

    void OnCoinSelect(GameObject go)
    {
        m_CoinItemPrefab = go.GetComponent<StoreItemPrefab>();
        StoreItem si = m_CoinItemPrefab.Item;

        int amount = int.Parse(si.CurrentPrice.ToString());

        // Coin packs are bought with jade; a short jade balance leads to the in-app top-up popup.
        PurchaseItem(si.Id, "jade", false, PurchaseCoinsSuccessfull);
    }

    void AnimateCoinsCount()
    {
        TweenScale [] tweenScales = m_Coins.GetComponents<TweenScale>();

        // Every TweenScale on the label is replayed, so the balance visibly pulses.
        foreach (TweenScale ts in tweenScales)
        {
            ts.PlayForward();
        }
    }
    #endregion

    #region Jades
    private void AnimateJadeButtons()
    {
        JuneFX.PianoEffect(m_JadeItems, 0, 1.1f, 1.0f, 0.15f, 0.075f, go =>
        {
            Destroy(go);
        });
    }

    private void AlignJadesDragpanel()
    {
        int width = m_BackgroundTexture.width;

        if (width >= 1400)
        {
            width = width - 300;
        }

        int xOffsetForFour = width / 3;

        int leftX = xOffsetForFour * -1;
        int rightX = xOffsetForFour;

        Vector3 pos = m_JadeItems[0].transform.localPosition;
        m_JadeItems[0].transform.localPosition = new Vector3(leftX, pos.y, pos.z);

        pos = m_JadeItems[3].transform.localPosition;
        m_JadeItems[3].transform.localPosition = new Vector3(leftX, pos.y, pos.z);

        pos = m_JadeItems[2].transform.localPosition;
        m_JadeItems[2].transform.localPosition = new Vector3(rightX, pos.y, pos.z);

        pos = m_JadeItems[5].transform.localPosition;
        m_JadeItems[5].transform.localPosition = new Vector3(rightX, pos.y, pos.z);
    }

    private void PopulateJadesScreen()
    {
        CancelInvoke("PopulateJadesScreen");

        IsJadesPopulated = true;

        List<StoreItem> jadeItems = Store.ConsumableInAppItems;

        int count = 0;

        foreach (GameObject go in m_JadeItems)
        {
            PopulateJadesItem(jadeItems[count], go);
            count++;
        }
    }

    public void PopulateJadesItem(StoreItem jadeItem, GameObject go)
    {
        UIEventListener.Get(go).onClick += this.OnJadeSelect;

        StoreItemPrefab prefab = go.GetComponent<StoreItemPrefab>();
        prefab.Icon.spriteName = jadeItem.Image;
        prefab.Amount.text = jadeItem.Quantity.ToString();
        prefab.AmountIcon.spriteName = "jade";
        prefab.Price.text = jadeItem.CurrentPriceStr;
        prefab.Item = jadeItem;
    }

    void OnJadeSelect(GameObject go)
    {
        // Jade is real-money only, so a device account and fetched product data are required
        // before buying.
        if (!Etcetera.CheckIfAccountPresent())
        {
            Etcetera.ShowAlert(Messeges.NOT_SIGNED_IN, Messeges.PLEASE_LOGIN_TO_GOOGLE_ACCOUNT_TO_PURCHASE, Messeges.Ok);
            return;
        }

        if (PurchaseManager.Instance.ProductFetchedCount <= 0)
        {
            Util.Log("[StoreScene] In app products have not been fetched yet. Calling RequestProductData()");
            PurchaseManager.Instance.RequestProductData();
            ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.INAPP_PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
            return;
        }

        m_SelectedStoreItemPrefab = go.GetComponent<StoreItemPrefab>();
        StoreItem si = m_SelectedStoreItemPrefab.Item;

        int amount = int.Parse(m_SelectedStoreItemPrefab.Amount.text);

        // The flag is raised around the store call, and the callback lowers it on every outcome.
        GameManager.Instance.m_IsDoingInAppPurchase = true;

        ShowLoading(Messeges.CONNECTING_MESSAGE);
        PurchaseManager.Instance.PurchaseProduct(si.ProductId, si.Id, JadePurchaseCallback);
    }

    private void JadePurchaseCallback(PurchaseStatus purchaseStatus, string receipt)
    {
        Util.Log("[StoreScene] JadePurchaseCallback: " + purchaseStatus + " Receipt: " + (string.IsNullOrEmpty(receipt) ? "none" : "received"));
        GameManager.Instance.m_IsDoingInAppPurchase = false;

        // A cancelled purchase closes silently; a failure or an empty receipt shows the failure
        // popup.
        if (purchaseStatus == PurchaseStatus.Cancelled)
        {
            HideLoading();
            m_SelectedStoreItemPrefab = null;
            return;
        }

        if (purchaseStatus == PurchaseStatus.Failure || string.IsNullOrEmpty(receipt))
        {
            HideLoading();
            m_SelectedStoreItemPrefab = null;

           
            ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);

            return;
        }

        StoreItem storeItem = m_SelectedStoreItemPrefab.Item;

        ShowLoading();
        // The receipt goes to the server with the pack's default price; the balance label updates
        // only if the server accepts it.
        NinjumpAPI.PurchaseJade(storeItem.Id, storeItem.ProductId, "usd", (float)storeItem._DefaultPrice, receipt, (bool status, string errorMessage) =>
        {
            if (status)
            {
                m_Jades.text = PlayerProfile.Jades.ToString();
                
                AppEvents.LogEvent("JadePurchase", storeItem.Quantity + " jades");
                m_SelectedStoreItemPrefab.ParticleEffect.SetActive(true);

                ParticleSystem particleSystem = m_SelectedStoreItemPrefab.ParticleEffect.GetComponent<ParticleSystem>();
                // Jade bursts use a fixed 100 particles, not the pack size.
                particleSystem.maxParticles = 100;
                particleSystem.Play();

                if (Settings.IsSoundFxOn)
                {
                    m_SelectedStoreItemPrefab.ParticleEffect.GetComponent<AudioSource>().Play();
                }

                AnimateJadesCount();

                if (null != storeItem)
                {
                    GameEvents.LogEvent("PurchasesMadeSuccess", new Dictionary<string, string>()
                {
                    { "GE", storeItem.Id },
                    { "Type", "usd" },
                    { "VIA", SceneManager.CurrentScene }
                });
                }
            }
            else
            {
                ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
            }

            // The selection is cleared and the overlay hidden whatever the server answers.
            m_SelectedStoreItemPrefab = null;
            HideLoading();
        });
    }

    void AnimateJadesCount()
    {
        TweenScale[] tweenScales = m_Jades.GetComponents<TweenScale>();

        foreach (TweenScale ts in tweenScales)
        {
            ts.PlayForward();
        }
    }
    #endregion

    #region Characters
    private void CharacterDragFinished()
    {
        // Recentering picks the item nearest the middle, and the scale selection moves from the
        // previous one to it.
        m_CharacterItemsGrid.gameObject.GetComponent<UICenterOnChild>().Recenter();
        m_CenteredObject = m_CharacterItemsGrid.gameObject.GetComponent<UICenterOnChild>().centeredObject;

        SetScrollCharacterSelected(m_PreviousCenteredObject, false);
        SetScrollCharacterSelected(m_CenteredObject, true);
        m_PreviousCenteredObject = m_CenteredObject;

        string name = m_CenteredObject.GetComponent<StoreUIMyCharacter>().m_Character.ShortName;

        GameEvents.LogEvent("Store-AvatarCharTap", new Dictionary<string, string>(){
                                                                                { "Type", name },
                                                                                { "VIA", "Store" }
        });

        LoadCharacterDetails(m_CenteredObject);

        // The swish plays for drags.
        if (!IsCharacterClicked)
        {
            PlaySound(m_SwishSound);
        }
    }

    private void AlignCharacterDragpanelTo(GameObject go)
    {
        int characterIndex = GetCurrentCharacterIndex(go);

        // Items are treated as 200 apart: index 3 moves the panel to x -600 and the clip to 600,
        // showing that item without moving the visible window.
        float offset = characterIndex * 200;

        Vector3 pos = m_CharacterDragablePanel.gameObject.transform.localPosition;
        pos = new Vector3(offset * -1, pos.y, pos.z);

        m_CharacterDragablePanel.gameObject.transform.localPosition = pos;

        Vector4 clipRange = m_CharacterClippedPanel.clipRange;
        clipRange.x = pos.x * -1f;

        m_CharacterClippedPanel.clipRange = clipRange;

        m_CenteredObject = go;

        if (null != m_PreviousCenteredObject)
        {
            SetScrollCharacterSelected(m_PreviousCenteredObject, false);
        }
        if (null != m_CenteredObject)
        {
            SetScrollCharacterSelected(m_CenteredObject, true);
        }

        m_PreviousCenteredObject = m_CenteredObject;
    }

    private void PopulateCharacterScreen()
    {
        CancelInvoke("PopulateCharacterScreen");

        m_CharacterItemsList.SetActive(true);
        IsCharactersPopulated = true;

        m_ScreenSize = new Vector3(m_BackgroundTexture.transform.localScale.x, m_BackgroundTexture.transform.localScale.y, 1f);

        m_Characters = CharacterManager.AllCharacters;

        int index = 0;

        // Finds the equipped character's index, the last match if names repeat; it stays 0 when
        // none matches.
        for (int i = 0; i < m_Characters.Count; i++)
        {
            if (m_Characters[i].Name == PlayerProfile.CurrentCharacter.Name)
            {
                index = i;
            }
        }

        m_MyCharactersList = new List<GameObject>();

        PopulateCharacterPanel();

        if (index >= 0)
        {
            // The strip is aligned before the details load so that the centered item and the
            // displayed character agree.
            AlignCharacterDragpanelTo(m_MyCharactersList[index]);

            LoadCharacterDetails(m_MyCharactersList[index]);

            m_PreviousCenteredObject = m_MyCharactersList[index];
            SetScrollCharacterSelected(m_PreviousCenteredObject, true);
        }
    }

    

    private void PopulateCharacterPanel()
    {
        foreach (Character current in m_Characters)
        {
            GameObject go = Instantiate(m_MyCharacterPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.parent = m_CharacterItemsGrid.transform;
            go.transform.localPosition = Vector3.zero;
            // Strip items are drawn at 1.5 scale and every grid add repositions the grid.
            go.transform.localScale = Vector3.one * 1.5f;
            
            UIEventListener.Get(go).onClick += this.OnCharacterSelect;

            PopulateMyCharacters(current, go);


            if (null != m_MyCharactersList)
                m_MyCharactersList.Add(go);

            m_CharacterItemsGrid.GetComponent<UIGrid>().Reposition();
        }
    }

    public static void PopulateMyCharacters(Character character, GameObject go)
    {
        StoreUIMyCharacter storeCharacter = go.GetComponent<StoreUIMyCharacter>();
        storeCharacter.m_Character = character;

        UISprite sprite = storeCharacter.m_CharacterSprite.GetComponent<UISprite>();
        // The strip sprite uses the character's atlas name, is fixed at 0.8 scale, is pivoted at
        // the bottom and starts shrunk.
        sprite.spriteName = storeCharacter.m_Character.CharacterAtlas;
        sprite.MakePixelPerfect();

        Vector3 temp = sprite.transform.localScale;
        sprite.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);

        sprite.pivot = UIWidget.Pivot.Bottom;
        go.GetComponentInChildren<TweenScale>().Play(false);

        if (storeCharacter.m_Character.Name == PlayerProfile.CurrentCharacter.Name)
        {
            storeCharacter.m_Selected.gameObject.SetActive(true);
        }
        else
        {
            storeCharacter.m_Selected.gameObject.SetActive(false);
        }

        // Unbought new characters show a New tag placed by NewTagScrollCords written as "x,y", for
        // example "12,40". "IGR-005" instead shows a Free tag when Facebook is enabled and it is
        // not bought.
        if (character.IsNew && !character.IsPurchased)
        {
            storeCharacter.m_NewTag.SetActive(true);

            Vector3 pos = storeCharacter.m_NewTag.transform.localPosition;

            string[] cords = character.NewTagScrollCords.Split(',');

            if (cords != null && cords.Length >= 2)
            {
                pos.x = System.Convert.ToInt32(cords[0]);
                pos.y = System.Convert.ToInt32(cords[1]);

                storeCharacter.m_NewTag.transform.localPosition = pos;
            }
        }
        else if (character.Id == "IGR-005" && !character.IsPurchased && GameConfig.IsFacebookEnabled)
        {
            storeCharacter.m_NewTag.SetActive(false);
            storeCharacter.m_FreeTag.SetActive(true);

            Vector3 pos = storeCharacter.m_FreeTag.transform.localPosition;

            string[] cords = character.NewTagScrollCords.Split(',');

            if (cords != null && cords.Length >= 2)
            {
                pos.x = System.Convert.ToInt32(cords[0]);
                pos.y = System.Convert.ToInt32(cords[1]);

                storeCharacter.m_FreeTag.transform.localPosition = pos;
            }
        }
        else
        {
            storeCharacter.m_NewTag.SetActive(false);
        }
    }

    private void RePopulateMyCharactersGrid()
    {
        foreach (GameObject go in m_MyCharactersList)
        {
            GameObject.Destroy(go);
        }

        m_MyCharactersList.Clear();
        m_Characters.Clear();

        m_Characters.AddRange(CharacterManager.PurchasedCharacters);

        List<Character> characters = CharacterManager.AllCharacters;

        int currentCharacterIndex = CharacterManager.PurchasedCharacters.Count - 1;

        foreach (Character character in characters)
        {
            if (!character.IsPurchased)
            {
                m_Characters.Add(character);
            }
            else if (character.Name == PlayerProfile.CurrentCharacterName)
            {
                m_Characters.Remove(character);
                m_Characters.Insert(currentCharacterIndex, character);
            }
        }

        PopulateCharacterPanel();

        if (currentCharacterIndex >= 0)
        {
            m_MyCharactersList[currentCharacterIndex].GetComponent<CenterOnObject>().dragPanel = m_CharacterDragablePanel;
            m_MyCharactersList[currentCharacterIndex].GetComponent<CenterOnObject>().CenterOnThis();

            LoadCharacterDetails(m_MyCharactersList[currentCharacterIndex]);
            m_PreviousCenteredObject = m_MyCharactersList[currentCharacterIndex];
            SetScrollCharacterSelected(m_PreviousCenteredObject, true);
        }
    }

    public void ChangedScaleOfCharacters(GameObject go)
    {
        // Public hook: shrinks the centered item and enlarges the given one without changing
        // m_CenteredObject.
        if (null != m_CenteredObject)
        {
            SetScrollCharacterSelected(m_CenteredObject, false);
        }

        SetScrollCharacterSelected(go, true);
    }

    private void HideCharacterBehindPopup()
    {
        MonoBehaviour.print("[Store] - Calling Hide Character");
        if (null != m_CurrentCharacterSkeletonAnimation)
        {
            // Sorting order 0 puts the skeletons behind overlays; ShowCharacterBehindPopup
            // restores 5. The glow under the details character is hidden with it.
            m_CurrentCharacterSkeletonAnimation.GetComponent<Renderer>().sortingOrder = 0;
            m_CharacterGlowAndShadow.gameObject.SetActive(false);
        }

        if (null != m_SpecialOfferCharacter)
        {
            m_SpecialOfferCharacter.GetComponent<Renderer>().sortingOrder = 0;
        }

        if (null != m_TauntsCharacter)
        {
            m_TauntsCharacter.GetComponent<Renderer>().sortingOrder = 0;
        }
    }

    private void ShowCharacterBehindPopup()
    {
        if (null != m_CurrentCharacterSkeletonAnimation)
        {
            m_CurrentCharacterSkeletonAnimation.GetComponent<Renderer>().sortingOrder = 5;
            m_CharacterGlowAndShadow.gameObject.SetActive(true);
        }

        if (null != m_SpecialOfferCharacter)
        {
            m_SpecialOfferCharacter.GetComponent<Renderer>().sortingOrder = 5;
        }

        if (null != m_TauntsCharacter)
        {
            m_TauntsCharacter.GetComponent<Renderer>().sortingOrder = 5;
        }
    }

    public void LoadCharacterDetails(GameObject go)
    {
        // Skips reloading when the same character, matched by name, is already shown.
        if (IsCharacterClicked)
        {
            return;
        }

        if (null != m_SelectedCharacterObj)
        {
            string sName = go.GetComponent<StoreUIMyCharacter>().m_Character.Name;
            string sName2 = m_SelectedCharacterObj.GetComponent<StoreUIMyCharacter>().m_Character.Name;

            if (sName == sName2)
            {
                return;
            }
        }

        m_SelectedCharacterObj = go;
        StoreUIMyCharacter storeCharacter = go.GetComponent<StoreUIMyCharacter>();
        
        m_CharacterDetails.gameObject.SetActive(true);
        m_CharacterDetails.m_PriceButton.SetActive(false);

        // Set Character

        SkeletonDataAsset skeleton = null;

        skeleton = AssetManager.Instance.GetSkeletonDataForFrontCharacter(storeCharacter.m_Character.CharacterAtlas);
        
        SkeletonAnimation anim = m_CharacterDetails.m_CharacterSprite.GetComponent<SkeletonAnimation>();
        anim.skeletonDataAsset = skeleton;
        anim.Reset();
        anim.state.SetAnimation(0, "Front", true);
        // Each load puts the skeleton back at the width-adjusted default position.
        anim.transform.localPosition = m_CharacterDefaultPosition;

        m_CurrentCharacterSkeletonAnimation = anim;

        // Colorable characters show the pickers. The equipped character previews the player's
        // saved color; others preview their default color.
        if (null != storeCharacter.m_Character.ColorableAttachments)
        {
            m_ColorSelection.SetActive(true);

            if (storeCharacter.m_Character.Name == PlayerProfile.CurrentCharacter.Name)
            {
                SelectedColor = PlayerProfile.CurrentCharacterColor;
            }
            else
            {
                SelectedColor = storeCharacter.m_Character.DefaultCharacterColorValue;
            }

            SetColorPickers(storeCharacter.m_Character);
            storeCharacter.m_Character.SetCharacterColor(m_CurrentCharacterSkeletonAnimation.skeleton, Util.GetColorByCode(SelectedColor));
        }
        else
        {
            SelectedColor = string.Empty;
            m_ColorSelection.SetActive(false);
        }

        m_CharacterDetails.m_CharacterName.text = ScriptLocalization.Get(string.Format("{0}", storeCharacter.m_Character.Name));
        m_CharacterDetails.m_Quote.text = ScriptLocalization.Get(string.Format("{0}", storeCharacter.m_Character.Quote));

        // The tip panel appears only when both the pro and the con text exist.
        if (string.IsNullOrEmpty(storeCharacter.m_Character.CharacterAttributes.Summary.CharacterTip) ||
            string.IsNullOrEmpty(storeCharacter.m_Character.CharacterAttributes.Summary.CharacterCon))
        {
            m_CharacterDetails.m_CharacterTipPanel.SetActive(false);
        }
        else
        {
            m_CharacterDetails.m_CharacterTipPanel.SetActive(true);

            m_CharacterDetails.m_CharacterTip.text = ScriptLocalization.Get(string.Format("+ {0}", storeCharacter.m_Character.CharacterAttributes.Summary.CharacterTip));
            m_CharacterDetails.m_CharacterCon.text = ScriptLocalization.Get(string.Format("- {0}", storeCharacter.m_Character.CharacterAttributes.Summary.CharacterCon));
        }


        SetSelectButton(storeCharacter.m_Character);

        // The particle effect hides the skeleton briefly, so each character appears with an
        // effect.
        ShowCharacterParticleAnimation(storeCharacter.m_Character.CharacterAtlas);

        Util.SetHeadIcon(m_PlayerLevelCharacter, PlayerProfile.CurrentCharacterHeadIcon, 1f);
    }

    private void OnColorPickerTap(GameObject go)
    {
        ColorPickerScript prefab = go.GetComponent<ColorPickerScript>();
        string colorCode = prefab.ColorCode;
        Color c = Util.GetColorByCode(colorCode);
        // Only the preview and the button change here; the color is saved when select or buy runs.
        SelectedColor = colorCode;

        Character character = m_SelectedCharacterObj.GetComponent<StoreUIMyCharacter>().m_Character;

        character.SetCharacterColor(m_CurrentCharacterSkeletonAnimation.skeleton, c);

        GameEvents.LogEvent("Store-AvatarColorTap", new Dictionary<string, string>(){
                                                                                { "Type", character.ShortName },
                                                                                { "AC", CharacterColor.CharacterColorConstants[colorCode]}
        });

        SetSelectButton(character);

        SetColorPickers(character);
    }

    private void SetCurrentCharacterAndColor(Character character, string colorCode)
    {
        string characterColor = string.Empty;

        // The color code is turned into the color's id for the API; an unknown or empty code sends
        // an empty id.
        if (!string.IsNullOrEmpty(colorCode))
        {
            CharacterColor cc = character.GetCharacterColorByValue(colorCode);

            if (null != cc)
            {
                characterColor = cc.Id;
            }
        }

        ShowLoading(Messeges.Updating_Costume);
        NinjumpAPI.UpdateCharacter(character.Id, characterColor, this.VerifyCallback<bool>(delegate(bool status) {

            if (status)
            {
                Util.SetHeadIcon(m_PlayerLevelCharacter, PlayerProfile.CurrentCharacterHeadIcon, 1f);

               
                GameEvents.LogEvent("Store-AvatarEquipped", new Dictionary<string, string>()
                {
                        { "Type", character.ShortName }
                });

                // On success, every strip item's selected marker is rebuilt so only the equipped
                // character shows it.
                foreach (GameObject go in m_MyCharactersList)
                {
                    StoreUIMyCharacter storeChacter = go.GetComponent<StoreUIMyCharacter>();

                    if (storeChacter.m_Character.Name == character.Name)
                    {
                        storeChacter.m_Selected.gameObject.SetActive(true);
                    }
                    else
                    {
                        storeChacter.m_Selected.gameObject.SetActive(false);
                    }
                }

                SetColorPickers(character);
                SetSelectButton(character);
            }

            HideLoading();

        }));
    }

    public void CharacterSelectButtonOnTap(GameObject go)
    {
        // The SELECTED test comes before the SELECT test: if the SELECTED text contains the SELECT
        // text, the second check would match it too.
        if (CharacterPurchaseLocked || (m_CharacterDetails.m_SelectButtonText.gameObject.activeInHierarchy && m_CharacterDetails.m_SelectButtonText.text.ToLower().Contains(Messeges.SELECTED.ToLower())))
        {
            return;
        }

        StoreUIMyCharacter storeChacter = m_SelectedCharacterObj.GetComponent<StoreUIMyCharacter>();

        // An owned character in an owned color is equipped directly without a purchase.
        if (m_CharacterDetails.m_SelectButtonText.gameObject.activeInHierarchy && m_CharacterDetails.m_SelectButtonText.text.ToLower().Contains(Messeges.SELECT.ToLower()))
        {
            SetCurrentCharacterAndColor(storeChacter.m_Character, SelectedColor);
            return;
        }

        CharacterToPurchase = storeChacter.m_Character;

        // When the FB button is showing, the connect popup opens instead of a purchase.
        if (m_CharacterDetails.m_SelectButtonFB.activeInHierarchy && GameConfig.IsFacebookEnabled)
        {
            HideCharacterBehindPopup();
            m_FBConnect.m_Parent = this.gameObject;
            m_FBConnect.Show();
            FBConnectPopupShown = true;
            
        }
        else if (!storeChacter.m_Character.IsPurchased)
        {
            GameEvents.ViaScreen = "Store";
            PurchaseItem(CharacterToPurchase.Id, CharacterToPurchase.CurrencyTypeStr.ToLower(), false, PurchaseCharacterSuccessfull);
        }
        else
        {
            // The character is owned but the previewed color is not, so the color is bought on its
            // own.
            CharacterColor characterColor = storeChacter.m_Character.GetCharacterColorByValue(SelectedColor);
            CharacterColorToPurchase = characterColor;
            PurchaseItem(characterColor.Id, characterColor.CurrencyTypeStr.ToLower(), false, PurchaseCharacterColorSuccessfull);
        }
    }

    /// <summary>
    /// Public hook that refreshes the select button, the character layering and the jade label.
    /// </summary>
    public void UpdateSelectButtonAndShowCharacter()
    {
        SetSelectButton(m_SelectedCharacterObj.GetComponent<StoreUIMyCharacter>().m_Character);
        ShowCharacterBehindPopup();
        m_Jades.text = PlayerProfile.Jades.ToString();
    }

    private void PurchaseCharacterColorSuccessfull(bool status, string[] cardIds, string message)
    {
        HideLoading();
        if (status)
        {
                m_Coins.text = PlayerProfile.Coins.ToString(); 
                AnimateCoinsCount();
                m_Jades.text = PlayerProfile.Jades.ToString();
                AnimateJadesCount();
                // CharacterToPurchase is still set because this callback runs before
                // CleanUpPurchaseItems.
                SetCurrentCharacterAndColor(CharacterToPurchase, SelectedColor);
        }
        else
        {
            ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
        }
    }

    private void PurchaseCharacterSuccessfull(bool status, string[] cardIds, string message)
    {
        Character character = CharacterToPurchase;

        HideLoading();

        if (status)
        {
            if (Settings.IsSoundFxOn)
            {
                m_AudioSource.PlayOneShot(m_CharacterPurchaseSound);
            }
            
            ShowCharacterParticleAnimation(character.CharacterAtlas);

            m_Coins.text = PlayerProfile.Coins.ToString(); 
            AnimateCoinsCount();
            m_Jades.text = PlayerProfile.Jades.ToString();
            AnimateJadesCount();
            // A new character is equipped in its default color at once.
            SetCurrentCharacterAndColor(character, character.DefaultCharacterColorValue);

            GameEvents.LogEvent("AvatarPurchaseSuccess", new Dictionary<string, string>()
            {
                    { "Type", character.ShortName },
                    { "VIA", "Store" }
            });
        }
        else
        {
            ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
        }

        // The New tag is removed after any purchase attempt on a new character, whether or not it
        // succeeded.
        if (null != m_SelectedCharacterObj && null != CharacterToPurchase)
        {
            StoreUIMyCharacter storeChacter = m_SelectedCharacterObj.GetComponent<StoreUIMyCharacter>();

            if (CharacterToPurchase.IsNew && storeChacter.m_NewTag.activeInHierarchy)
            {
                storeChacter.m_NewTag.SetActive(false);
            }
        }
    }

    private void SetScrollCharacterSelected(GameObject go, bool status)
    {
        if (status)
        {
            // Forward enlarges the strip item; backward shrinks it.
            go.GetComponentInChildren<TweenScale>().Play(true);
        }
        else
        {
            go.GetComponentInChildren<TweenScale>().Play(false);
        }
    }

    private void OnCharacterSelect(GameObject go)
    {
        if (!m_IsTouchEnabled)
        {
            return;
        }

        string sName = go.GetComponent<StoreUIMyCharacter>().m_Character.Name;
        // m_SelectedCharacterObj must already be set, which PopulateCharacterScreen does through
        // LoadCharacterDetails.
        string sName2 = m_SelectedCharacterObj.GetComponent<StoreUIMyCharacter>().m_Character.Name;

        if (sName == sName2)
        {
            return;
        }

        SetScrollCharacterSelected(m_PreviousCenteredObject, false);

        m_CenteredObject = go;
        SetScrollCharacterSelected(m_CenteredObject, true);
        m_PreviousCenteredObject = m_CenteredObject;

        int index = GetCurrentCharacterIndex(go);

        // CenterOnObject scrolls the strip to the tapped item.
        m_MyCharactersList[index].GetComponent<CenterOnObject>().dragPanel = m_CharacterDragablePanel;
        m_MyCharactersList[index].GetComponent<CenterOnObject>().CenterOnThis();

        LoadCharacterDetails(go);
    }

    private int GetCurrentCharacterIndex(GameObject go)
    {
        // Returns the first position whose character name matches, or the list count when none
        // does.
        int index = 0;

        foreach (GameObject myCharacterGameObject in m_MyCharactersList)
        {
            if (myCharacterGameObject.GetComponent<StoreUIMyCharacter>().m_Character.Name == go.GetComponent<StoreUIMyCharacter>().m_Character.Name)
            {
                break;
            }

            index++;
        }

        return index;
    }

    private void SetPriceButtonVisible(bool isVisible, bool isUnlockShown = false)
    {
        // Either the text label or the price and icon pair is shown. With the warning line
        // showing, the price sits at y 20 instead of 10, and the icon stays 3 below it.
        m_CharacterDetails.m_SelectButtonText.gameObject.SetActive(!isVisible);
        m_CharacterDetails.m_SelectButtonPrice.gameObject.SetActive(isVisible);
        m_CharacterDetails.m_SelectButtonIcon.gameObject.SetActive(isVisible);

        float yOffset = 10f;

        if (isUnlockShown)
        {
            yOffset = 20f;
        }

        Vector3 pos = m_CharacterDetails.m_SelectButtonPrice.transform.localPosition;
        pos.y = yOffset;
        m_CharacterDetails.m_SelectButtonPrice.transform.localPosition = pos;

        pos = m_CharacterDetails.m_SelectButtonIcon.transform.localPosition;
        pos.y = (yOffset - 3f);
        m_CharacterDetails.m_SelectButtonIcon.transform.localPosition = pos;
    }

    private void SetSelectButton(Character character)
    {
        m_CharacterDetails.m_SelectButtonBG.spriteName = SELECT_BUTTON_IMAGE;
        CharacterPurchaseLocked = false;
        m_CharacterDetails.m_WarningText.gameObject.SetActive(false);

        string buttonText = Messeges.SELECT;
        string buttonImage = SELECT_BUTTON_IMAGE;

        string icon = null;
        
        bool showPrice = false;
        bool showWarning = false;
        float offset = 0.0f;

        bool characterIsPurchased = character.IsPurchased;
        // The color checks short-circuit, so GetCharacterColorByValue runs only when there is a
        // color to look up. A non-empty SelectedColor must match one of the character's colors.
        bool isColorPurchased = character.IsPurchased && character.HasColors && character.GetCharacterColorByValue(SelectedColor).IsPurchased;
        bool characterIsCurrent = character.Id == PlayerProfile.CurrentCharacter.Id;
        bool isColorCurrent = isColorPurchased && (PlayerProfile.CurrentCharacterColor == SelectedColor);
        bool colorIsDefault = string.IsNullOrEmpty(SelectedColor) ? true : character.GetCharacterColorByValue(SelectedColor).IsDefault;

        m_CharacterDetails.m_SelectButtonFB.SetActive(false);

        // The branches cover owned or not, equipped or not, has colors or not, and default, owned
        // or equipped color. Each picks SELECTED, SELECT or a price; an owned but unequipped
        // character in an unowned color shows that color's price.
        if (characterIsPurchased && characterIsCurrent && character.HasColors && colorIsDefault && isColorCurrent)
        {
            buttonText = Messeges.SELECTED;
            buttonImage = SELECTED_BUTTON_IMAGE;
        }
        else if (characterIsPurchased && characterIsCurrent && character.HasColors && colorIsDefault && !isColorCurrent)
        {
            buttonText = Messeges.SELECT;
            buttonImage = SELECT_BUTTON_IMAGE;
        }
        else if (characterIsPurchased && characterIsCurrent && character.HasColors && !colorIsDefault && isColorPurchased && isColorCurrent)
        {
            buttonText = Messeges.SELECTED;
            buttonImage = SELECTED_BUTTON_IMAGE;
        }
        else if (characterIsPurchased && characterIsCurrent && character.HasColors && !colorIsDefault && isColorPurchased && !isColorCurrent)
        {
            buttonText = Messeges.SELECT;
            buttonImage = SELECT_BUTTON_IMAGE;
        }
        else if (characterIsPurchased && characterIsCurrent && character.HasColors && !colorIsDefault && !isColorPurchased)
        {
            showPrice = true;

            CharacterColor characterColor = character.GetCharacterColorByValue(SelectedColor);
            buttonText = characterColor.CurrencyValue.ToString();
            icon = characterColor.CurrencyTypeStr.ToLower();

            buttonImage = SELECT_BUTTON_IMAGE;
        }
        else if (characterIsPurchased && characterIsCurrent && !character.HasColors)
        {
            buttonText = Messeges.SELECTED;
            buttonImage = SELECTED_BUTTON_IMAGE;
        }
        else if (characterIsPurchased && !characterIsCurrent && character.HasColors && colorIsDefault)
        {
            buttonText = Messeges.SELECT;
            buttonImage = SELECT_BUTTON_IMAGE;
        }
        else if (characterIsPurchased && !characterIsCurrent && character.HasColors && !colorIsDefault && isColorPurchased)
        {
            buttonText = Messeges.SELECT;
            buttonImage = SELECT_BUTTON_IMAGE;
        }
        else if (characterIsPurchased && !characterIsCurrent && character.HasColors && !colorIsDefault && !isColorPurchased)
        {
            showPrice = true;
            CharacterColor characterColor = character.GetCharacterColorByValue(SelectedColor);
            buttonText = characterColor.CurrencyValue.ToString();
            icon = characterColor.CurrencyTypeStr.ToLower();

            buttonImage = SELECT_BUTTON_IMAGE;
        }
        else if (characterIsPurchased && !characterIsCurrent && !character.HasColors)
        {
            buttonText = Messeges.SELECT;
            buttonImage = SELECT_BUTTON_IMAGE;
        }
        else if (!characterIsPurchased && character.HasColors && colorIsDefault)
        {
            buttonText = character.CurrencyValue.ToString();
            icon = character.CurrencyTypeStr.ToLower();

            buttonImage = SELECT_BUTTON_IMAGE;
            showPrice = true;
        }
        else if (!characterIsPurchased && character.HasColors && !colorIsDefault)
        {
            // An unbought character previewed in a paid color shows that color's price on a
            // disabled button with a warning, and the button is locked until the character is
            // bought.
            m_CharacterDetails.m_WarningText.text = string.Format(Messeges.Unlock_character_first, character.Name);
            m_CharacterDetails.m_WarningText.gameObject.SetActive(true);

            CharacterColor color = character.GetCharacterColorByValue(SelectedColor);
            buttonText = color.CurrencyValue.ToString();
            icon = color.CurrencyTypeStr.ToLower();

            buttonImage = DISABLED_BUTTON_IMAGE;
            m_CharacterDetails.m_SelectButtonPrice.color = Color.white;

            showPrice = true;
            showWarning = true;

            CharacterPurchaseLocked = true;
        }
        else if (!characterIsPurchased && !character.HasColors)
        {
            buttonText = character.CurrencyValue.ToString();
            icon = character.CurrencyTypeStr.ToLower();

            buttonImage = SELECT_BUTTON_IMAGE;
            showPrice = true;
        }

        // Longer prices push the price and icon left by 20 per character past three: "12500" gives
        // 40, placing the price at -55 and the icon at -85.
        if (buttonText.Length > 3)
        {
            offset = (buttonText.Length - 3) * 20;
        }

        SetButtonCurrencyPosition(offset);
        
        SetPriceButtonVisible(showPrice, showWarning);

        if (showPrice)
        {
            m_CharacterDetails.m_SelectButtonPrice.text = buttonText;
            m_CharacterDetails.m_SelectButtonIcon.spriteName = icon;
        }
        else
        {
            m_CharacterDetails.m_SelectButtonText.text = buttonText;
        }

        m_CharacterDetails.m_SelectButtonBG.spriteName = buttonImage;

        // "IGR-005" with Facebook enabled swaps the price for the FB button while unbought; once
        // bought, every strip item's Free tag is hidden.
        if (character.Id == "IGR-005" && GameConfig.IsFacebookEnabled)
        {
            if (!character.IsPurchased)
            {
                m_CharacterDetails.m_SelectButtonIcon.gameObject.SetActive(false);
                m_CharacterDetails.m_SelectButtonPrice.gameObject.SetActive(false);
                m_CharacterDetails.m_SelectButtonFB.SetActive(true);
            }
            else
            {
                foreach(GameObject go in m_MyCharactersList)
                {
                    StoreUIMyCharacter prefab = go.GetComponent<StoreUIMyCharacter>();
                    prefab.m_FreeTag.SetActive(false);
                }
            }
        }
    }

    private void SetButtonCurrencyPosition(float offset)
    {
        Vector3 pos = m_CharacterDetails.m_SelectButtonPrice.transform.localPosition;
        m_CharacterDetails.m_SelectButtonPrice.transform.localPosition = new Vector3(-15 - offset, pos.y, pos.z);

        pos = m_CharacterDetails.m_SelectButtonIcon.transform.localPosition;
        m_CharacterDetails.m_SelectButtonIcon.transform.localPosition = new Vector3(-45 - offset, pos.y, pos.z);
    }

    private void SetColorPickers(Character character)
    {
        // Colors are paired with pickers by index, so there must be at least as many pickers as
        // colors. A picker's sprite is "Color_" plus the upper-cased code, and its tick shows only
        // on the previewed color.
        List<string> colorStrings = character.AvailableColors;

        int index = 0;
        foreach (string colorString in colorStrings)
        {
            ColorPickerScript colorPicker = m_ColorPickers[index].GetComponent<ColorPickerScript>();
            colorPicker.ColorCode = colorString;
            colorPicker.ColorImageIcon.spriteName = string.Format("Color_{0}", colorString.ToUpper());
            
            if (colorPicker.ColorCode == SelectedColor)
            {
                colorPicker.TickImage.gameObject.SetActive(true);
            }
            else
            {
                colorPicker.TickImage.gameObject.SetActive(false);
            }

            index++;
        }
    }

    private void ShowCharacterParticleAnimation(string characterAtlas)
    {
        GameObject particleAnimation = CharacterAppearParticleManager.Instance.GetAppearParticleFor(characterAtlas);
        m_CurrentCharacterSkeletonAnimation.gameObject.SetActive(false);

        // The effect is placed 200 to the right of the skeleton, and the skeleton returns 0.6 s
        // later through MakeCharacterVisible.
        Vector3 pos = particleAnimation.gameObject.transform.localPosition;
        pos.x = m_CurrentCharacterSkeletonAnimation.transform.localPosition.x + 200f;

        particleAnimation.gameObject.transform.localPosition = pos;

        particleAnimation.GetComponent<ParticleSystem>().Play(true);
        Invoke("MakeCharacterVisible", 0.6f);
    }

    void MakeCharacterVisible()
    {
        m_CurrentCharacterSkeletonAnimation.gameObject.SetActive(true);
    }
    #endregion

    #region InGameCurrency

    private void PurchaseItem(string itemId, string currency, bool isOffer, Action<bool, string[], string> callback)
    {
        Util.Log("PurchaseItem: Getting element by id: " + itemId);
        // Resolves the id through GameElementManager and hands the element to the overload below.
        GameElement gameElement = GameElementManager.GetGameElementById(itemId);
        PurchaseItem(gameElement, currency, isOffer, callback);
    }

    private void PurchaseItem(GameElement gameElement, string currency, bool isOffer, Action<bool, string[], string> callback)
    {
        string gameElementId = gameElement.Id;
        Util.Log("Purchasing Item Id: " + gameElement.Id + " using " + currency);

        if (!string.IsNullOrEmpty(currency))
        {
            GameElementCurrency equivalentCurrency = gameElement.Currency.GetCurrencyByCurrencyType(currency);

            if (null != equivalentCurrency)
            {
                // The first tuple is (element id, currency, isOffer); the server buys every tuple
                // in the list.
                List<Tuple<string, string, bool>> inGameElementsToPurchase = new List<Tuple<string, string, bool>>();
                inGameElementsToPurchase.Add(new Tuple<string, string, bool>(gameElementId, currency, isOffer));

                /**
                 * isOffer should only be true if the item is for real money.
                 * Basically for jades and special offers
                 * 
                 * For others always send false
                 */
                if ("offer" == gameElement.Type && "usd" != gameElement.Currency[0].Type)
                {
                    isOffer = false;
                }

                // Buying a character with colors also buys its default color in the same request.
                if (gameElement.Type == "character")
                {
                    Character character = CharacterManager.GetCharacterById(gameElementId);
                    if (character.HasColors)
                    {
                        inGameElementsToPurchase.Add(new Tuple<string, string, bool>(character.DefaultCharacterColor.Id, character.DefaultCharacterColor.CurrencyTypeStr.ToLower(), false));
                    }
                }

                if (equivalentCurrency.Type == "coin")
                {
                    // The shortfall is price minus balance: a 500-coin item with 200 coins needs
                    // 300. The converter decides which jade pack and which in-app item would cover
                    // it.
                    int coinsNeeded = System.Convert.ToInt32(equivalentCurrency.Value) - PlayerProfile.Coins;

                    StoreItem inAppItem = CurrencyConvertor.GetCoinConversionUsingInAppItem(coinsNeeded);
                    string storeItemId = CurrencyConvertor.GetCoinConversionUsingJade(coinsNeeded);

                    // When jade must be spent, a jade-for-coins trade is inserted first in the
                    // list and the trade popup asks the player. If they agree and no in-app jade
                    // is needed, the purchase goes ahead; otherwise a second popup offers the
                    // in-app jade first.
                    if (!string.IsNullOrEmpty(storeItemId))
                    {
                        StoreItem storeItem = Store.GetStoreItemById(storeItemId);
                        inGameElementsToPurchase.Insert(0, new Tuple<string, string, bool>(storeItem.Id, "jade", false));

                        Debug.Log("Purchasing Item Id: " + gameElement.Id + " using " + currency);

                        GameEvents.LogEvent("Insufficient-CoinsPopup-Shown", new Dictionary<string, string>()
                        {
                                { "Type", gameElement.Id },
                                { "Cost", string.Format("{0}Jade", storeItem._DefaultPrice.ToString()) }
                        });
                    
                        string message = string.Format(Messeges.TRADE_JADE_FOR_COINS, storeItem.Quantity);

                        NotEnoughPopupShown = true;

                        HideLoading();

                        m_CoinsTradePopup.Show(Messeges.NOT_ENOUGH_COINS, message, storeItem._DefaultPrice, delegate(bool status)
                        {
                            if (status)
                            {
                                if (null == inAppItem)
                                {
                                    NotEnoughPopupShown = false;
                                    ShowCharacterBehindPopup();

                                    PurchaseItem(inAppItem, inGameElementsToPurchase, isOffer, callback);
                                }
                                else
                                {
                                    message = string.Format(Messeges.BUY_JADE_FOR, inAppItem.Quantity, inAppItem.CurrentPriceStr);

                                    GameEvents.LogEvent("Insufficient-JadePopup-Shown", new Dictionary<string, string>()
                                    {
                                            { "Type", gameElement.Id },
                                            { "Cost", string.Format("{0}Jade", inAppItem.Quantity.ToString()) }
                                    });

                                    if (!Etcetera.CheckIfAccountPresent())
                                    {
                                        ShowCharacterBehindPopup();
                                        HideLoading();
                                        Etcetera.ShowAlert(Messeges.NOT_SIGNED_IN, Messeges.PLEASE_LOGIN_TO_GOOGLE_ACCOUNT_TO_PURCHASE, Messeges.OK);
                                    }
                                    else
                                    {
                                        NotEnoughPopupShown = true;

                                        ShowConversionPopup(Messeges.NOT_ENOUGH_JADE, "Coin", message, delegate(bool nativePopupStatus) {

                                            ShowCharacterBehindPopup();
                                            NotEnoughPopupShown = false;
                                        
                                            if (nativePopupStatus)
                                            {
                                                GameEvents.LogEvent("Insufficient-JadePopup-Ok-Tapped", new Dictionary<string, string>()
                                                {
                                                        { "Type", gameElement.Id },
                                                        { "Cost", string.Format("{0}Jade", inAppItem.Quantity.ToString()) }
                                                });
                                            
                                                PurchaseItem(inAppItem, inGameElementsToPurchase, isOffer, callback);
                                            }
                                            else
                                            {
                                                GameEvents.LogEvent("Insufficient-JadePopup-Cancel-Tapped", new Dictionary<string, string>()
                                                {
                                                        { "Type", gameElement.Id },
                                                        { "Cost", string.Format("{0}Jade", inAppItem.Quantity.ToString()) }
                                                });

                                                HideLoading();
                                            }
                                        });
                                    }
                                }
                            }
                            else
                            {
                                ShowCharacterBehindPopup();
                                HideLoading();
                            }
                        });

                        // Runs right after the popup opens, so the characters sit behind it.
                        HideCharacterBehindPopup();
                    }
                    else
                    {
                        // No jade trade is needed, so the purchase goes straight ahead; a null
                        // in-app item means no real-money step.
                        PurchaseItem(inAppItem, inGameElementsToPurchase, isOffer, callback);
                    }
                }
                else if (equivalentCurrency.Type == "jade")
                {
                    // Same pattern for jade: if an in-app pack is needed, the player is asked
                    // first; otherwise the purchase goes ahead directly.
                    int jadesNeeded = System.Convert.ToInt32(equivalentCurrency.Value) - PlayerProfile.Jades;
                    
                    StoreItem inAppItem = CurrencyConvertor.GetJadeConversionUsingInAppItem(jadesNeeded);

                    if (null != inAppItem)
                    {
                        HideCharacterBehindPopup();

                        GameEvents.LogEvent("Insufficient-JadePopup-Shown", new Dictionary<string, string>()
                        {
                                { "Type", gameElement.Id },
                                { "Cost", string.Format("{0}Jade", inAppItem.Quantity.ToString()) }
                        });


                        HideLoading();

                        if (!Etcetera.CheckIfAccountPresent())
                        {
                            ShowCharacterBehindPopup();
                            HideLoading();
                            Etcetera.ShowAlert(Messeges.NOT_SIGNED_IN, Messeges.PLEASE_LOGIN_TO_GOOGLE_ACCOUNT_TO_PURCHASE, Messeges.OK);
                        }
                        else
                        {
                            string message = string.Format(Messeges.BUY_JADE_FOR, inAppItem.Quantity, inAppItem.CurrentPriceStr);

                            NotEnoughPopupShown = true;
                            ShowConversionPopup(Messeges.NOT_ENOUGH_JADE, "Jade", message, delegate(bool status) {
                                ShowCharacterBehindPopup();
                                NotEnoughPopupShown = false;
                                if (status)
                                {
                                    GameEvents.LogEvent("Insufficient-JadePopup-Ok-Tapped", new Dictionary<string, string>()
                                    {
                                            { "Type", gameElement.Id },
                                            { "Cost", string.Format("{0}Jade", inAppItem.Quantity.ToString()) }
                                    });

                                    PurchaseItem(inAppItem, inGameElementsToPurchase, isOffer, callback);
                                }
                                else
                                {
                                    GameEvents.LogEvent("Insufficient-JadePopup-Cancel-Tapped", new Dictionary<string, string>()
                                    {
                                            { "Type", gameElement.Id },
                                            { "Cost", string.Format("{0}Jade", inAppItem.Quantity.ToString()) }
                                    });

                                    HideLoading();
                                }
                            });
                        }
                    }
                    else
                    {
                        PurchaseItem(inAppItem, inGameElementsToPurchase, isOffer, callback);
                    }
                }
                else if (equivalentCurrency.Type == "usd")
                {
                    // Real-money elements are bought as their store item with no in-game elements.
                    StoreItem inAppItem = Store.GetStoreItemById(gameElementId);
                    PurchaseItem(inAppItem, null, isOffer, callback);
                }
            }
            else
            {
                // The callback reports "Unknown Id" when the element has no price in the requested
                // currency, or when no currency was given.
                callback(false, null, "Unknown Id");
            }
        }
        else
        {
            callback(false, null, "Unknown Id");
        }
    }

    private void PurchaseItem(StoreItem inAppItem, List<Tuple<string, string, bool>> inGameElements, bool inAppIsOffer, Action<bool, string[], string> callback)
    {
        if (null != inAppItem)
        {
            // An in-app item is bought through the store first; the receipt then goes to the
            // server together with the in-game elements. Cancel, failure or an empty receipt stops
            // before the server call, shows the failure popup and does not call the callback.
            ShowLoading(Messeges.CONNECTING_MESSAGE);

            GameManager.Instance.m_IsDoingInAppPurchase = true;

            PurchaseManager.Instance.PurchaseProduct(inAppItem.ProductId, inAppItem.Id, delegate(PurchaseStatus purchaseStatus, string receipt) {
                Util.Log("[StoreScene] PurchaseItem: " + purchaseStatus.ToString());
                GameManager.Instance.m_IsDoingInAppPurchase = false;
                if (purchaseStatus == PurchaseStatus.Cancelled || purchaseStatus == PurchaseStatus.Failure || string.IsNullOrEmpty(receipt))
                {
                    HideLoading();

                    ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);

                    return;
                }

                MakePurchaseFromServer(inAppItem.Id, inAppItem.ProductId, "usd", (float)inAppItem._DefaultPrice, receipt, inAppIsOffer, inGameElements, callback);
            });
        }
        else
        {
            // In this branch inAppItem is null, so the id, product id and cost come out as null,
            // null and 0, and the server call carries only the in-game elements, with a fixed
            // receipt string.
            string itemId = (null == inAppItem) ? null : inAppItem.Id;
            string productId = (null == inAppItem) ? null : inAppItem.ProductId;

            string currency = "usd";
            float cost = (null == inAppItem) ? 0.0f : (float)inAppItem._DefaultPrice;

            string receipt = "SKIP_INAPP_VERIFICATION_PUHLEESE!!!";

            MakePurchaseFromServer(itemId, productId, currency, cost, receipt, inAppIsOffer, inGameElements, callback);
        }
    }

    private void MakePurchaseFromServer(string inAppGameElementId, string inAppProductId, string inAppCurrency, float inAppCost, string inAppReceipt, bool inAppIsOffer, List<Tuple<string, string, bool>> inGameElements, Action<bool, string[], string> callback)
    {
        ShowLoading();
        // The server answers through one of three callbacks: success with card ids, error with a
        // message, or partial purchase. Each one closes the overlay, calls the callback and then
        // CleanUpPurchaseItems, in that order.
        NinjumpAPI.Purchase(inAppGameElementId, inAppProductId, inAppCurrency, inAppCost, inAppReceipt, inAppIsOffer, inGameElements, (string[] ids, string[] cardIds) =>
        {
            HideLoading();
            if (null != callback)
            {
                callback(true, cardIds, "Success");
            }

            CleanUpPurchaseItems();

            if (!string.IsNullOrEmpty(inAppGameElementId))
            {
                // Success is logged only when the purchase included an in-app element that
                // GameElementManager knows.
                GameElement g = GameElementManager.GetGameElementById(inAppGameElementId);
                if (null != g)
                {
                    GameEvents.LogEvent("PurchasesMadeSuccess", new Dictionary<string, string>()
                {
                    { "GE", g.Id },
                    { "Type", g.Type },
                    { "VIA", SceneManager.CurrentScene }
                });
                }
            }

        }, (string errorMessage) =>
        {
            HideLoading();

            if (null != callback)
            {
                callback(false, null, errorMessage);
            }

            CleanUpPurchaseItems();
        }, (string[] ids) =>
        {
            HideLoading();

            if (null != callback)
            {
                callback(false, null, "Partial Purchase");
            }

            CleanUpPurchaseItems();
        });
    }

    private void CleanUpPurchaseItems()
    {
        // Resets the pending purchase context; the callback runs before this, so it can still read
        // these fields.
        CharacterToPurchase = null;
        CharacterColorToPurchase = null;
        CardPackId = string.Empty;
        m_CoinItemPrefab = null;
    }

    #endregion

    #region Util

    private void ShowNoConnectionPopup()
    {
        // Shown by every tab handler when the session is invalid; the popup's callback does
        // nothing.
        m_Popup.Show(Messeges.GENERIC_NETWORK_ERROR_HEADER, "DisconnectedIcon", Messeges.SESSION_INVALID, Messeges.OK, string.Empty, this.SessionInValidPopupCallback);
    }

    private void SessionInValidPopupCallback(bool status)
    {
    }
    #endregion

    private void ShowNativePopup(string icon, string title, string message, string positiveButtonText, string negativeButtonText, Action<bool> callback)
    {
        // All native popups go through GameManager's single instance.
        GameManager.Instance.ShowNativePopup(icon, title, message, positiveButtonText, negativeButtonText, callback);
    }

    private void PlaySound(AudioClip clip)
    {
        // Only plays when sound effects are enabled, and replaces whatever clip the source held.
        if (Settings.IsSoundFxOn)
        {
            m_AudioSource.clip = clip;
            m_AudioSource.Play();
        }
    }
}

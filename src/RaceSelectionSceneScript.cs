/*
 * Drives the race-selection menu: it wires UI buttons and carousel events at start, sends taps to
 * quick, friends or practice races, and runs character and colour purchases. A buy tap records the
 * pending character or colour in fields. The request then passes through the PurchaseItem
 * overloads (element id, game element, store item) down to MakePurchaseFromServer, whose result
 * callback runs before those fields are cleared. The loading overlay is shown and hidden along
 * this chain. Device back presses close whichever popup is open before leaving the scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class RaceSelectionSceneScript : MonoBehaviour {
       public GameObject m_BackButton;
       public AlertPopupScript m_Popup;
       public CoinsTradePopupScript m_CoinsTradePopup;
       public CoinsHudScript m_CoinsHud;
       public PlayerInfoWidget m_PlayerInfoWidget;
       public UITexture m_BackgroundTexture;
       public GameObject PurchaseLoading;
       public UILabel PurchaseLoadingLabel;
       public AudioSource m_AudioSource;
       public GameObject m_QuickRaceButton;
       public UILabel m_QuickRaceFee;
       public GameObject m_PracticeButton;
       public GameObject m_FBRaceButton;
       public UILabel m_FBRaceFee;
       public UISprite m_QuickRaceBG;
       public GameObject m_OnlineFriendsSection;
       public UILabel m_OnlineFriendsCount;
       public GameObject m_MapCloseButton;
       public GameObject m_MapSelection;
       public GameObject m_MapSelectionContent;
       public GameObject m_Map1;
       public GameObject m_Map2;
       public GameObject m_Map3;
       public GameObject m_Map4;
       public GameObject m_Map5;
       public GameObject m_Map6;
       public GameObject m_Map7;
       public GameObject m_Map8;
       public CharacterSelectCarouselControl m_CharacterSelectionControl;
       /// <summary>
       /// Pending purchase targets, set by OnCharacterBuyTap and read by the purchase result
       /// callbacks; CleanUpPurchaseItems resets both to null after each server reply.
       /// </summary>
       private Character CharacterToPurchase;
       private CharacterColor CharacterColorToPurchase;
       public AudioClip m_CharacterPurchaseSound;
       public List<CharacterAppearParticle> m_CharacterAppearParticles;
       public GameObject m_CharacterAppearDefault;
       public GameObject m_PlayerHudParticle;
       /// <summary>
       /// Tracks the practice map popup so the device back key closes it instead of leaving the
       /// scene.
       /// </summary>
       bool MapsPopupShown;
       /// <summary>
       /// Set when the no-connection popup opens; only BackButtonPressed clears it, when it closes
       /// that popup itself.
       /// </summary>
       bool NoConnectionPopupShown;
       public AudioClip m_PlayerSpawnSound;
       void Start () {
          GameManager.SetBackButtonPressedCallback (BackButtonPressed);
          PlayerProfile.StartSessionConflictCheck = true;
          GameManager.Instance.m_GameState = GameState.Menu;
          AddEventListeners ();
          RefreshHud ();
          AdjustButtons ();
          m_CharacterSelectionControl.OnCharacterBuyTap += OnCharacterBuyTap;
          m_CharacterSelectionControl.OnCharacterSelectTap += OnCharacterSelectTap;
          m_CharacterSelectionControl.OnCharacterScrollEnd += OnCharacterScrollEnd;
          m_CharacterSelectionControl.RefreshHud += RefreshHud;
          // Carousel cells are 30% of the background width, e.g. a width of 1280 gives cells 384
          // wide.
          m_CharacterSelectionControl.cellWidth = m_BackgroundTexture.width * 0.3f;
          m_CharacterSelectionControl.gameObject.SetActive(true);

          // Fills the friends badge once at start; later changes arrive through
          // OnFriendsStatusUpdated.
          ShowOnlineFriendsCount();
       }

    /// <summary>
    /// Detaches from the friends status event and the carousel events hooked in AddEventListeners
    /// and Start, so they no longer call into this destroyed object.
    /// </summary>
    void OnDestroy() {
        NinjumpAPI.OnFriendsStatusUpdated -= OnFriendsStatusUpdated;
        m_CharacterSelectionControl.OnCharacterBuyTap -= OnCharacterBuyTap;
        m_CharacterSelectionControl.OnCharacterSelectTap -= OnCharacterSelectTap;
        m_CharacterSelectionControl.OnCharacterScrollEnd -= OnCharacterScrollEnd;
    }
    void RefreshHud() {
        m_CoinsHud.Refresh ();
    }
    /// <summary>
    /// Handles the device back key in priority order: map popup, an active no-connection popup, the
    /// carousel's connect popup, and only then leaving the scene.
    /// </summary>
    void BackButtonPressed() {
        if(MapsPopupShown) {
            MapCloseButtonClicked(null);
        } else if(NoConnectionPopupShown && m_Popup.gameObject.activeInHierarchy) {
            NoConnectionPopupShown = false;
            m_Popup.ClosePopup();
        } else if(m_CharacterSelectionControl.FBConnectPopupShown) {
            m_CharacterSelectionControl.m_FBConnect.BackButtonPressed();
        } else {
            BackButtonClicked (null);
        }
    }
    /// <summary>
    /// All eight map buttons share MapButtonClicked, which reads the level number from each
    /// button's own label.
    /// </summary>
    void AddEventListeners () {
        UIEventListener.Get (m_BackButton).onClick += BackButtonClicked;
        UIEventListener.Get (m_QuickRaceButton).onClick += QuickRaceButtonOnTap;
        UIEventListener.Get (m_FBRaceButton).onClick += FriendsRaceButtonOnTap;
        UIEventListener.Get (m_PracticeButton).onClick += PracticeButtonOnTap;
        UIEventListener.Get (m_MapCloseButton).onClick += MapCloseButtonClicked;
        UIEventListener.Get (m_Map1).onClick += MapButtonClicked;
        UIEventListener.Get (m_Map2).onClick += MapButtonClicked;
        UIEventListener.Get (m_Map3).onClick += MapButtonClicked;
        UIEventListener.Get (m_Map4).onClick += MapButtonClicked;
        UIEventListener.Get (m_Map5).onClick += MapButtonClicked;
        UIEventListener.Get (m_Map6).onClick += MapButtonClicked;
        UIEventListener.Get (m_Map7).onClick += MapButtonClicked;
        UIEventListener.Get (m_Map8).onClick += MapButtonClicked;
        NinjumpAPI.OnFriendsStatusUpdated += OnFriendsStatusUpdated;
        m_CoinsHud.m_Target = gameObject;
    }
    /// <summary>
    /// Sizes the three race buttons to a quarter of the screen width relative to the quick-race
    /// background, and spreads practice and friends symmetrically. E.g. screen 1280 and background
    /// 200 give scale 1280/4/200 = 1.6 and x = 1280/3.7 ≈ 346, so practice sits at -346 and friends
    /// at +346; quick race keeps its x.
    /// </summary>
    void AdjustButtons() {
        int screenWidth = m_BackgroundTexture.width;
        int bgWidth     = m_QuickRaceBG.width;
        float scaleFactor = (float)screenWidth/4/bgWidth;
       
        // The z scale is taken from the practice button and copied onto all three buttons.
        Vector3 scaleVector = m_PracticeButton.transform.localScale;
        scaleVector.x = scaleVector.y = scaleFactor;
        m_PracticeButton.transform.localScale = m_QuickRaceButton.transform.localScale = m_FBRaceButton.transform.localScale = scaleVector;
        
        float practicePositionX = screenWidth/3.7f;
        
        Vector3 positionVector = m_PracticeButton.transform.localPosition;
        positionVector.x = practicePositionX * -1;
        m_PracticeButton.transform.localPosition = positionVector;
        
        positionVector = m_FBRaceButton.transform.localPosition;
        positionVector.x = practicePositionX;
        m_FBRaceButton.transform.localPosition = positionVector;
    }

    /// <summary>
    /// Buys the character itself when it is not owned yet, otherwise the colour chosen in the
    /// carousel; each path sets the pending field its result callback reads.
    /// </summary>
    void OnCharacterBuyTap(Character character, string selectedColor) {
        if(!NinjumpAPI.IsSessionValid) {
            ShowNoConnectionPopup();
            return;
        }

        // Set on both paths because PurchaseColorSuccessfull also needs the owning character.
        CharacterToPurchase = character;
        if(!character.IsPurchased) {
            GameEvents.ViaScreen = "RaceScreen";
            PurchaseItem(character.Id, character.CurrencyTypeStr.ToLower(), false, PurchaseCharacterSuccessfull);
        } else {
            CharacterColor color = character.GetCharacterColorByValue(selectedColor);
            CharacterColorToPurchase = color;
            PurchaseItem(color.Id, color.CurrencyTypeStr.ToLower(), false, PurchaseColorSuccessfull);
        }
    }

    /// <summary>
    /// Skips the server round trip when the tapped character and colour are already the equipped
    /// ones.
    /// </summary>
    void OnCharacterSelectTap(Character character, string selectedColor) {
        if(!NinjumpAPI.IsSessionValid) {
            ShowNoConnectionPopup();
            return;
        }

        if(character.Name == PlayerProfile.CurrentCharacter.Name && selectedColor == PlayerProfile.CurrentCharacterColor) {
            return;
        }
        SetCurrentCharacterAndColor(character, selectedColor);
    }

    /// <summary>
    /// Plays the spawn sound and the character's appear effect when the carousel stops on a
    /// character.
    /// </summary>
    void OnCharacterScrollEnd(Character character) {
        PlaySound(m_PlayerSpawnSound);
        ShowCharacterParticleAnimation(character.CharacterAtlas);
    }

    /// <summary>
    /// Resolves the colour value to its id, leaving the id empty when no colour is given or none
    /// matches, then asks the server to equip the pair. The overlay is hidden on success and
    /// failure alike; HUD refresh, particles, analytics, carousel repositioning and the local
    /// purchased-colour flag happen only on success.
    /// </summary>
    void SetCurrentCharacterAndColor(Character character, string colorCode) {
        string colorId = string.Empty;
        if(!string.IsNullOrEmpty(colorCode)) {
            CharacterColor color = character.GetCharacterColorByValue(colorCode);
            if(color != null) {
                colorId = color.Id;
            }
        }

        ShowLoading("Updating Costume...");
        NinjumpAPI.UpdateCharacter(character.Id, colorId, status => {
            if(status) {
                m_CoinsHud.Refresh();
                m_PlayerInfoWidget.Refresh();
                m_PlayerHudParticle.GetComponent<Renderer>().sortingOrder = 10;
                m_PlayerHudParticle.GetComponent<ParticleSystem>().Play();
                ShowCharacterParticleAnimation(character.CharacterAtlas);
                GameEvents.LogEvent("Store-AvatarEquipped", new Dictionary<string, string>() { { "Type", character.ShortName } });
                
                m_CharacterSelectionControl.SetPosition(true, true);
                LocalStorage.Instance.SetBool("purchased_color_" + colorId, character.IsPurchased);
            }
            HideLoading();
        });
    }

    /// <summary>
    /// Returns false and hands off to GameManager when a newer version is reported, so callers stop
    /// before navigating.
    /// </summary>
    bool CanProceedToGame() {
        if(NinjumpAPI.IsNewVersionAvailable) {
            GameManager.Instance.OnNewVersionAvailable();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Leaves any network room, destroys the NetManager object and drops a pending game invite,
    /// then pushes the store scene on the costumes tab with this scene recorded as the origin.
    /// </summary>
    private void CostumeButtonOnTap(GameObject go) {
        if(!CanProceedToGame()) {
            return;
        }

        if(!NinjumpAPI.IsSessionValid) {
            ShowNoConnectionPopup();
            return;
        }

        JuneNetworkingManager.LeaveRoom();
        GameEvents.LogEvent("RaceType-AvatarStore");
        GameObject NetManager = GameObject.Find("NetManager");
        if(NetManager != null) {
            GameObject.Destroy(NetManager);
        }
        if(June.SceneManager.SceneAttributes.ContainsKey("GameInvite")) {
            June.SceneManager.SceneAttributes.Remove("GameInvite");
        }
        June.SceneManager.VIA_SCENE = "RaceSelection";
        GameManager.StoreType = "Costumes";
        June.SceneManager.PushScene("Store");
    }

    /// <summary>
    /// Leaves the network room and drops any pending game invite before returning to the previous
    /// scene.
    /// </summary>
    void BackButtonClicked(GameObject go) {
        JuneNetworkingManager.LeaveRoom();
        if(June.SceneManager.SceneAttributes.ContainsKey("GameInvite")) {
            June.SceneManager.SceneAttributes.Remove("GameInvite");
        }
        June.SceneManager.PopScene();
    }
	
	/// <summary>
	/// Enters the lobby with race type "q" in multiplayer mode after the version and session
	/// checks.
	/// </summary>
	void QuickRaceButtonOnTap (GameObject go) {
        if(!CanProceedToGame()) {
            return;
        }

        if(!NinjumpAPI.IsSessionValid) {
            ShowNoConnectionPopup();
            return;
        }

        GameManager.Instance.m_RaceType = "q";
        GameManager.Instance.m_GameMode = GameMode.Multiplayer;

        // Reconnects to the best region first when the current region differs from it.
        if(JuneNetworking.IsRegionMismatch(JuneNetworkUtil.BestRegionCode)) {
            JuneNetworking.ConnectToPhotonRegion(JuneNetworkUtil.BestRegionCode);
        }
        // When a room is still joined, being joined or being left, the lobby push is told to wait
        // for the room exit, and Loading gets the same flag.
        bool waitForExit = false;
        if(PhotonNetwork.inRoom || PhotonNetwork.connectionStateDetailed == ClientState.Joining || PhotonNetwork.connectionStateDetailed == ClientState.Leaving) {
            waitForExit = true;
            Loading.m_WaitForRoomExit = true;
        }
        June.SceneManager.PushScene("Lobby", waitForExit);

	}

    /// <summary>
    /// Same flow as QuickRaceButtonOnTap, but with race type "f".
    /// </summary>
    void FriendsRaceButtonOnTap (GameObject go) {
        if(!CanProceedToGame()) {
            return;
        }
        
        if(!NinjumpAPI.IsSessionValid) {
            ShowNoConnectionPopup();
            return;
        }

        GameManager.Instance.m_RaceType = "f";
        GameManager.Instance.m_GameMode = GameMode.Multiplayer;
        
        if(JuneNetworking.IsRegionMismatch(JuneNetworkUtil.BestRegionCode)) {
            JuneNetworking.ConnectToPhotonRegion(JuneNetworkUtil.BestRegionCode);
        }
        bool waitForExit = false;
        if(PhotonNetwork.inRoom || PhotonNetwork.connectionStateDetailed == ClientState.Joining || PhotonNetwork.connectionStateDetailed == ClientState.Leaving) {
            waitForExit = true;
            Loading.m_WaitForRoomExit = true;
        }

        June.SceneManager.PushScene("Lobby", waitForExit);
    }

    /// <summary>
    /// Practice needs no session or version check: it only opens the map popup.
    /// </summary>
    void PracticeButtonOnTap (GameObject go) {
        GameEvents.LogEvent("RaceType-PracticeTap");
        m_MapSelection.SetActive(true);
        MapsPopupShown = true;
    }
    void MapCloseButtonClicked(GameObject go) {
        m_MapSelection.SetActive(false);
        MapsPopupShown = false;
    }
    /// <summary>
    /// The level comes from the button's child label, e.g. label "3" starts level 3; int.Parse
    /// throws if the label is not a number. The game state switches to gameplay before the level is
    /// changed.
    /// </summary>
    void MapButtonClicked(GameObject go) {
        string levelString = go.GetComponentInChildren<UILabel>().text;
        int levelNumber    = int.Parse(levelString);
        
        GameManager.Instance.m_RaceType = "p";
        GameManager.Instance.m_GameMode = GameMode.SinglePlayer;
        GameManager.Instance.ChangeGameState(GameState.GamePlay);
        GameManager.Instance.ChangeLevel(levelNumber);
    }
    
    /// <summary>
    /// Opens the add-currency flow only when the popup answer was yes and no new version blocks
    /// play.
    /// </summary>
    void GetMoreCoinsOnTap(bool response) {
        if(!CanProceedToGame()) {
            return;
        }

        if(response)
            m_CoinsHud.AddCurrencyButtonOnTap (null);
    }

    void ShowNoConnectionPopup() {
        m_Popup.Show(Messeges.GENERIC_NETWORK_ERROR_HEADER, "DisconnectedIcon", Messeges.SESSION_INVALID, Messeges.OK, string.Empty, SessionInValidPopupCallback);
        NoConnectionPopupShown = true;
    }

    void SessionInValidPopupCallback(bool status) {
    }
    
    /// <summary>
    /// Logs and refreshes coins only on success; a failure returns silently here.
    /// </summary>
    void PurchaseCoinsPackSuccessfull(bool status, string[] coinIds, string id) {
        if(!status) {
            return;
        }
        AppEvents.LogEvent("CoinPurchase", id);
        m_CoinsHud.Refresh();
    }

    /// <summary>
    /// Reads the pending character first; MakePurchaseFromServer clears it only after this callback
    /// returns. On success it plays the sound and equips the character with its default colour; on
    /// failure it shows the failed popup. The store badge flag is set for a new character whatever
    /// the outcome.
    /// </summary>
    void PurchaseCharacterSuccessfull(bool status, string[] cardIds, string message) {
        Character character = CharacterToPurchase;
        HideLoading();
        m_CoinsHud.Refresh();
        m_PlayerInfoWidget.Refresh();
        if(status) {
            if(Settings.IsSoundFxOn) {
                m_AudioSource.PlayOneShot(m_CharacterPurchaseSound);
            }

            SetCurrentCharacterAndColor(character, character.DefaultCharacterColorValue);
            m_CharacterSelectionControl.SetPosition(true, true);
            GameEvents.LogEvent("AvatarPurchaseSuccess", new Dictionary<string, string>() { { "Type", character.ShortName }, { "VIA", June.SceneManager.CurrentScene } });
        } else {
            ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
        }
        if(character != null && character.IsNew) {
            LocalStorage.Instance.SetBool("dont_show_store_badge", true);
        }
    }

    /// <summary>
    /// Relies on both pending fields still being set, which holds because cleanup runs after the
    /// callback; success equips the bought colour on the pending character.
    /// </summary>
    void PurchaseColorSuccessfull(bool status, string[] cardIds, string message) {
        Character character = CharacterToPurchase;
        HideLoading();
        m_CoinsHud.Refresh();
        m_PlayerInfoWidget.Refresh();
        if(status) {
            if(Settings.IsSoundFxOn) {
                m_AudioSource.PlayOneShot(m_CharacterPurchaseSound);
            }
            SetCurrentCharacterAndColor(CharacterToPurchase, CharacterColorToPurchase.ColorValue);
            m_CharacterSelectionControl.SetPosition(true, true);
        } else {
            ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
        }
    }

    /// <summary>
    /// Looks up the appear effect by atlas name, falling back to the default effect when none
    /// matches or it has no animation. Sorting order 10 is forced on the root and on every child
    /// renderer, then Play(true) starts the child systems as well.
    /// </summary>
    void ShowCharacterParticleAnimation(string characterAtlas) {
        GameObject animatedParticle = null;
        CharacterAppearParticle characterAppear = Util.FirstOrDefault<CharacterAppearParticle>(m_CharacterAppearParticles, c => c.Name == characterAtlas);
        if(characterAppear == null || null == characterAppear.ParticleAnimation) {
            animatedParticle = m_CharacterAppearDefault;
        }else {
            animatedParticle = characterAppear.ParticleAnimation;
        }

        animatedParticle.SetActive(true);
        animatedParticle.GetComponent<Renderer>().sortingOrder = 10;
        ParticleSystem[] childParticles = animatedParticle.GetComponentsInChildren<ParticleSystem>();
        
        foreach(ParticleSystem system in childParticles) {
            system.GetComponent<Renderer>().sortingOrder = 10;
        }
        
        animatedParticle.GetComponent<ParticleSystem>().Play(true);
    }

    /// <summary>
    /// Covers a shortfall against the race fee: e.g. fee 100 with 40 coins needs 60. If a jade pack
    /// converts that amount, the trade popup asks first; otherwise the coin pile is bought with
    /// jade directly.
    /// </summary>
    void BuyCoinsFirstPack() {
        int neededCoins = PlayerLevelManager.CurrentPlayerLevel.RaceFee - PlayerProfile.Coins;
        string itemId = CurrencyConvertor.GetCoinConversionUsingJade(neededCoins);
        if(!string.IsNullOrEmpty(itemId)) {
            StoreItem jadePack = Store.GetStoreItemById(itemId);
            string message = string.Format(Messeges.TRADE_JADE_FOR_COINS, jadePack.Quantity);
            m_CoinsTradePopup.Show(Messeges.NOT_ENOUGH_COINS, message, jadePack._DefaultPrice, delegate(bool status) {
                if(status) {
                    PurchaseItem(Store.PileOfCoins, "jade", false, PurchaseCoinsPackSuccessfull);
                }
            });
        } else {
            //default action
            PurchaseItem(Store.PileOfCoins, "jade", false, PurchaseCoinsPackSuccessfull);
        }
    }

    /// <summary>
    /// Looks up the game element by id and hands it to the game-element overload.
    /// </summary>
    void PurchaseItem(string itemId, string currency, bool isOffer, Action<bool, string[], string> callback) {
        Util.Log("PurchaseItem: Getting element by id: " + itemId);
        GameElement element = GameElementManager.GetGameElementById(itemId);
        PurchaseItem(element, currency, isOffer, callback);
    }
    /// <summary>
    /// Builds the list of in-game elements to buy, each as (id, currency, offer flag), then picks a
    /// path by the element's price currency. A coin or jade shortfall is covered by a conversion
    /// that may need a store payment, and usd goes to the store item with the same id. An empty
    /// currency, or one the element has no price in, fails the callback with "Unknown Id". A
    /// currency type other than coin, jade or usd reaches no callback.
    /// </summary>
    void PurchaseItem(GameElement gameElement, string currency, bool isOffer, Action<bool, string[], string> callback) {
        string inGameElementId = gameElement.Id;
        
        Util.Log("Purchasing Item Id: " + gameElement.Id + " using " + currency);
        if(!string.IsNullOrEmpty(currency)) {
            GameElementCurrency inAppCurrency = gameElement.Currency.GetCurrencyByCurrencyType(currency);
            
            if(inAppCurrency != null) {

                List<Tuple<string, string, bool>> inGameElementsToPurchase = new List<Tuple<string, string, bool>>() {
                    new Tuple<string, string, bool>(inGameElementId, currency, isOffer)
                };
                
                // Offers whose first listed price is not usd go on with the offer flag cleared.
                if("offer" == gameElement.Type && "usd" != gameElement.Currency[0].Type) {
                    isOffer = false;
                }

                // Buying a character that has colours also buys its default colour in the same
                // request.
                if(gameElement.Type == "character") {
                    Character character = CharacterManager.GetCharacterById(inGameElementId);
                    if(character.HasColors) {
                        inGameElementsToPurchase.Add(new Tuple<string, string, bool>(character.DefaultCharacterColor.Id, character.DefaultCharacterColor.CurrencyTypeStr.ToLower(), false));
                    }
                }


                if(inAppCurrency.Type == "coin") {
                    // Coin shortfall, e.g. price 500 with 320 coins owned gives 180; the
                    // conversion helpers pick an in-app item and a jade pack for that amount.
                    int neededCoins = Convert.ToInt32(inAppCurrency.Value) - PlayerProfile.Coins;
                    StoreItem coinPurchaseByInAppItem = CurrencyConvertor.GetCoinConversionUsingInAppItem(neededCoins);
                    string itemId = CurrencyConvertor.GetCoinConversionUsingJade(neededCoins);
                    if(!string.IsNullOrEmpty(itemId)) {
                        StoreItem jadePack = Store.GetStoreItemById(itemId);
                        // The jade-to-coins pack goes to the front of the list, ahead of the
                        // element it pays for.
                        inGameElementsToPurchase.Insert(0, new Tuple<string, string, bool>(jadePack.Id, "jade", false));
                        Util.Log("Purchasing Item Id: " + gameElement.Id + " using " + currency);
                        GameEvents.LogEvent("Insufficient-CoinsPopup-Shown", new Dictionary<string, string>() { { "Type", gameElement.Id }, { "Cost", string.Format("{0}Jade", jadePack._DefaultPrice.ToString()) } });

                        string message = string.Format(Messeges.TRADE_JADE_FOR_COINS, jadePack.Quantity);
                        m_CoinsTradePopup.Show(Messeges.NOT_ENOUGH_COINS, message, jadePack._DefaultPrice, delegate(bool status) {
                            if(status) {
                                // With no in-app item, the list goes to the server directly
                                // without a store payment.
                                if(coinPurchaseByInAppItem == null) {
                                    PurchaseItem(coinPurchaseByInAppItem, inGameElementsToPurchase, isOffer, callback);
                                } else {

                                    message = string.Format(Messeges.BUY_JADE_FOR, coinPurchaseByInAppItem.Quantity, coinPurchaseByInAppItem.CurrentPriceStr);
                                    GameEvents.LogEvent("Insufficient-JadePopup-Shown", new Dictionary<string, string>() { { "Type", gameElement.Id }, { "Cost", string.Format("{0}Jade", coinPurchaseByInAppItem.Quantity.ToString()) } });
                                    // Before offering a real-money jade purchase, a missing device
                                    // account stops the flow with an alert.
                                    if(!Etcetera.CheckIfAccountPresent()) {
                                        HideLoading();
                                        Etcetera.ShowAlert(Messeges.NOT_SIGNED_IN, Messeges.PLEASE_LOGIN_TO_GOOGLE_ACCOUNT_TO_PURCHASE, Messeges.OK);
                                        return;
                                    }

                                    ShowConversionPopup(Messeges.NOT_ENOUGH_JADE, "Coin", message, delegate(bool nativePopupStatus) {
                                        if(nativePopupStatus) {
                                            GameEvents.LogEvent("Insufficient-JadePopup-Ok-Tapped", new Dictionary<string, string>() { { "Type", gameElement.Id }, { "Cost", string.Format("{0}Jade", coinPurchaseByInAppItem.Quantity.ToString()) } });
                                            PurchaseItem(coinPurchaseByInAppItem, inGameElementsToPurchase, isOffer, callback);
                                        } else {
                                            GameEvents.LogEvent("Insufficient-JadePopup-Cancel-Tapped", new Dictionary<string, string>() { { "Type", gameElement.Id }, { "Cost", string.Format("{0}Jade", coinPurchaseByInAppItem.Quantity.ToString()) } });
                                            HideLoading();
                                        }
                                    });
                                }
                            
                            
                            }else {
                                // Declining the trade only hides the overlay; the caller's
                                // callback is not invoked.
                                HideLoading();
                            }
                        });
                    } else {
                        PurchaseItem(coinPurchaseByInAppItem, inGameElementsToPurchase, isOffer, callback);
                    }

                } else if(inAppCurrency.Type == "jade") {
                    // Same shortfall logic for jade, e.g. price 50 with 20 owned needs 30; when an
                    // in-app item covers it the player confirms first, otherwise the request goes
                    // on with no store item.
                    int neededJades = Convert.ToInt32(inAppCurrency.Value) - PlayerProfile.Jades;
                    StoreItem jadePurchaseByInAppItem = CurrencyConvertor.GetJadeConversionUsingInAppItem(neededJades);
                    if(jadePurchaseByInAppItem != null) {
                        GameEvents.LogEvent("Insufficient-JadePopup-Shown", new Dictionary<string, string>() { { "Type", gameElement.Id }, { "Cost", string.Format("{0}Jade", jadePurchaseByInAppItem.Quantity.ToString()) } });
                        ShowConversionPopup(Messeges.NOT_ENOUGH_JADE, "Jade", string.Format(Messeges.BUY_JADE_FOR, jadePurchaseByInAppItem.Quantity, jadePurchaseByInAppItem.CurrentPriceStr), delegate(bool status) {
                            if(status) {
                                GameEvents.LogEvent("Insufficient-JadePopup-Ok-Tapped", new Dictionary<string, string>() { { "Type", gameElement.Id }, { "Cost", string.Format("{0}Jade", jadePurchaseByInAppItem.Quantity.ToString()) } });
                                PurchaseItem(jadePurchaseByInAppItem, inGameElementsToPurchase, isOffer, callback);
                            } else {
                                GameEvents.LogEvent("Insufficient-JadePopup-Cancel-Tapped", new Dictionary<string, string>() { { "Type", gameElement.Id }, { "Cost", string.Format("{0}Jade", jadePurchaseByInAppItem.Quantity.ToString()) } });
                                HideLoading();
                            }
                        });
                    } else {
                        PurchaseItem(jadePurchaseByInAppItem, inGameElementsToPurchase, isOffer, callback);
                    }
                    
                } else if(inAppCurrency.Type == "usd") {
                    // A usd-priced element is bought as the store item with the same id, with no
                    // in-game elements attached.
                    StoreItem inAppItem = Store.GetStoreItemById(inGameElementId);
                    PurchaseItem(inAppItem, null, isOffer, callback);
                }

            } else {
                callback(false, null, "Unknown Id");
            }
        } else {
            callback(false, null, "Unknown Id");
        }
    }

    /// <summary>
    /// With a store item, runs the platform purchase and forwards its receipt and usd price to the
    /// server. A cancelled or failed purchase, or an empty receipt, ends with the failed popup and
    /// no callback. Without a store item, the server gets null ids, zero cost and a fixed receipt
    /// string.
    /// </summary>
    void PurchaseItem(StoreItem inAppItem, List<Tuple<string, string, bool>> inGameElements, bool inAppIsOffer, System.Action<bool, string[], string> callback) {
        if(inAppItem != null) {
            ShowLoading(Messeges.CONNECTING_MESSAGE);
            // True only while the store purchase is pending; cleared as soon as its result
            // arrives.
            GameManager.Instance.m_IsDoingInAppPurchase = true;
            PurchaseManager.Instance.PurchaseProduct(inAppItem.ProductId, (PurchaseStatus purchaseStatus, string receipt) => {
                Util.Log("[RaceSelectionScene] PurchaseItem: " + purchaseStatus);
                GameManager.Instance.m_IsDoingInAppPurchase = false;
                if(purchaseStatus == PurchaseStatus.Cancelled || purchaseStatus == PurchaseStatus.Failure || string.IsNullOrEmpty(receipt)) {
                    HideLoading();
                    ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, Messeges.OK, string.Empty, null);
                    return;
                }
                MakePurchaseFromServer(inAppItem.Id, inAppItem.ProductId, "usd", (float)inAppItem._DefaultPrice, receipt, inAppIsOffer, inGameElements, callback);
            });
        }
        else {
            string id = inAppItem == null ? null : inAppItem.Id;
            string productId = inAppItem == null ? null : inAppItem.ProductId ;
            string currency = "usd";
            float cost = inAppItem == null ? 0f : (float)inAppItem._DefaultPrice;
            string receipt = "SKIP_INAPP_VERIFICATION_PUHLEESE!!!";

            MakePurchaseFromServer(id, productId, currency, cost, receipt, inAppIsOffer, inGameElements, callback);
        }
    }

    /// <summary>
    /// Sends the purchase and maps the three server outcomes to the caller's callback: success
    /// passes the card ids with "Success", an error passes its message, and a partial purchase
    /// reports "Partial Purchase". Each outcome hides the overlay and clears the pending character
    /// and colour only after the callback, so callbacks can still read them.
    /// </summary>
    void MakePurchaseFromServer(string inAppGameElementId, string inAppProductId, string inAppCurrency, float inAppCost, string inAppReceipt, bool inAppIsOffer, List<Tuple<string, string, bool>> inGameElements, System.Action<bool, string[], string> callback) {
        ShowLoading();
        NinjumpAPI.Purchase(inAppGameElementId, inAppProductId, inAppCurrency, inAppCost, inAppReceipt, inAppIsOffer, inGameElements, delegate(string[] ids, string[] cardIds) {
            HideLoading();
            if(callback != null) {
                callback(true, cardIds, "Success");
            }
            CleanUpPurchaseItems();
        },
        delegate(string errorMessage) {
            HideLoading();
            if(callback != null) {
                callback(false, null, errorMessage);
            }
            CleanUpPurchaseItems();
        }, delegate(string[] ids) {
            HideLoading();
            if(callback != null) {
                callback(false, null, "Partial Purchase");
            }
            CleanUpPurchaseItems();
        });
    }

    void CleanUpPurchaseItems() {
        CharacterToPurchase = null;
        CharacterColorToPurchase = null;
    }

    /// <summary>
    /// Falls back to the verifying-purchase message when none is given; the text is localized
    /// before display.
    /// </summary>
    void ShowLoading(string message = null) {
        if(string.IsNullOrEmpty(message)) {
            message = Messeges.VERIFYING_PURCHASE_MESSAGE;
        }

        PurchaseLoadingLabel.text = ScriptLocalization.Get(message);
        PurchaseLoading.SetActive(true);
    }

    void HideLoading() {
        PurchaseLoading.SetActive(false);
    }

    /// <summary>
    /// Yes/No native popup with an icon, used to confirm coin and jade conversions.
    /// </summary>
    void ShowConversionPopup(string title, string icon, string message, System.Action<bool> action) {
        ShowNativePopup(icon, title, message, Messeges.YES, Messeges.NO, action);
    }

    void ShowNativePopup(string icon, string title, string message, string positiveButtonText, string negativeButtonText, System.Action<bool> callback) {
        GameManager.Instance.ShowNativePopup(icon, title, message, positiveButtonText, negativeButtonText, callback);
    }

    void OnFriendsStatusUpdated(string userName) {
        ShowOnlineFriendsCount();
    }

    /// <summary>
    /// Updates only when the session is valid and a friends list exists; the section is hidden when
    /// no friends are online.
    /// </summary>
    void ShowOnlineFriendsCount() {
        if(NinjumpAPI.IsSessionValid && NinjumpAPI.Friends != null) {
            int onlineFriendsCount = NinjumpAPI.Friends.OnlineCount;
            m_OnlineFriendsCount.text = string.Format(ScriptLocalization.Get("{0}"), onlineFriendsCount);
            m_OnlineFriendsSection.SetActive(onlineFriendsCount > 0);
        }
    }

    /// <summary>
    /// Plays only when sound effects are on and an audio source is assigned.
    /// </summary>
    void PlaySound(AudioClip clip) {
        if(Settings.IsSoundFxOn && null != m_AudioSource) {
            m_AudioSource.PlayOneShot(clip);
        }
    }
}

/*
 * Runs a 20-day daily rewards popup. It builds a 4x5 grid of reward items from a DailyReward
 * calendar, shows a countdown to the next claim, and sends the claim through NinjumpAPI. After a
 * claim it shows either a box panel with up to three grouped rewards or a done message. On day 20
 * it can open a character panel built from the D20 details, where a character is claimed for free
 * on its unlock day or bought with coins, jade or an in-app product through a chain of popups that
 * ends in a server purchase. The static Rewards field is state shared by Start, Update, the claim
 * callbacks and the character panel, and m_DailyRewardsItems holds the grid in day order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DailyRewardsScript : MonoBehaviour
{
	#region inspector assigned fields
	/// <summary>
	/// Parent transform for the grid items that PopulateCalendar instantiates.
	/// </summary>
	public GameObject m_List;
	public GameObject m_Details;
	public UILabel m_Value;
	public GameObject m_Button;
	/// <summary>
	/// CollectButtonOnTap compares this label's text with Messeges.View and Messeges.Done to decide
	/// what a tap on m_Button does.
	/// </summary>
	public UILabel m_ButtonText;
	public GameObject m_SubTitle;
	public GameObject m_DailyRewardItemPrefab;
	public GameObject m_Loader;
	public UILabel m_Title;
	public UISprite m_LargeIcon;
	public GameObject m_Content;
	public GameObject m_RewardsMessage;
	/// <summary>
	/// Shown while a claim request is pending, in place of m_Button.
	/// </summary>
	public GameObject m_CollectLoader;
	public UILabel m_DRTimerLabel;
	public GameObject m_CharacterPanel;
	public GameObject m_CharacterCloseButton;
	public UIScrollView m_CharactersScrollView;
	public UIGrid m_CharactersGrid;
	public GameObject m_DRCharacterPrefab;
	/// <summary>
	/// Shown while the D20 character details are being fetched.
	/// </summary>
	public GameObject m_CharacterLoader;
	/// <summary>
	/// Shown whenever ToggleAllButtons hides the character buttons, and hidden when they come back.
	/// </summary>
	public GameObject m_PurchaseLoader;
    #endregion

	#region private members
	/// <summary>
	/// Set only after a non-empty character list has been built. While it stays false, each
	/// Day20OnTap requests the D20 details again.
	/// </summary>
	private bool m_CharactersLoaded;
	/// <summary>
	/// Skeleton previews whose renderer sortingOrder the overlap helpers switch between 5 and 0.
	/// </summary>
	private List<SkeletonAnimation> m_CharacterSkeletons;
	/// <summary>
	/// Character cards that ToggleCharacterButtons walks to show or hide their buttons.
	/// </summary>
	private List<GameObject> m_CharactersList;
	/// <summary>
	/// Grid items in day order, so day n is at index n-1. It is initialised here so
	/// RePopulateCalendar can loop over it even before any calendar has arrived.
	/// </summary>
	private List<GameObject> m_DailyRewardsItems = new List<GameObject> ();
	#endregion

	#region properties
	/// <summary>
	/// Static, so it outlives this component. Start prefers it over NinjumpAPI.DailyRewards, and
	/// the character purchase callbacks overwrite it with a fresh calendar.
	/// </summary>
	public static DailyReward Rewards;
    #endregion

	#region box reward
	public GameObject m_BoxPanel;
    public GameObject m_BoxButton;
    public UISprite m_Reward1Sprite;
    public UISprite m_Reward2Sprite;
    public UISprite m_Reward3Sprite;
    public UILabel m_Reward1Label;
    public UILabel m_Reward2Label;
    public UILabel m_Reward3Label;
	#endregion

	public AlertPopupScript m_Popup;
	public CoinsTradePopupScript m_CoinsTradePopup;
	public GameObject PurchaseLoading;
    public UILabel PurchaseLoadingLabel;
	/// <summary>
	/// Static main menu reference. Every use is null-checked except inside the claim callback,
	/// which returns early unless the MainMenu scene is loaded.
	/// </summary>
	public static MainMenu m_Target;

	#region private members
	/// <summary>
	/// Set after a successful claim. From then on CollectButtonOnTap skips its claim branches and
	/// only closes the popup. Only Start resets it.
	/// </summary>
	private bool m_RewardsClaimed;
	/// <summary>
	/// One flag for the whole character panel. Once any unclaimed card unlocks today,
	/// CharacterPurchaseOnTap sends every tapped card down the free-claim path.
	/// </summary>
	private bool m_IsCharacterForFree;
	/// <summary>
	/// BackButtonPressed reads these two flags to decide which screen the back action closes first.
	/// </summary>
	private bool m_IsCharacterScreenShown;
    private bool m_IsBoxRewardShown;
	#endregion

	/// <summary>
	/// Takes the calendar from the cached static Rewards first, then from NinjumpAPI.DailyRewards.
	/// Only when both are null does it fetch again, and in that case the grid is built later, when
	/// the callback runs.
	/// </summary>
	void Start () {
		if (null != Rewards) {
			PopulateCalendar (Rewards);
		} else if (null != NinjumpAPI.DailyRewards) {
			PopulateCalendar (NinjumpAPI.DailyRewards);
		} else {
			// fetch again
            NinjumpAPI.GetDailyRewardsCalendar(this.VerifyCallback<DailyReward>(PopulateCalendar));
		}
		UIEventListener.Get (m_Button).onClick += CollectButtonOnTap;
		UIEventListener.Get (m_CharacterCloseButton).onClick += CharacterCloseButtonOnTap;
        UIEventListener.Get (m_BoxButton).onClick += BoxButtonOnTap;

		// The character lists are created only here. PopulateCharactersList and the overlap
		// helpers must therefore run after Start.
		m_RewardsClaimed = false;
		m_IsCharacterForFree = false;
		m_CharacterSkeletons = new List<SkeletonAnimation> ();
		m_CharactersList = new List<GameObject> ();
		// meant for diaplaying the d20 pop on login
		if (null != m_Target){
			// Registers this component with the main menu so the menu can reach the popup.
			m_Target.m_DailyRewardsScript = gameObject.GetComponent<DailyRewardsScript>();
		}
	}

	/// <summary>
	/// Refreshes the countdown each frame only while today's claim is not yet available. Otherwise,
	/// including when Rewards is null, it shows a fixed zero time.
	/// </summary>
	void Update () {
		if (null != Rewards && !Rewards.CanClaimToday) {
			UpdateDRTime (Rewards);
		} else {
			m_DRTimerLabel.text = "Next in 00:00:00";
		}
	}

	/// <summary>
	/// Calls made while the popup is inactive, such as the one after ClosePopup deactivates it,
	/// leave the label unchanged.
	/// </summary>
	public void UpdateDRTime (DailyReward dailyReward) {
		if (gameObject.activeInHierarchy) {
			// Each field is padded to two digits. For example, a TimeLeftToClaim of 5h 7m 9s gives
			// "Next in 05:07:09".
			m_DRTimerLabel.text = string.Format("Next in {0:00}:{1:00}:{2:00}",
				dailyReward.TimeLeftToClaim.Hours,
				dailyReward.TimeLeftToClaim.Minutes,
				dailyReward.TimeLeftToClaim.Seconds);
		}
	}

    /// <summary>
    /// Closing goes through ClosePopup, which also refreshes the grid.
    /// </summary>
    private void BoxButtonOnTap(GameObject go){
        ClosePopup();
    }

    /// <summary>
    /// The character screen is closed first, then the box panel. Otherwise the footer button's
    /// current action runs as if it had been tapped.
    /// </summary>
    public void BackButtonPressed()
    {
        if (m_IsCharacterScreenShown)
        {
            CharacterCloseButtonOnTap(null);
        }
        else if(m_IsBoxRewardShown){
            BoxButtonOnTap(null);
        }
        else
        {
            CollectButtonOnTap(null);
        }
    }

	/// <summary>
	/// If a claim is possible and none has been made yet, the button's label chooses the action:
	/// View opens the day 20 character panel, Done refreshes the coin HUD and closes, and any other
	/// text claims today's reward. In every other case the tap only closes the popup.
	/// </summary>
	private void CollectButtonOnTap (GameObject go) {
		if (null != Rewards && Rewards.CanClaimToday && !m_RewardsClaimed) {
			if (m_ButtonText.text == Messeges.View) {
				Day20OnTap(null);
			} else if (m_ButtonText.text == Messeges.Done) {
				if (null != m_Target) {
					m_Target.RefreshCoinsHud ();
				}
				ClosePopup ();
                GameEvents.LogEvent("DailyReward-DoneTap");
			} else {
                // CLAIM BUTTON
				m_CollectLoader.SetActive (true);
				m_Button.SetActive (false);
                GameEvents.LogEvent("DailyReward-CollectTap");
                GameEvents.ViaScreen = "DailyReward";
                NinjumpAPI.ClaimDailyRewards(delegate(DailyRewardClaimed items, string message)
                {
                    // The reply can arrive after the scene has changed. Returning here keeps the
                    // callback from touching scene objects that no longer exist.
                    if (Application.loadedLevelName != "MainMenu")
                    {
                        return;
                    }
                    // The callback reads NinjumpAPI.DailyRewards as the calendar after the claim
                    // and pushes it to the daily missions screen and to the static Rewards.
                    m_Target.m_DailyMissionsScript.PopulateDailyRewards(NinjumpAPI.DailyRewards);
                    Rewards = NinjumpAPI.DailyRewards;
					m_CollectLoader.SetActive(false);
					m_Button.SetActive(true);
					// An empty message means the claim succeeded. Any text is shown as an error.
					if (string.IsNullOrEmpty (message)) {
                        // LastClaimedDay counts claimed days from 1. For example, a value of 3
                        // marks index 2 (day 3) as equipped and selects index 3 (day 4). A value
                        // of 0 is clamped so index 0 is used.
                        int day = Rewards.LastClaimedDay;
                        int dayToReset = day - 1;
                        if (dayToReset < 0)
                            dayToReset = 0;
                        m_DailyRewardsItems[dayToReset].GetComponent<DailyRewardItemPrefab>().m_Equipped.SetActive(true);
                        m_DailyRewardsItems[dayToReset].GetComponent<DailyRewardItemPrefab>().m_Selected.SetActive(false);
                        // to set the selection on the first day when all rewards are claimed
                        if (day < 0)
                            day = 0;
						GameObject dayItem = m_DailyRewardsItems[day];
						DailyRewardItemPrefab prefab = dayItem.GetComponent<DailyRewardItemPrefab>();
						prefab.m_Selected.SetActive(true);
                        // RePopulateCalendar reselects the next day, resets the footer, hides the
                        // box panel and shows m_Content. The panel changes below must therefore
                        // come after this call, or they would be undone.
                        RePopulateCalendar();
                        // The type is read from the reward item at index day, the item that has
                        // just been selected.
                        if (prefab.m_RewardItem.Type == "box"){
                            // box type
                            m_BoxPanel.SetActive(true);
                            m_Content.SetActive(false);
                            m_IsBoxRewardShown = true;
                            // The three sprite and label slots are filled in order. A fourth group
                            // of rewards is never shown.
                            List<UISprite> rewardSprite = new List<UISprite> () {
                                m_Reward1Sprite,
                                m_Reward2Sprite,
                                m_Reward3Sprite
                            };
                            List<UILabel> rewardLabel = new List<UILabel> () {
                                m_Reward1Label,
                                m_Reward2Label,
                                m_Reward3Label
                            };
                            int index = 0;
                            string type = string.Empty;
                            // The lambda below captures index, type and quantity by reference, so
                            // it reads their values at the moment it is called. It has to run
                            // before type and quantity are overwritten.
                            int quantity = 0;
                            // Shows the group gathered so far in slot index and animates its currency.
                            Action showGroup = () => {
                                rewardSprite[index].spriteName = GetRewardSprite(type);
                                rewardSprite[index].MakePixelPerfect ();
                                rewardSprite[index].gameObject.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                                rewardLabel[index].text = quantity.ToString ();
                                // Only coin and jade amounts are animated into the HUD. Other
                                // reward types are only displayed.
                                if (null != m_Target && type == "coin"){
                                    m_Target.AddAddCurrencyWithAnimation("coin", quantity);
                                }
                                if (null != m_Target && type == "jade") {
                                    m_Target.AddAddCurrencyWithAnimation("jade", quantity);
                                }
                            };
                            // Consecutive items of the same RewardType are merged and their
                            // quantities summed. For example, coin 10, coin 5, jade 2, card 1,
                            // taunt 1 fills the slots with coin 15, jade 2 and card 1; taunt is
                            // dropped because index has reached 3. Non-adjacent items of the same
                            // type become separate groups.
                            foreach (var item in items)
                            {
                                if (type != item.RewardType){
                                    if (!string.IsNullOrEmpty(type) && index < 3){
                                        showGroup();
                                        index++;
                                    }
                                    type = item.RewardType;
                                    quantity = item.Quantity;
                                } else {
                                    quantity += item.Quantity;
                                }
                            }
                            // Shows the last group, which the loop gathered but did not display.
                            if (!string.IsNullOrEmpty(type) && index < 3){
                                showGroup();
                            }
                        } else {
                            // Non-box rewards swap the details block for the rewards message.
                            m_Details.SetActive(false);
                            m_RewardsMessage.SetActive(true);
                            // HANDLE GAMEELEMENT
                            if (items != null){
                                foreach (var item in items)
                                {
                                    if (!string.IsNullOrEmpty(item.GameElementId)){
                                        var ge = GameElementManager.GetGameElementById(item.GameElementId);
                                        if (ge != null){
                                            if (ge.Type == "taunt"){
                                                GameEvents.LogEvent("TauntsPurchaseSuccess", new Dictionary<string,string>() { {"TauntId", item.GameElementId } });
                                            }
                                        }
                                    }
                                    // Unlike the box path, each item is animated on its own,
                                    // without merging.
                                    if (null != m_Target && item.RewardType == "coin"){
                                        m_Target.AddAddCurrencyWithAnimation("coin", item.Quantity);
                                    }
                                    if (null != m_Target && item.RewardType == "jade") {
                                        m_Target.AddAddCurrencyWithAnimation("jade", item.Quantity);
                                    }
                                }
                            }
                            // m_RewardsClaimed is now true, so the next tap takes the outer else
                            // branch and closes the popup instead of matching this Done text.
                            m_ButtonText.text = Messeges.Done;
                        }
						m_RewardsClaimed = true;
					} else {
						// On a failed claim the alert is shown and the popup closes, without
						// marking anything as claimed.
						Etcetera.ShowAlert(Messeges.Error, message, Messeges.Okay);
						ClosePopup();
					}
				});
			}
		} else {
			ClosePopup ();
            GameEvents.LogEvent("DailyReward-DoneTap");
		}
	}

    /// <summary>
    /// Maps a reward type to a sprite name. Unknown types, including an empty string, fall back to
    /// the coin icon.
    /// </summary>
    private string GetRewardSprite(string type){
        switch(type){
        case "taunt": return "taunt_coin_small";
        case "coin": return "coins_icon";
        case "jade": return "jade_small";
        case "card": return "common_cards_small";
        }
        return "coins_icon";
    }

    /// <summary>
    /// Refreshes the existing grid from NinjumpAPI.DailyRewards rather than the static Rewards. It
    /// does not create items or change their equipped marks.
    /// </summary>
    private void RePopulateCalendar(){
        var rewards = NinjumpAPI.DailyRewards;
        if (rewards != null) {
            
            // Clear selection from all items
            foreach (var item in m_DailyRewardsItems) {
                DailyRewardItemPrefab rewardsItem = item.GetComponent<DailyRewardItemPrefab> ();
                rewardsItem.m_Selected.SetActive (false);
            }
            
            // The next day to claim, clamped to at least 1. For example, LastClaimedDay 0 gives
            // day 1 and 19 gives day 20. A value of 20 gives day 21, which is past the 20 items,
            // so the method returns after clearing the selections.
            int day = rewards.LastClaimedDay + 1;
            if (day < 1)
                day = 1;
            if (day > m_DailyRewardsItems.Count)
                return;
            DailyRewardItem rewardItem = rewards.Calendar [day - 1];
            
            GameObject go = m_DailyRewardsItems [day - 1];
            DailyRewardItemPrefab prefab = go.GetComponent<DailyRewardItemPrefab> ();
            // This holds unless LastClaimedDay is negative. Then day was clamped to 1, and neither
            // the selection nor the header is updated.
            if ((rewards.LastClaimedDay + 1) == day) {
                prefab.m_Selected.SetActive (true);
                
                // Update small block top
                m_Title.text = string.Format (Messeges.Day_count_reward, (rewards.LastClaimedDay + 1));
                m_Value.gameObject.SetActive (true);
                m_Value.text = rewardItem.Description;
                m_LargeIcon.spriteName = rewardItem.LargeIcon;
                m_LargeIcon.MakePixelPerfect ();
                UpdateDRTime (rewards);
            }
            
            // Update D20 to open character D@
            if (day == 20 && rewardItem.LargeIcon.ToLower().Contains ("character")) {
                UIEventListener.Get (go).onClick -= this.Day20OnTap;
                UIEventListener.Get (go).onClick += this.Day20OnTap;
                
                // Update D20 item to animate
                TweenScale tweenScale = prefab.m_RewardIcon.gameObject.GetComponent<TweenScale> ();
                if (tweenScale == null)
                    tweenScale = prefab.m_RewardIcon.gameObject.AddComponent<TweenScale> ();
                tweenScale.from = new Vector3 (0.9f, 0.9f, 0.9f);
                tweenScale.to = new Vector3 (1.0f, 1.0f, 1.0f);
                tweenScale.duration = 1;
                tweenScale.style = UITweener.Style.PingPong;
                tweenScale.PlayForward ();
            }
            
            // Update footer
            this.m_Details.SetActive (true);
            this.m_Button.SetActive (true);
            this.m_SubTitle.SetActive (true);
            this.m_RewardsMessage.SetActive(false);
            this.m_Loader.SetActive (false);
            m_BoxPanel.SetActive (false);
            m_Content.SetActive(true);

            // Update footer button 
            if (rewards.LastClaimedDay == 19) {
                m_ButtonText.text = Messeges.View;
            }
            if (!rewards.CanClaimToday) {
                m_ButtonText.text = Messeges.Done;
            }
        }
    }

	/// <summary>
	/// Builds the grid once from the given calendar and caches the calendar in the static Rewards.
	/// It reads Calendar[0] to Calendar[19], so the calendar needs at least 20 entries.
	/// </summary>
	private void PopulateCalendar(DailyReward rewards) {
		if (null == rewards){
			return;
		}
		Util.Log("[DailyRewardsScript] - Rewards is null: " + (null == rewards) + " LastDay: " + rewards.LastClaimedDay);
		DailyRewardsScript.Rewards = rewards;
		if (null != rewards) {

			int day = 1;
			for (int j = 0; j < 4; j++) {
				for (int i = 0; i < 5; i++) {
					// Create copy of prefab
					GameObject go = (GameObject)Instantiate (m_DailyRewardItemPrefab, Vector3.zero, Quaternion.identity);
					go.transform.parent = m_List.transform;
					go.transform.localScale = Vector3.one;
					// Rows of 5 are spaced 100 apart horizontally and 105 apart downward. For
					// example, day 7 is j=1, i=1, which places it at (100, -105).
					go.transform.localPosition = new Vector3 (i * 100, j * -105, 0f);

					DailyRewardItem rewardItem = rewards.Calendar [day - 1];
					DailyRewardItemPrefab prefab = go.GetComponent<DailyRewardItemPrefab> ();
					prefab.m_Day.text = day.ToString ();
					prefab.m_Selected.SetActive (false);
					prefab.m_Equipped.SetActive (false);
					prefab.m_RewardItem = rewardItem;
					// The ".png" suffix is stripped so the icon name can be used as a sprite name.
					prefab.m_RewardIcon.spriteName = rewardItem.SmallIcon.Replace (".png", string.Empty);
					prefab.m_RewardIcon.MakePixelPerfect ();

                    if (rewardItem.IsClaimed){
                        prefab.m_Equipped.SetActive(true);
                    }

					// Only the next day to claim is selected, and only that day fills the header
					// block.
					if ((rewards.LastClaimedDay + 1) == day) {
						prefab.m_Selected.SetActive (true);
                        // Update small block top
						m_Title.text = string.Format (Messeges.Day_count_reward, (rewards.LastClaimedDay + 1));
						m_Value.gameObject.SetActive (true);
						m_Value.text = rewardItem.Description;
						m_LargeIcon.spriteName = rewardItem.LargeIcon;
						m_LargeIcon.MakePixelPerfect ();
						UpdateDRTime (rewards);
					}
					// Update D20 to open character D@
					if (day == 20 && rewardItem.LargeIcon.ToLower().Contains ("character")) {
						UIEventListener.Get (go).onClick += this.Day20OnTap;

						// Update D20 item to animate
						TweenScale tweenScale = prefab.m_RewardIcon.gameObject.AddComponent<TweenScale> ();
                        tweenScale.from = new Vector3 (0.9f, 0.9f, 0.9f);
                        tweenScale.to = new Vector3 (1.0f, 1.0f, 1.0f);
						tweenScale.duration = 1;
						tweenScale.style = UITweener.Style.PingPong;
						tweenScale.PlayForward ();
					}
					// Items are appended without clearing the list, so each call adds 20 more.
					// Later refreshes go through RePopulateCalendar instead.
					m_DailyRewardsItems.Add (go);
					day++;
				}
			}

			// Update footer
            m_RewardsMessage.SetActive(false);
			m_Details.SetActive (true);
			m_Button.SetActive (true);
			m_SubTitle.SetActive (true);
			m_Loader.SetActive (false);

			// Update footer button 
			if (rewards.LastClaimedDay == 19) {
                m_ButtonText.text = Messeges.View;
            }
            if (!rewards.CanClaimToday) {
				m_ButtonText.text = Messeges.Done;
			}
		} else {
			ClosePopup ();
		}
	}
		
	/// <summary>
	/// Deactivates the popup before refreshing, so the countdown label is not updated by this
	/// refresh. Telling the main menu the popup is hidden lets it be shown again.
	/// </summary>
	private void ClosePopup () {
        this.gameObject.SetActive(false);
        if (null != m_Target) {
            m_Target.DailyRewardsPopupShown = false;
        }
        RePopulateCalendar();
	}

	/// <summary>
	/// Switches to the character panel. The details are requested only until a list has been built;
	/// later taps reuse the cards already built.
	/// </summary>
	private void Day20OnTap (GameObject go) {
        m_CharacterPanel.SetActive (true);
        m_Content.SetActive(false);
        m_IsCharacterScreenShown = true;
        GameEvents.LogEvent("DailyRewards-D20Tap");
		if (!m_CharactersLoaded) {
			m_CharacterLoader.SetActive (true);
			NinjumpAPI.GetDailyRewardD20Details (PopulateCharactersList);
		}
	}

	// required because mid-spawn the dragpanel is resizing
	private void AlignCharacterDragpanel () {
		// Moves the scroll view to x = -280 (1 × 280) and the clip range centre to x = 280. The
		// content shifts while the clipped area stays where it was on screen.
		int index = 1;
		float offset = index * 280;
		UIPanel panel = m_CharactersScrollView.gameObject.GetComponent<UIPanel> ();
		Vector3 pos = m_CharactersScrollView.gameObject.transform.localPosition;
        pos = new Vector3 (offset * -1.0f, pos.y, pos.z);
		m_CharactersScrollView.gameObject.transform.localPosition = pos;
		// Get the old clipping range
		Vector4 range = panel.clipRange;
		range.x = pos.x * -1;
		panel.clipRange = range;
	}

	/// <summary>
	/// Builds one card per D20 reward and skips any character id that cannot be found. A null or
	/// empty response returns to the calendar content and leaves m_CharactersLoaded false.
	/// </summary>
	private void PopulateCharactersList (DailyRewardD20 rewards) {
		Transform trGrid = m_CharactersGrid.transform;
		if (rewards != null && rewards.Rewards != null && 0 < rewards.Rewards.Count) {
			foreach (DailyRewardD20Item reward in rewards.Rewards) {
				// Create copy of prefab
				Debug.LogError ("CharacterId: " + reward.CharacterId + " ClaimedState: " + reward.ClaimedState);
				Character character = CharacterManager.GetCharacterById(reward.CharacterId);
                if (character == null)
                    continue;
				CharacterColor characterColor = character.GetCharacterColourById (reward.CharacterColorId);
				GameObject go = (GameObject)Instantiate (m_DRCharacterPrefab, Vector3.zero, Quaternion.identity);
				go.transform.parent = trGrid;
				go.transform.localScale = Vector3.one;

				DailyRewardItemCharacterScript prefab = go.GetComponent<DailyRewardItemCharacterScript> ();
				prefab.m_Title.text = character.Name;
				// Populate character price
				int charPrice = character.CurrencyValue;
                double convertedAmount = 0;
                string convertedSprite = "coin";
                string currencyCode = "$";
                // Coin prices are converted with GetCoinValueForInApp and jade prices with
                // GetJadeConversionUsingInAppItem. m_Price shows the resulting currency code and
                // CurrentPrice, while convertedSprite picks the icon for the in-game price.
                if (character.CurrencyType == Character.CharacterCurrencyType.Coin){
					// character is paid using coins do a conversion and get the real price value
					StoreItem convertedItem = CurrencyConvertor.GetCoinValueForInApp(charPrice);
					convertedAmount = convertedItem.CurrentPrice;
					currencyCode = convertedItem.CurrencyCode;
					convertedSprite = "coin";
                } else {
					// convert jades into coin usd
					StoreItem convertedItem =  CurrencyConvertor.GetJadeConversionUsingInAppItem(charPrice);
					convertedAmount = convertedItem.CurrentPrice;
					currencyCode = convertedItem.CurrencyCode;
					convertedSprite = "jade";
                }
				prefab.m_Price.text = string.Format ("{0} {1}", currencyCode, convertedAmount.ToString());

				prefab.m_RewardItem = reward;
				
				// character preview in a skeleton
				Util.Log("Character is null: " + (null == character) + " CharacterColor is null: " + (null == characterColor));
				SkeletonDataAsset skelAsset = null; 
				skelAsset = AssetManager.Instance.GetSkeletonDataForFrontCharacter(character.CharacterAtlas);
				
				SkeletonAnimation skel = prefab.m_SkeletonAnimation;
				// Reset is called after the new data asset is assigned and before the state is
				// used, so track 0 can loop "Front".
				skel.skeletonDataAsset = skelAsset;
				skel.Reset();
				skel.state.SetAnimation (0, "Front", true);
				m_CharacterSkeletons.Add (skel);
				// The colour is applied only to characters that have colourable attachments.
				if (null != character.ColorableAttachments) {
					character.SetCharacterColor (prefab.m_SkeletonAnimation.skeleton, Util.GetColorByCode (characterColor.ColorValue));
				}
				
				// A card marked "claimed" has no button or price. Every other card gets a purchase
				// handler, showing either a free label or the in-game price.
				if (reward.ClaimedState == "claimed") {
					// If already claimed, hide buttons and claimed tag
					prefab.m_Button.SetActive (false);
					prefab.m_ClaimedText.SetActive (true);
					prefab.m_Price.transform.parent.gameObject.SetActive (false);
				} else {
					// Relies on the static Rewards being set. For example, LastClaimedDay 19 and
					// UnlocksOnDay 20 make the card free today.
					if ((Rewards.LastClaimedDay + 1) != reward.UnlocksOnDay) {
						// If not available today, lock button.
						prefab.m_ButtonLabel.SetActive (false);
						prefab.m_ButtonPrice.gameObject.SetActive (true);
						prefab.m_ButtonPriceIcon.gameObject.SetActive (true);
						prefab.m_ButtonPrice.text = charPrice.ToString ();
						prefab.m_ButtonPriceIcon.spriteName = convertedSprite;
						prefab.m_ButtonPriceIcon.MakePixelPerfect ();
					} else {
						// Character can be claimed for free
						prefab.m_ButtonLabel.SetActive (true);
						prefab.m_ButtonPrice.gameObject.SetActive (false);
						prefab.m_ButtonPriceIcon.gameObject.SetActive (false);
						m_IsCharacterForFree = true;
					}
					UIEventListener.Get (prefab.m_Button).onClick += this.CharacterPurchaseOnTap;
				}
				m_CharactersList.Add (go);
			}
			// Repositions only after every card has been added. The scroll view is then aligned to
			// match.
			m_CharactersGrid.Reposition ();
			m_CharacterLoader.SetActive (false);
			m_CharactersLoaded = true;
			AlignCharacterDragpanel ();
		} else {
			m_CharacterPanel.SetActive (false);
            m_Content.SetActive(true);
			m_CharacterLoader.SetActive (false);
		}
	}

	/// <summary>
	/// go is the card's button, so its script is found on the parent. The button must therefore be
	/// a direct child of the card root.
	/// </summary>
	private void CharacterPurchaseOnTap (GameObject go) {
		DailyRewardItemCharacterScript prefab = go.transform.parent.GetComponent<DailyRewardItemCharacterScript>();
		if (m_IsCharacterForFree) {
			HideAllButtons();
			NinjumpAPI.ClaimDailyRewards (prefab.m_RewardItem.CharacterId, delegate(DailyRewardClaimed items, string message) {
					// This refetch is not awaited. The buttons come back and the result is handled
					// before the new calendar arrives.
					NinjumpAPI.GetDailyRewardsCalendar(delegate(DailyReward rewards) {
						DailyRewardsScript.Rewards = rewards;
					});
					ShowAllButtons();
					if (string.IsNullOrEmpty(message)) {
						prefab.m_ClaimedText.SetActive(true);
						prefab.m_Button.SetActive(false);
		                // After a free claim, the buttons on every unclaimed card are hidden, so
		                // no second card can be claimed.
		                ToggleCharacterButtons(false);
                        GameEvents.LogEvent("DailyRewards-D20Claimed");
					} else {
						Etcetera.ShowAlert (Messeges.Error, message, Messeges.Okay);
					}
				});
		} else {
			GameElement gameElement = GameElementManager.GetGameElementById(prefab.m_RewardItem.CharacterId);
            Character character = CharacterManager.GetCharacterById(prefab.m_RewardItem.CharacterId);
			HideAllButtons();
			// The currency type is lower-cased so it matches the "coin", "jade" and "usd" checks
			// in PurchaseItem.
			PurchaseItem(gameElement, character.CurrencyTypeStr.ToLower(), false, delegate(bool status, string[] items, string message) {
					NinjumpAPI.GetDailyRewardsCalendar(delegate(DailyReward rewards) {
						DailyRewardsScript.Rewards = rewards;
					});
					ShowAllButtons();
					if (status) {
						prefab.m_ClaimedText.SetActive (true);
						prefab.m_Button.SetActive (false);
                        GameEvents.LogEvent("DailyRewards-D20Purchased");
					} else if (Etcetera.CheckIfAccountPresent()) {
						this.ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, "OK", string.Empty, null);
					}
				});
		}
	}

	private void HideAllButtons () {
		ToggleAllButtons(false);
	}

	private void ShowAllButtons () {
		ToggleAllButtons(true);
	}

	/// <summary>
	/// Hides the close and card buttons while showing the purchase loader, or does the reverse.
	/// </summary>
	private void ToggleAllButtons (bool isVisible) {
		m_CharacterCloseButton.SetActive (isVisible);
		m_PurchaseLoader.SetActive (!isVisible);
		ToggleCharacterButtons(isVisible);
	}

	private void ToggleCharacterButtons (bool isVisible) {
		foreach (var prefab in m_CharactersList) {
			DailyRewardItemCharacterScript charPrefab = prefab.GetComponent<DailyRewardItemCharacterScript>();
			// If already claimed, hide buttons and claimed tag
			if (!charPrefab.m_ClaimedText.activeInHierarchy) {
				charPrefab.m_Button.SetActive (isVisible);
			}
		}
	}

	/// <summary>
	/// Needs a non-null Rewards. If day 20 is the next day, the whole popup closes; otherwise only
	/// the grid is refreshed.
	/// </summary>
	private void CharacterCloseButtonOnTap (GameObject go) {
		m_CharacterPanel.SetActive (false);
        m_Content.SetActive(true);
        m_IsCharacterScreenShown = false;
        if (Rewards.LastClaimedDay == 19)
        {
            ClosePopup();
        }
        else
        {
            RePopulateCalendar();
        }
	}

	#region Inapps & Purchases

	/// <summary>
	/// Collects the in-game items to buy: the element itself, the default colour for characters
	/// that have colours, and a jade-for-coins trade when coins are short. It then branches on the
	/// element's price currency. Each path ends in the second PurchaseItem overload, or in a popup
	/// the player declines.
	/// </summary>
	private void PurchaseItem(GameElement gameElement, string currency, bool isOffer,
		Action<bool, string[], string> callback) {
		string id = gameElement.Id;
		Util.Log("Purchasing Item Id: " + gameElement.Id + " using " + currency);
		if (!string.IsNullOrEmpty(currency)) {
			GameElementCurrency geCurrency = gameElement.Currency.GetCurrencyByCurrencyType(currency);
			if (geCurrency != null) {
				List<Tuple<string, string, bool>> inGameElementsToPurchase = new List<Tuple<string, string, bool>>() {
					new Tuple<string, string, bool>(id, currency, isOffer)
				};

				// The tuple above already holds the original isOffer. This change only affects the
				// value passed on to the second overload.
				if ("offer" == gameElement.Type && "usd" != gameElement.Currency[0].Type){
					isOffer = false;
				}
				if (gameElement.Type == "character") {
					Character character = CharacterManager.GetCharacterById(id);
					if (character.HasColors){
						inGameElementsToPurchase.Add(new Tuple<string, string, bool>(character.DefaultCharacterColor.Id, character.DefaultCharacterColor.CurrencyTypeStr.ToLower(), false));
					}
				}
				if (geCurrency.Type == "coin"){
					// get conversion costs
					int coinsRequired = Convert.ToInt32(geCurrency.Value) - PlayerProfile.Coins;
					StoreItem itemToPurchase = CurrencyConvertor.GetCoinConversionUsingInAppItem(coinsRequired);
					string jadeId = CurrencyConvertor.GetCoinConversionUsingJade(coinsRequired);
					if(!string.IsNullOrEmpty (jadeId)){
						StoreItem jade = Store.GetStoreItemById(jadeId);
						// Inserted at index 0, so the jade-for-coins trade comes first in the list
						// sent to the server.
						inGameElementsToPurchase.Insert(0, new Tuple<string, string, bool>(jade.Id, "jade", false));

                        Util.Log("Purchasing Item Id: " + gameElement.Id + " using " + currency);
						GameEvents.LogEvent("Insufficient-CoinsPopup-Shown", new Dictionary<string, string>() { { "Type",gameElement.Id }, { "Cost", string.Format("{0}Jade", jade._DefaultPrice.ToString ()) } });
						string message = string.Format(Messeges.TRADE_JADE_FOR_COINS, jade.Quantity);
						HideLoading();
						m_CoinsTradePopup.Show(Messeges.NOT_ENOUGH_COINS, message, jade._DefaultPrice, delegate(bool status) {
							if (status) {
								// A null in-app item means the trade can go ahead without a store
								// purchase. The second overload then goes straight to the server.
								if (null == itemToPurchase) {
									ShowCharacterBehindPopup();
									PurchaseItem(itemToPurchase, inGameElementsToPurchase, isOffer, callback);
								} else {
									message = string.Format(Messeges.BUY_JADE_FOR, itemToPurchase.Quantity, itemToPurchase.CurrentPriceStr);
									GameEvents.LogEvent("Insufficient-JadePopup-Shown", new Dictionary<string, string>() { { "Type",gameElement.Id }, { "Cost", string.Format("{0}Jade", itemToPurchase.Quantity.ToString ()) } });
									if (!Etcetera.CheckIfAccountPresent()) {
										// WITHOUT GOOGLE ACCOUNT FOR JADE PURCHASE
										ShowCharacterBehindPopup();
										HideLoading();
										Etcetera.ShowAlert(Messeges.NOT_SIGNED_IN, "Please login to your Google Account to make the purchase", "Ok");
										if (null != callback) {
											callback(false, null, Messeges.NOT_ENOUGH_JADE);
										}
									} else {
										// WITH GOOGLE ACCOUNT (COIN CONVERSION AVAILABLE)
										this.ShowConversionPopup(Messeges.NOT_ENOUGH_JADE, "Coin", message,
											delegate(bool nativePopupStatus) {
												ShowCharacterBehindPopup();
												if (nativePopupStatus) {
													GameEvents.LogEvent("Insufficient-JadePopup-Ok-Tapped", new Dictionary<string, string>() { { "Type",gameElement.Id }, { "Cost", string.Format("{0}Jade", itemToPurchase.Quantity.ToString ()) } });
													PurchaseItem(itemToPurchase, inGameElementsToPurchase, isOffer, callback);
												} else {
													GameEvents.LogEvent("Insufficient-JadePopup-Cancel-Tapped", new Dictionary<string, string>() { { "Type",gameElement.Id }, { "Cost", string.Format("{0}Jade", itemToPurchase.Quantity.ToString ()) } });
													HideLoading();
													ShowAllButtons();
												}
											});
									}
								}
							} else {
								// When the trade is declined, the buttons are restored and the
								// callback is not invoked.
								ShowCharacterBehindPopup();
								HideLoading();
								ShowAllButtons();
							}
						});
						HideCharacterBehindPopup();
					} else {
						PurchaseItem(itemToPurchase, inGameElementsToPurchase, isOffer, callback);
					}
				} else if (geCurrency.Type == "jade"){
					// Jade shortfall. When no in-app item is returned, the purchase continues
					// straight to the server.
					int jadesRequired = Convert.ToInt32(geCurrency.Value) - PlayerProfile.Jades;
					StoreItem itemToPurchase = CurrencyConvertor.GetJadeConversionUsingInAppItem(jadesRequired);
					if (null != itemToPurchase) {
						HideCharacterBehindPopup();
						GameEvents.LogEvent("Insufficient-JadePopup-Shown", new Dictionary<string, string>() { { "Type",gameElement.Id }, { "Cost", string.Format("{0}Jade", itemToPurchase.Quantity.ToString ()) } });
						HideLoading();
						
						if (!Etcetera.CheckIfAccountPresent()) {
							// WITHOUT GOOGLE ACCOUNT
							ShowCharacterBehindPopup();
							HideLoading();

							Etcetera.ShowAlert(Messeges.NOT_SIGNED_IN, "Please login to your Google Account to make the purchase", "Ok");
							if (null != callback) {
								callback(false, null, Messeges.NOT_ENOUGH_JADE);
							}
						} else {
							// WITH GOOGLE ACCOUNT (BUY JADE AVAILABLE)
							string message = string.Format(Messeges.BUY_JADE_FOR, itemToPurchase.Quantity, itemToPurchase.CurrentPriceStr);
							this.ShowConversionPopup(Messeges.NOT_ENOUGH_JADE, "Jade", message,
								delegate(bool status) {
									ShowCharacterBehindPopup();
									if (status) {
										GameEvents.LogEvent("Insufficient-JadePopup-Ok-Tapped", new Dictionary<string, string>() { { "Type",gameElement.Id }, { "Cost", string.Format("{0}Jade", itemToPurchase.Quantity.ToString ()) } });
										PurchaseItem(itemToPurchase, inGameElementsToPurchase, isOffer, callback);
									} else {
										GameEvents.LogEvent("Insufficient-JadePopup-Cancel-Tapped", new Dictionary<string, string>() { { "Type",gameElement.Id }, { "Cost", string.Format("{0}Jade", itemToPurchase.Quantity.ToString ()) } });
										HideLoading();
										ShowAllButtons();
									}
								});
						}
					} else {
						PurchaseItem(itemToPurchase, inGameElementsToPurchase, isOffer, callback);
					}
				} else if (geCurrency.Type == "usd"){
					// The store item is looked up with the element's own id, and no in-game items
					// are sent with it.
					StoreItem inApp = Store.GetStoreItemById(id);
					PurchaseItem(inApp, null, isOffer, callback);
				}
			} else {
				// An element with no price in the requested currency, or an empty currency,
				// reports "Unknown Id".
				callback(false, null, "Unknown Id");
			}
		} else {
			callback(false, null, "Unknown Id");
		}
	}
	
	/// <summary>
	/// With an in-app item, the store purchase runs first, and GameManager's in-app flag is set
	/// until the store answers. A cancel, a failure or an empty receipt shows the failure popup
	/// without invoking the callback. Only a receipt goes on to the server.
	/// </summary>
	private void PurchaseItem(StoreItem inAppItem, List<Tuple<string, string, bool>> inGameElements, bool inAppIsOffer,
		Action<bool, string[], string> callback) {
		if (null != inAppItem) {
			ShowLoading (Messeges.CONNECTING_MESSAGE);
            
            GameManager.Instance.m_IsDoingInAppPurchase = true;

			PurchaseManager.Instance.PurchaseProduct(
				inAppItem.ProductId,
				delegate(PurchaseStatus purchaseStatus, string receipt) {
					Util.Log("[StoreScene] PurchaseItem: " + purchaseStatus);
                    GameManager.Instance.m_IsDoingInAppPurchase = false;
					if (purchaseStatus == PurchaseStatus.Cancelled || purchaseStatus == PurchaseStatus.Failure 
						|| string.IsNullOrEmpty(receipt)) {
						HideLoading ();
						ShowAllButtons ();
						ShowNativePopup(string.Empty, Messeges.PURCHASE_FAILED_HEADER, Messeges.PURCHASE_FAILED_MESSAGE, "OK", string.Empty, null);
					} else {
						MakePurchaseFromServer(inAppItem.Id, inAppItem.ProductId, "usd",
						                       (float)inAppItem._DefaultPrice, receipt, inAppIsOffer, inGameElements, callback);
					}
				});
		} else {
			// Here inAppItem is null, so the server call gets null ids, a cost of 0 and the fixed
			// receipt string.
			MakePurchaseFromServer(
				inAppItem == null ? null : inAppItem.Id,
				inAppItem == null ? null : inAppItem.ProductId,
				"usd",
				inAppItem == null ? 0.0f : (float)inAppItem._DefaultPrice,
				"SKIP_INAPP_VERIFICATION_PUHLEESE!!!",
				inAppIsOffer,
				inGameElements,
				callback);
		}
	}
	
	/// <summary>
	/// The default loading text is the verifying message. Each of the three server outcomes hides
	/// the loader and reports a status, card ids and a message through the callback.
	/// </summary>
	private void MakePurchaseFromServer(string inAppGameElementId, string inAppProductId, string inAppCurrency, float inAppCost, 
		string inAppReceipt, bool inAppIsOffer, List<Tuple<string, string, bool>> inGameElements, Action<bool, string[], string> callback)
	{
		ShowLoading ();
		NinjumpAPI.Purchase(inAppGameElementId, inAppProductId, inAppCurrency, inAppCost, inAppReceipt, 
			inAppIsOffer, inGameElements,
			delegate(string[] ids, string[] cardIds) {		// successCallback
					HideLoading ();
					if (null != callback) {
						callback (true, cardIds, "Success");
					}
					// Fire event after purchase
					if(!string.IsNullOrEmpty(inAppGameElementId)){
						GameElement gameElement = GameElementManager.GetGameElementById(inAppGameElementId);
						if (gameElement != null){
							GameEvents.LogEvent ("PurchasesMadeSuccess", new Dictionary<string,string>() { {"GE", gameElement.Id}, {"Type", gameElement.Type}, { "VIA", "DailyReward" }});
						}
					}
				},
				delegate(string errorMessage) {		// errorCallback
					HideLoading ();
					if (null != callback) {
						callback (false, null, errorMessage);
					}
				},
				delegate(string[] ids) {			// purchaseFailureCallback
					HideLoading ();
					if (null != callback) {
						callback (false, null, "Partial Purchase");
					}
				}
			);
	}

	#endregion

	#region Native Popup

	/// <summary>
	/// A YES/NO popup. The action receives true when the positive button is chosen.
	/// </summary>
	private void ShowConversionPopup(string title, string icon, string message, Action<bool> action) {
		this.ShowNativePopup(icon, title, message, "YES", "NO", action);
	}

	private void ShowNativePopup(string icon, string title, string message, string positiveButtonText,
		string negativeButtonText, Action<bool> callback) {
		GameManager.Instance.ShowNativePopup(
			icon,
			title,
			message,
			positiveButtonText,
			negativeButtonText,
			callback);
	}

	#endregion


	#region Overlap Fix
	/// <summary>
	/// A renderer with a higher sortingOrder in the same layer draws later. Order 5 lifts the
	/// previews, and order 0 drops them back so popups and loaders cover them.
	/// </summary>
	private void ShowCharacterBehindPopup() {
		foreach (var skeleton in m_CharacterSkeletons) {
			skeleton.GetComponent<Renderer>().sortingOrder = 5;
		}
	}

	private void HideCharacterBehindPopup() {
		foreach (var skeleton in m_CharacterSkeletons) {
			skeleton.GetComponent<Renderer>().sortingOrder = 0;
		}
	}
	#endregion

	#region Loading

	/// <summary>
	/// A null or empty message falls back to the verifying text. The previews are lowered so the
	/// loader covers them.
	/// </summary>
	private void ShowLoading(string message = null) {
		if (string.IsNullOrEmpty (message)) {
			message = Messeges.VERIFYING_PURCHASE_MESSAGE;
		}
        PurchaseLoadingLabel.text = message;
        PurchaseLoading.SetActive(true);
        HideCharacterBehindPopup();
    }

    /// <summary>
    /// Hiding the loader raises the previews back to order 5.
    /// </summary>
    private void HideLoading() {
        PurchaseLoading.SetActive(false);
        ShowCharacterBehindPopup();
    }

	#endregion
}

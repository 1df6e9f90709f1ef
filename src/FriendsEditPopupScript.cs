/*
 * Drives a friends list that runs in one of two modes. In editable mode, pending friend requests
 * are listed ahead of friends, with close and add-friend buttons. In non-editable mode there are
 * minimize and refresh controls, and the code tracks invited and joined user names. The list is
 * virtual: PopulateFriends tells m_FriendsTable how many rows exist, and the table calls
 * OnTableRowUpdate for each cell, which maps the index to a request or a friend and fetches a
 * cached row model from m_DataSource through GetDataForCellIndex. Request, friends-list and
 * presence events update models and repopulate; subscriptions made in Start are removed in
 * OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using Schema = NinjumpDash.APISchemas;

public class FriendsEditPopupScript : MonoBehaviour 
{
	public GameObject m_Target;
	/// <summary>
	/// Selects the mode. Start reads it to configure the buttons, and m_FriendRequestCount returns
	/// 0 when it is false.
	/// </summary>
	public bool m_IsEditable;

	public GameObject m_AddFriendsButton;
	public GameObject m_MinimizeButton;
	public GameObject m_CloseButton;
	public GameObject m_RefreshButton;
	public GameObject m_BGShadow;
	public GameObject m_AddFriendPopupPrefab;
	
	GameObject m_AddFriendPopup;
	bool m_IsRefreshingFriendsList;
	/// <summary>
	/// These lists are created in SetupNonEditableFriendsList. Each name added to a base list also
	/// goes into exactly one of its _Online or _Offline lists.
	/// </summary>
	public List<string> m_InvitedUserNames;
	public List<string> m_InvitedUserNames_Offline;
	public List<string> m_InvitedUserNames_Online;
	public List<string> m_JoinedUserNames;
	public List<string> m_JoinedUserNames_Offline;
	public List<string> m_JoinedUserNames_Online;
	
	/// <summary>
	/// Keys are the user name plus a suffix from the formats below, so name "abc" is "abc_f" as a
	/// friend and "abc_r" as a requester. A user who is both gets two separate rows.
	/// </summary>
	public Dictionary<string,FriendsTableRowModel> m_DataSource;

	private const string FRIEND_KEY_FORMAT = "{0}_f";
	private const string FRIEND_REQUEST_KEY_FORMAT = "{0}_r";

	private int m_FriendsCount {
		get
		{
			if (NinjumpAPI.Friends == null) {
				return 0;
			}
			
			return NinjumpAPI.Friends.Count;
		}
	}
	
	private int m_FriendRequestCount {
		get 
		{
			if (!m_IsEditable || GameManager.Instance.RequestManagerInstance == null || GameManager.Instance.RequestManagerInstance.FriendRequests == null) {
				return 0;
			}
			
			return GameManager.Instance.RequestManagerInstance.FriendRequests.Count;
		}
	}
	
	/// <summary>
	/// Requests occupy indices 0 to requests-1, and friends follow. Example: 2 requests and 5
	/// friends give 7 rows, and index 3 maps to friend 1.
	/// </summary>
	private int m_TotalItemsCount {
		get {
			return m_FriendsCount + m_FriendRequestCount;
		}
	}
	
	public UIScrollView m_FriendRequestsScrollView;
	public UILabel m_StatusMessage;
	public bool m_Deactivated;
	public TweenPosition m_FooterMoveAnim;
	public TweenPosition m_MidSectionMoveAnim;	
	public TweenScale m_MidSectionScaleAnim;
	public TweenRotation m_ArrowRotationAnim;
	
	bool m_IsMinimized;
	bool m_IsPopupAnimating;
	bool m_IsListInitialized;
	
	public GameObject m_FBConnectMessage;
	
	public DoubleEndTransformQueue m_FriendsTable;

	private System.Action LastResizingAction;

	int MAX_FRIENDS_DISPLAYED=50;

	void Start()
	{
		GameManager.Instance.RequestManagerInstance.OnNewFriendRequest += OnNewFriendRequest;
		NinjumpAPI.OnFriendsUpdated += OnFrinedsListUpdated;
		NinjumpAPI.OnFriendsStatusUpdated += OnFriendsStatusUpdated;
		PhotonChatManager.OnStatusUpdated += OnFriendsPresenceStatusUpdated;

		UIEventListener.Get(m_AddFriendsButton).onClick += OnAddFriendButtonTap;
		UIEventListener.Get(m_CloseButton).onClick += OnCloseButtonTap;		
		UIEventListener.Get(m_RefreshButton).onClick += OnRefreshButtonTap;

		// Must be set before PopulateFriends, which returns early while this callback is null.
		m_FriendsTable.OnTableRowUpdate = OnTableRowUpdate;

		//If this is the editable version of friends table 
		if (m_IsEditable)
		{
			m_BGShadow.SetActive(true);
			m_RefreshButton.SetActive(false);
		}
		else //non Editable version
		{
			SetupNonEditableFriendsList();
		}
		
		// In the Lobby scene the list is populated at start only for race type "f". In other
		// scenes it is populated unconditionally.
		if (Application.loadedLevelName == "Lobby")
		{
			if (GameManager.Instance.m_RaceType == "f")
			{
				PopulateFriends();
			}
		}
		else 
		{
			PopulateFriends();
		}
	}

	private void SetupNonEditableFriendsList()
	{
		UIEventListener.Get(m_MinimizeButton).onClick += OnMinimizeButtonTap;
		
		m_BGShadow.SetActive(false);
		m_CloseButton.SetActive(false);
		m_RefreshButton.SetActive(true);
		
		m_InvitedUserNames = new List<string>();
		m_InvitedUserNames_Offline = new List<string>();
		m_InvitedUserNames_Online = new List<string>();
		m_JoinedUserNames = new List<string>();
		m_JoinedUserNames_Offline = new List<string>();
		m_JoinedUserNames_Online = new List<string>();

		m_FooterMoveAnim.method = UITweener.Method.EaseIn;
		m_MidSectionMoveAnim.method = UITweener.Method.EaseIn;
		m_MidSectionScaleAnim.method = UITweener.Method.EaseIn;
		// Only the footer tween carries this callback, so its finish in either direction ends a
		// resize. PopulateFriends skipped every call made during the animation, so it runs here.
		m_FooterMoveAnim.AddOnFinished( () => {
			m_IsPopupAnimating = false;
			PopulateFriends();
		});
	}

	void OnDestroy()
	{
		// Set first so pending refresh callbacks and PopulateFriends bail out instead of touching
		// this object.
		m_Deactivated = true;

		GameManager.Instance.RequestManagerInstance.OnNewFriendRequest -= OnNewFriendRequest;
		NinjumpAPI.OnFriendsUpdated -= OnFrinedsListUpdated;
		NinjumpAPI.OnFriendsStatusUpdated -= OnFriendsStatusUpdated;
		PhotonChatManager.OnStatusUpdated -= OnFriendsPresenceStatusUpdated;
	}

	public void OnCloseButtonTap(GameObject go)
	{
		m_Deactivated = true;
		if (null != m_Target && m_Target.activeInHierarchy)
		{
			m_Target.SendMessage("FriendsPopupOnClose");
		}
	}
	
	public void RefreshFriendsList()
	{
		// Only one fetch runs at a time. The refresh collider stays off until PopulateFriends
		// turns it back on.
		if (m_IsRefreshingFriendsList) {
			return;
		}
		
		m_IsRefreshingFriendsList = true;
		m_RefreshButton.GetComponent<BoxCollider>().enabled = false;
		
		NinjumpAPI.GetPlayerFriends(this.VerifyCallback<FriendsCollection>(RefreshFriendsListCallBack));
	}
	
	public void UpdateJoinedUsersStatus(List<string> userNames)
	{
		// The argument is the full current set, not an increment. Rows whose m_FriendObject is set
		// and whose name is listed become JoinedRoom and are recorded, and every other row is
		// reset to None.
		if (userNames == null || this.m_TotalItemsCount == 0 || m_DataSource == null) {
			return;
		}
		
		foreach (FriendsTableRowModel row in m_DataSource.Values)
		{
			if (row.m_FriendObject != null && userNames.Contains(row.m_UserName))
			{
				row.m_CurrentInviteStatus = JuneFriendStatus.JoinedRoom;
				AddJoinedUsername(row.m_UserName);
			}
			else 
			{
				row.m_CurrentInviteStatus = JuneFriendStatus.None;
			}
		}

		PopulateFriends();
	}
	
	public void AddGameRequestSentUsername(string userName)
	{
		// Duplicate names are ignored. The online state is sampled once, when the name is added.
		if (!m_InvitedUserNames.Contains(userName))
		{
			m_InvitedUserNames.Add(userName);
			if (NinjumpAPI.Friends != null && NinjumpAPI.Friends.IsFriendOnline(userName))
			{
				m_InvitedUserNames_Online.Add(userName);
			}
			else 
			{
				m_InvitedUserNames_Offline.Add(userName);
			}
		}
	}
	
	public void AddJoinedUsername(string userName)
	{
		if (!m_JoinedUserNames.Contains(userName))
		{
			m_JoinedUserNames.Add(userName);
			// A joined user counts as online only if they were online when invited.
			if (m_InvitedUserNames_Online != null && m_InvitedUserNames_Online.Contains(userName))
			{
				m_JoinedUserNames_Online.Add(userName);
			}
			else 
			{
				m_JoinedUserNames_Offline.Add(userName);
			}
		}
	}
	
	public void PopulateFriends()
	{
		if (m_Deactivated || null == gameObject || !gameObject.activeInHierarchy || m_FriendsTable.OnTableRowUpdate == null)
			return;
		
		// Skipped while minimized or resizing; the footer tween callback repopulates once the
		// resize ends.
		if (this.m_IsMinimized || this.m_IsPopupAnimating)
			return;

		FriendsCollection friends = NinjumpAPI.Friends;
		if (friends != null && friends.Count > 0)
		{
			friends.Sort();
		}
		
		//For editable friends list remove the friend request stack first (if there are any)
		if (m_IsEditable)
		{
			// FindObjectsOfType returns only active objects. At most one notification tagged
			// "MainPrefab" is hidden and destroyed.
			FriendRequestPrefab[] ps = FindObjectsOfType<FriendRequestPrefab>();
			foreach (FriendRequestPrefab friendRequestPrefab in ps)
			{
				if (null != friendRequestPrefab && friendRequestPrefab.tag == "MainPrefab")
				{
					friendRequestPrefab.gameObject.SetActive(false);
					Destroy(friendRequestPrefab.gameObject);
					break;
				}
			}
		}

		// Rebuilds the visible cells; each one calls back into OnTableRowUpdate.
		m_FriendsTable.PopulateParentGrid(m_TotalItemsCount, 0);
		
		//Reset refresh button
		if (m_RefreshButton.activeInHierarchy)
		{
			m_RefreshButton.GetComponent<BoxCollider>().enabled = true;
		}		
		if (m_TotalItemsCount == 0)
		{
			m_StatusMessage.text=ScriptLocalization.Get("No friend available");
		}
		else
		{
			m_StatusMessage.text=string.Empty;
		}
		
		// When a refresh is still pending, the loading or refreshing text replaces the status just
		// set.
		if (m_IsRefreshingFriendsList)
		{
			ShowLoadingMessage();
		}
		
		m_IsListInitialized = true;
	}

	void OnTableRowUpdate(int index, GameObject cell)
	{
		// Indices past the current count are ignored, as are missing cells.
		if (index >= m_TotalItemsCount || null == cell)
		{
			return;
		}
		
		FriendsPlayItemPrefab friendsPlayItemPrefab = cell.GetComponent<FriendsPlayItemPrefab>();
		if (m_IsEditable && index < m_FriendRequestCount)
		{
			FriendsTableRowModel row = GetDataForCellIndex(index, GameManager.Instance.RequestManagerInstance.FriendRequests[index].SenderUsername);
			friendsPlayItemPrefab.PopulateRequest(row, this);
		}
		else 
		{
			// Friend indices are shifted by the request count, so request rows never shadow
			// friends.
			FriendsTableRowModel row = GetDataForCellIndex(index, NinjumpAPI.Friends[index - m_FriendRequestCount].FriendsUsername);
			friendsPlayItemPrefab.PopulateFriend(row, this, m_IsEditable);
		}		
	}

	void OnAddFriendButtonTap(GameObject go)
	{
		if (null == m_AddFriendPopup)
		{		
			// Created once and reused; it is parented as a sibling of this popup, with unit scale.
			m_AddFriendPopup = (GameObject)GameObject.Instantiate(m_AddFriendPopupPrefab, Vector3.zero, Quaternion.identity);
			m_AddFriendPopup.transform.parent = gameObject.transform.parent;
			m_AddFriendPopup.transform.localScale = Vector3.one;
			m_AddFriendPopup.name = "AddFriendPopup";
		}
		
		// This popup is hidden while the add-friend popup is shown and is given this object as its
		// target.
		gameObject.SetActive(false);
		m_AddFriendPopup.GetComponent<AddFriendPopupScript>().m_Target = gameObject;
		m_AddFriendPopup.GetComponent<AddFriendPopupScript>().Show();
	}
	
	public bool IsAddFriendPopupShown()
	{
		return (null != m_AddFriendPopup && m_AddFriendPopup.activeInHierarchy);
	}
	
	public void CloseAddFriendPopup()
	{
		m_AddFriendPopup.GetComponent<AddFriendPopupScript>().CloseButtonOnTap(null);
	}
	
	/// <summary>
	/// Reactivates the popup hidden by OnAddFriendButtonTap and fetches the friends list again.
	/// </summary>
	void AddFriendPopupOnClose()
	{
		gameObject.SetActive(true);
		RefreshFriendsList();
	}

	void OnNewFriendRequest(Request request)
	{
		// Only the editable mode lists requests, and inactive popups skip the rebuild.
		if (m_IsEditable && gameObject.activeInHierarchy)
		{
			PopulateFriends();
		}
	}
	
	void OnFrinedsListUpdated(FriendsCollection friends)
	{
		Debug.Log ("[FriendsEditPopup] OnFrinedsListUpdated: m_IsListInitialized: " + m_IsListInitialized
		           + " Friends: " + (NinjumpAPI.Friends == null ? 0 :NinjumpAPI.Friends.Count));
		
		// Ignored until the first PopulateFriends has run, and while the friends list is null or
		// empty.
		if (!m_IsListInitialized || NinjumpAPI.Friends == null || NinjumpAPI.Friends.Count == 0) {
			return;
		}
		
		if (gameObject.activeInHierarchy) 
		{
			// Clearing the flag stops PopulateFriends from showing the loading text.
			m_IsRefreshingFriendsList = false;
			PopulateFriends();
		}
	}
	
	void OnFriendsStatusUpdated(string userName)
	{
	}
	
	void OnFriendsPresenceStatusUpdated(string user, Schema.PlayerFriendStatus status)
	{
		if (string.IsNullOrEmpty(user) || !m_IsListInitialized || m_TotalItemsCount == 0 || m_DataSource == null)
		{
			return;
		}
		
		// Only friend rows, keyed with the _f suffix, hold presence. The list is repopulated even
		// when no row matches.
		string key = string.Format(FRIEND_KEY_FORMAT, user);
		if (m_DataSource.ContainsKey(key))
		{
			FriendsTableRowModel row = m_DataSource[key];
			row.m_CurrentOnlineStatus = status;
		}

		PopulateFriends();
	}

	void OnRefreshButtonTap(GameObject go)
	{
		RefreshFriendsList();
		ShowLoadingMessage();
	}
	
	void ShowLoadingMessage()
	{
		Vector3 statusMessagePosition  =  m_StatusMessage.cachedTransform.localPosition;
		if (this.m_TotalItemsCount == 0)
		{
			m_StatusMessage.text=ScriptLocalization.Get("Loading...");
			// The position depends on the list state: an empty list moves the message to one
			// height, and otherwise the height differs between the editable and non-editable
			// layouts.
			statusMessagePosition.y = 148;
		}
		else
		{
			m_StatusMessage.text=ScriptLocalization.Get("Refreshing...");
			statusMessagePosition.y = m_IsEditable ? -222 : -224;
		}
		m_StatusMessage.cachedTransform.localPosition = statusMessagePosition;
	}

	void RefreshFriendsListCallBack(FriendsCollection friends)
	{
		Util.Log("[FriendsPopup] RefreshFriendsListCallBack : Isdeactivated " + m_Deactivated);
		// Cleared before the deactivation check, so a later refresh can start even when this
		// result is dropped.
		m_IsRefreshingFriendsList = false;
		if (m_Deactivated || null == gameObject || !gameObject.activeInHierarchy || !enabled)
			return;
		
		PopulateFriends();
	}

	void OnMinimizeButtonTap(GameObject go)
	{
		if(m_IsPopupAnimating)
			return;
		
		if(m_IsMinimized)
		{
			MaximizePopup();
		}
		else
		{
			MinimizePopup();
		}
	}

	public void MinimizePopup()
	{
		if(m_IsPopupAnimating)
		{
			// A call made mid-animation is remembered and retried after 0.5 s. A later call
			// replaces the earlier one, so only the last requested direction runs, and a retry
			// that still finds the animation running schedules itself again.
			LastResizingAction = MinimizePopup;
			CancelInvoke("CheckAndRunLastresizingAction");
			Invoke("CheckAndRunLastresizingAction", 0.5f);
			return;
		}
		
		if(!m_IsMinimized)
		{
			m_IsPopupAnimating = true;
			m_FooterMoveAnim.PlayForward();
			m_MidSectionScaleAnim.PlayForward();
			m_MidSectionMoveAnim.PlayForward();
			m_ArrowRotationAnim.PlayForward();
			// The scroll view is hidden while minimized, and MaximizePopup shows it again before
			// expanding.
			m_FriendRequestsScrollView.gameObject.SetActive(false);
			m_IsMinimized = true;
			LastResizingAction = null;
		}
	}

	public void MaximizePopup()
	{
		if (m_IsPopupAnimating)
		{
			LastResizingAction = MaximizePopup;
			CancelInvoke("CheckAndRunLastresizingAction");
			Invoke("CheckAndRunLastresizingAction", 0.5f);
			return;
		}
		
		if(m_IsMinimized)
		{
			m_IsPopupAnimating = true;
			m_FooterMoveAnim.PlayReverse();
			m_MidSectionScaleAnim.PlayReverse();
			m_MidSectionMoveAnim.PlayReverse();
			m_ArrowRotationAnim.PlayReverse();
			m_FriendRequestsScrollView.gameObject.SetActive(true);
			m_IsMinimized = false;
			LastResizingAction = null;
		}
	}
	
	void CheckAndRunLastresizingAction()
	{
		CancelInvoke("CheckAndRunLastresizingAction");
		if (null == LastResizingAction)
			return;
		
		LastResizingAction();
	}

	public FriendsTableRowModel GetDataForCellIndex(int index, string userName)
	{
		// The data source is built lazily on the first lookup.
		if (m_DataSource == null || m_DataSource.Count == 0)
		{
			PopulateDataSource();
		}
		
		// The same index rule as OnTableRowUpdate picks the key. Unknown names get a new stored
		// row, so per-user state such as online or invite status persists across repopulations.
		if (m_IsEditable && index < m_FriendRequestCount)
		{
			string key = string.Format(FRIEND_REQUEST_KEY_FORMAT, userName);
			if (m_DataSource.ContainsKey(key))
			{
				return m_DataSource[key];
			}
			else 
			{
				FriendsTableRowModel newRow = new FriendsTableRowModel();
				newRow.m_UserName = userName;
				newRow.m_IsFriendRequest = true;
				m_DataSource.Add(key, newRow);
				return newRow;
			}
		}
		else 
		{
			string key = string.Format(FRIEND_KEY_FORMAT, userName);
			if (m_DataSource.ContainsKey(key))
			{
				return m_DataSource[key];
			}
			else 
			{
				FriendsTableRowModel newRow = new FriendsTableRowModel();
				newRow.m_UserName = userName;
				newRow.m_IsFriendRequest = false;
				m_DataSource.Add(key, newRow);
				return newRow;
			}
		}
	}

	private void PopulateDataSource()
	{		
		// Builds only when empty, so existing row models and their statuses are kept.
		if (m_DataSource != null && m_DataSource.Count > 0)
			return;
		
		if (m_DataSource == null)
		{
			m_DataSource = new Dictionary<string, FriendsTableRowModel>(10);
		}

		if (m_IsEditable && GameManager.Instance.RequestManagerInstance != null && GameManager.Instance.RequestManagerInstance.FriendRequests != null)
		{
			List<Request> requests = GameManager.Instance.RequestManagerInstance.FriendRequests;
			foreach (Request request in requests)
			{
				// Several requests from the same sender collapse into one row.
				string key = string.Format(FRIEND_REQUEST_KEY_FORMAT, request.SenderUsername);	
				if (!m_DataSource.ContainsKey (key))
				{
					FriendsTableRowModel newRow = new FriendsTableRowModel();
					newRow.m_UserName = request.SenderUsername;
					newRow.m_IsFriendRequest = true;
					m_DataSource.Add(key, newRow);
				}
			}
		}

		if (NinjumpAPI.Friends != null)
		{
			FriendsCollection friends = NinjumpAPI.Friends;
			foreach (PlayerFriend friend in friends)
			{
				string key = string.Format(FRIEND_KEY_FORMAT, friend.FriendsUsername);
				if (!m_DataSource.ContainsKey(key))
				{
					FriendsTableRowModel newRow = new FriendsTableRowModel();
					newRow.m_UserName = friend.FriendsUsername;
					newRow.m_IsFriendRequest = false;
					m_DataSource.Add(key, newRow);
				}
			}
		}
	}
}

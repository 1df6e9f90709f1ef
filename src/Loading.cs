/*
 * Runs in the Loading scene that ChangeScene opens when showLoading is true. Start clears several
 * singletons and shows a random character with its quote and pros and cons. For a Lobby target, it
 * first finds the best region and switches to an invited region on mismatch. It then loads the
 * gameplay map or CurrentScene asynchronously, while Update copies the operation's progress into
 * the bar. When m_WaitForRoomExit is set, loading waits until CheckAndCallStart sees the room left
 * or gives up, and then Start runs again.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class Loading : MonoBehaviour
{
    public BackgroundTextureScript m_Background;
    public GameObject              m_Character;
    public UILabel				   m_CName;
    public UILabel				   m_CQuote;
	public UILabel				   m_CPro;
	public UILabel				   m_CCon;
    public GameObject              m_ProConBG;
    /// <summary>
    /// Used once: after a mismatched region triggers the switch, it is reset to none.
    /// </summary>
    public static CloudRegionCode  m_IsJoiningInvitedRegion = CloudRegionCode.none;
	AsyncOperation	m_AsyncOperation;
	public UISprite m_ProgressBar;

	/// <summary>
	/// Set by SceneManager's invite flow after leaving a room. Start clears it, so the restarted
	/// Start goes on to load.
	/// </summary>
	public static bool m_WaitForRoomExit = false;

    private int m_RoomExitRetryCount;

	IEnumerator Start()
	{
		HUDManager.Instance = null;
		CameraControl.instance = null;
        Minimap.instance = null;

		m_Background.ShowLoading();
		m_ProgressBar.fillAmount = 0;
		
		System.GC.Collect ();

        m_RoomExitRetryCount = 0;
		
		LoadCharacter();

		if(June.SceneManager.CurrentScene == "Lobby") {
			if(JuneNetworkUtil.BestRegionCode == CloudRegionCode.none) {
				JuneNetworkUtil.GetRegionsAndFindBest(null);
				// yield return 0 waits one frame per check until the region search ends.
				while(JuneNetworkUtil.IsFindingBestRegion) {
					yield return 0;
				}
			}
		
			if(m_IsJoiningInvitedRegion != CloudRegionCode.none && JuneNetworking.IsRegionMismatch(m_IsJoiningInvitedRegion)) {
				JuneNetworking.ConnectToPhotonRegion(m_IsJoiningInvitedRegion);
				m_IsJoiningInvitedRegion = CloudRegionCode.none;
		
				while(JuneNetworking.m_IsSwitchingRegion) {
					yield return 0;
				}
			}
		}

        // The restart runs LoadCharacter and the region checks again before loading.
        if (m_WaitForRoomExit)
        {
            m_WaitForRoomExit = false;
            CheckAndCallStart();
            yield break;
        }

		// Only for Gameplay Scenes
		if(GameManager.Instance.m_GameState == GameState.GamePlay) {
			Resources.UnloadUnusedAssets();

			// Initiate Loading of Scene
			var daLevel = LevelManager.GetLevelInfoByLevelNumber (GameManager.Instance.m_CurrentGamePlayLevelNumber);
			var daMapName = daLevel.MapName;

			GameManager.m_LevelLoadStartTime = Time.time;

			m_AsyncOperation =		Application.LoadLevelAsync(daMapName);
		} else {
        	m_AsyncOperation =		Application.LoadLevelAsync(June.SceneManager.CurrentScene);
		}
        yield return m_AsyncOperation;
	}

	void Update()
	{
		if(m_AsyncOperation != null) {
			m_ProgressBar.fillAmount = m_AsyncOperation.progress;
		}
	}
	
	void LoadCharacter()
	{
		// Shuffles and takes the first entry. With no characters, the labels and animation stay as
		// they are.
		var daList = Util.Shuffle(CharacterManager.AllCharacters);
		if (daList == null || daList.Count == 0)
			return;
		Character daChar = daList[0];
		
		m_CName.text = daChar.Name;
		m_CQuote.text = daChar.Quote;

		// The pro/con labels need both tip and con to be non-empty. The "+ " or "- " prefix is
		// added before the localization lookup.
		if (string.IsNullOrEmpty(daChar.CharacterAttributes.Summary.CharacterTip) || string.IsNullOrEmpty(daChar.CharacterAttributes.Summary.CharacterCon)) {
            m_CPro.gameObject.SetActive(false);
			m_CCon.gameObject.SetActive(false);
            m_ProConBG.gameObject.SetActive(false);
        } else {
            m_CPro.gameObject.SetActive(true);
			m_CCon.gameObject.SetActive(true);
            m_ProConBG.gameObject.SetActive(true);
			m_CPro.text = ScriptLocalization.Get(string.Format("+ {0}", daChar.CharacterAttributes.Summary.CharacterTip));
			m_CCon.text = ScriptLocalization.Get(string.Format("- {0}", daChar.CharacterAttributes.Summary.CharacterCon));
		}
		
		SkeletonDataAsset daSkeletonDataAsset = null;
		
		daSkeletonDataAsset = AssetManager.Instance.GetSkeletonDataForFrontCharacterFromResources(daChar.CharacterAtlas);
		
		SkeletonAnimation daAnimation = m_Character.GetComponent < SkeletonAnimation > ();
		daAnimation.skeletonDataAsset =	daSkeletonDataAsset;
		daAnimation.Reset();
		daAnimation.state.SetAnimation(0, "Front", true);

		if (daChar.ColorableAttachments != null)
		{
			string colorString = daChar.DefaultCharacterColorValue;
			daChar.SetCharacterColor(daAnimation.skeleton, Util.GetColorByCode(colorString));
		}
	}
    #region If User has Exited in the Middle of Race We will keep retrying until user successfully exits
    void CheckAndCallStart()
    {
        // Cancels any queued retry so only one timer is pending.
        CancelInvoke("CheckAndCallStart");
        if ((PhotonNetwork.inRoom || PhotonNetwork.connectionStateDetailed == ClientState.Joining || PhotonNetwork.connectionStateDetailed == ClientState.Leaving))
        {
            // The count starts at 0 and retries while it is at most 10. That gives up to 11
            // LeaveRoom calls half a second apart, about 5.5 s, after which Start restarts even if
            // still in a room.
            if (m_RoomExitRetryCount <= 10)
            {
                m_RoomExitRetryCount++;
                JuneNetworkingManager.LeaveRoom(null);
                Invoke("CheckAndCallStart", 0.5f);
                return;
            }
        }
        StartCoroutine(Start());
    }
    #endregion
};

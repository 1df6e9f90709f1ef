// Part of the host: SplashScene, the game's first scene: the managers kept across scenes, with their
// inspector values, and the start script.
using System.Linq;
using UnityEngine;

public static partial class SceneTable
{
	static partial void RegisterBoot()
	{
		NoFill.Add("GameManager.m_IngameHumanPlayer");
		AddPrefab("Prefabs/Items/FriendRequest", FriendRequestTemplate);
		AddScene("SplashScene", () =>
		{
			// GameManager first: its Start asks for a session that SplashScreen's Init then replaces.
			var gm = Add("GameManager", typeof(AudioSource), typeof(GameManager), typeof(JuneNetworking)).GetComponent<GameManager>();
			gm.m_fGravity = 2400f;
			gm.m_fRespawnTime = 1.5f;
			gm.m_fGameFinishTimeThreshold = 10f;
			gm.m_GameInvitePrefab = gm.m_InRaceGameInvitePrefab = Resources.Load<GameObject>("Prefabs/Items/GameInvite");
			gm.m_FriendRequestPrefab = Resources.Load<GameObject>("Prefabs/Items/FriendRequest");
			gm.m_FriendOnlineNotificationPrefab = Resources.Load<GameObject>("Prefabs/Items/FriendOnlineNotification");
			var assets = Add("AssetManager", typeof(AssetManager)).GetComponent<AssetManager>();
			assets.m_FrontCharacterSkeletons = CharacterManager.AllCharacters.Select(c => new SkeletonDataAsset { name = c.CharacterAtlas + "FrontSkeletonData" }).ToList();
			assets.m_Cards = CardManager.AllCards.Select(c => (Texture)new Texture2D { name = c.CardImage }).ToList();
			Add("FlurryManager", typeof(FlurryManager));
			Add("SplashScreen", typeof(SplashScreen));
		});
	}

	/// <summary>A friend's request shown alone: it slides in (a still tween) and tells when it is being answered.</summary>
	static GameObject FriendRequestTemplate()
	{
		GameObject go = Add("FriendRequest", typeof(TweenPosition), typeof(FriendRequestPrefab));
		go.tag = "MainPrefab";
		var request = go.GetComponent<FriendRequestPrefab>();
		request.m_MovementTween = StillTween(go.GetComponent<TweenPosition>());
		request.ProcessingMessage = Add("ProcessingMessage", go, typeof(UILabel));
		request.ProcessingMessage.SetActive(false);
		return go;
	}
}

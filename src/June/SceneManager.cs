/*
 * Keeps a stack of scene names whose bottom entry is "MainMenu" and sends every load through
 * ChangeScene. ChangeScene records CurrentScene, then loads either that scene or the "Loading"
 * scene, which reads CurrentScene to load it asynchronously. Push, pop and pop-to adjust the stack
 * and then load, while RemoveTopSceneFromStack and PopScenesTill only trim it. At startup the
 * launch-option path reads pending notification data. A room invite is stored in SceneAttributes
 * and opens Lobby, and a launch scene opens Friends, Leagues or Store. Without a valid session,
 * both wait for NinjumpAPI.OnSessionReceived and act only if MainMenu is still loaded.
 */
using System.Collections.Generic;
using System;

namespace June
{
    public class SceneManager
    {
        /// <summary>
        /// Starts as "MainMenu" to match the initial bottom entry of the stack.
        /// </summary>
        public static string CurrentScene = "MainMenu";

        public static UnityEngine.Vector2 m_ScreenSize = UnityEngine.Vector2.zero;

        static Action OnUpdateStarted;
        static Action OnUpdateDisappearStarted;

        //Dictionary to send attributes to scene 
        public static Dictionary<string, object> SceneAttributes = new Dictionary<string, object>();

        //Replace with your own Scene Managment
        static Stack<string> _SceneStack = new Stack<string>(new string[] { "MainMenu" });

        /// <summary>
        /// When non-empty, it replaces CurrentScene as the VIA value of the Lobby analytics event.
        /// The invite flow sets it to "Push", and no code in this class clears it.
        /// </summary>
        public static string VIA_SCENE = string.Empty;

        /// <summary>
        /// Pushes the scene.
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        public static void PushScene(string sceneName, bool showLoading = false)
        {
            //Game Analytics code
            //Race-Lobby Event
            if (sceneName == "Lobby")
            {
                // For example, opening Lobby from Store with VIA_SCENE empty logs VIA "Store",
                // because CurrentScene still holds the scene being left.
                string viaScene = string.IsNullOrEmpty(VIA_SCENE) ? CurrentScene : VIA_SCENE;

                GameEvents.LogEvent(
                    "Race-Lobby",
                    new System.Collections.Generic.Dictionary<string, string> { { "Type", RaceType.RaceTypeFullStringWithType(GameManager.Instance.m_RaceType) }, { "VIA", viaScene } }
                );
            }

            _SceneStack.Push(sceneName);
            ChangeScene(sceneName, showLoading);
        }


        /// <summary>
        /// Pops the scene.
        /// </summary>
        public static void PopScene(bool showLoading = false)
        {
            // Never pops the last entry or a MainMenu top. With [Store, MainMenu] it pops to
            // MainMenu and loads it; with only [MainMenu] it reloads MainMenu.
            if (_SceneStack.Count > 1 && _SceneStack.Peek() != "MainMenu")
            {
                _SceneStack.Pop();
            }

            ChangeScene(_SceneStack.Peek(), showLoading);
        }

        /// <summary>
        /// Pops the scene and push new scene. 
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        public static void PopSceneTo(string sceneName, bool showLoading = false)
        {
            // Both branches load sceneName. Only a name already on the stack trims it, and an
            // absent name leaves the stack unchanged.
            if (_SceneStack.Contains(sceneName))
            {
                // The loop also stops at the first MainMenu entry, so a target lying below a
                // MainMenu entry stays under it.
                while (_SceneStack.Peek() != sceneName && _SceneStack.Peek() != "MainMenu")
                {
                    _SceneStack.Pop();
                }
                ChangeScene(sceneName, showLoading);
            }
            else
            {
                ChangeScene(sceneName, showLoading);
            }
        }

        /// <summary>
        /// Changes the scene.
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        public static void ChangeScene(string sceneName, bool showLoading = false)
        {
            Etcetera.EnableImmersiveMode();

            //update
            CurrentScene = sceneName;

            // CurrentScene is set first because, when showLoading is true, the Loading scene reads
            // it to choose what to load asynchronously.
            if (!showLoading)
                UnityEngine.Application.LoadLevel(CurrentScene);
            else
                UnityEngine.Application.LoadLevel("Loading");

            if (GoogleAnalyticsV4.instance != null)
                GoogleAnalyticsV4.instance.LogScreen(sceneName);

            if (null != GameManager.Instance)
            {
                GameManager.Instance.CheckAppUpdateAndChatStatus();
                GameManager.Instance.ChangeOnlineStatus(sceneName);
            }
        }

        /// <summary>
        /// Trims without loading and keeps at least one entry; unlike PopScene, it will pop a
        /// MainMenu top.
        /// </summary>
        public static void RemoveTopSceneFromStack()
        {
            if (_SceneStack.Count > 1)
            {
                _SceneStack.Pop();
            }
        }

        public static void PopScenesTill(string sceneName)
        {
            if (_SceneStack.Contains(sceneName))
            {
                while (_SceneStack.Peek() != sceneName && _SceneStack.Peek() != "MainMenu")
                {
                    _SceneStack.Pop();
                }
            }
        }

        public static bool ContainsScene(string sceneName)
        {
            return _SceneStack.Contains(sceneName);
        }

        /// <summary>
        /// debug method to print current scene stack
        /// </summary>
        public static void PrintStack()
        {
            var debug = string.Empty;
            foreach (var item in _SceneStack)
            {
                debug += item + ", ";
            }
            UnityEngine.Debug.Log("[SceneManager] SceneStack :" + debug);
        }

        #region LaunchOptions

        /// <summary>
        /// A pending room invite takes priority, and the launch scene is checked only when there is
        /// no invite room name.
        /// </summary>
        public static void CheckLaunchOptionsAndLoadScene()
        {
            if (CheckLaunchRoomName())
            {
                return;
            }
            CheckLaunchScene();
        }

        /// <summary>
        /// Returns true whenever an invite room name is present, even when Lobby is deferred until
        /// a session arrives, so the launch scene is skipped in that case.
        /// </summary>
        private static bool CheckLaunchRoomName()
        {
            if (string.IsNullOrEmpty(PushNotificationManager.LaunchRoomName))
            {
                return false;
            }

            UnityEngine.Debug.Log("[SceneManager] CheckLaunchRoomName: " + PushNotificationManager.LaunchRoomName + " userName: " + PushNotificationManager.LaunchUserName);

            //Push Notification Launch Code in case of Race invite from other user.
            Dictionary<string, object> daDict = new Dictionary<string, object>()
            {
                { "rm", PushNotificationManager.LaunchRoomName},
                { "un", PushNotificationManager.LaunchUserName},
                { "sn", PushNotificationManager.LaunchUserName},
                { "zn", "us"}
            };

            // The invite is built from the notification's room and user names and handed to later
            // scenes through SceneAttributes["GameInvite"].
            var daInvite = new Request(daDict, "race");

            // The old entry is removed first because Dictionary.Add throws on a duplicate key.
            if (SceneAttributes.ContainsKey("GameInvite"))
            {
                SceneAttributes.Remove("GameInvite");
            }

            SceneAttributes.Add("GameInvite", daInvite);

            GameManager.Instance.m_GameMode = GameMode.Multiplayer;
            GameManager.Instance.ChangeGameState(GameState.Menu);

            UnityEngine.GameObject daNetManager = UnityEngine.GameObject.Find("NetManager");
            if (daNetManager != null)
            {
                UnityEngine.Object.Destroy(daNetManager);
            }

            // Without a valid session the notification is not cleared, so HandleOnSessionReceived
            // can run this method again and find the same room name.
            if (NinjumpAPI.IsSessionValid)
            {
                // Trims to MainMenu so Lobby is pushed directly above it. "Push" then becomes the
                // Lobby event's VIA value.
                PopScenesTill("MainMenu");
                VIA_SCENE = "Push";

                // If still in a room, or connected but not in the lobby, it leaves and opens Lobby
                // through the Loading scene with m_WaitForRoomExit set, so Loading retries the
                // exit before loading Lobby.
                if (PhotonNetwork.inRoom || (PhotonNetwork.connected && PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby))
                {
                    PhotonNetwork.LeaveRoom();
                    Loading.m_WaitForRoomExit = true;
                    SceneManager.PushScene("Lobby", true);
                }
                else
                {
                    Loading.m_WaitForRoomExit = false;
                    SceneManager.PushScene("Lobby");
                }
                daInvite.IsDismissed = true;
                PushNotificationManager.ClearLaunchNotification();
            }
            else
            {
                NinjumpAPI.OnSessionReceived += HandleOnSessionReceived;
            }
            return true;
        }

        static void HandleOnSessionReceived()
        {
            // Unsubscribes first, so each subscription fires once. If MainMenu is not loaded, the
            // invite stays pending until the check is called again.
            NinjumpAPI.OnSessionReceived -= HandleOnSessionReceived;
            if (UnityEngine.Application.loadedLevelName == "MainMenu")
            {
                CheckLaunchRoomName();
            }
        }

        private static string s_PendingLaunchScene;
        private static string s_PendingStoreType;

        /// <summary>
        /// Removing before adding keeps at most one subscription, and a later call overwrites the
        /// pending scene and store type.
        /// </summary>
        private static void OpenSceneWhenSessionReceived(string scene, string storeType)
        {
            s_PendingLaunchScene = scene;
            s_PendingStoreType = storeType;
            NinjumpAPI.OnSessionReceived -= HandleOnSessionReceivedForScene;
            NinjumpAPI.OnSessionReceived += HandleOnSessionReceivedForScene;
        }

        private static void HandleOnSessionReceivedForScene()
        {
            NinjumpAPI.OnSessionReceived -= HandleOnSessionReceivedForScene;
            if (UnityEngine.Application.loadedLevelName == "MainMenu")
            {
                PopScenesTill("MainMenu");
                // A null store type, as the League path passes, leaves GameManager.StoreType
                // unchanged, while an empty string resets it.
                if (s_PendingStoreType != null)
                {
                    GameManager.StoreType = s_PendingStoreType;
                }
                PushScene(s_PendingLaunchScene);
            }
        }

        private static bool CheckLaunchScene()
        {
            // The notification is cleared even when no launch scene is given.
            if (string.IsNullOrEmpty(PushNotificationManager.LaunchSceneName))
            {
                PushNotificationManager.ClearLaunchNotification();
                return false;
            }

            // A stale "sceneSection" entry is removed first, so only the Friends case below leaves
            // one behind.
            if (SceneAttributes.ContainsKey("sceneSection"))
            {
                SceneAttributes.Remove("sceneSection");
            }

            // Scene and section are copied before ClearLaunchNotification so the routing below can
            // still use them.
            var sceneName = PushNotificationManager.LaunchSceneName;
            var sceneSection = PushNotificationManager.LaunchSceneSection;

            PushNotificationManager.ClearLaunchNotification();

            // Comparisons ignore case, so "mainmenu" matches. MainMenu with no section needs no
            // navigation and returns false.
            if (string.Compare(sceneName, "MainMenu", true) == 0 && string.IsNullOrEmpty(sceneSection))
            {
                return false;
            }

            // MainMenu with section Friends stores the section and loads MainMenu through
            // PopSceneTo. Other MainMenu sections fall through to false.
            if (string.Compare(sceneName, "MainMenu", true) == 0 && string.Compare(sceneSection, "Friends", true) == 0)
            {
                SceneAttributes.Add("sceneSection", "Friends");
                PopSceneTo("MainMenu");
                return true;
            }
            else if (string.Compare(sceneName, "League", true) == 0)
            {
                // The launch name "League" opens the "Leagues" scene; without a session it waits
                // through OpenSceneWhenSessionReceived.
                if (NinjumpAPI.IsSessionValid)
                {
                    PopScenesTill("MainMenu");
                    PushScene("Leagues");
                }
                else
                {
                    // wait for the session then open the scene
                    OpenSceneWhenSessionReceived("Leagues", null);
                }
                return true;
            }
            else if (string.Compare(sceneName, "Store", true) == 0 && string.IsNullOrEmpty(sceneSection))
            {
                if (NinjumpAPI.IsSessionValid)
                {
                    PopScenesTill("MainMenu");
                    GameManager.StoreType = string.Empty;
                    PushScene("Store");
                }
                else
                {
                    OpenSceneWhenSessionReceived("Store", string.Empty);
                }
                return true;
            }
            else if (string.Compare(sceneName, "Store", true) == 0 && string.Compare(sceneSection, "Offers", true) == 0)
            {
                if (NinjumpAPI.IsSessionValid)
                {
                    PopScenesTill("MainMenu");
                    GameManager.StoreType = "Offers";
                    PushScene("Store");
                }
                else
                {
                    OpenSceneWhenSessionReceived("Store", "Offers");
                }
                return true;
            }

            return false;
        }
        #endregion
    }

    public class SceneLoadAttributes
    {
        public const string CHARACTER_NAME = "characterName";
        public const string VIA_SCENE = "viaScene";
        public const string SCENE_SECTION = "sceneSection";
    }
}

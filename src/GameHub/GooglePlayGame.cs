/*
 * Wraps Prime31's Play Game Services plugin as an IGameHub. Login is asynchronous: it stores the
 * caller's callback and calls authenticate. The GPGManager events subscribed in the constructor
 * later report the outcome through the Handle methods, which invoke that stored callback and raise
 * OnLogin. The local player's info is fetched lazily and cached until Logout or a sign-out event
 * clears it. This class sets State to LoggedOut, NoAccounts or LoggingIn, and the achievement
 * calls are skipped silently while not signed in.
 */
using System;
using UnityEngine;

namespace GameHub
{
    public class GooglePlayGame : IGameHub
    {
        #region Properties

        /// <summary>
        /// Lazily cached: the plugin is queried only once signed in, and because the cache test is
        /// for null, a null result is fetched again on the next read.
        /// </summary>
        protected Prime31.GPGPlayerInfo GooglePlayerInfo
        {
            get
            {
                if (_GooglePlayerInfo == null && IsLoggedIn)
                {
                    _GooglePlayerInfo = Prime31.PlayGameServices.getLocalPlayerInfo();
                }

                return _GooglePlayerInfo;
            }
        }

        #endregion //Properties

        #region Game Hub Properties

        public override GameHubType Type
        {
            get { return GameHubType.GooglePlayGames; }
        }

        public override string Id
        {
            // An empty player id or name is reported as null, the same as missing info, so callers
            // need only a null check.
            get { return (GooglePlayerInfo != null && !string.IsNullOrEmpty(GooglePlayerInfo.playerId)) ? GooglePlayerInfo.playerId : null; }
        }

        public override string Alias
        {
            get { return (GooglePlayerInfo != null && !string.IsNullOrEmpty(GooglePlayerInfo.name)) ? GooglePlayerInfo.name : null; }
        }

        public override bool IsLoggedIn
        {
            get { return Prime31.PlayGameServices.isSignedIn(); }
        }

        public override bool IsLoginViewPresent
        {
            get { return IsLoggedIn ? false : true; }
        }

        #endregion //Game Hub Properties

        #region Game Hub Functions

        public GooglePlayGame(Action<string, Action<Player>> fetchPlayer, Func<string> fetchId) : base(fetchPlayer, fetchId) {
            Debug.Log("[GooglePlayGame] - Ctor"); 
            // Starting at LoggedOut lets the LoggingIn guard in Login pass the first attempt.
            State = GameHubState.LoggedOut;
            // Subscribes to the plugin's static GPGManager events, which deliver the result of
            // authenticate to this instance.
            AddEvents();
        }

        protected override void Login(Action<bool, string> callback)
        {
            Debug.Log("[GooglePlayGame] Login");

            // Without a Google account on the device, the caller gets false and a user-facing
            // message straight away; OnLogin is not raised on this path.
            if (!Etcetera.CheckIfAccountPresent())
            {
                State = GameHubState.NoAccounts;
                Debug.Log("[GooglePlayGame] No Accounts Detected");
                callback(false, Messeges.Please_login_to_a_Google_Account_via_your_device_settings_);
                return;
            }

            // A Login made while another is pending is ignored entirely, so its callback is never
            // called; only the first callback is stored.
            if (State != GameHubState.LoggingIn)
            {
                State = GameHubState.LoggingIn;
                Debug.Log("[GooglePlayGame] - Login");
                _loginCallback = callback;
                Debug.Log("[GooglePlayGame] - Login calling authenticate");
                // When already signed in, no plugin call is made: the success handler runs
                // directly with the current Id, so the login completes synchronously.
                if (IsLoggedIn)
                {
                    HandleAuthenticationSucceededEvent(Id);
                }
                else
                {
                    Prime31.PlayGameServices.authenticate();
                }
            }
        }

        public override void ShowLoginView()
        {
            // Unlike Login, this neither changes State nor stores a callback; the outcome arrives
            // only through the event handlers.
            if (!IsLoggedIn && Etcetera.CheckIfAccountPresent())
            {
                Prime31.PlayGameServices.authenticate();
            }
        }
        
        public override void Logout()
        {
            base.Logout();
            // Clearing the cache makes the next read of GooglePlayerInfo fetch the info of whoever
            // signs in next.
            _GooglePlayerInfo = null;
            Prime31.PlayGameServices.signOut();
        }

        public override void ShowAchievementsView()
        {
            if (IsLoggedIn) { Prime31.PlayGameServices.showAchievements(); }
        }

        public override void UpdateAchievement(string achievementId, float value)
        {
            // The plugin takes whole steps, so value goes through Convert.ToInt32, which rounds to
            // nearest with ties to even: 2.5 becomes 2 and 3.5 becomes 4.
            if (IsLoggedIn) { Prime31.PlayGameServices.incrementAchievement(achievementId, Convert.ToInt32(value)); }
        }

        public override void UnlockAchievement(string achievementId)
        {
            if (IsLoggedIn) { Prime31.PlayGameServices.unlockAchievement(achievementId, true); }
        }
        
        public override void RevealAchievement(string achievementId)
        {
            if (IsLoggedIn) { Prime31.PlayGameServices.revealAchievement(achievementId); }
        }

        #endregion //Game Hub Functions

        #region Private

        // Properites
        private Prime31.GPGPlayerInfo _GooglePlayerInfo;
        private Action<bool, string> _loginCallback;

        #region Events

        ~GooglePlayGame()
        {
            RemoveEvents();
        }

        private void AddEvents()
        {
            Prime31.GPGManager.authenticationSucceededEvent += HandleAuthenticationSucceededEvent;
            Prime31.GPGManager.authenticationFailedEvent    += HandleAuthenticationFailedEvent;
            Prime31.GPGManager.userSignedOutEvent           += HandleUserSignedOutEvent;
        }

        private void RemoveEvents()
        {
            Prime31.GPGManager.authenticationSucceededEvent -= HandleAuthenticationSucceededEvent;
            Prime31.GPGManager.authenticationFailedEvent    -= HandleAuthenticationFailedEvent;
            Prime31.GPGManager.userSignedOutEvent           -= HandleUserSignedOutEvent;
        }

        /// <summary>
        /// Used both by the plugin event and by the already-signed-in path in Login. _loginCallback
        /// is not cleared here, so a later success or failure event invokes it again.
        /// </summary>
        private void HandleAuthenticationSucceededEvent(string userId) {
            Debug.Log("[GooglePlayGame] HandleAuthenticationSucceededEvent : " + userId);
            if (_loginCallback != null) { _loginCallback(true, string.Empty); }
            RaiseOnLogin(true, string.Empty);
        }
        
        /// <summary>
        /// The plugin's error string is passed unchanged to the stored callback and to the OnLogin
        /// listeners.
        /// </summary>
        private void HandleAuthenticationFailedEvent(string error) {
            Debug.Log("[GooglePlayGame] HandleAuthenticationFailedEvent : " + error);
            if (_loginCallback != null) { _loginCallback(false, error); }
            RaiseOnLogin(false, error);
        }

        /// <summary>
        /// A sign-out reported by the plugin drops the cached player info, so Id and Alias become
        /// null, and raises OnLogout.
        /// </summary>
        private void HandleUserSignedOutEvent() {
            Debug.Log("[GooglePlayGame] HandleUserSignedOutEvent");
            _GooglePlayerInfo = null;
            RaiseOnLogout();
        }

        #endregion //Events
            
        #endregion //Private
    }
}

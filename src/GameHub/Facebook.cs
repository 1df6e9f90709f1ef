/*
 * Adapts the Facebook SDK to the IGameHub base class: identity and login state are read straight
 * from the SDK singleton, and Login goes through the SDK's login callback. A flag kept in
 * LocalStorage records that a login was started and its callback not yet received. If a new
 * instance finds the flag still set and the SDK reports a logged-in user, it loads the profile,
 * runs the base LoginCallback and raises OnLogin. A login whose callback never reached the earlier
 * instance is therefore still completed.
 */
using System;

namespace GameHub
{
    public class Facebook : IGameHub
    {
        #region Properties

        /// <summary>
        /// Persisted through LocalStorage rather than held in a field, so the value outlives this
        /// object and is seen by the constructor of the next instance.
        /// </summary>
        private static bool _IsWaitingForCallback
        {
            get { return LocalStorage.Instance.GetBoolOrDefault("facebook_callback"); }
            set { LocalStorage.Instance.SetBool("facebook_callback", value); }
        }

        #endregion //Properties

        #region Game Hub Properties

        public override GameHubType Type
        {
            get { return GameHubType.Facebook; }
        }
        
        public override string Id
        {
            get { return FacebookSDK.Instance.UserId; }
        }
        
        public override string Alias
        {
            get { return FacebookSDK.Instance.Name; }
        }
        
        public override bool IsLoggedIn
        {
            get { return FacebookSDK.Instance.IsLoggedIn; }
        }

        /// <summary>
        /// Always false, matching the empty ShowLoginView: this hub has no separate login view to
        /// track.
        /// </summary>
        public override bool IsLoginViewPresent
        {
            get { return false; }
        }
        
        #endregion //Game Hub Properties

        #region Game Hub Functions

        public Facebook(Action<string, Action<Player>> fetchPlayer, Func<string> fetchId) : base(fetchPlayer, fetchId)
        {
            Util.Log("[Facebook-GameHub] IsWaiting : " + _IsWaitingForCallback);

            if (_IsWaitingForCallback)
            {
                // Cleared before recovery starts, so later constructions do not try to recover the
                // same pending login again.
                _IsWaitingForCallback = false;

                if (FacebookSDK.Instance.IsLoggedIn)
                {
                    FacebookSDK.Instance.LoadUserProfile((profile)=>
                        {
                            LoginCallback(true, string.Empty, fetchPlayer, fetchId, (state)=>
                                {
                                    RaiseOnLogin(true, string.Empty);
                                });
                        });
                }
            }
        }

        protected override void Login(Action<bool, string> callback)
        {
            // Set before calling the SDK, so if the callback never arrives a later instance's
            // constructor finds the flag and finishes the login.
            _IsWaitingForCallback = true;
            FacebookSDK.Instance.Login((success) =>
                {
                    _IsWaitingForCallback = false;

                    // The caller's callback runs before the OnLogin listeners, and both receive a
                    // null message whether or not the login succeeded.
                    if (callback != null) { callback(success, null); }
                    RaiseOnLogin(success, null);
                });
        }

        public override void Logout()
        {
            base.Logout();
            FacebookSDK.Instance.Logout();
            RaiseOnLogout();
        }

        public override void ShowLoginView()
        {
            /* Not Required */
        }
        
        #endregion //Game Hub Functions
    }
}

using System;

namespace GameHub
{
    /// <summary>
    /// A sign-in service. A login looks up the player that the service id belongs to and sets State
    /// from how that player matches the username in the keychain.
    /// </summary>
    public abstract class IGameHub
    {
        #region Properties

        private Action<string, Action<Player>> _FetchPlayer;
        private Func<string> _FetchId;

        public event Action<bool, string> OnLogin;

        public abstract GameHubType Type { get; }
        public abstract string Id { get; }
        public abstract string Alias { get; }
        public abstract bool IsLoggedIn { get; }
        public abstract bool IsLoginViewPresent { get; }

        public GameHubState State { get; protected set; }

        /// <summary>
        /// The player that the service id belongs to, found by the last login (null if none).
        /// </summary>
        public Player AssociatedPlayer { get; protected set; }

        #endregion //Properties

        #region Game Hub Functions

        protected IGameHub(Action<string, Action<Player>> fetchPlayer, Func<string> fetchId)
        {
            _FetchPlayer = fetchPlayer;
            _FetchId = fetchId;
            State = GameHubState.LoggedOut;
        }

        public void Login(Action<GameHubState> callback)
        {
            Login((success, error) => LoginCallback(success, error, _FetchPlayer, _FetchId, callback));
        }

        protected abstract void Login(Action<bool, string> callback);

        /// <summary>
        /// A refused login leaves NoAccounts and LoginViewPresent as the hub set them, else Failed.
        /// A service id that the profile already holds is Success at once; otherwise the player it
        /// belongs to is fetched: none gives Unlinked (NewUser without a username), one with no
        /// username here gives Found, the same username Success, another one Mismatch.
        /// </summary>
        protected void LoginCallback(bool success, string error, Action<string, Action<Player>> fetchPlayer, Func<string> fetchId, Action<GameHubState> callback)
        {
            Util.Log("[GameHub] " + Type + " login: " + success + " " + error);
            if (!success)
            {
                if (State != GameHubState.NoAccounts && State != GameHubState.LoginViewPresent)
                {
                    State = GameHubState.Failed;
                }
                if (callback != null) { callback(State); }
                return;
            }

            string username = GameHubManager.UsernameInKeyChain;
            if (!string.IsNullOrEmpty(Id) && Id == fetchId() && !string.IsNullOrEmpty(username))
            {
                State = GameHubState.Success;
                if (callback != null) { callback(State); }
                return;
            }

            fetchPlayer(Id, (player) =>
                {
                    AssociatedPlayer = player;
                    if (player == null)
                    {
                        State = string.IsNullOrEmpty(username) ? GameHubState.NewUser : GameHubState.Unlinked;
                    }
                    else if (string.IsNullOrEmpty(username))
                    {
                        State = GameHubState.Found;
                    }
                    else if (string.Equals(player.Name, username, StringComparison.OrdinalIgnoreCase))
                    {
                        State = GameHubState.Success;
                    }
                    else
                    {
                        State = GameHubState.Mismatch;
                        PlayerProfile.MismatchName = player.Name;
                        if (Type == GameHubType.Facebook) { PlayerProfile.IsFacebookMismatchAvailable = true; }
                        else { PlayerProfile.IsGameCenterMismatchAvailable = true; }
                    }
                    if (callback != null) { callback(State); }
                });
        }

        public void UpdateState(GameHubState state)
        {
            State = state;
        }

        public virtual void Logout()
        {
            State = GameHubState.LoggedOut;
            AssociatedPlayer = null;
        }

        public abstract void ShowLoginView();

        public virtual void ShowAchievementsView() { }
        public virtual void UpdateAchievement(string achievementId, float value) { }
        public virtual void UnlockAchievement(string achievementId) { }
        public virtual void RevealAchievement(string achievementId) { }

        protected void RaiseOnLogin(bool success, string error)
        {
            if (OnLogin != null) { OnLogin(success, error); }
        }

        protected void RaiseOnLogout()
        {
        }

        #endregion //Game Hub Functions
    }
}

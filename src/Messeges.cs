/// <summary>
/// The user-facing texts of the game. Texts used with string.Format take the placeholders noted.
/// </summary>
public static class Messeges
{
	/// <summary>
	/// Each text is a const, so its value is built into every caller when that caller is compiled;
	/// a changed value reaches another assembly only once that assembly is rebuilt. OK, Ok and Okay
	/// are separate constants, so changing one casing leaves the others as they are.
	/// </summary>
	public const string OK = "OK";
	public const string Ok = "Ok";
	public const string Okay = "Okay";
	public const string YES = "YES";
	public const string NO = "NO";
	public const string Yes = "Yes";
	public const string No = "No";
	public const string Cancel = "Cancel";
	public const string Connect = "Connect";
	public const string Done = "Done";
	public const string Error = "Error";
	public const string Free = "Free";
	public const string info = "Info";
	public const string Login = "Login";
	public const string LOGOUT = "LOGOUT";
	public const string QUIT = "QUIT";
	public const string SELECT = "SELECT";
	public const string SELECTED = "SELECTED";
	public const string Update = "Update";
	public const string View = "View";
	public const string View_Offer = "View Offer";
	/// <summary>
	/// Race_Now, like the other button texts here, has no braces, so string.Format with any
	/// arguments returns it unchanged.
	/// </summary>
	public const string Race_Now = "Race Now";
	public const string WARNING = "WARNING";
	public const string Facebook = "Facebook";
	public const string Facebook_Login = "Facebook Login";
	public const string Facebook_Login_failed_ = "Facebook login failed.";
	public const string Failed_to_update_Facebook_details_Please_try_again = "Failed to update Facebook details. Please try again.";
	public const string This_Facebook_Id_is_already_associated_with_another_account__Please_login_from_Settings_ = "This Facebook ID is already associated with another account. Please log in from Settings.";
	public const string Please_login_to_a_Google_Account_via_your_device_settings_ = "Please log in to a Google account via your device settings.";
	public const string NOT_SIGNED_IN = "NOT SIGNED IN";
	public const string PLEASE_LOGIN_TO_GOOGLE_ACCOUNT_TO_PURCHASE = "Please log in to a Google account to purchase.";
	public const string SET_PASSWORD = "SET PASSWORD";
	public const string Email_not_configured = "Email not configured";
	public const string You_need_to_have_Email_configured_on_your_device_ = "You need to have email configured on your device.";
	/// <summary>
	/// Unlike the provider-neutral log-out text two lines below, these two name their provider in
	/// the text itself and take no arguments.
	/// </summary>
	public const string LOG_OUT_MESSAGE_GOOGLE_PLAY_LOGGEDIN = "You are logged in with Google Play. Do you want to log out?";
	public const string LOG_OUT_MESSAGE_FOR_FACEBOOK_LOGGED_IN = "You are logged in with Facebook. Do you want to log out?";
	/// <summary>{0}: the social provider.</summary>
	public const string LOG_OUT_MESSAGE_FOR_FACEBOOK_OR_OTHER_LOGGEDIN = "You are not logged in with Facebook or {0}, so your progress is not synced. Do you want to log out?";
	/// <summary>{0}: the social provider, {1}: the player name.</summary>
	public const string LOGOUT_MESSEGE_WITHOUT_SYNCHING = "Without {0}, the progress of {1} will be lost when you log out. Log out anyway?";
	public const string QUIT_GAME_MESSAGE = "Do you want to quit the game?";
	public const string NEW_VERSION_TITLE = "New version";
	public const string NEW_VERSION_MESSAGE = "A new version of the game is available. Please update to keep playing.";
	public const string Can_t_connect = "Can't connect";
	public const string CONNECTING_MESSAGE = "Connecting...";
	public const string DISCONNECTED = "DISCONNECTED";
	public const string DISCONECTEDFROMSERVER = "Disconnected from the server.";
	public const string GENERIC_NETWORK_ERROR_HEADER = "Network error";
	public const string SESSION_INVALID = "Your session is no longer valid. Please connect again.";
	public const string Your_account_has_been_used_on_another_device__Login_again_to_start_playing_ = "Your account has been used on another device. Log in again to start playing.";
	public const string Weak_network = "Weak network";
	public const string Weak_network__Cannot_load_offer_ = "Weak network. Cannot load the offer.";
	public const string EXITGAME = "You left the game.";
	public const string GAME_CLOSED_HEADER = "Game closed";
	public const string HOST_LEFT_GAME = "The host left the game.";
	public const string ALL_OTHER_PLAYERS_DISCONNECTED = "All other players disconnected.";
	/// <summary>{0}: the player who left.</summary>
	public const string PLAYER_LEFT_THE_GAME = "{0} left the game.";
	public const string COULD_NOT_JOIN_ROOM = "Could not join the game.";
	public const string CREATING_GAME = "Creating game...";
	public const string CREATING_NEW_GAME = "Creating a new game...";
	public const string INVITE_AND_START = "Invite friends and start";
	/// <summary>{0}: the player whose game is joined.</summary>
	public const string JOINING_GAME_FORMAT = "Joining {0}'s game...";
	public const string SEARCHING_FOR_GAME = "Searching for a game...";
	public const string WAITING_FOR_HOST_TO_START = "Waiting for the host to start...";
	public const string WAITING_FOR_PLAYERS = "Waiting for players...";
	public const string WAITING_FOR_PLAYERS_TO_JOIN = "Waiting for players to join...";
	public const string MAX_FRIEND_LIMIT_HEADER = "Friend limit reached";
	public const string MAX_FRIEND_LIMIT_MESSAGE = "You have reached the maximum number of friends.";
	public const string League_not_found = "League not found";
	public const string League_was_not_found_trying_to_fetch_again = "League was not found, trying to fetch it again.";
	public const string MY_CARDS = "MY CARDS";
	/// <summary>
	/// The text ends with a space and has no placeholder, so whatever is appended to it is
	/// separated by that space; string.Format would insert nothing into it.
	/// </summary>
	public const string This_feature_unlocks_at_level_ = "This feature unlocks at level ";
	/// <summary>{0}: the day number.</summary>
	public const string Day_count_reward = "Day {0} reward";
	public const string NOT_ENOUGH_COINS = "NOT ENOUGH COINS";
	public const string NOT_ENOUGH_JADE = "NOT ENOUGH JADE";
	/// <summary>{0}: the coins received.</summary>
	public const string TRADE_JADE_FOR_COINS = "Trade jade for {0} coins?";
	/// <summary>{0}: the jade amount, {1}: its price.</summary>
	public const string BUY_JADE_FOR = "Buy {0} jade for {1}?";
	public const string In_App_Purchases = "In-App Purchases";
	public const string VERIFYING_PURCHASE_MESSAGE = "Verifying purchase...";
	public const string PURCHASE_FAILED_HEADER = "Purchase failed";
	public const string PURCHASE_FAILED_MESSAGE = "The purchase failed. Please try again.";
	public const string INAPP_PURCHASE_FAILED_MESSAGE = "The in-app purchase failed. Please try again.";
	public const string RESTORE_PURCHASE_FAILED = "Restoring purchases failed.";
	public const string Restore_Purchases = "Restore Purchases";
	public const string Restore_Purchase_complete = "Restore purchase complete.";
	public const string Card_MegaPack = "Card Mega Pack";
	public const string CARD_MEGA_PACK_PURCHASE_ERROR = "The card mega pack could not be purchased.";
	public const string Purchase_successfull_see_new_cards_in_your_collection = "Purchase successful! See the new cards in your collection.";
	/// <summary>{0}: the character name.</summary>
	public const string Your_purchase_was_successful_go_race_with_your_new_costume = "Your purchase was successful! Go race with your new costume, {0}.";
	/// <summary>{0}: the character name.</summary>
	public const string Unlock_character_first = "Unlock {0} first.";
	public const string Updating_Costume = "Updating costume...";
	public const string Updating_taunt = "Updating taunt...";
	public const string Error_while_updating_taunt = "Error while updating the taunt.";
	public const string MY_SHIELD = "My shield";
	public const string YOUR_SHIELD = "Your shield";
	public const string GOLDEN_SHIELD = "Golden shield";
	/// <summary>{0}: the shield, {1}: the player who fired.</summary>
	public const string HA_HA_SAVED_BY_SHIELD = "Ha ha! {0} saved me from you, {1}!";
	/// <summary>{0}: the shield, {1}: the player it protected.</summary>
	public const string SHIELD_PROTECTED_YOU = "{0} protected you, {1}!";
	/// <summary>{0}: the opponent.</summary>
	public const string OPPONENT_PUNCHED_YOU_AWAY = "{0} punched you away!";
	/// <summary>{0}: the opponent.</summary>
	public const string YOU_PUNCHED_OPPONENT_AWAY = "You punched {0} away!";
	/// <summary>{0}: the puncher, {1}: the one punched.</summary>
	public const string PLAYER1_PUNCHED_2_AWAY = "{0} punched {1} away!";
	/// <summary>{0}: the opponent, {1}: the distance.</summary>
	public const string OPPONENT_SENT_YOU_DISTANCE_BACK_PORTAL = "{0} sent you {1:0}m back with a portal!";
	/// <summary>{0}: the opponent, {1}: the distance.</summary>
	public const string YOU_SENT_OPPONENT_DISTANCE_BACK_PORTAL = "You sent {0} {1:0}m back with a portal!";
	/// <summary>{0}: the sender, {1}: the one sent back, {2}: the distance.</summary>
	public const string PLAYER1_SENT_2_DISTANCE_BACK_PORTAL = "{0} sent {1} {2:0}m back with a portal!";
	/// <summary>{0}: the opponent.</summary>
	public const string OPPONENT_SLOWED_TIME = "{0} slowed down time!";
	/// <summary>
	/// Unlike OPPONENT_SLOWED_TIME just above, this one has no {0}, so it is used as is.
	/// </summary>
	public const string YOU_SLOWED_TIME = "You slowed down time!";
}

/// <summary>
/// How far the player is through the tutorial, kept in local storage.
/// </summary>
public class Tutorial
{
    /// <summary>
    /// The enum is stored as its int value under "tutorial_state", so renumbering TutorialState
    /// members changes what a saved value reads back as.
    /// </summary>
    public static TutorialState State
    {
        get { return (TutorialState)LocalStorage.Instance.GetIntOrDefault("tutorial_state"); }
        set { LocalStorage.Instance.SetInt("tutorial_state", (int)value); }
    }

    /// <summary>
    /// Every property here reads or writes LocalStorage on each access and keeps no copy.
    /// UserRegistrationPopupScript.BackButtonOnTap checks IsComplete.
    /// </summary>
    public static bool IsComplete
    {
        get { return LocalStorage.Instance.GetBoolOrDefault("tutorial_complete"); }
        set { LocalStorage.Instance.SetBool("tutorial_complete", value); }
    }

    public static bool FirstRaceTutorialShown
    {
        get { return LocalStorage.Instance.GetBoolOrDefault("tutorial_first_race_shown"); }
        set { LocalStorage.Instance.SetBool("tutorial_first_race_shown", value); }
    }

    public static bool AddFriendTutorialShown
    {
        get { return LocalStorage.Instance.GetBoolOrDefault("tutorial_add_friend_shown"); }
        set { LocalStorage.Instance.SetBool("tutorial_add_friend_shown", value); }
    }

    /// <summary>
    /// Race1Position and Race1XP are sent with the new player's details in
    /// UserRegistrationPopupScript.Register.
    /// </summary>
    public static int Race1Position
    {
        get { return LocalStorage.Instance.GetIntOrDefault("tutorial_race1_pos"); }
        set { LocalStorage.Instance.SetInt("tutorial_race1_pos", value); }
    }

    public static int Race1XP
    {
        get { return LocalStorage.Instance.GetIntOrDefault("tutorial_race1_xp"); }
        set { LocalStorage.Instance.SetInt("tutorial_race1_xp", value); }
    }
}

using System.Collections.Generic;
using Schema = NinjumpDash.APISchemas;

/// <summary>
/// A friend from the server ("un" username); the chat tells whether they are online or racing.
/// </summary>
public class PlayerFriend : BaseModel
{
    public PlayerFriend(IDictionary<string, object> doc) : base(doc)
    {
    }

    public string FriendsUsername
    {
        get { return GetString("un"); }
    }

    public Schema.PlayerFriendStatus Status { get; set; } = Schema.PlayerFriendStatus.Offline;

    public bool IsOnline
    {
        get { return Status != Schema.PlayerFriendStatus.Offline; }
    }
}

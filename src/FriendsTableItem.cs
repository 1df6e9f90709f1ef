using UnityEngine;

/// <summary>
/// Base of the rows of the friends tables.
/// </summary>
public class FriendsTableItem : MonoBehaviour
{
}

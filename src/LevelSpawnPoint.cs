using UnityEngine;

/// <summary>
/// A start place on a map; racers take the free ones in order of m_iStartingPosition.
/// </summary>
public class LevelSpawnPoint : MonoBehaviour
{
	public int m_iStartingPosition;
	public bool m_bIsOccupied;
}

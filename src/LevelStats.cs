using System;

/// <summary>
/// The stats kept for one level, found by its number.
/// </summary>
[Serializable]
public class LevelStats
{
	public int m_iLevelNumber;
}

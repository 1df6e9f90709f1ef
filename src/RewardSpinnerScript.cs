using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Spins a glow over the RewardSpinnerItem tiles under it and stops on the final tile, which shows
/// the reward (a currency, a card count or a character's atlas name).
/// </summary>
public class RewardSpinnerScript : MonoBehaviour
{
	const float SPIN_TIME = 2f;
	const float STEP_TIME = 0.1f;

	public string RewardType;
	public string RewardValue;
	public UILabel m_RewardLabel;
	public GameObject m_OkButton;

	void Awake()
	{
		UIEventListener.Get(m_OkButton).onClick = go => gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
		m_RewardLabel.text = string.Empty;
		m_OkButton.SetActive(false);
		StartCoroutine(Spin());
	}

	IEnumerator Spin()
	{
		RewardSpinnerItem[] tiles = GetComponentsInChildren<RewardSpinnerItem>(true);
		int final = Array.FindIndex(tiles, t => t.m_IsFinalTile);
		final = final < 0 ? tiles.Length - 1 : final;
		for (int i = 0, step = 0; tiles.Length > 0; i = (i + 1) % tiles.Length, step++)
		{
			foreach (RewardSpinnerItem tile in tiles)
			{
				tile.m_Glow.SetActive(tile == tiles[i]);
			}
			if (i == final && step * STEP_TIME >= SPIN_TIME)
			{
				tiles[i].m_ItemSprite.spriteName = RewardType == "character" ? RewardValue : RewardType;
				break;
			}
			yield return new WaitForSeconds(STEP_TIME);
		}
		m_RewardLabel.text = RewardType == "character" ? RewardValue : string.Format("{0} x{1}", RewardType, RewardValue);
		m_OkButton.SetActive(true);
	}
}

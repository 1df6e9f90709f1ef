/*
 * Shows one character at a time from CharacterManager's list, tracking a focused index and a
 * colour value. The previous and next buttons wrap the index, the colour button cycles the focused
 * character's colours, and each change goes through Refresh, which sets the name and the action
 * button's label. SetPosition does nothing until Start has loaded the list and set m_IsPopulated.
 * The action tap raises the select event when both the character and the colour are owned, and the
 * buy event otherwise, leaving the purchase to the host screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The character carousel: previous/next scroll through the characters, the colour button through
/// the focused character's colours, and the action button selects an owned character and colour
/// or asks to buy them. The host screen answers through the events.
/// </summary>
public class CharacterSelectCarouselControl : MonoBehaviour
{
	public event Action<Character, string> OnCharacterBuyTap;
	public event Action<Character, string> OnCharacterSelectTap;
	public event Action<Character> OnCharacterScrollEnd;
	public event Action RefreshHud;

	public float cellWidth;
	public bool m_IsPopulated;
	public FBConnectScript m_FBConnect;

	public UILabel m_CharacterName;
	public UILabel m_ActionButtonLabel;
	public GameObject m_ActionButton;
	public GameObject m_PreviousButton;
	public GameObject m_NextButton;
	public GameObject m_ColorButton;

	List<Character> m_Characters;
	int m_Index;
	string m_Color;

	public bool FBConnectPopupShown
	{
		get { return m_FBConnect.gameObject.activeSelf; }
	}

	Character Focused
	{
		get { return m_Characters[m_Index]; }
	}

	void Awake()
	{
		UIEventListener.Get(m_ActionButton).onClick = ActionButtonOnTap;
		UIEventListener.Get(m_PreviousButton).onClick = go => Scroll(-1);
		UIEventListener.Get(m_NextButton).onClick = go => Scroll(1);
		UIEventListener.Get(m_ColorButton).onClick = ColorButtonOnTap;
	}

	void Start()
	{
		m_Characters = CharacterManager.AllCharacters;
		m_IsPopulated = true;
		SetPosition(true, false);
	}

	/// <summary>
	/// Refreshes the focused character; toCurrent first moves the focus to the player's character
	/// and colour, and animate ends as a scroll does.
	/// </summary>
	public void SetPosition(bool toCurrent, bool animate)
	{
		if (!m_IsPopulated)
		{
			return;
		}
		if (toCurrent)
		{
			// FindIndex gives -1 when the player's character is not in the list, and Math.Max then
			// falls back to the first character.
			m_Index = Math.Max(0, m_Characters.FindIndex(c => c.Id == PlayerProfile.CurrentCharacterId));
			m_Color = PlayerProfile.CurrentCharacterColor;
		}
		Refresh(animate);
	}

	public void SetCharacterInFocus(Character character, bool animate)
	{
		m_Index = Math.Max(0, m_Characters.FindIndex(c => c.Id == character.Id));
		m_Color = Focused.LastSelectedColorValue;
		Refresh(animate);
	}

	public void OnCharacterPurchaseSuccess(Character character)
	{
		SetCharacterInFocus(character, false);
		if (RefreshHud != null)
		{
			RefreshHud();
		}
	}

	public void ShowFBConnectPopup()
	{
		m_FBConnect.m_Parent = gameObject;
		m_FBConnect.Show();
	}

	void Scroll(int step)
	{
		// Adding Count before the modulo keeps the index from going negative: with 5 characters at
		// index 0, a step of -1 gives (0 - 1 + 5) % 5 = 4.
		m_Index = (m_Index + step + m_Characters.Count) % m_Characters.Count;
		// The player's own character shows the colour in use, and any other character shows its
		// last selected colour.
		m_Color = Focused.Id == PlayerProfile.CurrentCharacterId ? PlayerProfile.CurrentCharacterColor : Focused.LastSelectedColorValue;
		Refresh(true);
	}

	void ColorButtonOnTap(GameObject go)
	{
		if (!Focused.HasColors)
		{
			return;
		}
		// When m_Color is not among the colours, FindIndex gives -1, so the cycle starts at the
		// first colour; from the last colour it wraps to index 0.
		int index = Focused.Colors.FindIndex(c => c.ColorValue == m_Color);
		m_Color = Focused.Colors[(index + 1) % Focused.Colors.Count].ColorValue;
		Refresh(false);
	}

	bool IsColorOwned
	{
		get
		{
			CharacterColor color = Focused.GetCharacterColorByValue(m_Color);
			// A colour value with no match counts as owned, so a character without that colour is
			// judged on the character alone.
			return color == null || color.IsPurchased;
		}
	}

	void ActionButtonOnTap(GameObject go)
	{
		Character character = Focused;
		if (character.IsPurchased && IsColorOwned)
		{
			if (OnCharacterSelectTap != null)
			{
				OnCharacterSelectTap(character, m_Color);
			}
		}
		else if (OnCharacterBuyTap != null)
		{
			OnCharacterBuyTap(character, m_Color);
		}
	}

	void Refresh(bool animate)
	{
		Character character = Focused;
		m_CharacterName.text = character.Name;
		CharacterColor color = character.GetCharacterColorByValue(m_Color);
		if (!character.IsPurchased)
		{
			m_ActionButtonLabel.text = string.Format("{0} {1}", character.CurrencyValue, character.CurrencyTypeStr);
		}
		else if (!IsColorOwned)
		{
			// This branch is reached only when the colour was found and is not purchased, so color
			// is not null here.
			m_ActionButtonLabel.text = string.Format("{0} {1}", color.CurrencyValue, color.CurrencyTypeStr);
		}
		else
		{
			// The label reads SELECTED only for the player's current character when its colour is
			// selected or not found.
			m_ActionButtonLabel.text = character.Id == PlayerProfile.CurrentCharacterId && (color == null || color.IsSelected) ? Messeges.SELECTED : Messeges.SELECT;
		}
		// Only animated refreshes raise the scroll-end event.
		if (animate && OnCharacterScrollEnd != null)
		{
			OnCharacterScrollEnd(character);
		}
	}
}

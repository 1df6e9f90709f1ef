/*
 * Builds PlayerInfo records for computer-controlled racers from a level's AI character list, which
 * is found by map name in LevelManager.AllLevels. It also picks the AI level resource a level
 * uses. AIManager calls GetAIForMap repeatedly while it fills a lobby.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AILevelManager {

	// AI Data

	public static List<PlayerInfo> GetAIsForMap(string mapName, int numOfAI) {
		LevelInfo levelInfo = LevelManager.AllLevels.FirstOrDefault(l => l.MapName == mapName);
		List<PlayerInfo> aiPlayers = new List<PlayerInfo>(numOfAI);
		// randomly select the AIs
		var names = Util.Shuffle(levelInfo.AICharacters);
		// Entry i takes index i of the level's AICharacters as both character and user name, so
		// numOfAI must not exceed that list's length.
		for (int i = 0; i < numOfAI; ++i) {

			aiPlayers.Add(new PlayerInfo());
			aiPlayers[i].isAIPlayer = true;
			aiPlayers[i].m_sCharacterName = levelInfo.AICharacters[i];
			aiPlayers[i].m_sUserName = levelInfo.AICharacters[i];

		}

		return aiPlayers;
	}

	public static PlayerInfo GetAIForMap(string mapName, List<PlayerInfo> existingCharacters) {
		LevelInfo levelInfo = LevelManager.AllLevels.FirstOrDefault(l => l.MapName == mapName);
		PlayerInfo aiPlayer = null;

		// Works on a copy, so the level's own list stays untouched. Each existing player removes
		// one occurrence of its character, and later duplicates are removed afterwards. For
		// example, with A, A, B and an existing A, only B stays available.
		List<string> remainingCharacters = new List<string>(levelInfo.AICharacters);
		List<string> charToRemove = new List<string>();

		foreach(PlayerInfo pInfo in existingCharacters)
		{
			remainingCharacters.Remove(pInfo.m_sCharacterName);
			foreach(string str in remainingCharacters)
			{
				if(str == pInfo.m_sCharacterName)	
					charToRemove.Add(str);
			}
		}

		if(charToRemove.Count > 0){
			remainingCharacters.RemoveAll(ac => charToRemove.Contains(ac));
		}

		if (remainingCharacters.Count > 0) {
			// With int bounds Random.Range excludes the upper bound, so index stays inside the
			// list. User names are the character name with spaces stripped.
			int index = UnityEngine.Random.Range(0, remainingCharacters.Count);
			if(GameManager.IsRuntimeLogEnabled)
				Debug.LogError("Chose Character: " + remainingCharacters[index] + " Available: " + CharacterManager.Characters.ContainsKey(remainingCharacters[index]));
			Character Character = CharacterManager.Characters[remainingCharacters[index]];
			aiPlayer = new PlayerInfo {
				isAIPlayer = true,
				m_sCharacterAtlas = Character.CharacterAtlas,
				m_sCharacterName = Character.Name,
				m_sCharacterColor = Character.RandomCharacterColorValue,
				m_sUserName = Character.Name.Replace(" ", String.Empty),
				m_sPlayerName = Character.Name,
				m_AvatarURL = string.Empty,
			};
		} else {
			// this is not supposed to happen but if it does
			Character Character = CharacterManager.Characters[levelInfo.AICharacters[0]];
			// When no character is left, the level's first AI character is reused with its default
			// color.
			aiPlayer = new PlayerInfo {
				isAIPlayer = true,
				m_sCharacterName = Character.Name,
				m_sCharacterAtlas = Character.CharacterAtlas,
				m_sCharacterColor = Character.DefaultCharacterColorValue,
				m_sUserName = Character.Name.Replace(" ", String.Empty),
				m_sPlayerName = Character.Name,
				m_AvatarURL = string.Empty,
			};
		}

		return aiPlayer;
	}

	public static string GetAILevelResourceNameFromLevel(LevelInfo levelInfo) {
		// With several AI levels one is drawn at random; with exactly one, that entry is returned.
		return levelInfo.AILevel.Length > 1 ? levelInfo.AILevel[UnityEngine.Random.Range(0, levelInfo.AILevel.Length)] : levelInfo.AILevel[0];
	}


}

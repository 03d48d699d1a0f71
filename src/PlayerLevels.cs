/*
 * Maps the player's current level, taken from QuestManager, to a city limit in the Levels table,
 * and scales the level-progress rate into a background index.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlayerLevelInfo
{
	public int RankLevel;
	public int CityLimit;
}


public class PlayerLevels : MonoBehaviour {
	public static PlayerLevels sInstance;
	public List<PlayerLevelInfo> Levels;
	public int PlayerLevelMax = 26;
	public int HonorBackgroundMax = 5;

	public void Awake()
	{
		sInstance = this;
	}

	public int GetPlayerLevelIndex()
	{
		return EL_Singleton<QuestManager>.GetInstance().GetCurrentPlayerLevel();
	}

	public int GetHonorBackgroundIndex()
	{
		// The product is truncated; for example, a rate of 0.5 with HonorBackgroundMax 5 gives 2.
		return (int)(EL_Singleton<QuestManager>.GetInstance().GetCurrentPlayerLevelRate() * HonorBackgroundMax);
	}

	public int GetCityLimit()
	{
		// Levels needs an entry at every index QuestManager can return.
		return Levels [GetPlayerLevelIndex ()].CityLimit;
	}
	/// <summary>
	/// Returns true once the city count has reached or passed the limit; for example, a limit of 3
	/// with 3 cities gives true.
	/// </summary>
	public bool IsEnableToCreateNewCity()
	{
		if (EL_Singleton<GlobalObjects>.GetInstance().TotalCityCount >= GetCityLimit ())
			return true;
		
		return false;
	}

}

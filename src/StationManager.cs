using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Registry of the station objects (each with StationRules and a child "SelectableObject"), in the
/// order they were built.
/// </summary>
public class StationManager : MonoBehaviour
{
	public static StationManager sInstance;

	public List<GameObject> StationList = new List<GameObject>();

	void Awake()
	{
		sInstance = this;
	}

	public void Append(GameObject aStation)
	{
		StationList.Add(aStation);
	}

	public void Remove(GameObject aStation)
	{
		StationList.Remove(aStation);
	}

	/// <summary>
	/// Pays each station its city's business income (twice a game day, and on return from a pause).
	/// A station not yet connected to a city is skipped.
	/// </summary>
	public void AddBusinessProfits()
	{
		foreach (GameObject station in StationList)
		{
			StationRules rules = station.GetComponent<StationRules>();
			if (rules != null && rules.connectedStation != null)
			{
				rules.connectedStation.EarnBusinessProfits();
			}
		}
	}
}

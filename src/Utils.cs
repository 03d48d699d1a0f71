using UnityEngine;
using System;

/// <summary>
/// Small shared helpers, plus the id sequence that new routes and junctions draw from.
/// </summary>
public class Utils
{
	private static Utils sInstance;

	// The last id handed out. The save stores it ("_Misc"."CurrentSequence") and loading puts it
	// back, so ids drawn after a load never repeat a saved one.
	private int _sequence = 0;

	// Called from plain constructors (RailRoute, Junction), so it is created on first use and is
	// never null.
	public static Utils GetInstance()
	{
		if (sInstance == null)
		{
			sInstance = new Utils();
		}
		return sInstance;
	}

	public int Sequence
	{
		get { return _sequence; }
		set { _sequence = value; }
	}

	public int NewID()
	{
		_sequence++;
		return _sequence;
	}

	// Money as shown on the labels: thousands separated, as PlayerFinances.UpdateMoneyDisplay
	// formats it (1234567 gives "1,234,567").
	public static string MoneyFormat(int money)
	{
		return string.Format("{0:#,0}", money);
	}

	// The point of the map (layer 8) under a screen point; (-1,-1,-1) when the ray misses it.
	public static Vector3 ScreenToWorld(Vector3 screenPos)
	{
		return GridArithmetic.ScreenCoordsToMapCoords(screenPos);
	}

	// Each component rounded to the nearest whole unit, so positions that went through the save's
	// text form compare equal.
	public static Vector3 RoundVector(Vector3 v)
	{
		return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
	}

	public static void GCAndResourceUnload()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
}

using UnityEngine;
using System.Collections;

/// <summary>
/// Holds every string in every language, but only one language is loaded into the shared map.
/// </summary>
public class GameString : MonoBehaviour
{
    [System.Serializable]
    public class String
    {
        public string ID;
        public string[] Strings;
    }

    public float[] characterSpacings;
    public float[] lineSpacings;
	private static int sIndex;
	
	public String[] Strings;
	private static Hashtable sStringMap = null;
	
	public static void SetIndex(int iIndex)
	{
		sIndex = iIndex;
	}
	
	public static int GetIndex()
	{
		return sIndex;
	}
	
	public static string GetString(string iID)
	{
		try
		{
			// Calling this before Start throws on the null map; the catch logs it and returns null
			// like a missing ID.
			if (!sStringMap.ContainsKey(iID))
			{
				Debug.LogError("String ID is Missing: "+iID);
				return null;
			}
			return (string)sStringMap[iID];
		}
		catch (System.Exception)
		{
			Debug.LogError("String ID is Missing: "+iID);
			return null;
		}
	}
	
	
    public static bool HasKey(string aKey)
    {
        return sStringMap.ContainsKey(aKey);
    }
	
	public static string GetString(string iID, params string[] args)
	{
		// A missing ID gives null, as GetString does, instead of a null format for string.Format.
		string format = GetString(iID);
		return format == null ? null : string.Format(format, args);
	}
	
	void OnDrawGizmos()
	{
	}
	
	// Use this for initialization
	void Start () {
		sStringMap = new Hashtable();
		
		foreach(String entry in Strings)
		{
			// Only the language at sIndex (0 unless SetIndex chose another) goes into the map.
			// Calling SetIndex after Start does not rebuild it.
			sStringMap[entry.ID] = entry.Strings[sIndex];
		}
	}
}

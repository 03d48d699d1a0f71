/*
 * Keeps PlayerPrefs values in a static Hashtable cache and offers typed getters and setters that
 * keep the cache and PlayerPrefs in step. A getter fills the cache on the first read of a key, and
 * writes the default into PlayerPrefs if the key is missing. A setter writes only when the value
 * changes. setUpAccountManagerCS wipes every stored key when the stored version differs from
 * CURRENT_VERSION or when forced.
 */
using UnityEngine;
using System.Collections;


public static class AccountManagerCS 
{	
	public static int							CURRENT_VERSION		= 1;
	private static Hashtable 					buffer_				= new Hashtable();
	
	/////////////////////////////////////////////////////////////////////////////////////////////////
	public static void setUpAccountManagerCS(bool force)
	{		
		// On first run the key is absent, so getKeyInt stores and returns 0, which differs from
		// CURRENT_VERSION 1 and triggers the wipe.
		if (getKeyInt("AccountHasBeenSetup", 0) != CURRENT_VERSION || force)
		{
			savePurchases();
			PlayerPrefs.DeleteAll();
			// Clearing the cache after DeleteAll stops it returning stale values, including the
			// cached version key.
			buffer_.Clear();
			loadPurchases();
			
			// Written last, so the next call finds a matching version and skips the wipe.
			setKeyInt("AccountHasBeenSetup", CURRENT_VERSION);
		}
	}


	/////////////////////////////////////////////////////////////////////////////////////////////////
	public static void unlockEverything()
	{
	}
	

	
	public static string getKeyString(string key, string defaultString)
	{
		if (buffer_.ContainsKey(key))
			return (string) buffer_[key];
		
		// CHECK PLAYERPREFS
		string  newValue = defaultString;
		if (PlayerPrefs.HasKey(key))
			newValue = PlayerPrefs.GetString(key, defaultString);
		else
			PlayerPrefs.SetString(key, newValue);
		// Once a key is cached, it must always be read as the same type, because unboxing the
		// cached object as a different type throws.
		buffer_.Add(key, newValue);
		
		return (string) buffer_[key];
	}
	
	
	public static void setKeyString(string key, string val)
	{
		if (buffer_.ContainsKey(key))
		{
			string  tmp = (string) buffer_[key];
			// An equal value returns early, so PlayerPrefs is written only when the value changes.
			if (tmp == val)
				return;
			
			PlayerPrefs.SetString(key, val);
			buffer_[key] = val;
		}
		else
		{
			PlayerPrefs.SetString(key, val);
			buffer_.Add(key, val);
		}
	}
	
	public static int getKeyInt(string key, int def)
	{
		if (buffer_.ContainsKey(key))
			return (int) buffer_[key];
		
		// CHECK PLAYERPREFS
		int  newValue = def;
		if (PlayerPrefs.HasKey(key))
			newValue = PlayerPrefs.GetInt(key, newValue);
		else
			PlayerPrefs.SetInt(key, newValue);
		buffer_.Add(key, newValue);
		return (int) buffer_[key];
	}
	
	public static void setKeyInt(string key, int val)
	{
		if (buffer_.ContainsKey(key))
		{
			int  tmp = (int) buffer_[key];
			if (tmp == val)
				return;
			
			PlayerPrefs.SetInt(key, val);
			buffer_[key] = val;
		}
		else
		{
			PlayerPrefs.SetInt(key, val);
			buffer_.Add(key, val);
		}
	}	
	
	/////////////////////////////////////////////////////////////////////////////////////////////////
	public static float getKeyFloat(string key, float def)
	{
		if (buffer_.ContainsKey(key))
			return (float) buffer_[key];
		
		// CHECK PLAYERPREFS
		float  newValue = def;
		if (PlayerPrefs.HasKey(key))
			newValue = PlayerPrefs.GetFloat(key, newValue);
		else
			PlayerPrefs.SetFloat(key, newValue);
		buffer_.Add(key, newValue);
		return (float) buffer_[key];
	}

	public static void setKeyFloat(string key, float val)
	{
		if (buffer_.ContainsKey(key))
		{
			float  tmp = (float) buffer_[key];
			if (tmp == val)
				return;
			
			PlayerPrefs.SetFloat(key, val);
			buffer_[key] = val;
		}
		else
		{
			PlayerPrefs.SetFloat(key, val);
			buffer_.Add(key, val);
		}
	}
	
	/////////////////////////////////////////////////////////////////////////////////////////////////
	public static void resetAllData()
	{
		setUpAccountManagerCS(true);
	}
	
	
	public static void savePurchases()
	{ 
	}
	
	public static void loadPurchases()
	{ 
	}
	/////////////////////////////////////////////////////////////////////////////////////////////////
}

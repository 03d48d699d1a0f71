/*
 * Counts how many of each stock kind are in use and copies the whole table to the SaveHandler's
 * CollectionsData after every add or remove. Serialize turns the counts into a Hashtable of
 * strings, and Deserialize reads that form back. Awake must find a SaveHandler before any add or
 * remove.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class CollectionsManager : MonoBehaviour 
{
	private SaveHandler saveHandler; 
	
	private Dictionary<PossibleStockAlt, int > inUseDic = new Dictionary<PossibleStockAlt, int>();
	
	// Use this for initialization
	void Awake () 
	{
		saveHandler = FindObjectOfType(typeof(SaveHandler)) as SaveHandler;
	}
	
	public void AddToInUseDic(PossibleStockAlt stock)
	{
		if (stock == PossibleStockAlt.Nothing)
		{
			return;
		}
		if(inUseDic.ContainsKey(stock))
		{
			inUseDic[stock]++;
		}
		else
		{
			inUseDic[stock] = 1;
		}
		UpdateSaveHandlerHashTable();
	}
	
	public void RemoveFromInUseDic(PossibleStockAlt stock)
	{
		if(inUseDic.ContainsKey(stock))
		{
			inUseDic[stock]--;
            // Floors the count at zero: removing from 0 gives -1, which is reset to 0.
            if (inUseDic[stock] == -1)
            {
                inUseDic[stock] = 0;
            }
			
		}
		UpdateSaveHandlerHashTable();
	}
	
	public int GetInUseNum(PossibleStockAlt stock)
	{
        int count;
        // Kinds never added leave count at 0.
        inUseDic.TryGetValue(stock, out count);
        return count;
	}
	
	public Hashtable Serialize()
	{
		
		Hashtable output = new Hashtable();
		
		foreach(var element in inUseDic)
		{
			output[((int)element.Key).ToString()] = element.Value.ToString();
		}
		
		return output;
	}
	
	public void Deserialize(Hashtable data)
	{	
			
		foreach(string key in data.Keys)
		{
			// Keys are the enum's integer values as strings, as Serialize writes them.
			PossibleStockAlt curStock = (PossibleStockAlt) int.Parse(key);
			int curCount = int.Parse((string) data[key]);
			inUseDic[curStock] = curCount;
		}
	}
	
	private void UpdateSaveHandlerHashTable()
	{
		saveHandler.CollectionsData = Serialize();
	}
	
}
